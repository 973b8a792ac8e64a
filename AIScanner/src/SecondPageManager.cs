using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 主页面：撤销恢复、缩放、页码、删除和旋转页面、编辑列表、公式截图和区域识别
/// </summary>
public class SecondPageManager : MonoBehaviour
{
    public static SecondPageManager _instance;

    //公式截图和区域识别
    public bool ToCapture = false;
    public GameObject CapturePanel;
    public bool toDraw = false;
    public int drawCount = 0;
    public GameObject wrongPanel;

    //页面列表
    public Transform content;
    public Scrollbar ImageItemBar;
    public Text selectFileName;
    public InputField pageInputField;

    //撤销恢复：显示中的文本在lastStr中，不在撤销栈里
    public Button RevokeBtn;
    public Button RestoreBtn;
    public Button editList_RevokeBtn;
    public Button editList_RestoreBtn;
    public string lastStr = string.Empty;
    private GameObject editList;

    //缩放
    public Slider ImageScaleSlider;
    public Text percent;

    //删除页面
    public bool ToDelete = false;
    public List<string> itemToDelete = new List<string>();
    public Text delete_SureBtn_Text;
    private GameObject deletePanel;

    private void Awake()
    {
        _instance = this;
        Transform page = GameObject.FindGameObjectWithTag(CommonData.Tag.UI).transform.Find("Panel/SecondPage");
        Transform tools = page.Find("Tools");

        content = page.Find("LeftPanel/Scroll View/Viewport/Content");
        ImageItemBar = page.Find("LeftPanel/Scroll View/Scrollbar Vertical").GetComponent<Scrollbar>();
        selectFileName = tools.Find("FileName").GetComponent<Text>();
        pageInputField = tools.Find("PageInput").GetComponent<InputField>();
        pageInputField.onEndEdit.AddListener((string a) =>
        {
            int number;
            if (int.TryParse(a, out number) && number >= 1 && number <= content.childCount)
            {
                content.GetChild(number - 1).Find("Toggle").GetComponent<Toggle>().isOn = true;
            }
        });

        RevokeBtn = tools.Find("RevokeBtn").GetComponent<Button>();
        RestoreBtn = tools.Find("RestoreBtn").GetComponent<Button>();
        editList = page.Find("EditList").gameObject;
        editList.SetActive(false);
        editList_RevokeBtn = editList.transform.Find("Revoke").GetComponent<Button>();
        editList_RestoreBtn = editList.transform.Find("Restore").GetComponent<Button>();
        RevokeBtn.onClick.AddListener(Revoke);
        editList_RevokeBtn.onClick.AddListener(Revoke);
        RestoreBtn.onClick.AddListener(Restore);
        editList_RestoreBtn.onClick.AddListener(Restore);
        tools.Find("EditListBtn").GetComponent<Button>().onClick.AddListener(() => editList.SetActive(true));

        ImageScaleSlider = tools.Find("ScaleSlider").GetComponent<Slider>();
        percent = tools.Find("Percent").GetComponent<Text>();
        ImageScaleSlider.onValueChanged.AddListener((float value) =>
        {
            ImageManager._instance.smallImage_Content.localScale = Vector3.one * (1 + value);
            percent.text = Mathf.Round((1 + value) * 100) + "%";
        });

        deletePanel = page.Find("DeletePanel").gameObject;
        deletePanel.SetActive(false);
        delete_SureBtn_Text = deletePanel.transform.Find("SureBtn/Text").GetComponent<Text>();
        tools.Find("DeleteBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            // The page list stops being exclusive, so several pages can be ticked.
            ToDelete = true;
            delete_SureBtn_Text.text = "删除(0)页";
            content.GetComponent<ToggleGroup>().enabled = false;
            deletePanel.SetActive(true);
        });
        deletePanel.transform.Find("SureBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            foreach (string item in itemToDelete)
            {
                int id = int.Parse(item.Substring(5));
                ImageManager._instance.OCRIdentifyDic.Remove(id);
                ImageManager._instance.imageDicByte.Remove(id);
                Destroy(content.Find(item).gameObject);
            }
            // Destroy happens at the end of the frame, so the pages still count here.
            selectFileName.text = Regex.Replace(selectFileName.text, "一共 \\d+ 页", "一共 " + (content.childCount - itemToDelete.Count) + " 页");
            LeaveDelete();
        });
        deletePanel.transform.Find("CancelBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            foreach (string item in itemToDelete.ToList())
            {
                content.Find(item + "/Toggle").GetComponent<Toggle>().isOn = false;
            }
            LeaveDelete();
        });

        tools.Find("RotateBtn").GetComponent<Button>().onClick.AddListener(Rotate);
        tools.Find("OpenBtn").GetComponent<Button>().onClick.AddListener(() => FirstPageManager._instance.OnClickFileIconButton());

        CapturePanel = page.parent.Find("CapturePanel/Tip").gameObject;
        tools.Find("CaptureBtn").GetComponent<Button>().onClick.AddListener(() =>
        {
            ToCapture = true;
            CapturePanel.transform.parent.gameObject.SetActive(true);
            CapturePanel.SetActive(true);
        });
        wrongPanel = page.Find("WrongPanel").gameObject;
        wrongPanel.SetActive(false);
        wrongPanel.transform.Find("sure").GetComponent<Button>().onClick.AddListener(() => wrongPanel.SetActive(false));
        tools.Find("redraw").GetComponent<Button>().onClick.AddListener(() =>
        {
            toDraw = !toDraw;
            if (toDraw)
            {
                ImageManager._instance.TextField.text = string.Empty;
                content.Find(ImageManager._instance.selectImageItemIndex + "/Toggle").GetComponent<ClickImageDown>().DrawData_Reset();
            }
        });
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && ImageManager._instance.ListCanHide)
        {
            editList.SetActive(false);
        }
        if (ImageManager._instance.ToScale && Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            ImageScaleSlider.value += Input.GetAxis("Mouse ScrollWheel");
        }
    }

    private void LeaveDelete()
    {
        ToDelete = false;
        itemToDelete.Clear();
        content.GetComponent<ToggleGroup>().enabled = true;
        deletePanel.SetActive(false);
    }

    private void Revoke()
    {
        Stack<string> revoke = ImageManager._instance.RevokeStack;
        if (lastStr != string.Empty)
        {
            revoke.Push(lastStr);
        }
        ImageManager._instance.ReStoreStack.Push(revoke.Pop());
        ShowText(revoke.Pop());
    }

    private void Restore()
    {
        if (lastStr != string.Empty)
        {
            ImageManager._instance.RevokeStack.Push(lastStr);
        }
        ShowText(ImageManager._instance.ReStoreStack.Pop());
    }

    /// <summary>
    /// Shows an earlier or later text without reporting it as an edit, and keeps it in lastStr.
    /// </summary>
    private void ShowText(string text)
    {
        lastStr = text;
        if (ImageManager._instance.TextField.text != text)
        {
            ImageManager._instance.ReportOperation = false;
            ImageManager._instance.TextField.text = text;
        }
        ImageManager._instance.UpdateDetail();
        RevokeBtn.interactable = editList_RevokeBtn.interactable = ImageManager._instance.RevokeStack.Count > 0;
        RestoreBtn.interactable = editList_RestoreBtn.interactable = ImageManager._instance.ReStoreStack.Count > 0;
    }

    /// <summary>
    /// Turns the selected page's image a quarter clockwise and recognises it anew.
    /// </summary>
    private void Rotate()
    {
        Transform toggle = content.Find(ImageManager._instance.selectImageItemIndex + "/Toggle");
        Image image = toggle.Find("Image").GetComponent<Image>();
        Texture2D source = image.sprite.texture;
        Color[] from = source.GetPixels(0, 0, source.width, source.height);
        Color[] to = new Color[from.Length];
        for (int y = 0; y < source.height; y++)
        {
            for (int x = 0; x < source.width; x++)
            {
                to[(source.width - 1 - x) * source.height + y] = from[y * source.width + x];
            }
        }
        Texture2D rotated = new Texture2D(source.height, source.width);
        rotated.SetPixels(to);
        rotated.Apply();
        image.sprite = Sprite.Create(rotated, new Rect(0, 0, rotated.width, rotated.height), Vector2.zero);
        image.rectTransform.sizeDelta = new Vector2(image.rectTransform.sizeDelta.y, image.rectTransform.sizeDelta.x);

        ClickImageDown item = toggle.GetComponent<ClickImageDown>();
        ImageManager._instance.OCRIdentifyDic.Remove(item.id);
        ImageManager._instance.imageDicByte.Remove(item.id);
        ImageManager._instance.ToRotate = true;
        item.OnClickImageDown(false);
    }

    /// <summary>
    /// Stores the editor's state into the cached Result of the page being left, so coming back
    /// shows the edits.
    /// </summary>
    public void SaveFile()
    {
        Result result;
        if (!ImageManager._instance.OCRIdentifyDic.TryGetValue(ImageManager._instance.SelectPicNum, out result))
        {
            return;
        }
        result.text = ImageManager._instance.TextField.text;
        result.PicRealIndex = (int[])ImageManager._instance.PicRealIndex.Clone();
        result.PicRealPos_X = (int[])ImageManager._instance.PicRealPos_X.Clone();
        result.textures = ImageManager._instance.subTexture == null ? new Texture2D[0] : (Texture2D[])ImageManager._instance.subTexture.Clone();
        result.imageDetail = string.Concat(ImageManager._instance.ImageDetail.Select(d => d == "Pictures" ? "Pictures," : "Character,"));
    }
}
