/*
 * Calls CommonData's layout helpers directly on small arrays and checks each result against a
 * hand-worked value. It also checks how OcrUrl rewrites an address from an environment setting.
 * Only the history test needs a running Session, because it drives FirstPageManager's history
 * list.
 */
using System;
using Xunit;

/// <summary>The rules the jobs rest on: layout measures, the address setting and the history list.</summary>
public class RulesTests
{
    [Fact]
    public void Character_width_spans_the_first_line_and_a_single_character_never_gives_zero()
    {
        // Positions from 100 to 200 give 25. With "ab" and "c" at 100 and 140, the 40 units over
        // the two characters of "ab" give 20. A single character must still give a positive width.
        Assert.Equal(25, CommonData.GetCharacterSize(new[] { "a", "b", "c", "d", "e" }, new[] { 100, 125, 150, 175, 200 }));
        Assert.Equal(20, CommonData.GetCharacterSize(new[] { "ab", "c" }, new[] { 100, 140 }));
        Assert.True(CommonData.GetCharacterSize(new[] { "x" }, new[] { 100 }) > 0);
    }

    [Fact]
    public void Leftmost_line_skips_lines_not_read_yet()
    {
        // Zeros count as lines not read yet and are skipped, so 61 is the least of 104, 61 and 63.
        // An array of zeros gives 0.
        Assert.Equal(61, CommonData.GetCharacterMinX(new[] { 104, 61, 0, 63 }));
        Assert.Equal(0, CommonData.GetCharacterMinX(new[] { 0, 0 }));
    }

    [Fact]
    public void Line_pitch_ignores_blank_lines_and_lines_read_in_two_pieces()
    {
        // The steps 68 to 138 and 138 to 278 give a pitch of 70; the trailing 0 is ignored. In the
        // second case 60 and 61 are one line read in two pieces, and 691 follows a gap.
        Assert.Equal(70f, CommonData.GetCharacterHeight(new[] { 68, 138, 278, 0 }));
        Assert.Equal(70f, CommonData.GetCharacterHeight(new[] { 60, 61, 131, 201, 271, 691 }));
        Assert.True(CommonData.GetCharacterHeight(new[] { 68 }) > 0);
    }

    [Fact]
    public void Recognition_address_setting_replaces_scheme_and_host_only()
    {
        string saved = Environment.GetEnvironmentVariable("AISCANNER_OCR_BASE");
        try
        {
            // With the setting unset, the address comes back unchanged. Once it is set, only the
            // scheme and host are replaced and the path is kept.
            Environment.SetEnvironmentVariable("AISCANNER_OCR_BASE", null);
            Assert.Equal("https://example.com/v1/api/img/ocr/general", CommonData.OcrUrl("https://example.com/v1/api/img/ocr/general"));
            Environment.SetEnvironmentVariable("AISCANNER_OCR_BASE", "http://127.0.0.1:8091/");
            Assert.Equal("http://127.0.0.1:8091/v1/api/img/ocr/formula", CommonData.OcrUrl("http://example.com/v1/api/img/ocr/formula"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("AISCANNER_OCR_BASE", saved);
        }
    }

    [Fact]
    public void History_keeps_five_paths_moving_a_reopened_one_to_the_end()
    {
        using (new Session())
        {
            FirstPageManager pages = FirstPageManager._instance;
            // Six paths exceed the limit of five, so /p0.png drops out, and reopening /p2.png
            // moves it to the end.
            for (int i = 0; i < 6; i++) pages.AddHistoryList("/p" + i + ".png");
            pages.AddHistoryList("/p2.png");
            Assert.Equal(new[] { "/p1.png", "/p3.png", "/p4.png", "/p5.png", "/p2.png" }, pages.savefilePathForHistory);
        }
    }
}
