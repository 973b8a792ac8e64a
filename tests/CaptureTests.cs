using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Formula capture and region recognition by dragging a box over what the screen shows.</summary>
public class CaptureTests
{
    const string Tools = "Panel/SecondPage/Tools/";
    const string Formula = "Panel/CapturePanel/FormulaPanel";

    /// <summary>A recognised page open, and the screen showing text lines from 200 pixels down.</summary>
    static void Prepare(Session s, int width, int height, params string[] lines)
    {
        Session.Open(s.Page("page.png", new[] { "Page under the box" }, false));
        // At height 720 the first line, 200 pixels from the top, sits near y = 520 from the
        // bottom, inside the y 530 to 450 span the boxes use.
        Session.Do("screen " + s.Page("screen.png", lines, false, width, height, 48, 200));
    }

    /// <summary>Presses at one point and releases at another, in screen pixels from the bottom-left.</summary>
    static void Box(float x1, float y1, float x2, float y2, string button = "")
    {
        // The order is move, press, move, release, so the press point is the box's first corner,
        // and swapping the corners gives the reversed boxes the tests expect to be rejected. An
        // empty button leaves "down " and "up " with no number, which Player.Do reads as button 0.
        Session.Do($"mouse {x1} {y1}", "down " + button, $"mouse {x2} {y2}", "up " + button);
        // A fifth of a second of frames lets the input and its handlers take effect before the
        // test checks.
        Player.RunFor(0.2f);
    }

    /// <summary>A recognition service on this machine that answers every request with the same reply.</summary>
    static HttpListener Service(string reply, out string address)
    {
        // Binding port 0 makes the system pick a free port, and the probe is stopped at once so
        // the HttpListener can take that port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(address + "/");
        listener.Start();
        Task.Run(() =>
        {
            try
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    // The request body is read to the end before replying, whatever it contains.
                    context.Request.InputStream.CopyTo(Stream.Null);
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        });
        return listener;
    }

    [Fact]
    public void Formula_box_shows_the_text_copy_puts_it_on_the_clipboard_and_wrong_boxes_show_the_wrong_panel()
    {
        using (var s = new Session())
        {
            Prepare(s, 1280, 720, "x + y = 10");
            Session.Do("click " + Tools + "CaptureBtn");
            Assert.True(Session.Active("Panel/CapturePanel/Tip"));
            Box(40, 530, 420, 450);
            // Capture mode is already off right after the box is released, while the formula panel
            // may take up to 20 s to appear.
            Assert.False(SecondPageManager._instance.ToCapture);
            Assert.True(Session.Until(() => Session.Active(Formula), 20));
            string latex = Session.Get<InputField>(Formula + "/bg/latex/InputField").text;
            Assert.Contains("10", latex);
            // The recognised LaTeX must show both in the editable field and in the rendered
            // formula, and the copy button then puts that same text on Player.clipboard.
            Assert.Equal(latex, Session.Get<TEXDraw>(Formula + "/bg/formula/TEXDraw").text);
            Session.Do("click " + Formula + "/bg/copy");
            Assert.Equal(latex, Player.clipboard);
            Assert.False(Session.Active("Panel/CapturePanel"));

            Session.Do("click " + Tools + "CaptureBtn");
            // The same corners in reverse order are rejected with WrongPanel within 5 s.
            Box(420, 450, 40, 530);
            Assert.True(Session.Until(() => Session.Active("Panel/CapturePanel/WrongPanel"), 5));
            Session.Do("click Panel/CapturePanel/WrongPanel/bg/sure");
            Assert.False(Session.Active("Panel/CapturePanel"));

            Session.Do("click " + Tools + "CaptureBtn");
            // A box below the text, over an empty part of the screen, also ends on WrongPanel once
            // recognition answers.
            Box(700, 300, 900, 100);
            Assert.True(Session.Until(() => Session.Active("Panel/CapturePanel/WrongPanel"), 20));
            // After dismissing it, restarting capture and pressing button 1 leaves neither capture
            // mode nor the panel open.
            Session.Do("click Panel/CapturePanel/WrongPanel/bg/sure", "click " + Tools + "CaptureBtn", "down 1");
            Assert.False(SecondPageManager._instance.ToCapture || Session.Active("Panel/CapturePanel"));

            // Under this address the same box that succeeded earlier now ends on WrongPanel.
            Session.Through("http://127.0.0.1:9", () =>
            {
                Session.Do("click " + Tools + "CaptureBtn");
                Box(40, 530, 420, 450);
                Assert.True(Session.Until(() => Session.Active("Panel/CapturePanel/WrongPanel"), 20));
            });
        }
    }

