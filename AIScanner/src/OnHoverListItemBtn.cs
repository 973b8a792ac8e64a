/*
 * Keeps ImageManager.ListCanHide false while the pointer is over this object and sets it back to
 * true when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 处理鼠标覆盖当前列表时的List内容uodateItem
/// </summary>
public class OnHoverListItemBtn : MonoBehaviour,IPointerEnterHandler, IPointerExitHandler {

    public void OnPointerEnter(PointerEventData eventData)
    {
        ImageManager._instance.ListCanHide = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ImageManager._instance.ListCanHide = true;
    }

}
