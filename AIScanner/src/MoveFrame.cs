/*
 * A drag handler for a bar that moves only vertically and scrolls the panels to match its height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 每个子图片中间的粗线
/// </summary>
public class MoveFrame : MonoBehaviour, IDragHandler
{
    private RectTransform curRecTran;
    private Scrollbar bottomVerticalBar;
    private Scrollbar rightVerticalBar;


    private void Awake()
    {
        curRecTran = transform.GetComponent<RectTransform>();
        // Both scrollbars are found relative to the parent, so this object must share a parent
        // with BigPanel and RightPanel.
        bottomVerticalBar = transform.parent.Find("BigPanel/Scroll View/Scrollbar Vertical").GetComponent<Scrollbar>();
        rightVerticalBar = transform.parent.Find("RightPanel/Scroll View/Scrollbar Vertical").GetComponent<Scrollbar>();
    }

  
    public void OnDrag(PointerEventData eventData)
    {
        Vector3 globalMousePos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(curRecTran, eventData.position, eventData.pressEventCamera, out globalMousePos))
        {
            curRecTran.position = new Vector3(curRecTran.position.x, Mathf.Clamp(globalMousePos.y, -24, 40), curRecTran.position.z);
            // World y, clamped to -24..40, maps linearly onto the scrollbar range 0..1; for
            // example, y 8 → (8+24)/64 = 0.5. The right bar follows only while it is active.
            bottomVerticalBar.value = (curRecTran.position.y + 24) / 64;
            if (rightVerticalBar.gameObject.activeInHierarchy)
                rightVerticalBar.value = (curRecTran.position.y + 24) / 64;
        }

    }




}