    [Fact]
    public void Region_boxes_add_markers_and_their_text_in_order_and_wrong_or_empty_boxes_do_not()
    {
        using (var s = new Session())
        {
            // The empty middle line leaves a gap between the two regions' rows.
            Prepare(s, 1280, 720, "            Region one here", "", "            Region two there");
            Session.Do("click " + Tools + "redraw");
            Assert.True(SecondPageManager._instance.toDraw);
            Assert.Equal(string.Empty, Session.Editor);
            Box(190, 530, 700, 450);
            // The draw_0 marker appears as soon as the box is released, while its text reaches the
            // editor only after recognition.
            Assert.True(Session.Active("Panel/SecondPage/draw_0"));
            Assert.True(Session.Until(() => Session.Editor.Contains("Region one"), 20));
            Box(190, 380, 700, 300);
            Assert.True(Session.Until(() => Session.Editor.Contains("Region two"), 20));
            // The second region's text must follow the first, and markers are numbered in the
            // order they were drawn.
            Assert.True(Session.Editor.IndexOf("Region one") < Session.Editor.IndexOf("Region two"));
            Assert.True(Session.Active("Panel/SecondPage/draw_1"));

            // This small box lies over empty screen; the wait holds once no draw_2 exists, whether
            // none was made or one was made and removed.
            Box(600, 200, 650, 150);
            Assert.True(Session.Until(() => Player.Find("Panel/SecondPage/draw_2") == null, 20));

            // A reversed box shows WrongPanel at once and also ends region drawing.
            Box(700, 300, 190, 380);
            Assert.True(Session.Active("Panel/SecondPage/WrongPanel"));
            Assert.False(SecondPageManager._instance.toDraw);
        }
    }

    [Fact]
    public void Replies_without_a_picture_list_cache_the_page_and_a_region_box_still_sets_the_next_row()
    {
        // The fixed reply carries one line of two words and a null loc, so it holds no picture
        // list.
        const string reply = "{\"code\":0,\"message\":\"success\",\"data\":{\"recognition\":{\"ocrId\":\"x\",\"ocrLinesList\":[{\"type\":\"p\",\"data\":[" +
            "{\"x\":100,\"y\":50,\"height\":40,\"value\":\"No\"},{\"x\":160,\"y\":50,\"height\":40,\"value\":\"pictures\"}]}]},\"content\":[\"No pictures\"],\"loc\":null}}";
        using (Service(reply, out string address))
        using (var s = new Session())
        {
            Session.Through(address, () =>
            {
                Prepare(s, 1280, 720, "Any words");
                // Right after Prepare, the page's recognised text from this reply is already
                // cached under index 0.
                Assert.Contains("No pictures", ImageManager._instance.OCRIdentifyDic[0].text);
                Session.Do("click " + Tools + "redraw");
                Box(190, 530, 700, 450);
                Assert.True(Session.Until(() => Session.Editor.Contains("No pictures"), 20));
                Player.RunFor(0.2f);
                // The split count minus one is the editor's number of line breaks, for example 1
                // for "a", newline, "b"; the first item's lastIndex must match it, so the next
                // region goes on the following row.
                Assert.Equal(Session.Editor.Split('\n').Length - 1, Session.Get<ClickImageDown>(Session.Item(0)).lastIndex);
            });
        }
    }

    [Fact]
    public void Maximised_window_scales_the_page_bounds_with_the_screen_width()
    {
        using (var s = new Session())
        {
            Session.Do("click Panel/Top/maxBtn");
            Player.RunFor(0.1f);
            Assert.Equal(1920, Screen.width);
            Prepare(s, 1920, 1080, "                  Wide screen words");
            Session.Do("click " + Tools + "redraw");
            Box(230, 800, 1000, 700);
            // At this width the first box adds no marker, while the second one, reaching higher
            // and further right, does; which boxes count depends on the page bounds at the wider
            // screen.
            Assert.Null(Player.Find("Panel/SecondPage/draw_0"));
            Box(300, 900, 1060, 740);
            Assert.True(Session.Active("Panel/SecondPage/draw_0"));
            Assert.True(Session.Until(() => Session.Editor.Contains("Wide screen"), 20));
        }
    }
}
