/*
 * Opens a history entry's file when its button is clicked, or shows a toast when the file no
 * longer exists.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 打开/menu显示出来的历史记录项
/// </summary>
public class OnClickHistoryItem : MonoBehaviour
{
    public string path = string.Empty;
    public Button button;
    

    void Start()
    {
        button = transform.GetComponent<Button>();
        // path is read at click time, so it can be set after Start. An existing file is queued in
        // selectFilePath and added to the history list. The first page gives way to the main page
        // only if it is showing.
        button.onClick.AddListener(() =>
        {
            Debug.Log(path);
            FileInfo fileInfo = new FileInfo(path);
            if (fileInfo.Exists)
            {
                FirstPageManager._instance.selectFilePath.Enqueue(path);
                FirstPageManager._instance.AddHistoryList(path);
                if (FirstPageManager._instance.FirstPage.activeInHierarchy)
                {
                    FirstPageManager._instance.FirstPage.SetActive(false);
                    FirstPageManager._instance.MainPage.SetActive(true);
                }
            }
            else
            {
                Debug.Log("文件不存在");
                // Reuses successToast, setting its Text child to a file-not-found message.
                FirstPageManager._instance.successToast.transform.Find("Text").GetComponent<Text>().text = "文件不存在！";
                StartCoroutine(FirstPageManager._instance.ShowCodeToast(FirstPageManager._instance.successToast));
            }
        });
    }

    void Update()
    {
        
    }
}
