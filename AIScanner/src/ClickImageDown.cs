/*
 * Drives one page thumbnail in the scanner list. Toggling it either marks the page for deletion or
 * loads it into the editor, where the page image is sent to an OCR web service and the reply
 * becomes editable text with cropped pictures placed among the lines. OnClickImageDown resets the
 * ImageManager and SecondPageManager singleton state, sizes the previews, and starts OCRIdentify.
 * OCRIdentify either replays a cached Result for this page's id or posts the JPEG with a SHA-1
 * signature. A normal reply goes to JsonToObj, while a reply for a drawn region goes to
 * Draw_JsonToObj, which appends to earlier regions using the lastIndex and picCount bookkeeping
 * kept between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ClickImageDown : MonoBehaviour
{
    /// <summary>
    /// Page number parsed in Start from the parent's name. It is the key for both OCRIdentifyDic
    /// and imageDicByte.
    /// </summary>
    public int id;
    public Sprite[] frameSprites;
    public Image image;
    Text pathText;
    /// <summary>
    /// True when the label's extension is pdf or the sprite is wide. It selects one-third display
    /// size for pictures and a column factor of 8 instead of 22 for their X positions.
    /// </summary>
    public bool isPdf;
    RectTransform imageRect;
    RectTransform smallRect;
    RectTransform bigRect;

    string sign;

    /// <summary>
    /// Per-character X positions and values taken from the first OCR line only; they are used just
    /// to compute singleCharacterWidth.
    /// </summary>
    public int[] CharactersX;
    public string[] characters;
    /// <summary>
    /// Width of one character in image pixels. Pixel offsets are divided by it with integer
    /// division to get character columns.
    /// </summary>
    public int singleCharacterWidth;
    public float singleCharacterHeight;
    /// <summary>
    /// Per OCR line, the y and x of the line's first character. Entries for lines whose type is not
    /// "p" stay 0.
    /// </summary>
    public int[] linePosY;
    public int[] linePosX;
    /// <summary>
    /// Smallest line start x; indentation and picture columns are measured from it.
    /// </summary>
    public int minX;
    /// <summary>
    /// Reference y from which picture rows and leading blank lines are counted.
    /// </summary>
    public int firstLinePos_Y;
    int[] lineHeight;

    /// <summary>
    /// Picture boxes from the reply's loc array, indexed per picture: left, top, right and bottom
    /// in image pixels.
    /// </summary>
    public int[] y1, x1, x2, y2;
    public int[] picLines;
    string time_stamp;
    string base64;

    /// <summary>
    /// Used only for the request signature in GetSign.
    /// </summary>
    string app_key;
    string app_secret;
    /// <summary>
    /// OCR outcome for this page. JsonToObj fills it and stores it in OCRIdentifyDic under id, so a
    /// later selection replays it through ObjectToString.
    /// </summary>
    public Result result;

    /// <summary>
    /// In draw mode, a sprite covering Capture's whole cutImage. Draw_JsonToObj crops its pictures
    /// from this sprite instead of the page image.
    /// </summary>
    Sprite source_sprite;
    /// <summary>
    /// Draw-mode continuity between regions: lastIndex is the text row where the next region
    /// starts, and picIsLast says whether the previous region ended on a picture.
    /// </summary>
    public int lastIndex;
    public bool picIsLast;
    /// <summary>
    /// Height in 30-unit rows of the last picture in the previous drawn region.
    /// </summary>
    public int lastPicLine;

    /// <summary>
    /// Y of the first text line of the current drawn region. It is only set when that line's type
    /// is "p".
    /// </summary>
    public int drawFirst_TextLine;
    /// <summary>
    /// Pictures placed so far across all drawn regions. It is also the next free slot in the
    /// ImageManager picture arrays.
    /// </summary>
    public int picCount;
    /// <summary>
    /// From the previous region: the newline count of the text, and the row just past the last
    /// picture.
    /// </summary>
    int lastTextLine;
    int LastPicLastLine;

    /// <summary>
    /// Copies of earlier regions' picture data. SaveData takes them before the ImageManager arrays
    /// are reallocated, and GetData restores them into the first slots.
    /// </summary>
    public Texture2D[] last_subTexture;
    public int[] last_PicRealIndex;
    public int[] last_PicRealPos_X;

    /// <summary>
    /// Running suffix for the names of created picture objects; reset per page and per draw reset.
    /// </summary>
    public int picNameIndex;

    /// <summary>
    /// Wires up the thumbnail. It needs a parent whose name holds a number from index 5 onward, and
    /// children named "Image" and "Label".
    /// </summary>
    void Start()
    {
        result = new Result();
        // int.Parse throws unless every character after the first five is numeric; for example, a
        // tail of "12" gives id 12.
        id = int.Parse(transform.parent.name.Substring(5));
        image = transform.Find("Image").GetComponent<Image>();
        imageRect = image.GetComponent<RectTransform>();
        pathText = transform.Find("Label").GetComponent<Text>();
        // Takes three characters after the last dot, so "a.PDF" gives "pdf". With no dot,
        // LastIndexOf returns -1 and the first three characters are tested. Fewer than three
        // characters after the dot makes Substring throw.
        isPdf = pathText.text.Substring(pathText.text.LastIndexOf(".") + 1, 3).ToLower() == "pdf"?true:false;
        if(isPdf==false)
        {
            Debug.Log(image.sprite.bounds.size.x);
            // Non-pdf images wider than 1000 (sprite width in units times 100) are also treated as
            // pdf-like pages.
            if(image.sprite.bounds.size.x*100>1000)
            {
                isPdf = true;
            }
        }
        smallRect = ImageManager._instance.smallImage.GetComponent<RectTransform>();
        bigRect = ImageManager._instance.bigImage.GetComponent<RectTransform>();
        // Handles both states. Turning on in delete mode adds this page to itemToDelete; otherwise
        // it selects the page and loads it. Turning off removes the page only in delete mode.
        transform.GetComponent<Toggle>().onValueChanged.AddListener((a) =>
        {
            if (transform.GetComponent<Toggle>().isOn)
            {
                Debug.Log("Toggle");
                if (SecondPageManager._instance.ToDelete)
                {
                    Debug.Log("Toggle-------");
                    SecondPageManager._instance.itemToDelete.Add(transform.parent.name);
                }
                else
                {
                    ImageManager._instance.selectImageItemIndex = transform.parent.name;
                    OnClickImageDown(false);
                }
            }
            else
            {
                Debug.Log("!Toggle");
                if (SecondPageManager._instance.ToDelete)
                {
                    Debug.Log("取消删除"+transform.parent.name);
                    SecondPageManager._instance.itemToDelete.Remove(transform.parent.name);
                }

            }
            // Runs on every toggle change, so the delete button always shows the current
            // itemToDelete count.
            SecondPageManager._instance.delete_SureBtn_Text.text = "删除(" + SecondPageManager._instance.itemToDelete.Count + ")页";
        });
        // These derived values feed only GetSign.
        app_key = CommonData.app_key.Replace("44","4");
        app_secret = CommonData.app_secret.Replace("44","4");
    }


    // Init the select image items
    public void OnClickImageDown(bool first)
    {
        // Loads this page into the editor. first is true for the initial load, which skips
        // SaveFile. It clears the undo stacks, the text, the pictures and the picture arrays
        // before starting OCR, so results from the previous page cannot mix in.
        ImageManager._instance.isPDF = isPdf;

        // Saves the previously shown page unless this is a rotation or the first load. A rotation
        // only consumes its ToRotate flag.
        if (ImageManager._instance.ToRotate==false && first == false)
        {            
            SecondPageManager._instance.SaveFile();
        }
        else
        {
            ImageManager._instance.ToRotate = false;
        }
        ImageManager._instance.smallImage_Content.localScale = Vector3.one;
        SecondPageManager._instance.ImageScaleSlider.value = 0;
        SecondPageManager._instance.percent.text = "100%";
        // Held as float so (i + 1) / count below is not integer division.
        float count = SecondPageManager._instance.content.childCount;
        for (int i = 0; i < SecondPageManager._instance.content.childCount; i++)
        {
            if (SecondPageManager._instance.content.GetChild(i).name == transform.parent.name)
            {
                // Scrolls the item bar to this page. With 4 items, the first gives 1 - 1/4 = 0.75
                // and the last gives 0.
                SecondPageManager._instance.ImageItemBar.value = 1-(i + 1) / count;
            }
        }

        ImageManager._instance.first = false;
        SecondPageManager._instance.selectFileName.text = pathText.text + "     一共 " + FirstPageManager._instance.content.childCount + " 页";
        ImageManager._instance.RevokeStack.Clear();
        ImageManager._instance.ReStoreStack.Clear();
        ImageManager._instance.ImageToTextFinish = false;
        SecondPageManager._instance.lastStr = string.Empty;
        SecondPageManager._instance.RevokeBtn.interactable = false;
        SecondPageManager._instance.RestoreBtn.interactable = false;
        SecondPageManager._instance.editList_RevokeBtn.interactable = false;
        SecondPageManager._instance.editList_RestoreBtn.interactable = false;
        // The page field shows this item's 1-based position among its siblings.
        for (int i = 0; i < transform.parent.parent.childCount; i++)
        {
            if (transform.parent.parent.GetChild(i).name == transform.parent.name)
            {
                SecondPageManager._instance.pageInputField.text =(i+1).ToString();
            }
        }

        // Destroys the picture objects created for the previous page. CaptureScreenShot enqueues
        // every picture it makes into fileImages.
        while (ImageManager._instance.fileImages.Count > 0)
        {
            GameObject item = ImageManager._instance.fileImages.Dequeue();        
            //将摄像机下的图片全部删除
            Destroy(item);
        }
        // The arrays are reset to empty rather than null so Length checks on them stay valid.
        picNameIndex = 0;
        ImageManager._instance.subPicCount = 0;
        ImageManager._instance.fileImage.SetActive(false);
        ImageManager._instance.picLoc = null;
        ImageManager._instance.subTexture = null;
        ImageManager._instance.PicRealIndex = new int[0];
        ImageManager._instance.PicRealPos_X = new int[0];
        ImageManager._instance.ImageDetail.Clear();
        ImageManager._instance.SubPic = new List<byte[]>();
        ImageManager._instance.SelectPicNum = id;
        ImageManager._instance.SelectText = string.Empty;
        ImageManager._instance.TextField.text = string.Empty;
        ImageManager._instance.fileImage.GetComponent<Image>().sprite = null;

        // Height-to-width ratio of the thumbnail. Tall images fix the preview height at 1203 and
        // derive the width, capped at 857; for example, a ratio of 2 gives a width of 601.5. Wide
        // images fix the width at 857 and scale the height.
        float scale = imageRect.sizeDelta.y / imageRect.sizeDelta.x;
        if(scale>1) 
        {
            smallRect.sizeDelta = new Vector2(Mathf.Clamp(1203 / scale, 0, 857), 1203);
            bigRect.sizeDelta = new Vector2(Mathf.Clamp(3116 / scale, 0, 2200), 3116);
        }
        else
        {
            smallRect.sizeDelta = new Vector2(857, 857*scale);
            bigRect.sizeDelta = new Vector2(2197, 2197*scale);
        }
        ImageManager._instance.smallImage.sprite = this.image.sprite;
        ImageManager._instance.bigImage.sprite = this.image.sprite;

        // Sends the thumbnail sprite's full texture as JPEG. EncodeToJPG needs a readable,
        // uncompressed texture.
        StartCoroutine(OCRIdentify(image.sprite.texture.EncodeToJPG()));
    }

    string ToBase64(byte[] bytes)
    {
        return Convert.ToBase64String(bytes);
    }

    public String Time()
    {
        // Unix time in whole seconds as a decimal string; it is sent as time_stamp and signed with
        // it.
        return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
    }

    string GetSign()
    {
        // Builds the signature input. Values are concatenated in sorted key order, the secret is
        // appended, and the result is SHA-1 hashed. The result is also kept in the sign field.
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("app_key", app_key);
        param.Add("time_stamp", time_stamp);
        param.Add("nonce_str", "fa577ce340859f9fe");
        List<string> list = new List<string>();
        list.Add("app_key");
        list.Add("time_stamp");
        list.Add("nonce_str");
        // Sorting puts the keys in the order app_key, nonce_str, time_stamp, so the values are
        // joined in that order.
        list.Sort();

        string str = "";
        foreach (string key in list)
        {
            str += param[key];
        }
        str += app_secret;
        sign = Sha1Signature(str);
        return sign;
    }


    public static string Sha1Signature(string str)
    {
        // Hashes the UTF-8 bytes. Each of the 20 digest bytes becomes two lowercase hex digits,
        // giving a 40-character string.
        using (var sha = SHA1.Create())
        {
            byte[] buffer = sha.ComputeHash(Encoding.UTF8.GetBytes(str));
            StringBuilder signature = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                signature.Append(buffer[i].ToString("x2"));
            }
            sha.Clear();
            // The "x2" format already yields lowercase, so ToLower leaves the string unchanged.
            return signature.ToString().ToLower();
        }
    }

    public IEnumerator OCRIdentify(byte[] bytes)
    {
        // Delays the work by 0.1 s before checking the cache or sending.
        yield return new WaitForSeconds(0.1f);
        // A page already identified is replayed from OCRIdentifyDic without a request, except in
        // draw mode, which always sends the cut region.
        if (ImageManager._instance.OCRIdentifyDic.ContainsKey(id)&&SecondPageManager._instance.toDraw==false)
        {
            Debug.Log(ImageManager._instance.OCRIdentifyDic.ContainsKey(ImageManager._instance.SelectPicNum));
            CommonData.WriteIntoTxt("解析过"+id);
            ObjectToString(ImageManager._instance.OCRIdentifyDic[id]);
            
        }
        else
        {
            // time_stamp must be set before GetSign runs, because the signature covers it.
            time_stamp = Time();
            base64 = ToBase64(bytes);

            WWWForm form = new WWWForm();
            form.AddField("app_key", "YOUR_APP_KEY");
            form.AddField("img", base64);
            form.AddField("img_type", "base64");
            form.AddField("time_stamp", time_stamp);
            form.AddField("nonce_str", "fa577ce340859f9fe");
            form.AddField("sign", GetSign());
            form.AddField("recog_formula", 1);
            // The endpoint address is passed through CommonData.OcrUrl before the form is posted.
            WWW www = new WWW(CommonData.OcrUrl("https://openapiai.xueersi.com/v1/api/img/ocr/general"), form);
            yield return www;
            // Only a transport error sets NotNetWork. A reply with a nonzero code is logged and
            // then ignored, and no parser runs.
            if (www.error == null)
            {
                CommonData.WriteIntoTxt("----------------" + www.text);
                UpdateManager.NotNetWork = false;
                JsonData jd = JsonMapper.ToObject(www.text);
                if ((int)jd["code"] == 0)
                {
                    CommonData.WriteIntoTxt("请求成功");

                    JsonData data = jd["data"]["recognition"];
                    // No recognition block: in normal mode the next page may be identified; in
                    // draw mode the most recent draw object, "draw_" plus drawCount-1, is
                    // destroyed.
                    if(data==null)
                    {
                        Debug.LogError("未识别成功"+id);
                        if(SecondPageManager._instance.toDraw == false)
                        {
                            FirstPageManager._instance.CanIdentifyNext = true;
                        }
                        else
                        {
                            Destroy(FirstPageManager._instance.MainPage.transform.Find("draw_"+(SecondPageManager._instance.drawCount-1)).gameObject);
                        }
                    }
                    else 
                    {
                        if (SecondPageManager._instance.toDraw == false)
                    {
                        JsonToObj(www.text);
                    }
                    else
                    {
                        // The draw-mode source sprite spans the whole cutImage with a bottom-left
                        // pivot, so the reply's pixel boxes index into it directly.
                        source_sprite = Sprite.Create(Capture._instance.cutImage,
                                                       new Rect(0,
                                                                0,
                                                                Capture._instance.cutImage.width,
                                                                Capture._instance.cutImage.height),
                                                                Vector2.zero);
                        Draw_JsonToObj(www.text);
                    }
                    }
                }
            }
            else
            {
                CommonData.WriteIntoTxt(www.error);
                UpdateManager.NotNetWork = true;
            }       
        }
    }
    /// <summary>
    /// Preferred height of a sample string under the editor Text's settings, measured through
    /// GetTextHeight.
    /// </summary>
    float GetLineHeight()
    {
        CommonData.WriteIntoTxt("文字每一行行高:" + GetTextHeight("nihao"));
        return GetTextHeight("nihao");
    }

    //相同的单张图片处理
    public void ObjectToString(Result res)
    {
        // Restores a cached page: text, pictures and detail tags. The undo stack is seeded with
        // the restored text so a revoke returns to it.
        ImageManager._instance.TextField.text = res.text;
        ImageManager._instance.ImageToTextFinish = true;
        ImageManager._instance.RevokeStack.Push(ImageManager._instance.TextField.text);

        // The position arrays are copied into fresh ImageManager arrays. Only then are pictures
        // created, because CaptureScreenShot reads subTexture, PicRealIndex and PicRealPos_X at
        // the picture's index.
        if (res.PicRealIndex.Length > 0)
        {
            ImageManager._instance.subPicCount = res.PicRealIndex.Length;

            ImageManager._instance.PicRealIndex = new int[res.PicRealIndex.Length];
            ImageManager._instance.PicRealPos_X = new int[res.PicRealIndex.Length];
            ImageManager._instance.subTexture = new Texture2D[res.PicRealIndex.Length];
            for (int i = 0; i < res.PicRealIndex.Length; i++)
            {
                ImageManager._instance.PicRealIndex[i] = res.PicRealIndex[i];
                ImageManager._instance.PicRealPos_X[i] = res.PicRealPos_X[i];
                ImageManager._instance.subTexture[i] = res.textures[i];
            }
            for (int i = 0; i < res.PicRealIndex.Length; i++)
            {
                CaptureScreenShot(i,ImageManager._instance.subTexture[i]);
            }
        }

        string[] split = new string[] { "," };
        // Splits the stored tag list, for example "Character,Pictures," into two entries;
        // RemoveEmptyEntries drops the empty piece after the trailing comma.
        string[] resultSplit = result.imageDetail.Split(split, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < resultSplit.Length; i++)
        {
            ImageManager._instance.ImageDetail.Add(resultSplit[i]);
        }
        ImageManager._instance.SelectText = ImageManager._instance.TextField.text;
        // Panel height is 30 per detail entry plus 390; for example, 10 entries give 690.
        ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta.x,
            ImageManager._instance.ImageDetail.Count * 30 + 90+300);
    }

    //单张图片处理
    public void JsonToObj(string str)
    {
        // Parses a page's OCR reply. Line positions come first, then picture crops placed by row
        // and column, then the text with indentation and blank lines rebuilt. Finally the result
        // is cached in OCRIdentifyDic and imageDicByte.
        JsonData jd = JsonMapper.ToObject(str);
        if ((int)jd["code"] == 0)
        {
            CommonData.WriteIntoTxt("请求成功");
            JsonData recognition = jd["data"]["recognition"];
            JsonData lines=null;
            if(recognition!=null)
            {
                lines= recognition["ocrLinesList"];
                if(lines!=null)
                {
                    linePosY = new int[lines.Count];
                    linePosX = new int[lines.Count];
                    lineHeight = new int[lines.Count];

                    // Only "p" lines record positions. Other line types leave zeros at their
                    // index, which later gap and indent checks read as-is.
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (lines[i]["type"].ToString() == "p")
                        {
                            JsonData data = lines[i]["data"]; 
                            if (i == 0)
                            {
                                CharactersX = new int[data.Count];
                                characters = new string[data.Count];

                                for (int j = 0; j < CharactersX.Length; j++)
                                {
                                    CharactersX[j] = int.Parse(data[j]["x"].ToString());
                                    characters[j] = data[j]["value"].ToString();
                                }

                                singleCharacterWidth = CommonData.GetCharacterSize(characters, CharactersX);
                            } 
                            linePosY[i] = int.Parse(data[0]["y"].ToString());
                            linePosX[i] = int.Parse(data[0]["x"].ToString());
                            lineHeight[i] = int.Parse(data[0]["height"].ToString());

                            // minX and singleCharacterHeight are recomputed after each "p" line
                            // from the whole arrays, so the final values come from the call for
                            // the last "p" line.
                            minX = CommonData.GetCharacterMinX(linePosX);
                            singleCharacterHeight = CommonData.GetCharacterHeight(linePosY);
                        }
                    }
                }               
            }

            //处理图片
            Debug.Log("处理图片");
            // loc holds one [x1, y1, x2, y2] box per picture in image pixels.
            JsonData pictures = jd["data"]["loc"];
            if (pictures != null && pictures.Count > 0)
            {                
                // subTexture is allocated even without lines, but positions and crops are only
                // made when lines exist.
                ImageManager._instance.subTexture = new Texture2D[pictures.Count];
                if (lines != null)
                {                   
                    ImageManager._instance.subPicCount = pictures.Count;

                    x1 = new int[pictures.Count];
                    x2 = new int[pictures.Count];
                    y1 = new int[pictures.Count];
                    y2 = new int[pictures.Count];

                  
                    ImageManager._instance.PicRealIndex = new int[pictures.Count];
                    ImageManager._instance.PicRealPos_X = new int[pictures.Count];

                    // Starts from the first line's y. This assumes at least one line exists and
                    // its entry is filled.
                    firstLinePos_Y = linePosY[0];

                    for (int i = 0; i < pictures.Count; i++)
                    {
                        x1[i] = int.Parse(pictures[i][0].ToString());
                        y1[i] = int.Parse(pictures[i][1].ToString());
                        x2[i] = int.Parse(pictures[i][2].ToString());
                        y2[i] = int.Parse(pictures[i][3].ToString());

                        // Running minimum, so each picture's row is measured from the topmost y
                        // seen so far, including earlier pictures.
                        if (firstLinePos_Y > y1[i])
                        {
                            firstLinePos_Y = y1[i];
                        }

                        // Column = pixel offset divided by character width, using integer
                        // division, then scaled and clamped to 0..1000. For example, x1=250,
                        // minX=50 and width 40 give 5, then 40 for pdf or 110 otherwise.
                        // singleCharacterWidth must be nonzero here.
                        if(isPdf)
                        {
                            ImageManager._instance.PicRealPos_X[i] = Mathf.Clamp( ((x1[i] - minX) / singleCharacterWidth) *8 , 0, 1000);
                        }
                        else
                        {
                            ImageManager._instance.PicRealPos_X[i] = Mathf.Clamp( ((x1[i] - minX) / singleCharacterWidth) * 22 , 0, 1000);
                        }
                        // Row index with float division and rounding. For example, y1=400, top 100
                        // and height 30 give round(10) = 10; CaptureScreenShot places the picture
                        // at -10*30.
                        ImageManager._instance.PicRealIndex[i] = (int)Mathf.Round((y1[i] - firstLinePos_Y) / singleCharacterHeight);

                        CaptureScreenShot(i, int.Parse(pictures[i][0].ToString()), int.Parse(pictures[i][1].ToString()), int.Parse(pictures[i][2].ToString()), int.Parse(pictures[i][3].ToString()), image.sprite);
                    }
                }
            }

            //字符处理
            JsonData chars = jd["data"]["content"];
            // Strips every "$" and turns doubled backslashes into single ones in each content
            // entry.
            string[] contents = chars != null? new string[chars.Count]:new string[0];
            if (chars != null)
            {
                Debug.Log(chars.Count);
                for (int i = 0; i < chars.Count; i++)
                {
                    string str1 = chars[i].ToString();
                    str1 = str1.Replace("$", string.Empty);
                    str1 = str1.Replace(@"\\", @"\");

                    // Indents only when the line and content counts match. It adds two spaces per
                    // character column; for example, an offset of 80 with width 40 gives four
                    // spaces.
                    if (linePosX.Length == chars.Count && linePosX[i] > minX)
                    {
                        for (int j = (linePosX[i] - minX) / singleCharacterWidth; j > 0; j--)
                        {
                            str1 = "  " + str1;
                        }
                    }
                    if (i == 0)
                    {
                        // Leading blank lines before the first text line. If it sits more than 1.5
                        // line heights below the top reference, round(gap/height)-1 newlines are
                        // added; a gap of 95 with height 30 gives 2.
                        if ((linePosY[i] - firstLinePos_Y - singleCharacterHeight) > singleCharacterHeight / 2)
                        {
                            int num = (int)(Mathf.Round((linePosY[i] - firstLinePos_Y) / singleCharacterHeight)) - 1;
                            Debug.Log(num);
                            for (; num>0; num--)
                            {
                                str1 = "\n" + str1;
                            }    
                        }
                    }
                    if (i >= 1)
                    {
                        // Same rule between consecutive lines. For example, a 95-pixel gap with
                        // height 30 exceeds 45, so round(3.17)-1 = 2 blank lines are added.
                        if (linePosY.Length == chars.Count&&(linePosY[i] - linePosY[i - 1] - singleCharacterHeight) > singleCharacterHeight / 2)
                        {
                            for (int num = (int)Mathf.Round((linePosY[i] - linePosY[i - 1]) / singleCharacterHeight) - 1; num > 0; num--)
                            {
                                str1 = "\n" + str1;
                            }
                        }
                    }
                    contents[i] = str1;
                    ImageManager._instance.TextField.text += contents[i] + "\n";
                }
            }

            ImageManager._instance.UpdateDetail();

            // Resizes the panel using the same 30-per-entry plus 390 formula as ObjectToString.
            ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta.x,
                                                                                                                    ImageManager._instance.ImageDetail.Count * 30 + 90+300);
            ImageManager._instance.ImageToTextFinish = true;
            ImageManager._instance.RevokeStack.Push(ImageManager._instance.TextField.text);

            // Copies the values into result rather than keeping the ImageManager arrays, which are
            // reassigned for the next page.
            result.text = ImageManager._instance.TextField.text;
            result.PicRealIndex = new int[ImageManager._instance.PicRealIndex.Length];
            result.PicRealPos_X = new int[ImageManager._instance.PicRealPos_X.Length];
            result.textures = new Texture2D[result.PicRealIndex.Length];
            result.imageDetail = string.Empty;
            for (int i = 0; i < result.PicRealIndex.Length; i++)
            {
                result.PicRealIndex[i] = ImageManager._instance.PicRealIndex[i];
                result.PicRealPos_X[i] = ImageManager._instance.PicRealPos_X[i];
                result.textures[i] = ImageManager._instance.subTexture[i];
            }
            // Each detail entry becomes "Pictures," if it equals "Pictures" and "Character,"
            // otherwise.
            for (int i = 0; i < ImageManager._instance.ImageDetail.Count; i++)
            {
                if (ImageManager._instance.ImageDetail[i] != "Pictures")
                {
                    result.imageDetail += "Character,";
                }
                else
                {
                    result.imageDetail += "Pictures,";
                }
            }
            CommonData.WriteIntoTxt("TIANJIA"+id);

            // This point is reached only when OCRIdentify found no entry for id, since
            // Dictionary.Add throws on a duplicate key.
            ImageManager._instance.OCRIdentifyDic.Add(id, result);
            FirstPageManager._instance.CanIdentifyNext = true;
            ImageManager._instance.SelectText = ImageManager._instance.TextField.text;
            // Serialized form: the detail tags, the marker "textByte", the text, then one record
            // per picture. Each record is "SubTexture", row, width, height, JPEG byte length and
            // Base64 JPEG, separated by commas.
            if(  ImageManager._instance.imageDicByte.ContainsKey(id) == false)
            {
                string detail = string.Empty;
                for (int i = 0; i < ImageManager._instance.ImageDetail.Count; i++)
                {
                    if (ImageManager._instance.ImageDetail[i] != "Pictures")
                    {
                        detail += "Character,";
                    }
                    else
                    {
                        detail += "Pictures,";
                    }
                }
                // Encoding.Default depends on the platform, so the bytes must be decoded with the
                // same encoding.
                byte[] DetailBytes = Encoding.Default.GetBytes( detail + "textByte" + ImageManager._instance.TextField.text);
                byte[] AllBytes;
                string base64str = string.Empty;
                if (pictures != null && pictures.Count > 0) 
                {             
                    for (int i = 0; i < ImageManager._instance.subPicCount; i++)
                    {
                        // Pairs SubPic[i] with subTexture[i], relying on CaptureScreenShot adding
                        // to SubPic in the same order as the picture index.
                        base64str +=  "SubTexture" + ImageManager._instance.PicRealIndex[i] + "," + ImageManager._instance.subTexture[i].width + "," + ImageManager._instance.subTexture[i].height + "," + ImageManager._instance.SubPic[i].Length + "," + Convert.ToBase64String(ImageManager._instance.SubPic[i]);
                    }
                    byte[] strBytes = Encoding.Default.GetBytes(base64str);
                    // Concatenates the detail bytes and then the picture records into one array.
                    AllBytes = new byte[DetailBytes.Length+strBytes.Length];
                    for (int i = 0; i < DetailBytes.Length; i++)
                    {
                        AllBytes[i] = DetailBytes[i];
                    }
                    for (int i = 0; i < strBytes.Length; i++)
                    {
                        AllBytes[DetailBytes.Length+i] = strBytes[i];
                    }
                }
                else
                {
                    AllBytes = new byte[DetailBytes.Length];
                    for (int i = 0; i < DetailBytes.Length; i++)
                    {
                        AllBytes[i] = DetailBytes[i];
                    }
                }               
                ImageManager._instance.imageDicByte.Add(id,AllBytes);
            }            
        }
    }

    public void DrawData_Reset()
    {
        // Clears the ImageManager picture data and all draw-mode bookkeeping so the next drawn
        // region starts at row 0 with no earlier pictures.
        ImageManager._instance.subPicCount = 0;
        ImageManager._instance.picLoc = null;
        ImageManager._instance.subTexture = null;
        ImageManager._instance.PicRealIndex = new int[0];
        ImageManager._instance.PicRealPos_X = new int[0];
        ImageManager._instance.ImageDetail.Clear();
        ImageManager._instance.SubPic = new List<byte[]>();

        picNameIndex = 0;
        lastIndex = 0;
        picIsLast = false;
        lastPicLine = 0;
        drawFirst_TextLine = 0;
        picCount = 0;
        lastTextLine = 0;
        LastPicLastLine = 0;
    linePosX = new int[0] ;
        linePosY = new int[0] ;
        minX = 0;
        firstLinePos_Y = 0;
    x1 = new int[0] ;
        y1 =new int[0];
        x2 = new int[0];
        y2 = new int[0];
}

    //绘制区域转换数据
    private void Draw_JsonToObj(string str)
    {
        // Drawn regions are always laid out as ordinary images, with no one-third scaling.
        isPdf = false;//绘制区域默认为普通图片
        ImageManager._instance.isPDF = isPdf;
        linePosY = new int[0];
        linePosX = new int[0];
        minX = 0;
        JsonData jd = JsonMapper.ToObject(str);
        if ((int)jd["code"] == 0)
        {
            Debug.Log("绘制区域---识别成功");
            JsonData recognition = jd["data"]["recognition"];
            JsonData lines =null;
            if (recognition != null)
            {
                // Unlike JsonToObj, the text is not cleared first, so each region's text is
                // appended below the existing content.
                lines= recognition["ocrLinesList"];                
                if(lines!=null)
                {
                    linePosY = new int[lines.Count];
                    linePosX = new int[lines.Count];                    
                    for (int i = 0; i < lines.Count; i++)
                    {
                        JsonData data = lines[i]["data"];
                        if (lines[i]["type"].ToString() == "p")
                        {
                            linePosY[i] = int.Parse(data[0]["y"].ToString());
                            linePosX[i] = int.Parse(data[0]["x"].ToString());
                            if (i == 0)
                            {
                                drawFirst_TextLine = linePosY[0];
                            }
                        }
                    }
                    // Height and minX are computed once, after all lines are read.
                    singleCharacterHeight = CommonData.GetCharacterHeight(linePosY);//添加检测到的单独字符的高度
                    minX = CommonData.GetCharacterMinX(linePosX);
                }                
            }           

            //处理图片
            JsonData pictures = jd["data"]["loc"];

            // If earlier regions placed pictures, their data is saved before the arrays are
            // reallocated to hold old plus new pictures.
            if (pictures != null && pictures.Count > 0)
            {
                if(picCount!=0)
                {
                    SaveData();
                }

                // New arrays hold picCount old slots followed by this region's pictures. GetData
                // refills the old slots, and new pictures start at index picCount.
                ImageManager._instance.subTexture = new Texture2D[pictures.Count + picCount];
                ImageManager._instance.subPicCount = pictures.Count + picCount;
                x1 = new int[pictures.Count];
                x2 = new int[pictures.Count];
                y1 = new int[pictures.Count];
                y2 = new int[pictures.Count];

                ImageManager._instance.PicRealIndex = new int[pictures.Count + picCount];
                ImageManager._instance.PicRealPos_X = new int[pictures.Count + picCount];
                if (picCount != 0)
                {
                    GetData();
                }

                for (int i = 0; i < pictures.Count; i++)
                {                    
                    x1[i] = int.Parse(pictures[i][0].ToString());
                    y1[i] = int.Parse(pictures[i][1].ToString());
                    x2[i] = int.Parse(pictures[i][2].ToString());
                    y2[i] = int.Parse(pictures[i][3].ToString());

                    if (i == 0)
                    {
                        // The top reference is the higher of the first picture top and the first
                        // text line. For example, y1=40 and a text line at 60 give 40.
                        if(y1[0]<drawFirst_TextLine)
                        {
                            firstLinePos_Y = y1[0];
                        }
                        else
                        {
                            firstLinePos_Y = drawFirst_TextLine;
                        }
                        // minX zero means no text lines set it, so the first picture's left edge
                        // is used; a smaller picture edge also replaces it.
                        if (minX == 0|| minX>x1[0])
                        {
                            minX = x1[0];
                        }
                        
                    }
                    Debug.Log(picCount);

                    // Row offset by lastIndex so this region's pictures sit below the previous
                    // content. Column uses factor 16 with integer division, and
                    // singleCharacterWidth must be nonzero.
                    ImageManager._instance.PicRealIndex[picCount] = lastIndex+(int)Mathf.Round((y1[i] - firstLinePos_Y) / singleCharacterHeight);
                    ImageManager._instance.PicRealPos_X[picCount] = Mathf.Clamp( ((x1[i] - minX) / singleCharacterWidth) * 16 , 0, 1000);
                    ImageManager._instance.UpdateDetail();
                    // picCount is incremented only after the position arrays are written, so
                    // CaptureScreenShot reads the slot just filled.
                    CaptureScreenShot(picCount++, x1[i], y1[i], x2[i], y2[i], source_sprite);
                }
            }
            JsonData chars = jd["data"]["content"];
            string[] contents = chars != null ? new string[chars.Count] :new string[0];
            Debug.Log("处理文本"+contents.Length);
            // Assumes content entries do not outnumber the OCR lines, since linePosY and linePosX
            // are indexed by the content index.
            if (lines != null)
            {
                Debug.Log(contents.Length);
                for (int i = 0; i < contents.Length; i++)
                {
                    string str1 = chars[i].ToString();
                    str1 = str1.Replace("$", string.Empty);
                    str1 = str1.Replace(@"\\", @"\");
                    if (i == 0)
                    {
                        if ((linePosY[i] - firstLinePos_Y - singleCharacterHeight) > singleCharacterHeight / 2)
                        {
                            int num=(int)(Mathf.Round((linePosY[i] - firstLinePos_Y) / singleCharacterHeight))-1;
                            Debug.Log(num);
                            for (; num>0; num--)
                            {
                                str1 = "\n" + str1;
                            }
                        }
                        // If the previous region ended on a picture, newlines push this text past
                        // it. For example, LastPicLastLine 12 and lastTextLine 9 give 4 newlines.
                        if (picIsLast)
                        {
                            for (int num = (LastPicLastLine-lastTextLine)+1; num > 0; num--)
                            {

                                str1 = "\n" + str1;
                            }
                        }
                    }
                    if (i >= 1)
                    {
                        if (linePosY.Length == contents.Length && (linePosY[i] - linePosY[i - 1] - singleCharacterHeight) > singleCharacterHeight / 2)
                        {
                            for (int num = (int)Mathf.Round((linePosY[i] - linePosY[i - 1]) / singleCharacterHeight) - 1; num > 0; num--)
                            {
                                str1 = "\n" + str1;
                            }
                        }
                    }
                    // Indentation here uses a fixed 15 pixels per two-space step; an offset of 47
                    // gives 3 steps.
                    for (int x = (int)((linePosX[i] - minX) / 15f); x > 0; x--)
                    {
                        str1 = "  " + str1;
                    }
                    contents[i] = str1;
                    ImageManager._instance.TextField.text += contents[i] + "\n";
                }
            }
            ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(ImageManager._instance.TextField.transform.parent.GetComponent<RectTransform>().sizeDelta.x,
                                                                                                                    ImageManager._instance.ImageDetail.Count * 30 + 90+300);       
            if(pictures != null && pictures.Count>0)
            {                
                // Last picture height in 30-unit rows plus one; for example, a 95-pixel box gives
                // 3+1 = 4.
                lastPicLine = (y2[pictures.Count - 1] - y1[pictures.Count - 1]) / 30 + 1;
                LastPicLastLine = ImageManager._instance.PicRealIndex[picCount - 1] + lastPicLine;
                // The number of newlines in the whole text gives the row after the last text line.
                lastTextLine= ImageManager._instance.TextField.text.Split(new string[] { "\n" }, StringSplitOptions.None).Length-1;
                // The next region starts after whichever ends lower. A tie counts as the picture
                // being last.
                if(LastPicLastLine<lastTextLine)
                {
                    lastIndex = lastTextLine;
                    picIsLast = false;
                }
                else
                {
                    lastIndex = LastPicLastLine;
                    picIsLast = true;
                }
            }
            else
            {
                picIsLast = false;
                lastIndex=ImageManager._instance.TextField.text.Split(new string[] { "\n" }, StringSplitOptions.None).Length-1;
            }
        }
    }

    void SaveData()
    {
        // With an empty subTexture, the earlier last_ copies are kept. Callers reach this only
        // when picCount is nonzero.
        if(ImageManager._instance.subTexture.Length>0)
        {
            int count = ImageManager._instance.subTexture.Length;

            last_subTexture = new Texture2D[count];
            last_PicRealIndex = new int[count];
            last_PicRealPos_X= new int[count];

            for (int i = 0; i < count; i++)
            {
                last_subTexture[i] = ImageManager._instance.subTexture[i];
                last_PicRealIndex[i] = ImageManager._instance.PicRealIndex[i];
                last_PicRealPos_X[i] = ImageManager._instance.PicRealPos_X[i];
            }
        }        
    }
    /// <summary>
    /// Restores saved pictures into the first slots. The new arrays were sized picCount plus new
    /// pictures, and picCount equals the saved length.
    /// </summary>
    void GetData()
    {
        for (int i = 0; i < last_subTexture.Length; i++)
        {
            ImageManager._instance.subTexture[i] = last_subTexture[i];
            ImageManager._instance.PicRealIndex[i] = last_PicRealIndex[i];
            ImageManager._instance.PicRealPos_X[i] = last_PicRealPos_X[i];            
        }
    }
    float GetTextHeight(string str)
    {
        Text text = ImageManager._instance.TextField.transform.Find("Text").GetComponent<Text>();
        TextGenerator textGenerator = text.cachedTextGeneratorForLayout;
        // Measures preferred height for str using the editor Text component's generation settings.
        TextGenerationSettings tempSetting = text.GetGenerationSettings(new Vector2(text.rectTransform.rect.x, 0));

        return textGenerator.GetPreferredHeight(str, tempSetting);
    }

    void CaptureScreenShot(int num, int x1, int y1, int x2, int y2, Sprite source = null)
    {
        CommonData.WriteIntoTxt(x1+","+y1+","+x2+","+y2);
        // Crops a box from source into subTexture[num], stores its JPEG in SubPic, and creates a
        // picture object under TextField at the row and column in slot num. A null source does
        // nothing.
        if (source != null)
        {
            ImageManager._instance.subTexture[num] = new Texture2D(x2- x1, y2- y1);
            //像素replace，将源图片的像素点一个个复制到截取的图片上
            Color[] tempColors = source.texture.GetPixels(x1,  source.texture.height - y2, x2 - x1, y2 - y1);
            ImageManager._instance.subTexture[num].SetPixels(tempColors);
            ImageManager._instance.subTexture[num].Apply();

            // SubPic order follows the call order, which the serialization in JsonToObj relies on.
            ImageManager._instance.SubPic.Add(ImageManager._instance.subTexture[num].EncodeToJPG());

            GameObject pic = new GameObject();
            pic.name = "pic_" + picNameIndex++;

            pic.AddComponent<RectTransform>();
            pic.AddComponent<Image>();
            pic.AddComponent<ImageEdit>();
            pic.AddComponent<BoxCollider>();
            pic.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            pic.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            // Top-left pivot, so anchoredPosition is the picture's top-left corner.
            pic.GetComponent<RectTransform>().pivot =new Vector2(0,1);
            pic.transform.parent = ImageManager._instance.TextField.transform;

            if (isPdf)
            {
                // pdf-like pages display crops at one third of their pixel size; a 300 by 150 crop
                // shows as 100 by 50.
                float x = (x2 - x1)/ 3f;
                float y = (y2 - y1)/ 3f;
                pic.GetComponent<RectTransform>().sizeDelta = new Vector2(x,y);
                pic.GetComponent<RectTransform>().localScale = Vector3.one;
                // x is the column value and y is row times -30, matching the 30 units per line
                // used in the panel height.
                pic.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(ImageManager._instance.PicRealPos_X[num], -(ImageManager._instance.PicRealIndex[num]) * 30, 0);
                pic.GetComponent<Image>().sprite = Sprite.Create(ImageManager._instance.subTexture[num],
                                                                              new Rect(0,
                                                                                       0,
                                                                                       ImageManager._instance.subTexture[num].width,
                                                                                       ImageManager._instance.subTexture[num].height),
                                                                                       new Vector2(0.5f, 1));
                pic.GetComponent<BoxCollider>().size = new Vector3(x, y, 1);

                // Centers the collider on the rectangle that hangs down and right from the pivot;
                // a 100 by 50 size gives center (50, -25).
                pic.GetComponent<BoxCollider>().center = new Vector3(x / 2, -y / 2, 0);
            }
            else
            {
                pic.GetComponent<RectTransform>().sizeDelta = new Vector2(x2 - x1, y2 - y1);
                pic.GetComponent<RectTransform>().localScale = Vector3.one;
                pic.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(ImageManager._instance.PicRealPos_X[num], -(ImageManager._instance.PicRealIndex[num]) * 30, 0);
                pic.GetComponent<Image>().sprite = Sprite.Create(ImageManager._instance.subTexture[num],
                                                                              new Rect(0,
                                                                                       0,
                                                                                       ImageManager._instance.subTexture[num].width,
                                                                                       ImageManager._instance.subTexture[num].height),
                                                                                       new Vector2(0.5f, 1));
                pic.GetComponent<BoxCollider>().size = new Vector3(x2 - x1, y2 - y1, 1);

                pic.GetComponent<BoxCollider>().center = new Vector3((x2 - x1) / 2f, -(y2 - y1) / 2f, 0);
            }

            // Queued so the next OnClickImageDown destroys it.
            ImageManager._instance.fileImages.Enqueue(pic);
        }
    }
    void CaptureScreenShot(int num,Texture2D texture)
    {

            // Rebuilds a picture object from an existing texture. The sprite and JPEG come from
            // subTexture[num], which must already be set, while the sizes come from texture.
            ImageManager._instance.SubPic.Add(ImageManager._instance.subTexture[num].EncodeToJPG());

            GameObject pic = new GameObject();
            pic.name = "pic_" + picNameIndex++;

            pic.AddComponent<RectTransform>();
            pic.AddComponent<Image>();
            pic.AddComponent<ImageEdit>();
            pic.AddComponent<BoxCollider>();
            pic.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            pic.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            pic.GetComponent<RectTransform>().pivot =new Vector2(0,1);
            pic.transform.parent = ImageManager._instance.TextField.transform;

            if(isPdf)
            {
            // Same one-third scale for pdf-like pages; sixths center the collider on that
            // one-third rectangle.
            pic.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width / 3f, texture.height / 3f);
            pic.GetComponent<RectTransform>().localScale = Vector3.one;
            pic.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(ImageManager._instance.PicRealPos_X[num], -(ImageManager._instance.PicRealIndex[num]) * 30, 0);
            pic.GetComponent<Image>().sprite = Sprite.Create(ImageManager._instance.subTexture[num],new Rect(0,0,ImageManager._instance.subTexture[num].width,ImageManager._instance.subTexture[num].height),new Vector2(0.5f, 1));
            pic.GetComponent<BoxCollider>().size = new Vector3(texture.width / 3f, texture.height / 3f, 1);
            pic.GetComponent<BoxCollider>().center = new Vector3(texture.width / 6f, -texture.height / 6f, 0);
            }
            else
            {
            pic.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width, texture.height);
            pic.GetComponent<RectTransform>().localScale = Vector3.one;
            pic.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(ImageManager._instance.PicRealPos_X[num], -(ImageManager._instance.PicRealIndex[num]) * 30, 0);
            pic.GetComponent<Image>().sprite = Sprite.Create(ImageManager._instance.subTexture[num],new Rect(0,0,ImageManager._instance.subTexture[num].width,ImageManager._instance.subTexture[num].height),new Vector2(0.5f, 1));
            pic.GetComponent<BoxCollider>().size = new Vector3(texture.width, texture.height, 1);
            pic.GetComponent<BoxCollider>().center = new Vector3(texture.width / 2f, -texture.height / 2f, 0);
            }
 

            ImageManager._instance.fileImages.Enqueue(pic);
    }
    void Update()
    {
    }
}
