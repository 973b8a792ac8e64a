using UnityEngine;

/// <summary>
/// 网络状态：请求失败时显示无网络提示
/// </summary>
public class UpdateManager : MonoBehaviour
{
    // Set by each recognition request: true when it failed to reach the service.
    public static bool NotNetWork = false;
    private GameObject notNetWorkTip;

    void Start()
    {
        notNetWorkTip = GameObject.FindGameObjectWithTag(CommonData.Tag.UI).transform.Find("Panel/NotNetWork").gameObject;
    }

    void Update()
    {
        notNetWorkTip.SetActive(NotNetWork);
    }
}
