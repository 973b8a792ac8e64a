using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 程序入口：搭建场景（UI树、预制体、摄像机和管理脚本）后交给播放循环。
/// Does what loading the scene does in Unity: the objects the scripts find, with the components
/// they get, then the managers. Blank sprites stand in for the art.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Load must finish first, so every object the scripts look up exists before the player loop
    /// runs. Run's result becomes the exit code.
    /// </summary>
    public static int Main(string[] args)
    {
        Load();
        return Player.Run(Console.In);
    }

    public static void Load()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        // The canvas: 2560x1440 layout units, 100 world units high.
        GameObject ui = new GameObject("UI");
        ui.tag = CommonData.Tag.UI;
        ui.AddComponent<RectTransform>().sizeDelta = new Vector2(2560, 1440);
        ui.transform.localScale = Vector3.one * (Camera.WorldHeight / 1440f);
        // The root that the managers search with paths of the form Panel + "/" + name.
        GameObject panel = Node(ui, CommonData.ObjectName.Panel);

        Text(panel, CommonData.ObjectName.startPage + "/Text", "AI Scanner");
        BuildTop(panel);
        BuildFirstPage(Node(panel, CommonData.ObjectName.FirstPage));
        GameObject secondPage = Node(panel, "SecondPage");
        secondPage.GetComponent<RectTransform>().sizeDelta = new Vector2(2560, 1440);
        BuildSecondPage(secondPage);
        BuildCapturePanel(panel);
        Node(panel, "ToastMask").AddComponent<Image>().color = new Color(0, 0, 0, 0.5f);
        Text(panel, "NotNetWork/Text", "网络连接失败，请检查网络！");

        Capture capture = camera.AddComponent<Capture>();
        capture.rMat = new Material();
        capture.drawPrefab = Prefab("draw");
        // The Image is added to the asset itself, so every copy made from it carries one.
        capture.drawPrefab.AddComponent<Image>();

        GameObject manager = new GameObject("Manager");
        // While the object is inactive, Awake is held back. Every field below is therefore set
        // before any manager wakes when it is activated.
        manager.SetActive(false);
        LayoutManager layout = manager.AddComponent<LayoutManager>();
        layout.maxBtnSprite = Sprites(2);
        layout.hoverSprite = Sprites(2);
        FirstPageManager first = manager.AddComponent<FirstPageManager>();
        first.imageItemPrefab = ImageItemPrefab();
        first.fileHistoryPrefab_Blue = HistoryPrefab(new Color(0.85f, 0.92f, 1f));
        first.fileHistoryPrefab_Yellow = HistoryPrefab(new Color(1f, 0.96f, 0.85f));
        manager.AddComponent<ImageManager>().loadSprites = Sprites(8);
        manager.AddComponent<SecondPageManager>();
        manager.AddComponent<LoadManager>();
        manager.AddComponent<FormulaRecognize>();
        manager.AddComponent<UpdateManager>();
        manager.SetActive(true);
    }

    static void BuildTop(GameObject panel)
    {
        foreach (string name in new[] { CommonData.ObjectName.minBtn, CommonData.ObjectName.maxBtn, CommonData.ObjectName.closeBtn })
        {
            // LayoutManager swaps the sprite on maxBtn's Image, so all three buttons get one.
            Button(panel, CommonData.ObjectName.Top + "/" + name).gameObject.AddComponent<Image>();
        }
        Text(panel, "CloseToast/Text", "确定要退出吗？");
        Button(panel, "CloseToast/" + CommonData.ObjectName.sure);
        Button(panel, "CloseToast/" + CommonData.ObjectName.cancel);
    }

    static void BuildFirstPage(GameObject page)
    {
        foreach (string name in new[] { "OpenBtn", "HelpBtn", "ExitBtn", "FeedBack", "logo/Button" })
        {
            Button(page, "leftbg/" + name);
        }
        // Created inactive, so the login view starts hidden.
        Node(page, "rightbg/login").SetActive(false);
        Field(page, "rightbg/loginTest/Image/InputField");
        Button(page, "rightbg/loginTest/Image/GetCode");
        Text(page, "rightbg/loginTest/Image/wrong", "激活码错误！");
        Button(page, "rightbg/open/Top/Image/bag");
        Node(page, "rightbg/open/Bottom");
        Text(page, "rightbg/help/Text", "点击“打开”选择图片或PDF文件，或把文件拖到打开页面。");
        // The count label is a child of the InputAdvice field.
        Text(Field(page, "rightbg/feedback/InputAdvice").gameObject, "count", "0/200");
        Field(page, "rightbg/feedback/EmailAddress");
        Button(page, "rightbg/feedback/ProtocolBtn");
        Text(page, "rightbg/feedback/ProtocolPanel/Text", "保密协议");
        Button(page, "rightbg/feedback/ProtocolPanel/sure");
        Button(page, "rightbg/feedback/Submit");
        Text(page, "rightbg/SuccessToast/Text", string.Empty);
    }

    static void BuildSecondPage(GameObject page)
    {
        Image small = Node(page, "SmallPanel/Scroll View/Viewport/Content/Image").AddComponent<Image>();
        OnHoverButton hover = small.gameObject.AddComponent<OnHoverButton>();
        hover.mouseTextures = new[] { new Texture2D(1, 1), new Texture2D(1, 1) };
        Node(page, "BigPanel/Scroll View/Viewport/Content/Image").AddComponent<Image>();
        Node(page, "BigPanel/Scroll View/Scrollbar Vertical").AddComponent<Scrollbar>();

        // The editor sits at the top of the right half; Unity puts the caret first of its children.
        GameObject field = Field(page, "RightPanel/Scroll View/Viewport/Content/InputField").gameObject;
        field.transform.localPosition = new Vector3(216, 648, 0);
        // Made before Placeholder and Text, so it becomes the field's first child.
        Node(field, "InputField Input Caret");
        Text(field, "Placeholder", "识别结果");
        Text(field, "Text", string.Empty);
        Node(page, "RightPanel/Scroll View/Scrollbar Vertical").AddComponent<Scrollbar>();

        Node(page, "Slider/Image/loadIcon").AddComponent<Image>();
        GameObject list = Node(page, "LeftPanel/Scroll View/Viewport/Content");
        // With the pivot at top centre, the list grows downward as items are added.
        list.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1);
        list.AddComponent<GridLayoutGroup>().cellSize = new Vector2(240, 280);
        list.AddComponent<ToggleGroup>();
        Node(page, "LeftPanel/Scroll View/Scrollbar Vertical").AddComponent<Scrollbar>();

        GameObject frame = Node(page, "Frame");
        frame.transform.localPosition = new Vector3(0, 115, 0);
        frame.AddComponent<MoveFrame>();

        foreach (string name in new[] { "RevokeBtn", "RestoreBtn", "EditListBtn", "DeleteBtn", "RotateBtn", "OpenBtn", "CaptureBtn", "redraw" })
        {
            Button tool = Button(page, "Tools/" + name);
            // Each tool gets a tip label named after itself, plus a hover script.
            Text(tool.gameObject, "tip", name);
            tool.gameObject.AddComponent<OnHoverButton>();
        }
        // Pressing the draw button must not start a box, so it carries a collider that Capture skips.
        page.transform.Find("Tools/redraw").gameObject.AddComponent<BoxCollider>();
        Text(page, "Tools/FileName", string.Empty);
        Field(page, "Tools/PageInput");
        Node(page, "Tools/ScaleSlider").AddComponent<Slider>();
        Text(page, "Tools/Percent", "100%");
        Button(page, "EditList/Revoke").gameObject.AddComponent<OnHoverListItemBtn>();
        Button(page, "EditList/Restore").gameObject.AddComponent<OnHoverListItemBtn>();
        Text(Button(page, "DeletePanel/SureBtn").gameObject, "Text", "删除(0)页");
        Button(page, "DeletePanel/CancelBtn");
        Text(page, "WrongPanel/Text", "请按照左上角到右下角的方式框选");
        Button(page, "WrongPanel/sure");
    }

    static void BuildCapturePanel(GameObject panel)
    {
        GameObject capture = Node(panel, "CapturePanel");
        Text(capture, "Tip/Text", "按住鼠标左键从左上角拖到右下角框选公式，右键退出");
        Node(capture, "FormulaPanel/bg/formula/TEXDraw").AddComponent<TEXDraw>();
        Field(capture, "FormulaPanel/bg/latex/InputField");
        Button(capture, "FormulaPanel/bg/close");
        Button(capture, "FormulaPanel/bg/copy");
        Text(capture, "WrongPanel/bg/Text", "未识别到公式");
        Button(capture, "WrongPanel/bg/sure");
        // Starts inactive. FormulaRecognize still finds its children, because Transform.Find also
        // searches inactive objects.
        capture.SetActive(false);
    }

    static GameObject ImageItemPrefab()
    {
        GameObject item = Prefab("Item");
        GameObject toggle = Node(item, "Toggle");
        toggle.AddComponent<Toggle>();
        Node(toggle, "Image").AddComponent<Image>().rectTransform.sizeDelta = new Vector2(168, 236);
        Text(toggle, "Label", string.Empty);
        toggle.AddComponent<ClickImageDown>().frameSprites = Sprites(2);
        return item;
    }

    static GameObject HistoryPrefab(Color color)
    {
        GameObject item = Prefab("HistoryItem");
        item.AddComponent<Image>().color = color;
        item.AddComponent<Button>();
        Text(item, "path", string.Empty);
        Node(item, "select/bg/icon").AddComponent<Image>();
        item.AddComponent<OnClickHistoryItem>();
        return item;
    }

    /// <summary>An asset, outside the scene: only its copies come alive.</summary>
    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.AddComponent<RectTransform>();
        Player.MakeAsset(prefab);
        return prefab;
    }

    static Sprite[] Sprites(int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
        {
            // The 1x1 rect covers the whole blank texture, with the pivot at its centre.
            sprites[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        }
        return sprites;
    }

    /// <summary>The object at the path below parent, made with a RectTransform where missing.</summary>
    static GameObject Node(GameObject parent, string path)
    {
        Transform current = parent.transform;
        foreach (string name in path.Split('/'))
        {
            Transform child = current.Find(name);
            // Existing children are reused, so paths with a common prefix share nodes. For
            // example, "CloseToast/Text" and "CloseToast/sure" sit under one CloseToast.
            if (child == null)
            {
                GameObject go = new GameObject(name);
                go.AddComponent<RectTransform>();
                // Passing false keeps the local defaults, so a new node sits at its parent's
                // origin.
                go.transform.SetParent(current, false);
                child = go.transform;
            }
            current = child;
        }
        return current.gameObject;
    }

    static Button Button(GameObject parent, string path) => Node(parent, path).AddComponent<Button>();

    static InputField Field(GameObject parent, string path) => Node(parent, path).AddComponent<InputField>();

    static Text Text(GameObject parent, string path, string text)
    {
        Text label = Node(parent, path).AddComponent<Text>();
        label.text = text;
        return label;
    }
}
