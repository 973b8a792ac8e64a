/*
 * Picks its hover behaviour by object name. An object named "Image" swaps the mouse cursor and
 * sets ImageManager.ToScale while hovered. Any other object shows its first child only while
 * hovered.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 处理鼠标覆盖按钮时触发的显示内容
/// </summary>
public class OnHoverButton : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
                                            , IPointerDownHandler,IPointerUpHandler{
    private GameObject obj;
    public Texture2D[] mouseTextures;
    void Start () {
        if (transform.name != "Image")
        {
            // The first child starts hidden and must exist on every object not named "Image".
            obj = transform.GetChild(0).gameObject;
            obj.SetActive(false);
        }
        else
        {
            // mouseTextures[0] is the normal cursor and [1] the hover cursor, both with hotspot
            // (0,1), so the array needs at least two entries.
            Cursor.SetCursor(mouseTextures[0], new Vector2(0f, 1f), CursorMode.Auto);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (transform.name != "Image")
        {
            obj.SetActive(true);
        }
        else
        {
            ImageManager._instance.ToScale = true;
            Cursor.SetCursor(mouseTextures[1], new Vector2(0f, 1f), CursorMode.Auto);
        }

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (transform.name != "Image")
            obj.SetActive(false);
        else
        {
            ImageManager._instance.ToScale = false;
            Cursor.SetCursor(mouseTextures[0], new Vector2(0f, 1f), CursorMode.Auto);
        }
    }


    void Update () {
     
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }
}
