/*
 * Checks that a PDF turns into one list item per page, named from the file with a zero-based page
 * suffix, and that feedback goes out by mail. PDFs are written by Session.Pdf. Mail arrival is
 * checked by reading the log file the mail server writes, and both that file's path and the SMTP
 * port come from environment variables. The port is changed for the second half of the mail test
 * and restored in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Opening PDF files, and sending feedback by e-mail.</summary>
public class PdfAndMailTests
{
    [Fact]
    public void Two_page_pdf_becomes_two_pages_shown_big_and_recognised_in_turn()
    {
        using (var s = new Session())
        {
            // A file with a .pdf name but no PDF content must add no page.
            File.WriteAllText(Path.Combine(s.Folder, "bad.pdf"), "not a pdf");
            Session.Do("choose " + Path.Combine(s.Folder, "bad.pdf"), "click Panel/FirstPage/rightbg/open/Top/Image/bag");
            Player.RunFor(1);
            Assert.Equal(0, FirstPageManager._instance.content.childCount);

            Session.Do("choose " + s.Pdf("doc.pdf", "First page of the file", "Second page of the file"), "click Panel/SecondPage/Tools/OpenBtn");
            // The first page of the PDF shows before the second, so the test waits for a count of
            // 1.
            Assert.True(Session.Until(() => FirstPageManager._instance.content.childCount == 1, 20));
            Assert.Equal("doc.pdf_0", Session.Label(Session.Item(0) + "/Label"));
            Assert.Equal(new Vector2(857, 1203), ImageManager._instance.smallImage.rectTransform.sizeDelta);
            Assert.Equal(new Vector2(2197, 3116), ImageManager._instance.bigImage.rectTransform.sizeDelta);
            Assert.True(Session.Until(() => Session.Recognised(0) && Session.Recognised(1)));
            Assert.Equal("doc.pdf_1", Session.Label(Session.Item(1) + "/Label"));
            // The second page's texture width is allowed a margin of 5 either side of 2100.
            Assert.InRange(Session.Get<Image>(Session.Item(1) + "/Image").sprite.texture.width, 2095, 2105);
            Assert.EndsWith("一共 2 页", Session.Label("Panel/SecondPage/Tools/FileName"));
            Assert.Contains("First page", ImageManager._instance.OCRIdentifyDic[0].text);
            Assert.Contains("Second page", ImageManager._instance.OCRIdentifyDic[1].text);
        }
    }

    [Fact]
    public void Two_pdfs_dropped_together_list_their_pages_in_order()
    {
        using (var s = new Session())
        {
            Session.Do("drop 700 200 " + s.Pdf("a.pdf", "Alpha one", "Alpha two") + " " + s.Pdf("b.pdf", "Bravo one", "Bravo two"));
            Assert.True(Session.Until(() => FirstPageManager._instance.content.childCount == 4, 20));
            Player.RunFor(1);
            // Both files' pages are listed in the order they were dropped, a's pages first and
            // then b's.
            Assert.Equal(new[] { "a.pdf_0", "a.pdf_1", "b.pdf_0", "b.pdf_1" }, Enumerable.Range(0, FirstPageManager._instance.content.childCount).Select(i => Session.Label(Session.Item(i) + "/Label")));
        }
    }

    [Fact]
    public void Feedback_is_mailed_to_the_stand_in_server_and_a_stopped_server_still_shows_the_toast()
    {
        // The earlier port is kept so that the finally block can put it back.
        string log = Environment.GetEnvironmentVariable("MAIL_STUB_LOG") ?? "/tmp/mail-stub.log", port = Environment.GetEnvironmentVariable("AISCANNER_SMTP_PORT");
        const string page = "Panel/FirstPage/rightbg/feedback/";
        string Received() => File.Exists(log) ? File.ReadAllText(log) : string.Empty;
        using (new Session())
        {
            // A new GUID makes this run's advice unique, so it can be found in a log that other
            // runs also write to.
            string advice = "识别很准 " + Guid.NewGuid().ToString("N");
            Session.Do("click Panel/FirstPage/leftbg/FeedBack", "type " + page + "InputAdvice " + advice, "type " + page + "EmailAddress user@example.com", "click " + page + "Submit");
            Assert.Equal("您的反馈已经发送成功！", Session.Label("Panel/FirstPage/rightbg/SuccessToast/Text"));
            // After sending, both input fields are cleared; concatenating them tests both at once.
            Assert.Equal(string.Empty, Session.Get<InputField>(page + "InputAdvice").text + Session.Get<InputField>(page + "EmailAddress").text);
            Assert.True(Session.Until(() => Received().Contains(advice), 20));
            // Only the last message in the log is checked, so older messages cannot satisfy the
            // assertions.
            string message = Received().Substring(Received().LastIndexOf("MAIL FROM"));
            Assert.Contains("MAIL FROM: <your_from_email@example.com>", message);
            Assert.Contains("RCPT TO: <your_to_email@example.com>", message);
            Assert.Contains("Subject: 录题反馈", message);
            Assert.Contains("来自user@example.com", message);

            try
            {
                // With the port set to 9 the message does not arrive, yet the success toast still
                // shows.
                Environment.SetEnvironmentVariable("AISCANNER_SMTP_PORT", "9");
                Session.Do("type " + page + "InputAdvice lost " + advice, "type " + page + "EmailAddress user@example.com", "click " + page + "Submit");
                Assert.Equal("您的反馈已经发送成功！", Session.Label("Panel/FirstPage/rightbg/SuccessToast/Text"));
                Player.RunFor(2);
                Assert.DoesNotContain("lost " + advice, Received());
            }
            finally
            {
                Environment.SetEnvironmentVariable("AISCANNER_SMTP_PORT", port);
            }
        }
    }
}
