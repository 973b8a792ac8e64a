/*
 * Sends a captured image to a formula-recognition web service and shows the LaTeX it returns.
 * Start stores the instance in a static field and wires the panels and buttons, which are found by
 * fixed paths under the object tagged "UI". The OCRIdentify coroutine base64-encodes the image and
 * posts it with a Unix timestamp and a SHA-1 signature. It then parses the JSON reply and either
 * fills the formula view and text field or shows the error panel. GetSign reads the shared
 * time_stamp field, so that field must be set before the signature is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Security.Cryptography;
using System.Text;
public class FormulaRecognize : MonoBehaviour {


    /// <summary>
    /// Holds whichever instance ran Start last, so other code can start the OCRIdentify coroutine
    /// on it.
    /// </summary>
    public static FormulaRecognize _instance;

    public GameObject capturePanel;
    public GameObject FormulaPanel;
    public TEXDraw formulaText;
    public InputField latexText;
    public Button closePanelBtn;
    public Button CopyBtn;


    public GameObject WrongPanel;
    public Button CloseWrongPanelBtn;

    private string base64 = string.Empty;
    /// <summary>
    /// Shared between the posted form and GetSign, so both carry the same timestamp.
    /// </summary>
    private string time_stamp;

	// Use this for initialization
	void Start () {

        _instance = this;
        Init();	
	}
    void Init()
    {
        // If any of these path lookups fails, Find returns null and the chained call throws, which
        // stops the rest of Init.
        capturePanel = GameObject.FindGameObjectWithTag("UI").transform.Find("Panel/CapturePanel").gameObject;
        FormulaPanel = capturePanel.transform.Find("FormulaPanel").gameObject;
        FormulaPanel.SetActive(false);
        formulaText = FormulaPanel.transform.Find("bg/formula/TEXDraw").GetComponent<TEXDraw>();
        latexText = FormulaPanel.transform.Find("bg/latex/InputField").GetComponent<InputField>();
        closePanelBtn = FormulaPanel.transform.Find("bg/close").GetComponent<Button>();
        closePanelBtn.onClick.AddListener(() => {
            capturePanel.SetActive(false);
            FormulaPanel.SetActive(false);
        });

        CopyBtn = FormulaPanel.transform.Find("bg/copy").GetComponent<Button>();
        CopyBtn.onClick.AddListener(() => {
            // A throwaway TextEditor puts the LaTeX on the system clipboard: its text is set,
            // SelectAll selects it, and Copy copies it.
            TextEditor textEditor = new TextEditor();
            textEditor.text = latexText.text;
            textEditor.SelectAll();
            textEditor.Copy();

            capturePanel.SetActive(false);
            FormulaPanel.SetActive(false);
        });

        WrongPanel = capturePanel.transform.Find("WrongPanel").gameObject;
        WrongPanel.SetActive(false);
        CloseWrongPanelBtn = WrongPanel.transform.Find("bg/sure").GetComponent<Button>();
        CloseWrongPanelBtn.onClick.AddListener(() => {
            capturePanel.SetActive(false);
            WrongPanel.SetActive(false);
        });


    }
	// Update is called once per frame
	void Update () {
		
	}
    /// <summary>
    /// 公式图片识别
    /// </summary>
    /// <param name="bytes">图片数据</param>
    public IEnumerator OCRIdentify(byte[] bytes)
    {
        if (bytes != null)
        {
            base64 = ToBase64(bytes);
            WWWForm form = new WWWForm();
            form.AddField("app_key", "YOUR_APP_KEY");
            form.AddField("img", base64);
            form.AddField("img_type", "base64");
            // The assignment runs inside the argument, before GetSign on the next line reads the
            // field. Swapping these two lines would sign an older or null timestamp.
            form.AddField("time_stamp", time_stamp = Time());
            form.AddField("nonce_str", "YOUR_NONCE_STR");
            form.AddField("sign", GetSign());
            WWW w = new WWW(CommonData.OcrUrl("http://openapiai.xueersi.com/v1/api/img/ocr/formula"), form);
            yield return w;
            Debug.Log(w.text);
            // A failed request (no reply, or an HTTP error) shows the error panel, as does any
            // nonzero code. The cast assumes "code" is an integer.
            JsonData data = w.error == null ? JsonMapper.ToObject(w.text) : null;
            if (data != null && (int)data["code"] == 0)
            {
                JsonData text = data["data"]["recognition"];
                if (text == null)
                {
                    Debug.LogError("公式识别返回结果为null");
                    WrongPanel.SetActive(true);
                }else
                {
                    JsonData formulaData = text["formulaData"];
                    Debug.Log(formulaData.ToString());
                    // An empty formula string counts as a failed recognition rather than an empty
                    // result.
                    if(formulaData.ToString()==string.Empty)
                    {
                        Debug.LogError("公式识别返回结果formulaData为null");
                        WrongPanel.SetActive(true);
                    }else
                    {
                        FormulaPanel.SetActive(true);
                        // The same string goes to the rendered view and to the editable field, so
                        // Copy copies exactly what was recognized.
                        formulaText.text = formulaData.ToString();
                        latexText.text = formulaData.ToString();
                    }
                }                
            }else
            {
                Debug.LogError("公式识别出错");
                WrongPanel.SetActive(true);
            }
                       
        }else
        {
            Debug.LogError("截图方式有问题");
            WrongPanel.SetActive(true);
        }
    }
    /// <summary>
    /// 将图片转化为base64字符串
    /// </summary>
    /// <param name="bytes">图片数据</param>
    private string ToBase64(byte[] bytes)
    {
        string result = System.Convert.ToBase64String(bytes);
        // Besides being returned, the encoded image is written out through CommonData and logged.
        CommonData.WriteIntoTxt(result);
        Debug.Log(result);
        return result;
    }


    public string Time()
    {
        // Gives whole seconds since the Unix epoch in UTC. Convert.ToInt64 rounds to the nearest
        // integer, and halves go to the even neighbour, so 2.5 s becomes "2".
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
        return Convert.ToInt64(ts.TotalSeconds).ToString();
    }

    private string GetSign()
    {
        string result = string.Empty;
        Dictionary<string, string> nameValue = new Dictionary<string, string>();
        // The signed key and the signed secret are CommonData values with every "44" replaced by
        // "4", not the strings added to the form.
        nameValue.Add("app_key", CommonData.app_key.Replace("44","4"));
        // The signed time_stamp is the one posted with the form.
        nameValue.Add("time_stamp", time_stamp);
        nameValue.Add("nonce_str", "YOUR_NONCE_STR");
        List<string> key = new List<string>();
        key.Add("app_key");
        key.Add("time_stamp");
        key.Add("nonce_str");
        // After sorting, the order is app_key, nonce_str, time_stamp. The signed string is
        // therefore the key value, the nonce value, the timestamp and then the secret, joined with
        // no separators.
        key.Sort();
        string sort = string.Empty;
        foreach (string k in key)
        {
            sort = sort + nameValue[k];
        }
        sort += CommonData.app_secret.Replace("44", "4");
        result = Sha1Signature(sort);
        Debug.Log(result);
        return result;
    }





    /// <summary>
    /// Returns the 40-character hex SHA-1 of the string's UTF-8 bytes. Because "x2" already gives
    /// lowercase digits, ToLower leaves the result unchanged.
    /// </summary>
    public static string Sha1Signature(string str)
    {
        var sha1 = SHA1.Create();
        sha1.ComputeHash(Encoding.UTF8.GetBytes(str));
        var hash = sha1.Hash;
        var builder = new StringBuilder();
        for (var i = 0; i < hash.Length; i++)
        {
            builder.Append(hash[i].ToString("x2"));
        }
        sha1.Clear();
        return builder.ToString().ToLower();
    }

}
