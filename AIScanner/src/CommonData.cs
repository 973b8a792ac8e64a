using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// 公共数据：对象名称、账号占位、日志和版面计算
/// </summary>
public static class CommonData
{
    public static class Tag
    {
        public const string UI = "UI";
    }

    public static class ObjectName
    {
        public const string Panel = "Panel";
        public const string startPage = "StartPage";
        public const string FirstPage = "FirstPage";
        public const string Top = "Top";
        public const string minBtn = "minBtn";
        public const string maxBtn = "maxBtn";
        public const string closeBtn = "closeBtn";
        public const string sure = "sure";
        public const string cancel = "cancel";
    }

    // Placeholders only: the real account and service keys are not part of the source.
    public static string app_key = "YOUR_APP_KEY";
    public static string app_secret = "YOUR_APP_SECRET";
    public static string from_email = "your_from_email@example.com";
    public static string password = "YOUR_PASSWORD";
    public static string to_email = "your_to_email@example.com";

    // Activation codes, compared after ParseInputText. The product ships none.
    public static string[] RegistationCodes = new string[0];

    // Settings: AISCANNER_OCR_BASE replaces the scheme and host of the recognition requests;
    // AISCANNER_SMTP_HOST and AISCANNER_SMTP_PORT name the mail server.
    public static string OcrUrl(string url)
    {
        string address = Environment.GetEnvironmentVariable("AISCANNER_OCR_BASE");
        return string.IsNullOrEmpty(address) ? url : address.TrimEnd('/') + new Uri(url).AbsolutePath;
    }

    public static string SmtpHost => Environment.GetEnvironmentVariable("AISCANNER_SMTP_HOST") ?? "smtp.qq.com";
    public static int SmtpPort => int.TryParse(Environment.GetEnvironmentVariable("AISCANNER_SMTP_PORT"), out int port) ? port : 25;

    /// <summary>
    /// Appends one line to the log that FirstPageManager clears at each start.
    /// </summary>
    public static void WriteIntoTxt(string str)
    {
        File.AppendAllText("C://AIScanner/Log.txt", str + "\n");
    }

    /// <summary>
    /// Width of one character: the first line's span from its first to its last character's x,
    /// divided by the characters that come before the last one. A line of one character gives
    /// no span, so a common width of 20 pixels stands in.
    /// </summary>
    public static int GetCharacterSize(string[] characters, int[] charactersX)
    {
        int count = 0;
        for (int i = 0; i < characters.Length - 1; i++)
        {
            count += characters[i].Length;
        }
        if (count == 0)
        {
            return 20;
        }
        return Math.Max(1, (charactersX[charactersX.Length - 1] - charactersX[0]) / count);
    }

    /// <summary>
    /// The leftmost line start. Entries still 0 (lines not read yet, or not text) are skipped.
    /// </summary>
    public static int GetCharacterMinX(int[] linePosX)
    {
        int[] set = linePosX.Where(x => x > 0).ToArray();
        return set.Length > 0 ? set.Min() : 0;
    }

    /// <summary>
    /// Line pitch: the smallest distance between successive line tops that is at least half the
    /// median one, so that neither blank lines nor a line read in two pieces move it. With fewer
    /// than two lines one editor row, 30, stands in.
    /// </summary>
    public static float GetCharacterHeight(int[] linePosY)
    {
        int[] tops = linePosY.Where(y => y > 0).OrderBy(y => y).ToArray();
        List<int> gaps = new List<int>();
        for (int i = 1; i < tops.Length; i++)
        {
            if (tops[i] > tops[i - 1])
            {
                gaps.Add(tops[i] - tops[i - 1]);
            }
        }
        if (gaps.Count == 0)
        {
            return 30;
        }
        gaps.Sort();
        return gaps.First(gap => gap * 2 >= gaps[gaps.Count / 2]);
    }
}
