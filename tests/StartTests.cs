/*
 * Tests that drive the scanner app and check what the user sees. A `Session` opened in a using
 * block starts the app, by default already on the first page. `Session.Do` sends script commands
 * such as click, type and endedit, and `Player.RunFor` advances time. Assertions then read which
 * panels are active, the window geometry, labels and `PlayerPrefs`. The first test instead runs
 * the launcher executable with a newline-separated command script and inspects the text log it
 * returns.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The launcher, the start-up window, the window buttons and the first page.</summary>
public class StartTests
{
    [Fact]
    public void Launcher_starts_the_scanner_as_a_popup_window_that_takes_the_input()
    {
        // The script minimises the window, shows it again, then confirms quitting through the
        // close toast, waiting before and after.
        string output = Session.Run("ConsoleAppNoWindowTest.exe", "wait 2\nclick Panel/Top/minBtn\nshow\nclick Panel/Top/closeBtn\nclick Panel/CloseToast/sure\nwait 5\n");
        Assert.Contains("window: popup (no border)", output);
        Assert.Contains("window: 1280x720 at 320,180", output);
        Assert.Contains("window: minimised", output);
        Assert.Contains("      leftbg", output);
        // Cutting the output at the last "exit" checks the final window record before exit:
        // quitting shrinks the window to 640x360 and keeps the 320,180 position. If "exit" never
        // appears, `LastIndexOf` gives -1 and `Substring` throws, failing the test.
        Assert.EndsWith("window: 640x360 at 320,180", output.Substring(0, output.LastIndexOf("exit")).Trim());
    }

    [Fact]
    public void Splash_window_then_first_page_after_one_and_a_half_seconds()
    {
        // `toFirstPage: false` keeps the session on the start-up window so the splash stage can be
        // observed.
        using (new Session(toFirstPage: false))
        {
            Player.RunFor(0.5f);
            Assert.True(Session.Active("Panel/StartPage"));
            Assert.False(Session.Active("Panel/FirstPage"));
            Assert.Equal("640x360 at 640,360", Session.Window());
            // `Until` polls the condition with a limit of 2, so the first page must appear within
            // that limit after the 0.5 already run.
            Assert.True(Session.Until(() => Session.Active("Panel/FirstPage"), 2));
            // The extra 0.1 lets the start page hide and the window grow to 1280x720 after the
            // first page has appeared.
            Player.RunFor(0.1f);
            Assert.False(Session.Active("Panel/StartPage"));
            Assert.Equal("1280x720 at 320,180", Session.Window());
        }
    }

    [Fact]
    public void Maximise_swaps_icons_and_back_then_close_toast_cancel_and_sure_quit()
    {
        using (new Session())
        {
            Image icon = Session.Get<Image>("Panel/Top/maxBtn");
            Session.Do("click Panel/Top/maxBtn");
            Player.RunFor(0.1f);
            Assert.Equal("1920x1080 at 0,0", Session.Window());
            // Sprite index 0 is the icon while maximised, and index 1 is the icon after restoring.
            Assert.Same(LayoutManager._instance.maxBtnSprite[0], icon.sprite);
            Session.Do("click Panel/Top/maxBtn");
            Player.RunFor(0.1f);
            Assert.Equal("1280x720 at 320,180", Session.Window());
            Assert.Same(LayoutManager._instance.maxBtnSprite[1], icon.sprite);

            Session.Do("click Panel/Top/closeBtn");
            Assert.True(Session.Active("Panel/CloseToast") && Session.Active("Panel/ToastMask"));
            Session.Do("click Panel/CloseToast/cancel");
            Assert.False(Session.Active("Panel/CloseToast") || Session.Active("Panel/ToastMask"));
            // The left menu's exit button opens the same close toast as the title-bar close
            // button.
            Session.Do("click Panel/FirstPage/leftbg/ExitBtn");
            Assert.True(Session.Active("Panel/CloseToast"));
            Session.Do("click Panel/CloseToast/sure");
            Assert.True(Player.HasQuit);
            Assert.StartsWith("640x360", Session.Window());
            // Quitting saves prefs with `fileHistoryCount=0` to `PlayerPrefs.txt`.
            Assert.Contains("fileHistoryCount=0", File.ReadAllText("PlayerPrefs.txt"));
        }
    }

    [Fact]
    public void Menu_shows_one_page_and_keeps_the_pressed_colour_on_the_last_button()
    {
        using (new Session())
        {
            string[] pages = { "open", "help", "feedback", "loginTest" };
            // Asserts that exactly one of the four right-hand pages is active.
            void Only(string page)
            {
                foreach (string p in pages) Assert.Equal(p == page, Session.Active("Panel/FirstPage/rightbg/" + p));
            }
            Only("open");
            Session.Do("click Panel/FirstPage/leftbg/HelpBtn");
            Only("help");
            Button help = Session.Get<Button>("Panel/FirstPage/leftbg/HelpBtn"), open = Session.Get<Button>("Panel/FirstPage/leftbg/OpenBtn");
            // The pressed button keeps red at 0.784 to three decimal places, while an unpressed
            // button's normal colour is fully transparent.
            Assert.Equal(0.784f, help.colors.normalColor.r, 3);
            Assert.Equal(0f, open.colors.normalColor.a);
            Session.Do("click Panel/FirstPage/leftbg/FeedBack");
            Only("feedback");
            Session.Do("click Panel/FirstPage/leftbg/OpenBtn");
            Only("open");
            Assert.Equal(0.784f, open.colors.normalColor.r, 3);
            Assert.True(open.colors.normalColor.a > 0);
            Assert.Equal(0f, help.colors.normalColor.a);
        }
    }

    [Fact]
    public void Activation_upper_cases_refuses_without_codes_and_accepts_a_code_with_Z_and_2()
    {
        // `prefs: null` starts without saved prefs, so the activation page shows instead of the
        // open page.
        using (new Session(prefs: null))
        {
            const string field = "Panel/FirstPage/rightbg/loginTest/Image/InputField";
            Assert.True(Session.Active("Panel/FirstPage/rightbg/loginTest"));
            Assert.False(Session.Active("Panel/FirstPage/rightbg/open"));
            // Typed lower case is upper-cased to "Z2XY", but with no codes loaded the login page
            // stays.
            Session.Do("type " + field + " z2xy", "endedit " + field);
            Assert.Equal("Z2XY", Session.Get<InputField>(field).text);
            Assert.True(Session.Active("Panel/FirstPage/rightbg/loginTest"));

            CommonData.RegistationCodes = new[] { "B1XY" };
            // "Q" does not match the one loaded code. Pressing `GetCode` clears the field and
            // shows the wrong marker, which is gone after 1.6.
            Session.Do("type " + field + " Q", "click Panel/FirstPage/rightbg/loginTest/Image/GetCode");
            Assert.Equal(string.Empty, Session.Get<InputField>(field).text);
            Assert.True(Session.Active("Panel/FirstPage/rightbg/loginTest/Image/wrong"));
            Player.RunFor(1.6f);
            Assert.False(Session.Active("Panel/FirstPage/rightbg/loginTest/Image/wrong"));

            // The same "Z2XY" is now accepted, so `hasLogin` becomes 1 and the view switches to
            // the open page.
            Session.Do("type " + field + " z2xy", "endedit " + field);
            Assert.Equal(1, PlayerPrefs.GetInt("hasLogin"));
            Assert.True(Session.Active("Panel/FirstPage/rightbg/open"));
            Assert.False(Session.Active("Panel/FirstPage/rightbg/loginTest"));
        }
    }

    [Fact]
    public void Feedback_counts_advice_opens_the_protocol_and_checks_before_sending()
    {
        using (new Session())
        {
            const string page = "Panel/FirstPage/rightbg/feedback/";
            Session.Do("click Panel/FirstPage/leftbg/FeedBack", "click " + page + "Submit");
            // Submitting with empty advice shows the empty-content message in the toast.
            Assert.Equal("请输入反馈内容！", Session.Label("Panel/FirstPage/rightbg/SuccessToast/Text"));
            Session.Do("type " + page + "InputAdvice 很好用", "type " + page + "EmailAddress a@b");
            // The counter shows typed characters against the 200 limit: three characters give
            // "3/200".
            Assert.Equal("3/200", Session.Label(page + "InputAdvice/count"));
            Session.Do("click " + page + "Submit");
            // "a@b" fails the email format check, so the toast shows the format message.
            Assert.Equal("邮箱格式不正确！", Session.Label("Panel/FirstPage/rightbg/SuccessToast/Text"));
            Assert.True(Session.Active("Panel/FirstPage/rightbg/SuccessToast"));
            Session.Do("click " + page + "ProtocolBtn");
            Assert.True(Session.Active(page + "ProtocolPanel"));
            Session.Do("click " + page + "ProtocolPanel/sure");
            Assert.False(Session.Active(page + "ProtocolPanel"));
        }
    }
}
