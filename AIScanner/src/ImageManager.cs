/*
 * A singleton holding the editor's shared state: UI references found at start-up, the
 * per-sub-picture arrays that ImageEdit writes and trims, and the undo stacks fed by the text
 * field. Once recognition is finished, each text change pushes onto RevokeStack, clears
 * ReStoreStack and rebuilds ImageDetail. ImageDetail holds the text's lines interleaved with a
 * "Pictures" marker for each sub-picture. The removal helpers replace an array with a copy that
 * lacks one slot, and they must get the same index to keep PicRealIndex, PicRealPos_X and
 * subTexture parallel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 处理TotalSheet和BigSheet的图片识别和谐编辑
/// </summary>
public class ImageManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; if there is more than one ImageManager, the last one to wake is used.
    /// </summary>
    public static ImageManager _instance;

    public GameObject UIRoot;
    //在TotalSheet中的图片
    public Image smallImage;
    public RectTransform smallImage_Content;
    //在BigSheet中的图片
    public Image bigImage;
    public InputField TextField;
    //ToastMask
    public GameObject MaskToast;
    //加载进度条
    public Image loadIcon;
    public Sprite[] loadSprites;
    public GameObject slider;

    public GameObject fileImage;

    //存放每个识别图片的具体坐标
    public int[,] picLoc;

    public string SelectText;
    //保存每个图片的准确的高度。
    public int[] PicRealIndex;
    /// <summary>
    /// X position of each sub-picture, indexed like PicRealIndex and written by ImageEdit while
    /// dragging.
    /// </summary>
    public int[] PicRealPos_X;
    //保存每个子图片的资源
    public System.Collections.Generic.Queue<GameObject> fileImages = new System.Collections.Generic.Queue<GameObject>();
    public Texture2D[] subTexture;
    //BigSheet最终的图片内容
    public Dictionary<int, Result> OCRIdentifyDic = new Dictionary<int, Result>();
    public Dictionary<int, byte[]> imageDicByte = new Dictionary<int, byte[]>();
    public int SelectPicNum = -1;
    /// <summary>
    /// Shrunk at the same index as the arrays above when a sub-picture is deleted.
    /// </summary>
    public List<byte[]> SubPic = new List<byte[]>();
    //识别图片变成对应的文本
    public List<string> ImageDetail = new List<string>();
    public string selectImageItemIndex = string.Empty;
    public string selectImagePath = string.Empty;
    public int subPicCount = 0;
    //管理撤销栈
    public Stack<string> RevokeStack = new Stack<string>();
    public Stack<string> ReStoreStack = new Stack<string>();
    //标记是否上报操作
    public bool ReportOperation = true;
    public bool first = true;
    public bool ImageToTextFinish;
    public bool isPDF;
    public bool ListCanHide = true;
    public bool ToRotate = false;
    public bool ToScale = false;
    //加载资源闪动的路程
    private int count = 0;
    //加载图片的计数器
    private float timer;


    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Finds UI objects by fixed hierarchy paths under the object tagged "UI". If any path stops
    /// matching, Find returns null and the chained GetComponent throws.
    /// </summary>
    private void Init()
    {
        UIRoot = GameObject.FindGameObjectWithTag("UI");

        smallImage = UIRoot.transform.Find("Panel/SecondPage/SmallPanel/Scroll View/Viewport/Content/Image").GetComponent<Image>();
        smallImage_Content = smallImage.transform.parent.GetComponent<RectTransform>();
        bigImage = UIRoot.transform.Find("Panel/SecondPage/BigPanel/Scroll View/Viewport/Content/Image").GetComponent<Image>();

        TextField = UIRoot.transform.Find("Panel/SecondPage/RightPanel/Scroll View/Viewport/Content/InputField").GetComponent<InputField>();
        // Cleared before the listener is added, so this reset is not recorded as an edit.
        TextField.text = string.Empty;
        ReportOperation = true;

        //输入框值改变事件
        TextField.onValueChanged.AddListener((string msgValue) =>
        {
            // Nothing is recorded until ImageToTextFinish is set. A false ReportOperation skips
            // exactly one change and then turns reporting back on, so a text update made in code
            // can bypass the undo stacks.
            if (ImageToTextFinish)
            {
                if (ReportOperation)
                {
                    Debug.Log("改变");
                    if (ReportOperation)
                    {
                        // A new edit empties the redo stack and disables both restore buttons.
                        // SecondPageManager.lastStr, when not empty, is pushed and then cleared
                        // before the current text is pushed.
                        ReStoreStack.Clear();
                        SecondPageManager._instance.RestoreBtn.interactable = false;
                        SecondPageManager._instance.editList_RestoreBtn.interactable = false;
                        if (SecondPageManager._instance.lastStr != string.Empty)
                        {
                            RevokeStack.Push(SecondPageManager._instance.lastStr);
                            SecondPageManager._instance.lastStr = string.Empty;
                        }
                        RevokeStack.Push(TextField.text);
                        if (RevokeStack.Count > 0)
                        {
                            SecondPageManager._instance.editList_RevokeBtn.interactable = true;
                            SecondPageManager._instance.RevokeBtn.interactable = true;
                        }
                    }
                    UpdateDetail();
                }
                else
                {
                    ReportOperation = true;
                }
            }

        });

        MaskToast = UIRoot.transform.Find("Panel/ToastMask").gameObject;
        MaskToast.SetActive(false);

        slider = UIRoot.transform.Find("Panel/SecondPage/Slider").gameObject;
        slider.SetActive(false);

        loadIcon = slider.transform.Find("Image/loadIcon").GetComponent<Image>();
        fileImage = new GameObject();
        fileImage.AddComponent<RectTransform>();
        fileImage.AddComponent<Image>();
        fileImage.SetActive(false); 
    }

    private void Update()
    {
        //进度条闪动效果
        if (slider.activeInHierarchy)
        {
            timer += Time.deltaTime;
            // Shows the next sprite every 0.05 s. After the last sprite, one tick only resets
            // count: with 4 sprites the icon shows 0, 1, 2, 3, holds one tick, then restarts at 0.
            if (timer > 0.05)
            {
                timer = 0;
                if (count < loadSprites.Length)
                {
                    loadIcon.sprite = loadSprites[count];
                    count++;
                }
                else
                {
                    count = 0;
                }
            }
        }
    }

   
    //将图片显示成对应的文本并插入到文本框中
    public void UpdateDetail()
    {
        ImageDetail.Clear();
        char[] charSeparator = new char[] { '\n' };
        // With an empty field no lines are added, so the list ends up holding only markers.
        if (TextField.text != string.Empty)
        {
            string[] result = TextField.text.Split(charSeparator, StringSplitOptions.None);

            for (int i = 0; i < result.Length; i++)
            {
                ImageDetail.Add(result[i]);
            }
        }
        // Markers are inserted from the last slot to the first. For lines a,b,c and PicRealIndex
        // {1,2}, slot 1 inserts at 2 → a,b,Pictures,c, then slot 0 inserts at 1 →
        // a,Pictures,b,Pictures,c. An index at or past the list length appends the marker instead.
        for (int i = PicRealIndex.Length - 1; i >= 0; i--)
        {
            if (PicRealIndex[i] < ImageDetail.Count)
            {
                ImageDetail.Insert(PicRealIndex[i], "Pictures");
            }
            else
            {
                ImageDetail.Add("Pictures");
            }
        }
    }

    //删除Pic对应的realIndex数据
    public void UpdatePicRealIndexData(int[] PicRealIndex, int deleteIndex)
    {
        // Copies every element except deleteIndex, in order, into a new array one shorter and
        // assigns it to the field, which the parameter shadows. For example, {2,5,7} with
        // deleteIndex 1 becomes {2,7}; deleteIndex must lie inside the array.
        List<int> temp = new List<int>();
        for (int i = 0; i < PicRealIndex.Length; i++)
        {
            if (i != deleteIndex)
            {
                temp.Add(PicRealIndex[i]);
            }
        }
        Debug.Log(temp.Count);
        this.PicRealIndex = new int[PicRealIndex.Length - 1];
        for (int i = 0; i < temp.Count; i++)
        {
            this.PicRealIndex[i] = temp[i];
        }
    }
    //删除图片位置关系
    public void UpdatePicRealPos_XData(int[] PicRealPos_x, int deleteIndex)
    {
        // Same removal as UpdatePicRealIndexData, applied to the x positions.
        List<int> temp = new List<int>();
        for (int i = 0; i < PicRealPos_x.Length; i++)
        {
            if (i != deleteIndex)
            {
                temp.Add(PicRealPos_x[i]);
            }
        }
        PicRealPos_X = new int[PicRealPos_x.Length - 1];
        for (int i = 0; i < temp.Count; i++)
        {
            PicRealPos_X[i] = temp[i];
        }
    }

    //删除Pic对应的texture数据
    public void UpdatePicTexture(Texture2D[] PicTexture, int deleteIndex)
    {
        // Same removal for the textures, replacing the subTexture array.
        List<Texture2D> temp = new List<Texture2D>();
        for (int i = 0; i < PicTexture.Length; i++)
        {
            if (i != deleteIndex)
            {
                temp.Add(PicTexture[i]);
            }
        }
        subTexture = new Texture2D[PicTexture.Length - 1];
        for (int i = 0; i < temp.Count; i++)
        {
            subTexture[i] = temp[i];
        }
    }

}
