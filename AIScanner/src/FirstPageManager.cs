/*
 * Drives a Windows desktop Unity app's start screen and the loading of picked images and PDFs into
 * a thumbnail list for recognition. Init looks up the UI under the object tagged "UI", wires the
 * menu, activation-code and feedback controls, and shows either the code page or the open page
 * depending on a saved flag. Files arrive from the native open dialog or from drag and drop, are
 * queued in selectFilePath, and LateUpdate loads them one at a time, adding one thumbnail per
 * image or PDF page. Each new thumbnail's name is queued in ToIdentifyItem, and LateUpdate hands
 * those names out no more often than once a second while CanIdentifyNext allows. Up to five recent
 * paths go to PlayerPrefs when the object is destroyed and are shown as history items on the next
 * Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Runtime.InteropServices;
using B83.Win32;
using B83.Image.BMP;
using O2S.Components.PDFRender4NET;
using System.Text.RegularExpressions;
using System;
using System.Text;
using UnityEngine.Networking;
using Paroxe.PdfRenderer;

//Only work on Standlone
public class FirstPageManager : MonoBehaviour
{
    //单例
    public static FirstPageManager _instance;

    //拖拽
    private UnityDragAndDropHook hook;

    //OpenFileAndSave
    OpenFileName Openofn;

    //Page
    private GameObject lastPage;
    /// <summary>
    /// The menu button drawn as selected; ChangeButtonColor swaps its look, and the feedback button
    /// clears it to null.
    /// </summary>
    private Button lastButton;
    /// <summary>
    /// One ColorBlock shared by every menu button; only normalColor changes between assignments, so
    /// the other states stay identical.
    /// </summary>
    private ColorBlock block;
    private Color normalColor;
    /// <summary>
    /// Paths waiting to load; LateUpdate takes one only when neither an image load nor a PDF page
    /// loop is still running.
    /// </summary>
    public Queue<string> selectFilePath = new Queue<string>();

    //HistoryFile
    private int LastHistoryCount;
    public GameObject fileHistoryPrefab_Blue;
    public GameObject fileHistoryPrefab_Yellow;
    private Transform historyFiles;
    /// <summary>
    /// Most recent paths are kept at the end of the list and capped at five by AddHistoryList.
    /// </summary>
    public List<string> savefilePathForHistory = new List<string>();//用于记录历史文件，只有当点击了启动才会将当前的历史记录进行保存，弹窗关闭也会进行保存

    //LoginPage
    private bool userIsLogin = false;

    //UIRoot
    private GameObject UIRoot;
    public GameObject FirstPage;//首页

    private GameObject loginPage;//登录页面
    private GameObject loginPageTest;//登录页面测试
    private InputField codeInput;//激活码
    private Button codeSureBtn;//激活码确定
    private GameObject wrongText;//激活码错误提示

    private GameObject openPage;//开始页面

    private Button fileIconBtn;//选择文件

    public GameObject helpPage;//帮助页面

    private GameObject feedBackPage;//反馈页面
    private InputField feedBackInput;//反馈
    private InputField feedBackInputEmail;//反馈邮箱输入
    private Text feedBackStrCount;//反馈300个字符
    private Button feedBackProtocolBtn;//保密协议按钮
    private GameObject feedBackProtocolPanel;//保密协议面板
    private Button feedBackProtocolSureBtn;//保密协议关闭按钮
    private Button feedbackSubmitBtn;//提交按钮
    public GameObject successToast;

    //菜单按钮
    public Button logo;//LOGO
    public Button openBtn;//选择图片或PDF
    public Button HelpBtn;//帮助
    public Button ExitBtn;//退出
    public Button FeedBackBtn;//意见反馈

    //SecondPage
    public GameObject MainPage;
    //列表(缩略图)
    public RectTransform content;
    /// <summary>
    /// Running counter that gives each thumbnail a unique "Item_N" name; LateUpdate parses N back
    /// out of that name.
    /// </summary>
    public int count = 0;
    public GameObject imageItemPrefab;
    public float imageItemHeight;

    //输出图片
    private WWW www;

    //获取队列中文件，等待识别
    public Queue<string> ToIdentifyItem = new Queue<string>();
    /// <summary>
    /// Not read or written anywhere in this class.
    /// </summary>
    private int ToIdentifyIndex = 0;
    /// <summary>
    /// Seconds gathered since the last identification step; LateUpdate resets it to zero each time
    /// it hands out an item.
    /// </summary>
    private float timer = 0;
    /// <summary>
    /// Set when files are chosen; the first thumbnail loaded afterwards clears it and becomes the
    /// selected large image.
    /// </summary>
    public bool GetFile = false;
    public bool later = false;
    private bool first = true;
    /// <summary>
    /// Cleared when an item is handed out for recognition and set again here only when that item
    /// was already recognised.
    /// </summary>
    public bool CanIdentifyNext = true;

    //PDF
    private string PDFFileName;
    /// <summary>
    /// Non-null while PDFToImage is still adding pages; LateUpdate waits on it before loading the
    /// next queued file.
    /// </summary>
    private PDFDocument document;
    /// <summary>
    /// Page count, held as a float and compared with the int pdfIndex.
    /// </summary>
    private float pdfPageCount;
    private int pdfIndex = 0;
    /// <summary>
    /// Pixel size of page 0 at the resolution used in LoadPDFOK, reused for every page of that PDF.
    /// </summary>
    private int pdfWidth;
    private int pdfHeight;

    


    /// <summary>
    /// Native Windows file dialog; the OpenFileName structure carries the filter, buffers and flags
    /// in and the chosen path(s) back out.
    /// </summary>
    [DllImport("Comdlg32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    extern static bool GetOpenFileName([In, Out] OpenFileName ofn);
    [DllImport("Comdlg32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool GetSaveFileName([In, Out] OpenFileName ofn);
    [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int MessageBox(IntPtr handle, string message, string title, int type);

    #region UnityBuild

    /// <summary>
    /// The hook is installed whenever the component is enabled and removed in OnDisable, so drops
    /// are handled only while it is active.
    /// </summary>
    private void OnEnable()
    {
        // A new hook object is created on every enable, and OnFiles is subscribed to that new
        // instance.
        hook = new UnityDragAndDropHook();
        hook.InstallHook();
        hook.OnDroppedFiles += OnFiles;
    }

    #endregion
    

    private void Awake()
    {
        _instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // The folder is made if absent and any earlier Log.txt is deleted. Init must run before
        // GetDataForHistory, which builds its items under historyFiles.
        Directory.CreateDirectory("C://AIScanner");
        FileInfo file = new FileInfo("C://AIScanner/Log.txt");
        if (file.Exists)
        {
            file.Delete();
        }
        OpenOfnInit();
        Init();
        GetDataForHistory();
    }

    #region Init

    /// <summary>
    /// Rebuilds the dialog structure from scratch; OnClickFileIconButton calls it again after each
    /// pick so the next dialog starts with empty buffers.
    /// </summary>
    private void OpenOfnInit()
    {
        Openofn = new OpenFileName();
        Openofn.structSize = Marshal.SizeOf(Openofn);

        // The filter is pairs of a display text and a pattern, each ended by a null character, as
        // the Win32 dialog expects.
        Openofn.filter = "图片文件或PDF文件(*.jpg;*.png;*.bmp;*.jpeg;*.pdf)\0*.jpg;*.png;*.bmp;*.jpeg;*.pdf\0";

        // A 1024-character buffer receives the selection; maxFile tells the dialog its size.
        Openofn.file = new string(new char[1024]);
        Openofn.maxFile = Openofn.file.Length;

        Openofn.fileTitle = new string(new char[64]);
        Openofn.maxFileTitle = Openofn.fileTitle.Length;

        // The dialog opens in the root of drive C.
        Openofn.initialDir = "C:\\";

        Openofn.title = "选择图片或PDF文件";

        Openofn.defExt = "PDF";

        Openofn.flags = 0x00080000 | 0x00001000 | 0x00000800 | 0x00000200 | 0x00000008;//OFN_EXPLORER|OFN_FILEMUSTEXIST|OFN_PATHMUSTEXIST| OFN_ALLOWMULTISELECT|OFN_NOCHANGEDIR
    }

    /// <summary>
    /// Handlers are added before some of the fields they use (feedBackStrCount, successToast) are
    /// looked up; this works because the lambdas read the fields when a user acts, after Init has
    /// finished.
    /// </summary>
    private void Init()
    {
        block = new ColorBlock();
        block.highlightedColor = new Color(0.9607f, 0.9607f, 0.9607f, 0.1019f);
        block.pressedColor = new Color(0.7843f, 0.7843f, 0.7843f, 0.1019f);
        block.disabledColor = new Color(1f, 1f, 1f, 0f);
        block.colorMultiplier = 1f;
        block.fadeDuration = 0.1f;

        // The whole UI is found through the "UI" tag, so the Find paths below must match that
        // hierarchy exactly.
        UIRoot = GameObject.FindGameObjectWithTag("UI");
        normalColor = new Color(1f, 1f, 1f, 0f);

        #region FirstPage

        FirstPage = UIRoot.transform.Find("Panel/FirstPage").gameObject;

        #region FirstPage_Main

        openBtn = FirstPage.transform.Find("leftbg/OpenBtn").GetComponent<Button>();
        lastButton = openBtn;
        // The open button starts out highlighted: its normal colour is set to its own pressed
        // colour.
        block.normalColor = lastButton.colors.pressedColor;
        lastButton.colors = block;

        // Page switching rule used by every menu button: hide the page in lastPage, then show and
        // remember the new page.
        openBtn.onClick.AddListener(() =>
        {
            if (lastPage != null)
            {
                lastPage.SetActive(false);
            }
            lastPage = openPage;
            lastPage.SetActive(true);
            ChangeButtonColor(openBtn);
        });

        // The logo button starts hidden; when shown and clicked it switches straight to the second
        // page.
        logo = FirstPage.transform.Find("leftbg/logo/Button").GetComponent<Button>();
        logo.gameObject.SetActive(false);
        logo.onClick.AddListener(() =>
        {
            FirstPage.SetActive(false);
            MainPage.SetActive(true);
        });

        HelpBtn = FirstPage.transform.Find("leftbg/HelpBtn").GetComponent<Button>();
        HelpBtn.onClick.AddListener(() =>
        {
            HelpBtnDown();
            ChangeButtonColor(HelpBtn);
        });

        ExitBtn = FirstPage.transform.Find("leftbg/ExitBtn").GetComponent<Button>();
        ExitBtn.onClick.AddListener(() =>
        {
            LayoutManager._instance.Close();
        });

        FeedBackBtn = FirstPage.transform.Find("leftbg/FeedBack").GetComponent<Button>();
        FeedBackBtn.onClick.AddListener(() =>
        {
            FeedbackBtnDown();
            // Feedback is shown with no menu button highlighted, so the current one is reset to
            // the transparent normal colour.
            block.normalColor = normalColor;
            if (lastButton)
            {
                lastButton.colors = block;
                lastButton = null;
            }
        });
        #endregion

        #region FirstPage_Offset
        // A value of 0 means no valid activation code has been entered yet; Login stores 1 on
        // success.
        int hasLogin = PlayerPrefs.GetInt("hasLogin", 0);
        loginPage = FirstPage.transform.Find("rightbg/login").gameObject;
        loginPageTest = FirstPage.transform.Find("rightbg/loginTest").gameObject;
        openPage = FirstPage.transform.Find("rightbg/open").gameObject;
        openPage.SetActive(false);
        //第一次登陆，核实激活码
        if (hasLogin == 0)
        {
            // On first run the code-entry page is shown and remembered in lastPage, so a later
            // menu click or Login hides it.
            loginPage.SetActive(false);
            loginPageTest.SetActive(true);
            lastPage = loginPageTest;
        }
        else
        {
            loginPageTest.SetActive(false);
            lastPage = openPage;
            lastPage.SetActive(true);
        }

        codeInput = loginPageTest.transform.Find("Image/InputField").GetComponent<InputField>();
        //激活码规则移入字符串转换为大写
        codeInput.onValueChanged.AddListener((string a) =>
        {
            // Every edit turns the text into upper case before Login compares it.
            codeInput.text = codeInput.text.ToUpper();
        });
        //激活码输入完后触发登录
        codeInput.onEndEdit.AddListener((string a) =>
        {
            // Both finishing the edit and pressing the confirm button call Login.
            Login();
        });
        //激活码点击确认触发登录
        codeSureBtn = loginPageTest.transform.Find("Image/GetCode").GetComponent<Button>();
        codeSureBtn.onClick.AddListener(() =>
        {
            Login();
        });
        //激活码错误文字提示关闭
        wrongText = loginPageTest.transform.Find("Image/wrong").gameObject;
        wrongText.SetActive(false);

        //OPENPAGE
        fileIconBtn = openPage.transform.Find("Top/Image/bag").GetComponent<Button>();
        fileIconBtn.onClick.AddListener(OnClickFileIconButton);

        helpPage = FirstPage.transform.Find("rightbg/help").gameObject;
        helpPage.SetActive(false);

        feedBackPage = FirstPage.transform.Find("rightbg/feedback").gameObject;
        feedBackPage.SetActive(false);

        #region Feedback

        feedBackInput = feedBackPage.transform.Find("InputAdvice").GetComponent<InputField>();
        feedBackInput.onValueChanged.AddListener((string a) =>
        {
            // Shows the current length over 200 as the user types.
            feedBackStrCount.text = feedBackInput.text.Length + "/200";
        });

        feedBackInputEmail = feedBackPage.transform.Find("EmailAddress").GetComponent<InputField>();

        // The counter Text sits as a child of the advice input.
        feedBackStrCount = feedBackInput.transform.Find("count").GetComponent<Text>();

        //意见反馈_保密协议确定按钮
        feedBackProtocolBtn = feedBackPage.transform.Find("ProtocolBtn").GetComponent<Button>();
        feedBackProtocolBtn.onClick.AddListener(() =>
        {
            feedBackProtocolPanel.SetActive(true);
        });

        //意见反馈_保密协议
        feedBackProtocolPanel = feedBackPage.transform.Find("ProtocolPanel").gameObject;
        feedBackProtocolPanel.SetActive(false);
        feedBackProtocolSureBtn = feedBackProtocolPanel.transform.Find("sure").GetComponent<Button>();
        feedBackProtocolSureBtn.onClick.AddListener(() =>
        {
            feedBackProtocolPanel.SetActive(false);
        });

        //意见反馈_提交按钮
        feedbackSubmitBtn = feedBackPage.transform.Find("Submit").GetComponent<Button>();
        feedbackSubmitBtn.onClick.AddListener(() =>
        {
            // Checks in order: advice text present, then email present and matching the pattern;
            // each failure reuses successToast with its own message.
            if (feedBackInput.text != string.Empty)
            {
                string pattern = "^[A-Za-z\\d]+([-_.][A-Za-z\\d]+)*@([A-Za-z\\d]+[-.])+[A-Za-z\\d]{2,4}$";
                if ((feedBackInputEmail.text != string.Empty)&&Regex.IsMatch(feedBackInputEmail.text, pattern))
                {
                    // Sender, password and recipient come from CommonData; the user's email goes
                    // only into the body.
                    string from_e = CommonData.from_email;
                    string password = CommonData.password;
                    string to_e = CommonData.to_email;
                    string sub = "录题反馈";
                    string body = feedBackInput.text + "\n来自" + feedBackInputEmail.text;
                    // If the mail can't be sent, the toast says so and both fields keep their text.
                    if (SendEmail.SendMail(from_e, password, to_e, sub, body))
                    {
                        // On success both inputs are cleared before the toast appears.
                        feedBackInput.text = string.Empty;
                        feedBackInputEmail.text = string.Empty;
                        successToast.transform.Find("Text").GetComponent<Text>().text = "您的反馈已经发送成功！";
                        StartCoroutine(ShowCodeToast(successToast));
                    }
                    else
                    {
                        successToast.transform.Find("Text").GetComponent<Text>().text = "反馈发送失败！";
                        StartCoroutine(ShowCodeToast(successToast));
                    }
                }
                else
                {
                    successToast.transform.Find("Text").GetComponent<Text>().text = "邮箱格式不正确！";
                    StartCoroutine(ShowCodeToast(successToast));
                }
            }
            else
            {
                successToast.transform.Find("Text").GetComponent<Text>().text = "请输入反馈内容！";
                StartCoroutine(ShowCodeToast(successToast));
            }
        });

        // The toast is found after the submit handler was added; the handler reads the field when
        // clicked.
        successToast = FirstPage.transform.Find("rightbg/SuccessToast").gameObject;
        successToast.SetActive(false);
        #endregion

        // History items from GetDataForHistory are created under this transform.
        historyFiles = openPage.transform.Find("Bottom");

        #endregion

        #endregion

        // The second page starts hidden and is shown when files are chosen or dropped.
        MainPage = UIRoot.transform.Find("Panel/SecondPage").gameObject;
        MainPage.SetActive(false);

        content = MainPage.transform.Find("LeftPanel/Scroll View/Viewport/Content").GetComponent<RectTransform>();
        // Content height starts at zero and grows by one cell height for each thumbnail added.
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
        //计算adjust image panel height to stop  spike ​when add new item
        imageItemHeight = content.GetComponent<GridLayoutGroup>().cellSize.y;
    }

    #endregion

    #region Login

    /// <summary>
    /// Compares the mapped input with every entry of CommonData.RegistationCodes. A match saves the
    /// flag and swaps to the open page; reaching the last entry without a match clears the input
    /// and flashes the error text for 1.5 seconds. If the code list is empty, nothing happens.
    /// </summary>
    public void Login()
    {
        // ParseInputText changes the typed text before the comparison, so the stored codes are
        // compared with the mapped form, not the typed one.
        string input = ParseInputText(codeInput.text);//转换字符串：Z->B,2->1
        Debug.Log(input);
        for (int i = 0; i < CommonData.RegistationCodes.Length; i++)
        {
            if (input == CommonData.RegistationCodes[i])
            {
                Debug.Log("登陆成功");
                PlayerPrefs.SetInt("hasLogin", 1);
                lastPage.SetActive(false);
                lastPage = openPage;
                lastPage.SetActive(true);
                break;
            }
            else if (i == CommonData.RegistationCodes.Length - 1)
            {
                Debug.Log("登录失败");
                codeInput.text = string.Empty;
                StartCoroutine(ShowCodeToast(wrongText));
            }
        }
    }

    /// <summary>
    /// Resets the previous button's normal colour to transparent, then gives the new one its own
    /// pressed colour as normal, so exactly one menu button looks selected.
    /// </summary>
    public void ChangeButtonColor(Button btn)
    {
        if (lastButton != null)
        {
            block.normalColor = normalColor;
            lastButton.colors = block;
        }
        lastButton = btn;
        block.normalColor = lastButton.colors.pressedColor;
        lastButton.colors = block;
    }

    /// <summary>
    /// Shows the object, waits 1.5 seconds, then hides it; used for both the wrong-code text and
    /// the feedback toast.
    /// </summary>
    public IEnumerator ShowCodeToast(GameObject obj)
    {
        obj.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        obj.SetActive(false);
    }

    /// <summary>
    /// Replaces every Z with B and every 2 with 1, e.g. "AZ2" becomes "AB1". Text with neither
    /// character returns an empty string.
    /// </summary>
    public string ParseInputText(string str)
    {
        if (str.Contains("Z")||str.Contains("2"))
        {
            string parseStr = str.Replace("Z", "B");
            parseStr = parseStr.Replace("2", "1");
            return parseStr;
        }
        return string.Empty;
    }

    #endregion

    #region SelectFile
    /// <summary>
    /// Drop handler from the hook. Files are taken only while the open page is visible and the drop
    /// point lies strictly inside the fixed x and y ranges checked below; any other drop is
    /// ignored.
    /// </summary>
    private void OnFiles(List<string> aFiles, POINT aPos)
    {
        if ((FirstPage.activeInHierarchy) && (openPage.activeInHierarchy) && (aPos.x < 900 && aPos.x > 550) && (aPos.y > 90 && aPos.y < 375))
        {
            // later and GetFile make the first loaded item the displayed large image and pick
            // which identification path LateUpdate takes for it.
            later = true;
            GetFile = true;
            // Dropped paths are queued without an extension check; LateUpdate later drops any that
            // are not an image or PDF.
            foreach (var path in aFiles)
            {
                selectFilePath.Enqueue(path);
                AddHistoryList(path);
            }
            FirstPage.SetActive(false);
            MainPage.SetActive(true);
        }
    }

    /// <summary>
    /// With multi-select in explorer style the buffer holds either one full path, or a folder
    /// followed by file names, all separated by null characters.
    /// </summary>
    public void OnClickFileIconButton()
    {
        if (FirstPageManager.GetOpenFileName(Openofn))
        {
            later = true;
            GetFile = true;

            // For one file the split gives ["C:\\d\\a.png"]; for two it gives ["C:\\d", "a.png",
            // "b.pdf"].
            string[] files = Openofn.file.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);//StringSplitOptions.RemoveEmptyEntries 去除空格和\0,直接拆分
            //files含有路径和文件名 只能遍历读路径，然后跟文件名做一个组合
            string type = files[0].Substring(Math.Max(0, files[0].Length - 4)).ToLower();//末尾四个字符
            // The last four characters tell the two forms apart: "a.png" ends in ".png" and is a
            // single full path, while a folder such as "C:\\d" is not a listed extension and its
            // names are joined to it.
            if (type == ".jpg" || type == "jpeg" || type == ".bmp" || type == ".png" || type == ".pdf")
            {
                selectFilePath.Enqueue(files[0]);
                AddHistoryList(files[0]);
            }
            else
            {
                for (int i = 1; i < files.Length; i++)
                {
                    // Each name is joined to the folder with a backslash, e.g. "C:\\d\\b.pdf".
                    selectFilePath.Enqueue(files[0] + "\\" + files[i]);
                    AddHistoryList(files[0] + "\\" + files[i]);
                }
            }
            // Reset so the next dialog starts with clean buffers.
            OpenOfnInit();

            //打开PDF和图片的时候需要将openPage关闭
            if (FirstPage.activeInHierarchy)
            {
                FirstPage.SetActive(false);
                MainPage.SetActive(true);
            }
        }
        else
        {
            // Cancel or dialog failure: nothing is queued and the page stays as it is.
            Debug.Log("取消选择");
            return;
        }
    }

    /// <summary>
    /// Same page swap as the open button, with the help page; the caller updates the button
    /// highlight.
    /// </summary>
    public void HelpBtnDown()
    {
        if (lastPage != null)
        {
            lastPage.SetActive(false);
        }
        lastPage = helpPage;
        lastPage.SetActive(true);
    }

    /// <summary>
    /// Same page swap with the feedback page; the caller clears the button highlight.
    /// </summary>
    public void FeedbackBtnDown()
    {
        if (lastPage != null)
        {
            lastPage.SetActive(false);
        }
        lastPage = feedBackPage;
        lastPage.SetActive(true);
    }
    #endregion

    

    /// <summary>
    /// Each frame does one of three things: start loading the next queued file, hand one thumbnail
    /// to recognition, or hide the progress slider when both queues are idle. Loading takes
    /// priority, so recognition runs only in frames where no new load can start.
    /// </summary>
    private void LateUpdate()
    {
        #region Load_PDF_Image

        // A queued file starts loading once the previous one has been added (www cleared, or its
        // load failed, and no PDF still adding pages); the pages already listed are recognised
        // in between.
        if ((www == null || www.error != null) && document == null && selectFilePath.Count > 0)
        {
            // The slider shows while files load or wait for recognition.
            if (ImageManager._instance.slider.activeInHierarchy == false)
            {
                Debug.Log("进度条出现=====");
                ImageManager._instance.slider.SetActive(true);
            }
            // The path is removed from the queue before the extension check, so unsupported files
            // are dropped without any message.
            string path = selectFilePath.Dequeue();
            string filename = "file:///" + path;
            string type = filename.ToLower();

            //刷新图片文件状态
            if (type.Substring(type.Length - 4) == ".jpg" || type.Substring(type.Length - 5) == ".jpeg" || type.Substring(type.Length - 4) == ".png" || type.Substring(type.Length - 4) == ".bmp")
            {
                // The WWW is stored in www before the load begins, which blocks further loads
                // until LoadImageOK clears it or its error is set.
                StartCoroutine(LoadManager._instance.LoadFile(www = new WWW(filename), filename, LoadImageOK));
            }
            else if (type.Substring(type.Length - 4) == ".pdf")
            {
                // PDFs load through the same loader; LoadPDFOK then sets document, which keeps
                // blocking loads until all pages are added.
                StartCoroutine(LoadManager._instance.LoadFile(www = new WWW(filename), filename, LoadPDFOK));
            }
        }

        #endregion

        #region Identify

        else if (ToIdentifyItem.Count > 0)
        {
            // Logged every frame that this branch runs, not only when an item is handed out.
            Debug.Log("开始识别");
            timer += Time.deltaTime;
            // At most one item per second, and only after CanIdentifyNext has been set again.
            if (timer > 1f && CanIdentifyNext)
            {
                timer = 0f;
                CanIdentifyNext = false;
                string itemIndex = ToIdentifyItem.Dequeue();

                // Item names are "Item_" plus a number, so skipping five characters gives the
                // number: "Item_12" gives 12.
                int index = int.Parse(itemIndex.Substring(5));
                // Items already in OCRIdentifyDic are skipped, and the gate is reopened right
                // away.
                if (ImageManager._instance.OCRIdentifyDic.ContainsKey(index))
                {
                    CanIdentifyNext = true;
                    return;
                }

                // The thumbnail is found by its name under content, as set in LoadImageOK or
                // PDFToImage.
                Transform item = content.transform.Find(itemIndex + "/Toggle");
                // Not used afterwards in this method.
                Sprite sprite = item.transform.Find("Image").GetComponent<Image>().sprite;
                // The very first item of the session is opened with argument true; the first one
                // after a later pick or drop uses false; every other item just switches its toggle
                // on.
                if (first)
                {
                    first = false;
                    later = false;
                    item.GetComponent<ClickImageDown>().OnClickImageDown(true);
                }
                else if (later)
                {
                    later = false;
                    item.GetComponent<ClickImageDown>().OnClickImageDown(false);
                }
                else
                {
                    item.GetComponent<Toggle>().isOn = true;
                }
            }
        }
        #endregion
        else
        {
            // The slider is hidden only when nothing is loading or queued and no recognition step
            // is in progress.
            if(ImageManager._instance.slider.activeInHierarchy&&CanIdentifyNext)
            {
                Debug.Log("进度条关闭=====");
                ImageManager._instance.slider.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Callback for a loaded image: grows the list, adds a thumbnail with the texture and file
    /// name, queues it for recognition, and if it is the first item of a pick also shows it as the
    /// large image. Clearing www at the end lets LateUpdate start the next file.
    /// </summary>
    private void LoadImageOK(byte[] bytes, Texture2D texture, string filename)
    {
        // Content is grown by one cell height before the item is added, so the list does not jump
        // when the layout group places it.
        float _startHeight = content.rect.y;//调整面板高度，防止新加item时出现“尖刺”
        content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, Mathf.Abs(_startHeight) + imageItemHeight);

        GameObject item = GameObject.Instantiate(imageItemPrefab, content);
        // The name uses count, then count goes up, so names are unique for the session.
        item.gameObject.name = "Item_" + count++;
        item.transform.Find("Toggle").GetComponent<Toggle>().group = content.GetComponent<ToggleGroup>();
        Sprite toggleSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        item.transform.Find("Toggle/Image").GetComponent<Image>().sprite = toggleSprite;
        item.transform.Find("Toggle/Label").GetComponent<Text>().text = filename;

        // Every loaded image is queued for recognition, the one shown as the large image included.
        ToIdentifyItem.Enqueue(item.gameObject.name);
        // Height over width: a 1000x2000 picture gives 2, a 2000x1000 one gives 0.5.
        float bl = (float)texture.height / texture.width;
        Debug.Log(bl);
        
        //调整item的宽高
        RectTransform rectTransform = item.transform.Find("Toggle/Image").GetComponent<RectTransform>();
        if (bl > 1)
        {
            // Tall images get a fixed height of 236 and width 236/bl up to 200: bl 2 gives
            // 118x236, bl 1.1 gives 214.5 clamped to 200.
            rectTransform.sizeDelta = new Vector2(Mathf.Clamp(236 / bl, 0, 200), 236);
        }else
        {
            // Square or wide images get width 168 and height 168·bl: bl 0.5 gives 168x84.
            rectTransform.sizeDelta = new Vector2(168, 168 * bl);
        }


        // Only the first image after a pick or drop becomes the large image; GetFile is cleared so
        // later ones just join the list.
        if (GetFile)
        {
            Debug.Log("识别--------------排版");
            GetFile = false;
            //显示大图
            //设置选中的item的索引，该索引用来存储每个大图设置的识别类型和「误识」状态
            //传大图
            ImageManager._instance.selectImageItemIndex = item.transform.name;
            // Set before the toggle is switched on, presumably so handlers on the toggle see this
            // item as the selected one.
            ImageManager._instance.selectImagePath = filename;

            item.transform.Find("Toggle").GetComponent<Toggle>().isOn = true;

            if (bl > 1)
            {
                // Same rule as the thumbnail at larger sizes: bl 2 gives small 601.5x1203 and
                // large 1558x3116.
                ImageManager._instance.smallImage.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Clamp((1203 / bl), 0, 857), 1203);
                ImageManager._instance.bigImage.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Clamp(3116 / bl, 0, 2200), 3116);
            }else
            {
                // Wide images: bl 0.5 gives small 857x428.5 and large 2197x1098.5.
                ImageManager._instance.smallImage.GetComponent<RectTransform>().sizeDelta = new Vector2(857, 857 * bl);
                ImageManager._instance.bigImage.GetComponent<RectTransform>().sizeDelta = new Vector2(2197, 2197 * bl);
            }
            ImageManager._instance.smallImage.sprite = toggleSprite;
            ImageManager._instance.bigImage.sprite = toggleSprite;
        }
        // The title shows the selected path and the current number of thumbnails.
        SecondPageManager._instance.selectFileName.text = ImageManager._instance.selectImagePath + "     一共 " + content.transform.childCount + " 页";
        // Clearing www lets LateUpdate start the next queued file.
        www = null;
    }

    #region LoadPDF

    /// <summary>
    /// Callback for a loaded PDF: builds the document used for page count and rendering, then
    /// measures page 0 with a second PDF library to get the pixel size for every page.
    /// </summary>
    public void LoadPDFOK(byte[] bytes, Texture2D texture, string filename)
    {
        // www is cleared at once, but document, set just below, keeps LateUpdate from loading
        // another file until the pages are done.
        www = null;
        PDFFileName = filename;

        document = new PDFDocument(bytes, string.Empty);
        pdfPageCount = document.GetPageCount();

        System.IO.Stream stream = new MemoryStream(bytes);
        O2S.Components.PDFRender4NET.PDFFile pdfFile = O2S.Components.PDFRender4NET.PDFFile.Open(stream);
        // Page 0 is rendered as a bitmap at the resolution argument 254 only to read its width and
        // height; the bitmap and stream are disposed right after.
        System.Drawing.Bitmap png = pdfFile.GetPageImage(0, 254);
        pdfWidth = png.Width;
        pdfHeight = png.Height;
        Debug.Log(png.Width + "," + png.Height);
        png.Dispose();
        stream.Dispose();

        // Pages are added by the coroutine over later frames. The next queued file waits until
        // document is cleared after the last page.
        StartCoroutine(PDFToImage());
    }

    /// <summary>
    /// Adds one thumbnail per page, waiting half a second between pages, starting at the shared
    /// pdfIndex. When the loop ends, document is cleared and pdfIndex reset to 0, which lets
    /// LateUpdate load the next file.
    /// </summary>
    public IEnumerator PDFToImage()
    {
        if (document != null)
        {
            // pdfIndex is a field, so a second run of this coroutine on the same document would
            // continue from the shared index.
            while (pdfIndex < pdfPageCount)
            {
                PDFPage page = document.GetPage(pdfIndex);
                PDFRenderer renderer = new PDFRenderer();

                // Every page is rendered at the size measured from page 0.
                Texture2D pdfTexture = renderer.RenderPageToTexture(page, pdfWidth, pdfHeight);

                // Content grows by one cell height before each page's item is added, as in
                // LoadImageOK.
                float _startHeight = content.rect.y;//调整面板高度，防止新加item时出现“尖刺”
                content.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, Mathf.Abs(_startHeight) + imageItemHeight);

                GameObject go = GameObject.Instantiate(imageItemPrefab, content);
                go.gameObject.name = "Item_" + count++;
                go.transform.Find("Toggle").GetComponent<Toggle>().group = content.GetComponent<ToggleGroup>();
                //绑定数据（图片/图片名）
                Sprite toggleSprite = Sprite.Create(pdfTexture, new Rect(0, 0, pdfTexture.width, pdfTexture.height), Vector2.zero);
                go.transform.Find("Toggle/Image").GetComponent<Image>().sprite = toggleSprite;
                // Labels read "<path>_<page>", with pages counted from 0.
                go.transform.Find("Toggle/Label").GetComponent<Text>().text = PDFFileName + "_" + pdfIndex;
                ToIdentifyItem.Enqueue(go.gameObject.name);
                // The slider is shown again in case LateUpdate hid it between pages.
                if(ImageManager._instance.slider.activeInHierarchy==false)
                {
                    Debug.Log("进度条出现=====");
                    ImageManager._instance.slider.SetActive(true);
                }

                // Only the first page of a new pick becomes the large image.
                if (GetFile)
                {
                    GetFile = false;
                    Debug.Log("识别--------------排版");
                    //show BigImage
                    //设置item的索引
                    ImageManager._instance.selectImageItemIndex = go.transform.name;
                    ImageManager._instance.selectImagePath = PDFFileName + "_" + pdfIndex;
                    //执行逻辑
                    go.transform.Find("Toggle").GetComponent<Toggle>().isOn = true;

                    //设置Image的宽高
                    ImageManager._instance.smallImage.GetComponent<RectTransform>().sizeDelta = new Vector2(857, 1203);
                    // PDF pages always use the fixed portrait sizes and are not scaled by their
                    // aspect ratio.
                    ImageManager._instance.bigImage.GetComponent<RectTransform>().sizeDelta = new Vector2(2197, 3116);
                    ImageManager._instance.smallImage.sprite = toggleSprite;
                    ImageManager._instance.bigImage.sprite = toggleSprite;
                }

                // Refreshed after each page so the page total rises as pages arrive.
                SecondPageManager._instance.selectFileName.text = ImageManager._instance.selectImagePath + "     一共 " + content.transform.childCount + " 页";

                pdfIndex++;

                // The half-second pause spreads rendering over frames; LateUpdate may hand pages
                // to recognition in between.
                yield return new WaitForSeconds(0.5f);
            }
            // Normally true once the loop ends; resetting here lets the next file load.
            if (pdfIndex >= document.GetPageCount())
            {
                document = null;
                pdfIndex = 0;
            }
        }
    }
    #endregion

    #region HistoryFile

    /// <summary>
    /// Keeps a most-recent-last list of at most five paths. A new path drops the oldest when full:
    /// [a,b,c,d,e] plus f gives [b,c,d,e,f]. A repeated path moves to the end: [a,b,c] plus a gives
    /// [b,c,a].
    /// </summary>
    public void AddHistoryList(string path)
    {
        if (!savefilePathForHistory.Contains(path))
        {
            if (savefilePathForHistory.Count >= 5)
            {
                savefilePathForHistory.RemoveAt(0);
                savefilePathForHistory.Add(path);
            }
            else
            {
                savefilePathForHistory.Add(path);
            }
        }
        else
        {
            savefilePathForHistory.Remove(path);
            savefilePathForHistory.Add(path);
        }
    }

    /// <summary>
    /// Reads the count and paths stored by OnDestroy into the list, then builds one history item
    /// per path under historyFiles. The loop runs from the last index down, so the newest path is
    /// created first.
    /// </summary>
    private void GetDataForHistory()
    {
        // With no saved history the count is 0 and nothing is created.
        LastHistoryCount = PlayerPrefs.GetInt("fileHistoryCount", 0);
        Debug.Log(LastHistoryCount);
        for (int i = 0; i < LastHistoryCount; i++)
        {
            string path = PlayerPrefs.GetString("file" + i);
            savefilePathForHistory.Add(path);
        }
        //Show History_File
        for (int i = LastHistoryCount - 1; i >=0; i--)
        {
            string path = PlayerPrefs.GetString("file" + i);
            // Extension after the last dot, upper-cased: "C:\\d\\a.Png" gives "PNG". A path with
            // no dot yields the whole path.
            string type = path.Substring(path.LastIndexOf(".")+1).ToUpper();
            // File name after the last slash or backslash: "C:\\d\\a.png" gives "a.png".
            string filename = path.Substring(path.LastIndexOfAny(new[] { '\\', '/' })+1);
            //要创建一个物体,根据文件类型
            GameObject item;
            // Blue and yellow prefabs alternate by the saved index, so colours follow position in
            // the saved list.
            if (i % 2 == 0) {
                item = GameObject.Instantiate(fileHistoryPrefab_Blue, historyFiles);
            }else
            {
                item = GameObject.Instantiate(fileHistoryPrefab_Yellow, historyFiles);
            }
            item.name = "file" + i;
            item.transform.Find("path").GetComponent<Text>().text = filename;
            // The click handler receives the full path, while the label shows only the file name.
            item.GetComponent<OnClickHistoryItem>().path = path;
            // Only the five listed types get an icon from Resources; any other type keeps the
            // prefab's icon.
            switch (type)
            {
                case "JPG":
                    item.transform.Find("select/bg/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("jpg");
                    break;
                case "JPEG":
                    item.transform.Find("select/bg/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("jpeg");
                    break;
                case "BMP":
                    item.transform.Find("select/bg/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("bmp");
                    break;
                case "PNG":
                    item.transform.Find("select/bg/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("png");
                    break;
                case "PDF":
                    item.transform.Find("select/bg/icon").GetComponent<Image>().sprite = Resources.Load<Sprite>("pdf");
                    break;
            }
        }
    }
    #endregion

    private void OnDisable()
    {
        // Removes the hook installed in OnEnable so drops are no longer handled.
        hook.UninstallHook();
    }

    /// <summary>
    /// Saves history only on destroy, as "fileHistoryCount" plus keys "file0", "file1" and so on.
    /// Keys beyond a smaller new count stay stored, but GetDataForHistory reads only up to the
    /// count.
    /// </summary>
    private void OnDestroy()
    {
        Debug.Log("Destroy");
        //历史记录保存
        PlayerPrefs.SetInt("fileHistoryCount", savefilePathForHistory.Count);
        // Index 0 holds the oldest path and the last index the newest, the order AddHistoryList
        // keeps.
        for (int i = 0; i < savefilePathForHistory.Count; i++)
        {
            PlayerPrefs.SetString("file" + i, savefilePathForHistory[i]);
        }
    }
}
