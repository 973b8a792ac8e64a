using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 用来加载本地资源和服务器资源
/// </summary>
public class LoadManager : MonoBehaviour
{
    public static LoadManager _instance;

    public delegate void FileHandler(byte[] bytes, Texture2D texture, string filename);



    private void Awake()
    {
        _instance = this;
    }
    /// <summary>
    /// Waits for the caller's request (a new one for path if it passes none). The callback's method
    /// name picks texture or raw bytes; any other name is silently skipped.
    /// </summary>
    public IEnumerator LoadFile(WWW www, string path, FileHandler fun)
    {
        www = www ?? new WWW(path);
        yield return www;
        try
        {
            if (www.error != null)
            {
                Debug.Log("LoadFile Error:" + www.url + " ; " + www.error);
                www = null;
            }
            else if (www.isDone && fun != null)
            {

                if (fun.Method.Name == "LoadImageOK")
                {
                    Debug.Log(fun.Method.Name);
                    // File name is the part after the last backslash or slash.
                    fun(null, www.texture,path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1));
                }
                else if (fun.Method.Name == "LoadPDFOK")
                {
                    Debug.Log(fun.Method.Name);
                    fun(www.bytes, null, path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1));
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
}
