/*
 * Lets a sub-picture on the sheet be selected by click, moved by drag and removed with the Delete
 * key. Each drag writes the picture's position into ImageManager's PicRealIndex and PicRealPos_X
 * at this object's slot. Deletion removes that slot from every parallel collection, and then
 * UpdateDetail rebuilds the line list. While the pointer is over the picture, the shared text
 * field is not interactive.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImageEdit : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
    IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// When true, the grab offset is kept so the clicked point stays under the cursor; when false,
    /// the pivot jumps to the cursor.
    /// </summary>
    [Header("是否精准拖拽")]
    bool m_isPrecision = true;
    private int index;
    private Vector3 m_offset;
    private RectTransform m_rt;
    private bool Select = false;

    private void Start()
    {
        m_rt = gameObject.GetComponent<RectTransform>();
        // Parses everything after the first four characters of the name as an integer, and
        // int.Parse throws if that part is not a number.
        index = int.Parse(name.Substring(4));
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Uses a 3D physics raycast, so selection needs a Collider named like this object;
            // clicking anything else, or nothing, clears the selection.
            if (Physics.Raycast(ray, out hit))
            {
                if (hit.collider.transform.name == name)
                {
                    Select = true;
                    GetComponent<Image>().color = new Color(0.84f, 0.88f, 1f, 1f);
                }
                else
                {
                    Select = false;
                    GetComponent<Image>().color = Color.white;
                }
            }
            else 
            {
                Select = false;
                GetComponent<Image>().color = Color.white;
            }
        }
        if(Input.GetKeyDown(KeyCode.Delete) && Select)
        {
            Destroy(gameObject);
            ImageManager._instance.TextField.interactable = true;
            ImageManager._instance.subPicCount--;
            // Destroy takes effect at the end of the frame, so the object is still under its
            // parent here. Sibling position minus 3 becomes the array slot, e.g. sibling 5 → slot
            // 2.
            for (int i = 0; i< transform.parent.childCount;i++)
            {
                if(transform.parent.GetChild(i).name == name)
                {
                    index = i - 3;
                    break;
                }
            }
            // The same slot is removed from all four parallel collections to keep them aligned,
            // before UpdateDetail reads the shortened PicRealIndex.
            ImageManager._instance.UpdatePicRealIndexData(ImageManager._instance.PicRealIndex, index);
            ImageManager._instance.UpdatePicRealPos_XData(ImageManager._instance.PicRealPos_X, index);
            ImageManager._instance.UpdatePicTexture(ImageManager._instance.subTexture, index);
            ImageManager._instance.SubPic.RemoveAt(index);
            ImageManager._instance.UpdateDetail();
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_isPrecision)
        {
            Vector3 tLocalPoint;
            RectTransformUtility.ScreenPointToWorldPointInRectangle(m_rt, eventData.position, eventData.pressEventCamera, out tLocalPoint);
            // For example, an object at x 50 and a pointer at x 48 give offset 2, so the object
            // stays 2 units right of the cursor.
            m_offset = transform.position - tLocalPoint;
            
        }
        else
        {
            m_offset = Vector3.zero;
        }
        SetDraggedPosition(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        SetDraggedPosition(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
       SetDraggedPosition(eventData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ImageManager._instance.TextField.interactable = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ImageManager._instance.TextField.interactable = true;
    }

    private void SetDraggedPosition(PointerEventData eventData)
    {

        Vector3 globalMousePos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_rt, eventData.position, eventData.pressEventCamera, out globalMousePos))
        {

            m_rt.position = globalMousePos + m_offset;
            m_rt.position = new Vector3(Mathf.Clamp(m_rt.position.x, 15, 80), Mathf.Clamp(m_rt.position.y, -30, 55), m_rt.position.z);

            
            for (int i = 0; i < transform.parent.childCount; i++)
            {
                if (transform.parent.GetChild(i).name == name)
                {
                    index = i - 3;
                    break;
                }
            }

            // The cast binds before the division, so this is integer division: localPosition.y
            // -95.7 → -95 / -30 = 3. Any y above -60 yields 0 after the clamp.
            ImageManager._instance.PicRealIndex[index] = Mathf.Clamp((int)m_rt.localPosition.y / -30, 0, 1000);
            ImageManager._instance.PicRealPos_X[index] = (int)m_rt.localPosition.x;
        }
    }
}
