/*
 * Lets the user drag a rectangle on screen and turns the enclosed pixels into a PNG for
 * recognition, in one of two modes chosen by SecondPageManager flags: ToCapture sends the image to
 * the formula recognizer, and toDraw sends it to the selected image's text recognizer and leaves a
 * coloured marker. Update records the press position and sets drawFlag. While drawFlag is set,
 * OnPostRender redraws the box from start to the live mouse position. On release a coroutine reads
 * that screen region into cutImage. A drag only counts if it runs from top-left to bottom-right,
 * because mouse y grows upward.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using NPOI.HSSF.UserModel;
using UnityEngine.Networking;


public class Capture : MonoBehaviour
{
    public Color rColor = Color.green;
    /// <summary>
    /// Set in Awake so other scripts can reach this component; if several instances exist, the last
    /// one to wake is kept.
    /// </summary>
    public static Capture _instance;
    public Material rMat;
    /// <summary>
    /// Shared with OnPostRender: it is true from an accepted press until release, and the box is
    /// drawn only while it is set.
    /// </summary>
    public bool drawFlag = false;
    public Vector3 start = Vector3.zero;     //鼠标按下的位置
    public Vector3 end = Vector3.zero;       //鼠标抬起的位置
    private Rect rect;
    /// <summary>
    /// Each capture destroys the previous texture before creating a new one, so only one cut image
    /// exists at a time.
    /// </summary>
    public Texture2D cutImage;
    byte[] bytes;
    public GameObject drawPrefab;
    /// <summary>
    /// Bounds of the drawing area in screen pixels, set on every draw-mode press; OnPostRender
    /// clamps the box end to them.
    /// </summary>
    int x_pos1;
    int x_pos2;
    int y_pos1;
    int y_pos2;

    private void Awake()
    {
        _instance = this;
    }
    void Update()
    {
        if (Input.GetMouseButtonDown(0) && SecondPageManager._instance.ToCapture)          //鼠标按下
        {
            SecondPageManager._instance.CapturePanel.SetActive(false);
            drawFlag = true;
            rColor = Color.green;
            start = Input.mousePosition;
        }
        // Requiring drawFlag means a release with no matching press in this mode starts nothing;
        // clearing ToCapture allows one capture per activation.
        if (Input.GetMouseButtonUp(0) && SecondPageManager._instance.ToCapture && drawFlag)     //鼠标抬起
        {
            SecondPageManager._instance.ToCapture = false;
            drawFlag = false;
            StartCoroutine(CutImageToFormulaRecognize());
        }
        if (Input.GetMouseButtonDown(1) && SecondPageManager._instance.ToCapture)               //右键退出截图
        {
            // Right-click cancels by hiding both the capture panel and its parent.
            SecondPageManager._instance.CapturePanel.transform.parent.gameObject.SetActive(false);
            SecondPageManager._instance.CapturePanel.SetActive(false);
            SecondPageManager._instance.ToCapture = false;
            drawFlag = false;
        }

        if (Input.GetMouseButtonDown(0) && SecondPageManager._instance.toDraw)          //开启截屏模式下
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // A click on a collider named "redraw" returns from Update, so no box starts this
            // frame.
            if (Physics.Raycast(ray, out hit) && hit.transform.name == "redraw")
                return;

            if (LayoutManager.isMax)
            {
                // Bounds scale from a 2560-wide layout. If the screen is 1920 wide, power
                // is 0.75 and x runs 262..1065.
                float power = LayoutManager.GetSystemMetrics(LayoutManager.SM_CXSCREEN) / 2560f;
                x_pos1 = (int)(350 * power);
                x_pos2 = (int)(1420 * power);
                y_pos1 = (int)(87 * power);
                y_pos2 = (int)(1300 * power);
            }
            else
            {
                // Fixed bounds for the non-maximised window, roughly half the 2560-layout values
                // (350 → 175, 1420 → 710).
                x_pos1 = 175;
                x_pos2 = 710;
                y_pos1 = 44;
                y_pos2 = 650;
            }
            start = Input.mousePosition;
            //判断是否在截屏框内
            if (start.x < x_pos2 && start.x > x_pos1 && start.y < y_pos2 && start.y > y_pos1)
            {
                // Each accepted box gets a random colour, which is later copied onto its marker
                // Image; a press outside the bounds leaves drawFlag false, so nothing is drawn or
                // captured.
                rColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                rMat.color = rColor;
                drawFlag = true;
            }
        }
        if (Input.GetMouseButtonUp(0) && SecondPageManager._instance.toDraw && drawFlag)     //鼠标抬起
        {
            drawFlag = false;
            StartCoroutine(CutImageToTextRecognize());
        }
    }

    /// <summary>
    /// Unity calls this only on components attached to a camera, after that camera renders.
    /// </summary>
    void OnPostRender()
    {
        if (drawFlag)
        {
            // end follows the mouse only while drawing, so after release it keeps the last
            // rendered position, which the capture coroutines use.
            end = Input.mousePosition;
            if (SecondPageManager._instance.toDraw)
            {
                //限制在截图边界内
                end.x = Mathf.Clamp(Input.mousePosition.x, x_pos1, x_pos2);
                end.y = Mathf.Clamp(Input.mousePosition.y, y_pos1, y_pos2);

            }
            GL.PushMatrix();
            if (!rMat) return;
            rMat.SetPass(0);
            // Pixel matrix makes vertex coordinates screen pixels, matching Input.mousePosition.
            GL.LoadPixelMatrix();
            //四边形部分
            GL.Begin(GL.QUADS);
            // Fill uses the box colour at 20% alpha; the outline below is opaque.
            GL.Color(new Color(rColor.r, rColor.g, rColor.b, 0.2f));
            GL.Vertex3(start.x, start.y, 0);
            GL.Vertex3(end.x, start.y, 0);
            GL.Vertex3(end.x, end.y, 0);
            GL.Vertex3(start.x, end.y, 0);
            GL.End();

            //边框线段部分
            GL.Begin(GL.LINES);
            GL.Color(rColor);
            GL.Vertex3(start.x, start.y, 0);
            GL.Vertex3(end.x, start.y, 0);

            GL.Vertex3(end.x, start.y, 0);
            GL.Vertex3(end.x, end.y, 0);

            GL.Vertex3(end.x, end.y, 0);
            GL.Vertex3(start.x, end.y, 0);

            GL.Vertex3(start.x, end.y, 0);
            GL.Vertex3(start.x, start.y, 0);
            GL.End();
            GL.PopMatrix();
        }
    }

    /// <summary>
    /// Example: start (100,500) and end (300,200) give a 200×300 texture read from bottom-left
    /// corner (100,200). Unity screen space puts the origin at the bottom-left, which is why the
    /// origin uses end.y.
    /// </summary>
    IEnumerator CutImageToFormulaRecognize()
    {
        if (end.x > start.x && start.y > end.y)
        {
            //根据截图获取纹理
            Destroy(cutImage);
            cutImage = new Texture2D((int)(end.x - start.x), (int)(start.y - end.y), TextureFormat.RGB24, true);
            // The y value works out to end.y after rounding. With height 1080 and end.y 200.7,
            // 879.3 truncates to 879, giving y 201.
            rect = new Rect((int)start.x, Screen.height - ((int)(Screen.height - end.y)), (int)(end.x - start.x), (int)(start.y - end.y));
            //等待渲染线程结束
            yield return new WaitForEndOfFrame();
            //读取屏幕像素信息并存储为纹理数据
            cutImage.ReadPixels(rect, 0, 0, false);
            //应用
            cutImage.Apply();

            // Yielding a plain object makes the coroutine resume one frame later.
            yield return cutImage;
            bytes = cutImage.EncodeToPNG();
            //弹出公式识别窗口
            StartCoroutine(FormulaRecognize._instance.OCRIdentify(bytes));

        }
        else
        {
            // A wrong-direction drag still starts the formula recognizer, but with null instead of
            // image bytes.
            StartCoroutine(FormulaRecognize._instance.OCRIdentify(null));
            Debug.Log("请按照左上角到右下角的方式截图");
        }
    }


    IEnumerator CutImageToTextRecognize()
    {
        //等待渲染线程结束
        yield return new WaitForEndOfFrame();

        // toDraw is checked again after the frame wait, because it may have been cleared in the
        // meantime.
        if (SecondPageManager._instance.toDraw)
        {
            //根据截图获取纹理
            if (end.x > start.x && start.y > end.y)
            {
                Destroy(cutImage);
                cutImage = new Texture2D((int)(end.x - start.x), (int)(start.y - end.y), TextureFormat.RGB24, true);
                rect = new Rect((int)start.x, Screen.height - ((int)(Screen.height - end.y)), (int)(end.x - start.x), (int)(start.y - end.y));
                //等待渲染线程结束
                yield return new WaitForEndOfFrame();
                //读取屏幕像素信息并存储为纹理数据
                cutImage.ReadPixels(rect, 0, 0, false);
                //应用
                cutImage.Apply();
                yield return cutImage;
                bytes = cutImage.EncodeToPNG();
                GameObject obj = Instantiate(drawPrefab, FirstPageManager._instance.MainPage.transform);
                // Post-increment gives each marker a unique name: draw_0, draw_1, and so on.
                obj.name = "draw_" + SecondPageManager._instance.drawCount++;
                obj.GetComponent<Image>().color = rColor;
                //画线定位
                if (LayoutManager.isMax)
                {
                    // Inverse of the factor used in Update, mapping screen pixels back to the
                    // 2560-wide layout. At 1920 wide it is about 1.333, so rect.x 300 becomes
                    // inset 400.
                    float power = 2560f / LayoutManager.GetSystemMetrics(LayoutManager.SM_CXSCREEN);
                    CommonData.WriteIntoTxt("最大化比例：" + power);
                    // Insets from the left and bottom edges place the marker by its bottom-left
                    // corner, matching the rect origin.
                    obj.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, rect.x * power, rect.width * power);
                    obj.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, rect.y * power, rect.height * power);
                }
                else
                {
                    // Fixed factor 2, matching the halved bounds used when not maximised.
                    float power = 2.0F;
                    CommonData.WriteIntoTxt("正常比例：" + power);
                    obj.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, rect.x * power, rect.width * power);
                    obj.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, rect.y * power, rect.height * power);
                }
                //弹出文字识别窗口
                GameObject toggle = SecondPageManager._instance.content.transform.Find(ImageManager._instance.selectImageItemIndex + "/Toggle").gameObject;
                StartCoroutine(toggle.GetComponent<ClickImageDown>().OCRIdentify(bytes));
            }
            else
            {
                // A wrong-direction drag shows the error panel and leaves draw mode.
                SecondPageManager._instance.wrongPanel.SetActive(true);
                SecondPageManager._instance.toDraw = false;
                Debug.Log("请按照左上角到右下角的方式截图");
            }
        }
    }
}
