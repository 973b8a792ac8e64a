/*
 * Follows a file from choosing or dropping it to a recognised page. The tests check the list item,
 * the shared sprite, the layout of the text, which files are accepted, the order of recognition,
 * cached edits, history across two runs and a failing recognition service. Most waits use
 * Session.Recognised, which needs both a stored result for the page id and FirstPageManager's
 * CanIdentifyNext flag. A page therefore counts as done only once the queue is free for the next
 * page.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Opening images, their recognition and layout, the page list, drops and history.</summary>
public class OpenImageTests
{
    /// <summary>
    /// The empty line and the leading spaces make the layout keep a vertical gap and an indent.
    /// </summary>
    static readonly string[] Lines = { "The quick brown fox jumps", "over the lazy dog today.", "", "   Indented after a gap." };

    [Fact]
    public void Opened_png_is_listed_shown_and_laid_out_with_its_picture()
    {
        using (var s = new Session())
        {
            string page = s.Page("page.png", Lines);
            // With no file chosen, the click keeps the first page on show.
            Session.Do("click Panel/FirstPage/rightbg/open/Top/Image/bag");
            Assert.True(Session.Active("Panel/FirstPage"));
            Session.Do("choose " + page, "click Panel/FirstPage/rightbg/open/Top/Image/bag");
            Assert.True(Session.Active("Panel/SecondPage"));
            // A progress slider shows while recognition runs; it is checked as gone 0.2 seconds
            // after the result arrives.
            Assert.True(Session.Until(() => Session.Active("Panel/SecondPage/Slider"), 5));
            Assert.True(Session.Until(() => Session.Recognised(0)));
            Player.RunFor(0.2f);
            Assert.False(Session.Active("Panel/SecondPage/Slider"));

            Assert.Equal("page.png", Session.Label(Session.Item(0) + "/Label"));
            Sprite sprite = Session.Get<Image>(Session.Item(0) + "/Image").sprite;
            // The thumbnail, the small image and the big image all share one sprite object.
            Assert.Same(sprite, ImageManager._instance.smallImage.sprite);
            Assert.Same(sprite, ImageManager._instance.bigImage.sprite);
            Assert.EndsWith("一共 1 页", Session.Label("Panel/SecondPage/Tools/FileName"));

            string[] text = Session.Editor.Split('\n');
            Assert.Equal("The quick brown fox jumps", text[0]);
            Assert.Equal("over the lazy dog today.", text[1]);
            // The blank line is kept as an empty editor line, not merged away.
            Assert.Equal(string.Empty, text[2]);
            // The indent comes out as one or more pairs of spaces before the text.
            Assert.Matches("^( {2})+Indented after a gap\\.$", text[3]);
            Assert.NotNull(ImageManager._instance.TextField.transform.Find("pic_0"));
            int row = ImageManager._instance.PicRealIndex[0];
            // The picture block sits below the four text lines, on a row from 5 to 7, and that
            // row's detail entry is "Pictures".
            Assert.InRange(row, 5, 7);
            Assert.Equal("Pictures", ImageManager._instance.ImageDetail[row]);
        }
    }

    [Fact]
    public void Two_files_dropped_together_become_two_pages_recognised_in_turn()
    {
        using (var s = new Session())
        {
            string first = s.Page("first.jpg", new[] { "First page here" }, false);
            string second = s.Page("second.bmp", new[] { "Second page there" }, false);
            // The drop at 100,100 adds no page, and the drop at 600,200 opens both files, so two
            // items result.
            Session.Do("drop 100 100 " + first, "drop 600 200 " + first + " " + second);
            Assert.True(Session.Until(() => Session.Recognised(0) && Session.Recognised(1)));
            Assert.Equal("first.jpg", Session.Label(Session.Item(0) + "/Label"));
            Assert.Equal("second.bmp", Session.Label(Session.Item(1) + "/Label"));
            Assert.Equal(2, FirstPageManager._instance.content.childCount);
            Assert.Contains("First page", ImageManager._instance.OCRIdentifyDic[0].text);
            Assert.Contains("Second page", ImageManager._instance.OCRIdentifyDic[1].text);

            // A drop on the main page does nothing.
            Session.Do("drop 600 200 " + first);
            // Half a second is waited so that a page added late would have had time to show in the
            // count.
            Player.RunFor(0.5f);
            Assert.Equal(2, FirstPageManager._instance.content.childCount);
        }
    }

    [Fact]
    public void Upper_case_extensions_open_from_a_drop_and_the_dialog_and_a_dropped_path_without_a_dot_is_passed_over()
    {
        using (var s = new Session())
        {
            // The path without a dot is skipped, so the upper-case PNG becomes item 0. The
            // upper-case JPG from the dialog then becomes item 1.
            Session.Do("drop 700 200 " + s.Page("nodot", new[] { "No dot" }, false) + " " + s.Page("DROPPED.PNG", new[] { "Dropped page" }, false));
            Assert.True(Session.Until(() => Session.Recognised(0)));
            Assert.Equal("DROPPED.PNG", Session.Label(Session.Item(0) + "/Label"));
            Session.Open(s.Page("CHOSEN.JPG", new[] { "Chosen page" }, false), "Panel/SecondPage/Tools/OpenBtn");
            Assert.Equal("CHOSEN.JPG", Session.Label(Session.Item(1) + "/Label"));
            Assert.Equal(2, FirstPageManager._instance.content.childCount);
        }
    }

    [Fact]
    public void A_page_recognised_before_its_turn_is_passed_over_and_the_next_one_is_still_recognised()
    {
        using (var s = new Session())
        {
            string[] pages = { s.Page("one.png", new[] { "Page one" }, false), s.Page("two.png", new[] { "Page two" }, false), s.Page("three.png", new[] { "Page three" }, false) };
            Session.Do("drop 700 200 " + string.Join(" ", pages));
            Assert.True(Session.Until(() => FirstPageManager._instance.content.childCount == 3, 5));
            // Page 1 is selected while the queue is still working, which gets it recognised ahead
            // of its turn. The queue must then still reach page 2, with a time limit of 30
            // seconds.
            Session.Do("click " + Session.Item(1));
            Assert.True(Session.Until(() => Session.Recognised(1) && Session.Recognised(2), 30));
            Assert.Contains("Page three", ImageManager._instance.OCRIdentifyDic[2].text);
        }
    }

    [Fact]
    public void Selecting_pages_saves_the_edit_and_shows_it_again_from_the_cache()
    {
        using (var s = new Session())
        {
            Session.Open(s.Page("a.png", new[] { "Alpha page text" }, false));
            Session.Open(s.Page("b.png", new[] { "Bravo page text" }, false), "Panel/SecondPage/Tools/OpenBtn");
            Session.Do("click " + Session.Item(0));
            Assert.True(Session.Until(() => Session.Editor.Contains("Alpha"), 5));
            Session.Do("type Panel/SecondPage/RightPanel/Scroll View/Viewport/Content/InputField edited");
            Session.Do("click " + Session.Item(1));
            Assert.True(Session.Until(() => Session.Editor.Contains("Bravo"), 5));
            Session.Do("click " + Session.Item(0));
            Assert.True(Session.Until(() => Session.Editor.Contains("Alpha"), 5));
            // The edit typed on the first page survives the trip to the second page and back.
            Assert.EndsWith("edited", Session.Editor);
            // The log line 解析过0 together with a single TIANJIA0 line shows that returning to page
            // 0 did not recognise it again.
            Assert.Contains("解析过0", Session.Log);
            Assert.Single(Session.Log.Split('\n').Where(line => line == "TIANJIA0"));
        }
    }

    [Fact]
    public void History_is_saved_at_quit_listed_at_the_next_start_and_opens_or_says_missing()
    {
        string folder;
        string kept, gone;
        using (var s = new Session())
        {
            // The folder is kept so that the second Session runs in the same place and finds the
            // saved history.
            folder = s.Folder;
            kept = s.Page("kept.png", new[] { "Kept page" }, false);
            gone = s.Page("gone.jpg", new[] { "Gone page" }, false);
            Session.Open(gone);
            Session.Open(kept, "Panel/SecondPage/Tools/OpenBtn");
            // Quitting is what writes the history.
            Session.Do("quit");
        }
        File.Delete(gone);
        // A null prefs keeps the preferences file from the first run, since the constructor only
        // writes that file when prefs is set.
        using (new Session(prefs: null, folder: folder))
        {
            const string bottom = "Panel/FirstPage/rightbg/open/Bottom/";
            // The history lists gone.jpg as file0 and kept.png, opened second, as file1.
            Assert.Equal("kept.png", Session.Label(bottom + "file1/path"));
            Assert.Equal(32, Session.Get<Image>(bottom + "file1/select/bg/icon").sprite.texture.width);
            Session.Do("click " + bottom + "file0");
            // The deleted file gives a toast with this text instead of opening.
            Assert.Equal("文件不存在！", Session.Label("Panel/FirstPage/rightbg/SuccessToast/Text"));
            Assert.True(Session.Active("Panel/FirstPage/rightbg/SuccessToast"));
            Session.Do("click " + bottom + "file1");
            Assert.True(Session.Until(() => Session.Recognised(0)));
            Assert.Contains("Kept page", Session.Editor);
        }
    }

    [Fact]
    public void Service_down_sets_no_network_and_shows_the_tip()
    {
        using (var s = new Session())
        {
            // Through points recognition at this local address only while the steps run, and puts
            // the earlier setting back even if an assertion fails.
            Session.Through("http://127.0.0.1:9", () =>
            {
                Assert.False(Session.Active("Panel/NotNetWork"));
                Session.Do("choose " + s.Page("down.png", Lines), "click Panel/FirstPage/rightbg/open/Top/Image/bag");
                Assert.True(Session.Until(() => UpdateManager.NotNetWork, 20));
                // The tip panel is checked a tenth of a second after the flag is set.
                Player.RunFor(0.1f);
                Assert.True(Session.Active("Panel/NotNetWork"));
            });
        }
    }
}
