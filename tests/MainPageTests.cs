/*
 * Drives the main editing page through Session's scripted input and checks each tool against pages
 * that were opened and recognised first. Every test makes a fresh Session in a using block, so
 * each one starts from a new working folder and a newly loaded scene. Pages are drawn by
 * Session.Page and opened through the open-file dialog. Actions then go in one per frame through
 * Session.Do. Results that arrive later, such as a page switch or a second recognition, are polled
 * with Session.Until against a time limit in seconds. The constants hold UI paths that several
 * tests share.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The main page's tools on a recognised page: undo and redo, zoom, page number,
/// delete and rotate, the edit list, picture blocks and the divider.</summary>
public class MainPageTests
{
    /// <summary>
    /// The text editor that "type" actions write into; Session.Editor reads the same field through
    /// ImageManager, so typed text and checked text are one object.
    /// </summary>
    const string Field = "Panel/SecondPage/RightPanel/Scroll View/Viewport/Content/InputField";
    /// <summary>
    /// Ends in a slash so that a tool's name can be appended directly, as in Tools + "RevokeBtn".
    /// </summary>
    const string Tools = "Panel/SecondPage/Tools/";
    /// <summary>
    /// Two plain lines give the page something to recognise; tests that use this array check the
    /// editor against its own earlier text, not against these words.
    /// </summary>
    static readonly string[] Lines = { "The quick brown fox jumps", "over the lazy dog today." };

    /// <summary>
    /// Checks interactable rather than whether the button is shown, so a visible but greyed-out
    /// tool counts as disabled.
    /// </summary>
    static bool Enabled(string path) => Session.Get<Button>(path).interactable;

    /// <summary>Opens pages with one line of text each, from the open page or the main page's open button.</summary>
    static void OpenPages(Session s, params string[] names)
    {
        // After the first open the second page is showing, so the page that is active picks the
        // button: the large open icon on the first page, otherwise the toolbar's OpenBtn. Each
        // page's only line is its name plus " page text", so a test can find the page in the
        // editor with Contains(name). Passing false leaves out the grey picture box.
        foreach (string name in names)
            Session.Open(s.Page(name + ".png", new[] { name + " page text" }, false), Session.Active("Panel/FirstPage") ? "Panel/FirstPage/rightbg/open/Top/Image/bag" : Tools + "OpenBtn");
    }

    [Fact]
    public void Undo_restores_the_earlier_text_redo_brings_the_edit_back_and_a_new_edit_clears_redo()
    {
        using (var s = new Session())
        {
            Session.Open(s.Page("page.png", Lines, false));
            string original = Session.Editor;
            // A page that has just been opened has no edit yet, so there is nothing to undo.
            Assert.False(Enabled(Tools + "RevokeBtn"));
            // The typed word lands after the existing text, which is why the later checks expect
            // original + "one".
            Session.Do("type " + Field + " one");
            Assert.True(Enabled(Tools + "RevokeBtn") && !Enabled(Tools + "RestoreBtn"));
            Session.Do("click " + Tools + "RevokeBtn");
            Assert.Equal(original, Session.Editor);
            // After an undo, redo is offered in two places: on the toolbar and on the edit list's
            // Restore entry.
            Assert.True(!Enabled(Tools + "RevokeBtn") && Enabled(Tools + "RestoreBtn") && Enabled("Panel/SecondPage/EditList/Restore"));
            Session.Do("click " + Tools + "RestoreBtn");
            Assert.Equal(original + "one", Session.Editor);
            Assert.True(Enabled(Tools + "RevokeBtn") && !Enabled(Tools + "RestoreBtn"));
            // A new edit made after an undo drops the pending redo, so RestoreBtn goes disabled.
            // One further undo then returns to the original text, which shows that the undone
            // "one" is no longer in the history.
            Session.Do("click " + Tools + "RevokeBtn", "type " + Field + " two");
            Assert.Equal(original + "two", Session.Editor);
            Assert.False(Enabled(Tools + "RestoreBtn"));
            Session.Do("click " + Tools + "RevokeBtn");
            Assert.Equal(original, Session.Editor);
        }
    }

    [Fact]
    public void Zoom_follows_the_slider_and_the_wheel_over_the_image_and_resets_on_another_page()
    {
        using (var s = new Session())
        {
            const string image = "Panel/SecondPage/SmallPanel/Scroll View/Viewport/Content/Image";
            OpenPages(s, "One");
            // For example, a slider value of 0.5 shows 150% and sets the small image's content
            // scale to 1.5.
            Session.Do("slide " + Tools + "ScaleSlider 0.5");
            Assert.Equal("150%", Session.Label(Tools + "Percent"));
            Assert.Equal(1.5f, ImageManager._instance.smallImage_Content.localScale.x);
            // With the pointer not over the image, the wheel leaves the zoom at 150%.
            Session.Do("scroll 0.1");
            Assert.Equal("150%", Session.Label(Tools + "Percent"));
            // With the pointer entered over the image, a scroll of 0.1 adds ten points, taking
            // 150% to 160%. The exit afterwards moves the pointer off the image again.
            Session.Do("enter " + image, "scroll 0.1", "exit " + image);
            Assert.Equal("160%", Session.Label(Tools + "Percent"));
            // Opening another page resets both the label and the scale, to 100% and 1.
            OpenPages(s, "Two");
            Assert.Equal("100%", Session.Label(Tools + "Percent"));
            Assert.Equal(1f, ImageManager._instance.smallImage_Content.localScale.x);
        }
    }

    [Fact]
    public void Page_number_selects_that_page()
    {
        using (var s = new Session())
        {
            OpenPages(s, "Alpha", "Second");
            // Page switches show their text a little later, so the test waits up to 5 seconds for
            // the first page's text.
            Session.Do("click " + Session.Item(0));
            Assert.True(Session.Until(() => Session.Editor.Contains("Alpha"), 5));
            // The page box counts from 1, so list item 0 shows "1".
            Assert.Equal("1", Session.Get<InputField>(Tools + "PageInput").text);
            // Typing alone does not move to a page; the switch comes at endedit, and it also ticks
            // the second item's toggle.
            Session.Do("clear " + Tools + "PageInput", "type " + Tools + "PageInput 2", "endedit " + Tools + "PageInput");
            Assert.True(Session.Until(() => Session.Editor.Contains("Second"), 5));
            Assert.True(Session.Get<Toggle>(Session.Item(1)).isOn);
        }
    }

    [Fact]
    public void Delete_mode_counts_ticked_pages_sure_removes_them_and_cancel_keeps_them()
    {
        using (var s = new Session())
        {
            OpenPages(s, "Alpha", "Second", "Third");
            // Item 0 is clicked before delete mode, so the first page is the one on show. In
            // delete mode, clicks tick items 1 and 2, and the Sure button's label carries the
            // count 2.
            Session.Do("click " + Session.Item(0), "click " + Tools + "DeleteBtn", "click " + Session.Item(1), "click " + Session.Item(2));
            Assert.Equal("删除(2)页", Session.Label("Panel/SecondPage/DeletePanel/SureBtn/Text"));
            Session.Do("click Panel/SecondPage/DeletePanel/CancelBtn");
            // Cancel leaves delete mode and hides the panel, and all three list items remain.
            Assert.False(SecondPageManager._instance.ToDelete || Session.Active("Panel/SecondPage/DeletePanel"));
            Assert.Equal(3, FirstPageManager._instance.content.childCount);

            Session.Do("click " + Tools + "DeleteBtn", "click " + Session.Item(1), "click " + Session.Item(2));
            Assert.Equal("删除(2)页", Session.Label("Panel/SecondPage/DeletePanel/SureBtn/Text"));
            // Sure removes the two ticked pages. One item is left, the file-name label ends with a
            // total of 1 page, and only key 0 remains among the stored recognition results.
            Session.Do("click Panel/SecondPage/DeletePanel/SureBtn");
            Assert.Equal(1, FirstPageManager._instance.content.childCount);
            Assert.EndsWith("一共 1 页", Session.Label(Tools + "FileName"));
            Assert.Equal(new[] { 0 }, ImageManager._instance.OCRIdentifyDic.Keys.ToArray());
        }
    }

    [Fact]
    public void Rotate_turns_the_page_and_recognises_it_again()
    {
        using (var s = new Session())
        {
            Session.Open(s.Page("page.png", Lines));
            // The page drawn by Session.Page defaults to 1200 by 900, so after the turn its
            // texture is 900 wide and 1200 tall. The list thumbnail and the big image share that
            // same texture.
            Session.Do("click " + Tools + "RotateBtn");
            Texture2D turned = Session.Get<Image>(Session.Item(0) + "/Image").sprite.texture;
            Assert.Equal(900, turned.width);
            Assert.Equal(1200, turned.height);
            Assert.Same(turned, ImageManager._instance.bigImage.sprite.texture);
            // The log line TIANJIA0 appears once for the opening and must appear a second time
            // after the rotation.
            Assert.True(Session.Until(() => Session.Log.Split('\n').Count(line => line == "TIANJIA0") == 2));
        }
    }

    [Fact]
    public void Edit_list_hides_on_a_click_outside_and_stays_for_its_items_which_undo()
    {
        using (var s = new Session())
        {
            Session.Open(s.Page("page.png", Lines, false));
            string original = Session.Editor;
            Session.Do("type " + Field + " one", "click " + Tools + "EditListBtn");
            Assert.True(Session.Active("Panel/SecondPage/EditList"));
            // A press and release away from the list, with the pointer not over it, hides it.
            Session.Do("down", "up");
            Assert.False(Session.Active("Panel/SecondPage/EditList"));
            // With the pointer over the Revoke entry, the same press and release keep the list
            // open, and clicking the entry undoes the typed edit.
            Session.Do("click " + Tools + "EditListBtn", "enter Panel/SecondPage/EditList/Revoke", "down", "up", "click Panel/SecondPage/EditList/Revoke");
            Assert.True(Session.Active("Panel/SecondPage/EditList"));
            Assert.Equal(original, Session.Editor);
        }
    }

    [Fact]
    public void Picture_block_disables_the_editor_under_the_pointer_drags_to_another_row_and_deletes()
    {
        using (var s = new Session())
        {
            Session.Open(s.Page("page.png", Lines));
            // The page's grey box becomes a child named pic_0 under the text field.
            Transform pic = ImageManager._instance.TextField.transform.Find("pic_0");
            // While the pointer is over the block, the text field stops taking input; leaving the
            // block enables it again.
            Session.Do("enter " + Field + "/pic_0");
            Assert.False(ImageManager._instance.TextField.interactable);
            Session.Do("exit " + Field + "/pic_0");
            Assert.True(ImageManager._instance.TextField.interactable);

            // The block's row and x position are read before the drag so that the move can be
            // measured from them.
            int row = ImageManager._instance.PicRealIndex[0], x = ImageManager._instance.PicRealPos_X[0];
            Vector2 centre = Session.OnScreen(pic, pic.GetComponent<BoxCollider>().center);
            // A drag of 100 pixels left and 63 pixels down on the screen moves the block four rows
            // further down and about 200 units left; the check allows 199 to 201.
            Session.Do($"drag {Field}/pic_0 {centre.x} {centre.y} {centre.x - 100} {centre.y - 63}");
            Assert.Equal(row + 4, ImageManager._instance.PicRealIndex[0]);
            Assert.InRange(ImageManager._instance.PicRealPos_X[0], x - 201, x - 199);

            // The centre is taken again because the block has moved. A press and release on it,
            // then the Delete key, remove the child, empty PicRealIndex and take every "Pictures"
            // entry out of ImageDetail.
            centre = Session.OnScreen(pic, pic.GetComponent<BoxCollider>().center);
            Session.Do($"mouse {centre.x} {centre.y}", "down", "up", "key Delete");
            Assert.Null(ImageManager._instance.TextField.transform.Find("pic_0"));
            Assert.Empty(ImageManager._instance.PicRealIndex);
            Assert.DoesNotContain("Pictures", ImageManager._instance.ImageDetail);
        }
    }

    [Fact]
    public void Divider_drag_moves_the_big_and_the_right_scrollbars()
    {
        using (var s = new Session())
        {
            Session.Open(s.Page("page.png", Lines, false));
            Session.Do("drag Panel/SecondPage/Frame 640 420 640 300");
            // The drag ends at y 300, so the expected value is ((300 - 360) * 100 / 720 + 24) / 64
            // = (-8.33 + 24) / 64, about 0.245.
            float expected = ((300 - 360) * 100f / 720 + 24) / 64;
            // Both scrollbars must land on the same value, compared to 3 decimal places.
            Assert.Equal(expected, Session.Get<Scrollbar>("Panel/SecondPage/BigPanel/Scroll View/Scrollbar Vertical").value, 3);
            Assert.Equal(expected, Session.Get<Scrollbar>("Panel/SecondPage/RightPanel/Scroll View/Scrollbar Vertical").value, 3);
        }
    }
}
