/*
 * Keeps the application's own desktop window borderless, sized and centred, and wires the top-bar
 * buttons to Win32 calls through user32. Awake shows the 640x360 start page centred on the primary
 * screen. After 1.5 seconds, Update swaps it for the first page at 1280x720. The maximize button
 * toggles between that normal size and a 16:9 area fitted to the monitor. The close button opens a
 * confirmation toast before quitting. The window handle captured in Awake, the `UIRoot` lookup and
 * the static `isMax` flag are shared by these steps, so Awake must run before Init and the toggle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class LayoutManager : MonoBehaviour
{    
    /// <summary>
    /// Set in Awake so other scripts can reach the single instance; the last LayoutManager to wake
    /// wins.
    /// </summary>
    public static LayoutManager _instance = null;
    // 判断是否是全屏
    public static bool isMax;
    #region 显示windows窗口的使用参数
    /// <summary>
    /// 正常显示  
    /// </summary>
    private const int SW_SHOWNORMAL = 1;
    /// <summary>
    /// 最小化
    /// </summary>
    private const int SW_SHOWMINIMIZED = 2;
    /// <summary>
    /// 全屏
    /// </summary>
    private const int SW_SHOWMAXIMIZED = 3;
    #endregion
    #region 获取显示器的大小
    /// <summary>
    /// 显示屏幕横坐标
    /// </summary>
    public const int SM_CXSCREEN = 0;

    /// <summary>
    /// 显示屏幕纵坐标
    /// </summary>
    private const int SM_CYSCREEN = 1;
    #endregion

    #region 调整windows位置的方法参数
    /// <summary>
    /// 显示窗口
    /// </summary>
    private const uint SWP_SHOWWINDOW = 0x0040;
    #endregion

    #region SetWindowLongPtr参数
    private const int GWL_STYLE = -16; //窗口样式的索引

    /// <summary>
    /// 设置窗口有边框的数值
    /// </summary>
    private const int WS_BORDER = 0x00800000; //设置窗口有边框

    private const uint WS_POPUP = 0x80000000; //设置窗口为一个弹出式窗口。这种风格不能与WS_CHILD 样式同时使用。
    #endregion
    
    /// <summary> 
    /// 窗口的扩展样式 
    /// </summary>
    private const int GWL_EXSTYLE = -20;
    /// <summary> 
    /// 窗口边缘具有凹陷边 
    /// </summary>
    private const int WS_EX_CLIENTEDGE = 0x00000200;

    /// <summary>
    /// Top-left corner of the most recent layout in screen pixels, recomputed before each
    /// Setposition call.
    /// </summary>
    private int _posX;
    private int _posY;
    // 本程序的窗口
    private IntPtr window;
    /// <summary>
    /// Centred rectangle of the current layout, derived from GetSystemMetrics and the target size.
    /// </summary>
    public Rect screenPosition;
    /// <summary>
    /// Found by tag in Awake; Init relies on it already being set.
    /// </summary>
    private GameObject UIRoot; 
    // 顶部按钮
    private GameObject TopBtns;
    private Button minBtn;
    private Button maxBtn;
    private Button closeBtn;
    // 当前最大化最小化按钮所展示的图标
    public Sprite[] maxBtnSprite;
    // Hover的图标
    public Sprite[] hoverSprite;
    // 关闭操作的toast提示
    public GameObject CloseToast;
    private Button sureBtn;
    private Button cancelBtn;

    private GameObject StartPage;
    private GameObject FirstPage;
    /// <summary>
    /// Runs before Start, so the start page and window handle exist before Init wires the buttons.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        UIRoot = GameObject.FindGameObjectWithTag(CommonData.Tag.UI);
        StartPage = UIRoot.transform.Find(CommonData.ObjectName.Panel + "/" + CommonData.ObjectName.startPage).gameObject;
        StartPage.SetActive(true);
        FirstPage = UIRoot.transform.Find(CommonData.ObjectName.Panel + "/" + CommonData.ObjectName.FirstPage).gameObject;
        FirstPage.SetActive(false);

        StartPage.SetActive(true);
        FirstPage.SetActive(false);
        // Centres the start window, e.g. on a 1920x1080 screen: x = (1920-640)/2 = 640, y =
        // (1080-360)/2 = 360.
        screenPosition = new Rect((GetSystemMetrics(LayoutManager.SM_CXSCREEN)-LayoutManager.StartPageWidth) / 2, (LayoutManager.GetSystemMetrics(LayoutManager.SM_CYSCREEN)-LayoutManager.StartPageHeight) / 2, LayoutManager.StartPageWidth, LayoutManager.StartPageHeight);
        _posX = (int)screenPosition.x;
        _posY = (int)screenPosition.y;
        LayoutManager.ShowWindow(LayoutManager.GetForegroundWindow(), LayoutManager.SW_SHOWNORMAL);
        // Captured once and reused by every Setposition call, while ShowWindow calls target
        // whatever window is in the foreground at that moment.
        window = LayoutManager.GetActiveWindow();
        // The coroutine waits one frame, so the resize happens after the ShowWindow call above.
        StartCoroutine(Setposition(this._posX,this._posY,LayoutManager.StartPageWidth,LayoutManager.StartPageHeight));
    }

    /// <summary>
    /// Called from Start; it needs `UIRoot` from Awake and the `ImageManager._instance` singleton
    /// when the toast buttons are clicked.
    /// </summary>
    private void Init()
    {
        TopBtns = UIRoot.transform.Find(CommonData.ObjectName.Panel + "/" + CommonData.ObjectName.Top).gameObject;
        minBtn = TopBtns.transform.Find(CommonData.ObjectName.minBtn).GetComponent<Button>();
        minBtn.onClick.AddListener(() =>
        {
            MinWindow();
        });
        maxBtn = TopBtns.transform.Find(CommonData.ObjectName.maxBtn).GetComponent<Button>();
        maxBtn.onClick.AddListener(() =>
        {
            MaxWindow();
        });
        closeBtn = TopBtns.transform.Find(CommonData.ObjectName.closeBtn).GetComponent<Button>();

        CloseToast = UIRoot.transform.Find(CommonData.ObjectName.Panel + "/" + "CloseToast").gameObject;
        CloseToast.SetActive(false);

        // Close only opens the toast; quitting happens in the confirm handler below.
        closeBtn.onClick.AddListener(Close);
        sureBtn = CloseToast.transform.Find(CommonData.ObjectName.sure).GetComponent<Button>();
        sureBtn.onClick.AddListener(() =>
        {
            // Resets to the start-page size in windowed mode before quitting the application.
            UnityEngine.Screen.SetResolution(StartPageWidth, StartPageHeight, false);
            UnityEngine.Application.Quit();
        });
        cancelBtn = CloseToast.transform.Find(CommonData.ObjectName.cancel).GetComponent<Button>();
        // Undoes both activations made in Close, so the mask and toast disappear together.
        cancelBtn.onClick.AddListener(() =>
        {
            ImageManager._instance.MaskToast.SetActive(false);
            CloseToast.SetActive(false);
        });
    }

    /// <summary>
    /// Shows the dimming mask and the toast, then slides the toast in from y = -944 to its laid-out
    /// position over half a second.
    /// </summary>
    public void Close()
    {
        ImageManager._instance.MaskToast.SetActive(true);
        CloseToast.SetActive(true);
        iTween.MoveFrom(CloseToast, iTween.Hash("y", -944, "time", 0.5f));
    }
    /// <summary>
    /// 窗口最小化
    /// </summary>
    private void MinWindow()
    {
        Debug.Log("最小化");
        // Minimizes the foreground window rather than the stored handle.
        LayoutManager.ShowWindow(LayoutManager.GetForegroundWindow(), LayoutManager.SW_SHOWMINIMIZED);

    }
	/// <summary>
    /// 窗口最大化
    /// </summary>
    private void MaxWindow()
    {
		// The static `isMax` starts false, so the first press maximizes and each press flips the
		// state.
		if(isMax)
		{
            // Restores the 1280x720 size centred on the screen, the same layout Update applies
            // after the start page.
            screenPosition = new Rect((GetSystemMetrics(LayoutManager.SM_CXSCREEN) - LayoutManager.NormalWidth) / 2, (LayoutManager.GetSystemMetrics(LayoutManager.SM_CYSCREEN) - LayoutManager.NormalHeight) / 2, LayoutManager.NormalWidth, LayoutManager.NormalHeight);
            _posX = (int)screenPosition.x;
            _posY = (int)screenPosition.y;
            //计算出各像素的值
            CommonData.WriteIntoTxt("小化：" + _posY);
            LayoutManager.ShowWindow(LayoutManager.GetForegroundWindow(), LayoutManager.SW_SHOWNORMAL);
            StartCoroutine(Setposition(this._posX, this._posY, LayoutManager.NormalWidth, LayoutManager.NormalHeight));
			isMax=false;
		}
		else
		{
			// The aspect test uses Unity's reported resolution, while the centring math below uses
			// GetSystemMetrics.
			Resolution res = Screen.currentResolution;//通过这种方式获取到设备的分辨率，在任意设备运行
           
            // Comparing with 16:9 decides whether height or width limits the 16:9 area. A
            // 2560x1080 monitor gives about 2.37 > 1.78, so it is height-bound.
            float device = (float)res.width / res.height;
            float standard = 16f / 9;
            if(device>standard)
            {
                LayoutManager.deviceIsWidth = true;
                CommonData.WriteIntoTxt("设备比较宽" + device + standard);
                // For 2560x1080: width = (int)(1080 * 16/9) = 1920, height 1080, and x =
                // (2560-1920)/2 = 320.
                int sizeWidth = (int)(res.height * standard);
                int sizeHeight = res.height;
                screenPosition = new Rect((LayoutManager.GetSystemMetrics(LayoutManager.SM_CXSCREEN) - sizeWidth) / 2, (LayoutManager.GetSystemMetrics(LayoutManager.SM_CYSCREEN) - sizeHeight) / 2, sizeWidth, sizeHeight);
                _posX = (int)screenPosition.x;
                _posY = (int)screenPosition.y;
            //计算出各像素的值
                Debug.Log("大化：" + _posX + "," + _posY);
                // Only x is centred; y is passed as 0 so the area touches the top of the screen.
                StartCoroutine(Setposition(this._posX, 0, sizeWidth, sizeHeight));
            }
            else if(device<standard)
            {
                // Width-bound case, e.g. 1280x1024 (ratio 1.25): the full 1280 width is kept and
                // the height becomes about 720.
                LayoutManager.deviceIsWidth = false;
                CommonData.WriteIntoTxt("设备比较高");
                int sizeWidth = res.width;
                int sizeHeight = (int)(res.width / standard);
                screenPosition = new Rect((LayoutManager.GetSystemMetrics(LayoutManager.SM_CXSCREEN) - sizeWidth) / 2, (LayoutManager.GetSystemMetrics(LayoutManager.SM_CYSCREEN) - sizeHeight) / 2, sizeWidth, sizeHeight);
                _posX = (int)screenPosition.x;
                _posY = (int)screenPosition.y;
                Debug.Log("大化 ：" + _posX + "," + _posY);
                StartCoroutine(Setposition(this._posX, 0, sizeWidth, sizeHeight));
            }
            else
            {
                // An exact 16:9 screen fills its height and width, and `deviceIsWidth` keeps its
                // previous value.
                CommonData.WriteIntoTxt("等比例放大" + device + standard);
                int sizeWidth = (int)(res.height * standard);
                int sizeHeight = res.height;
                screenPosition = new Rect((LayoutManager.GetSystemMetrics(LayoutManager.SM_CXSCREEN) - sizeWidth) / 2, (LayoutManager.GetSystemMetrics(LayoutManager.SM_CYSCREEN) - sizeHeight) / 2, sizeWidth, sizeHeight);
                _posX = (int)screenPosition.x;
                _posY = (int)screenPosition.y;
            //计算出各像素的值
                Debug.Log("大化：" + _posX + "," + _posY);
                StartCoroutine(Setposition(this._posX, 0, sizeWidth, sizeHeight));
            }
            
            // Called right after the coroutine starts, so the maximize runs first and the delayed
            // SetWindowPos then applies the computed 16:9 rectangle.
            LayoutManager.ShowWindow(LayoutManager.GetForegroundWindow(), LayoutManager.SW_SHOWMAXIMIZED);
			isMax=true;
		}
		// Index 0 is the maximized look and index 1 the normal look, so both sprite arrays need at
		// least two entries.
		maxBtn.GetComponent<Image>().sprite=isMax ? maxBtnSprite[0]:maxBtnSprite[1];
        // A fresh SpriteState leaves every other state sprite null; only highlighted and pressed
        // are set.
        SpriteState spriteState = new SpriteState();
        spriteState.highlightedSprite = isMax ? hoverSprite[0]: hoverSprite[1];
        spriteState.pressedSprite = isMax ? hoverSprite[0] : hoverSprite[1];
		maxBtn.spriteState=spriteState;
    }

    /// <summary>
    /// Gates the one-time switch in Update from start page to first page.
    /// </summary>
    private bool first = true;
    void Start()
    {
        Init();
        first = true;
    }

    /// <summary>
    /// Coroutine shared by every resize. It delays one frame, then strips the window style and
    /// moves and resizes the stored handle in one SetWindowPos call with hWndInsertAfter 0.
    /// </summary>
    IEnumerator Setposition(int PosX,int PosY,int Width, int Height)
    {
        yield return null;
        // Replacing the whole style with WS_POPUP alone drops the title bar and border, so the
        // window is borderless. The handle is the app's own window, taken at start, so another
        // application in front is left alone.
        LayoutManager.SetWindowLong(window, LayoutManager.GWL_STYLE, LayoutManager.WS_POPUP);
        LayoutManager.SetWindowPos(window, 0, PosX, PosY, Width, Height, LayoutManager.SWP_SHOWWINDOW);
    }
    /// <summary>
    /// Seconds since start. It is zeroed when the switch fires and is not used again afterwards.
    /// </summary>
    float timer = 0.0f;
    public void Update()
    {
        timer += Time.deltaTime;
        // Fires once, at the first frame where at least 1.5 seconds have accumulated.
        if (timer>=1.5f&&first==true)
        {
            timer = 0.0f;
            first = false;
            // For a 1920x1080 screen: x = (1920-1280)/2 = 320, y = (1080-720)/2 = 180.
            screenPosition = new Rect((GetSystemMetrics(LayoutManager.SM_CXSCREEN) - LayoutManager.NormalWidth) / 2, (GetSystemMetrics(LayoutManager.SM_CYSCREEN) - LayoutManager.NormalHeight) / 2, LayoutManager.NormalWidth, LayoutManager.NormalHeight);
            _posX = (int)screenPosition.x;
            _posY = (int)screenPosition.y;
            //计算出各像素的值
            StartCoroutine(Setposition(this._posX, this._posY, LayoutManager.NormalWidth, LayoutManager.NormalHeight));
            // The page swap happens in the same frame as the resize request, while the resize
            // itself lands a frame later.
            StartPage.SetActive(false);
            FirstPage.SetActive(true);
        }
    }
    
    #region API函数声明 
    
    /// <summary> 
    /// 设置窗体具有不同属性SetWindowLong 
    /// </summary> 
    /// <param name="hwnd">窗口句柄</param> 
    /// <param name="_nIndex">索引值，如要设置该窗口的扩展风格，则设置为GWL_EXSTYLE</param> 
    /// <param name="dwNewLong">待设置的参数，此参数的具体涵义和第三个参数有关</param> 
    /// <returns>函数执行成功则返回以前的属性值，否则返回0</returns> 
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
    /// <summary> 
    /// 设置窗体缩放、移动位置，调整TopMost窗体SetWindowPos 
    /// </summary> 
    /// <param name="hwnd">窗体句柄</param> 
    /// <param name="_nIndex">用来定义Z－轴的顺序</param> 
    /// <param name="x">窗口新位置的左边坐标</param> 
    /// <param name="y">窗口新位置的顶部坐标</param> 
    /// <param name="cx">窗口的新宽度</param> 
    /// <param name="cy">窗口的新高度</param> 
    /// <param name="wFlags">窗口大小和定位的参数</param> 
    /// <returns>函数执行成功则返回TRUE，否则返回假</returns> 
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);    
    /// <summary> 
    /// 设置窗体具有不同属性SetWindowLong 
    /// </summary> 
    /// <param name="hwnd">窗口句柄</param> 
    /// <param name="_nIndex">索引值，如要设置该窗口的扩展风格，则设置为GWL_EXSTYLE</param> 
    /// <param name="dwNewLong">待设置的参数，此参数的具体涵义和第三个参数有关</param> 
    /// <returns>函数执行成功则返回以前的属性值，否则返回0</returns> 
    [DllImport("user32.dll")]
    private static extern IntPtr SetWindowLongPtr(IntPtr hwnd, int _nIndex, int dwNewLong);
    /// <summary> 
    /// 获取窗体Get the handle of the active window
    /// </summary> 
    /// <returns>活动窗体</returns> 
    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();
    /// <summary> 
    /// 获取本线程的活动窗体，即本程序的窗口
    /// </summary> 
    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();
    /// <summary> 
    /// 获取设备分辨率
    /// </summary> 
    [DllImport("user32")]
    public static extern int GetSystemMetrics(int nIndex);
    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
    #endregion

    /// <summary>
    /// Both the normal and start sizes are 16:9, matching the aspect used when maximizing.
    /// </summary>
    private const int NormalHeight=720;
    private const int NormalWidth = 1280;
    private const int StartPageHeight = 360;
    private const int StartPageWidth = 640;

    /// <summary>
    /// Set by the maximize branch: true when height limits the 16:9 area, false when width does.
    /// </summary>
    public static bool deviceIsWidth = false;
}
