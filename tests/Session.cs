using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the program in a new working folder as its start does, and drives it with the player's
/// input actions; makes the pages the tests open.
/// </summary>
public sealed class Session : IDisposable
{
    public readonly string Folder;

    public Session(string prefs = "hasLogin=1", string folder = null, bool toFirstPage = true)
    {
        Folder = folder ?? Path.Combine(Path.GetTempPath(), "aiscanner-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
        if (prefs != null) File.WriteAllText("PlayerPrefs.txt", prefs + "\n");
        Player.Reset();
        LayoutManager.isMax = false;
        UpdateManager.NotNetWork = false;
        CommonData.RegistationCodes = new string[0];
        Scene.Load();
        if (toFirstPage) Assert.True(Until(() => Active("Panel/FirstPage"), 5));
        Player.Frame();
    }

    public void Dispose() => Directory.SetCurrentDirectory(Path.GetTempPath());

    public static bool Active(string path) => Player.Find(path)?.activeInHierarchy == true;
    public static T Get<T>(string path) => Player.Find(path).GetComponent<T>();
    public static string Label(string path) => Get<Text>(path).text;
    public static string Editor => ImageManager._instance.TextField.text;
    public static string Log => File.ReadAllText("C://AIScanner/Log.txt");
    public static string Item(int n) => "Panel/SecondPage/LeftPanel/Scroll View/Viewport/Content/Item_" + n + "/Toggle";

    /// <summary>Carries out the actions one a frame, as the player takes them from its input.</summary>
    public static void Do(params string[] actions)
    {
        foreach (string action in actions)
        {
            Player.Do(action);
            Player.Frame();
        }
    }

    public static bool Until(Func<bool> condition, float seconds = 60) => Player.RunUntil(condition, seconds);

    public static bool Recognised(int id) => ImageManager._instance.OCRIdentifyDic.ContainsKey(id) && FirstPageManager._instance.CanIdentifyNext;

    /// <summary>Runs the steps with the recognition requests sent to another address.</summary>
    public static void Through(string address, Action steps)
    {
        string kept = Environment.GetEnvironmentVariable("AISCANNER_OCR_BASE");
        try
        {
            Environment.SetEnvironmentVariable("AISCANNER_OCR_BASE", address);
            steps();
        }
        finally
        {
            Environment.SetEnvironmentVariable("AISCANNER_OCR_BASE", kept);
        }
    }

    /// <summary>Chooses the file in the open-file dialog from the open page and waits for its text.</summary>
    public static void Open(string path, string from = "Panel/FirstPage/rightbg/open/Top/Image/bag")
    {
        int id = FirstPageManager._instance.count;
        Do("choose " + path, "click " + from);
        Assert.True(Until(() => Recognised(id)), "page " + id + " was not recognised");
        Player.RunFor(0.2f);
    }

    /// <summary>Where a point of an object lies on the screen, in pixels from the bottom-left.</summary>
    public static Vector2 OnScreen(Transform t, Vector3 local)
    {
        Vector3 world = t.TransformPoint(local);
        return new Vector2(world.x * Screen.height / 100f + Screen.width / 2f, world.y * Screen.height / 100f + Screen.height / 2f);
    }

    /// <summary>A white page with lines of text (empty lines leave a gap) and a grey picture box.</summary>
    public string Page(string name, string[] lines, bool picture = true, int width = 1200, int height = 900, int size = 40, int top = 60)
    {
        string path = Path.Combine(Folder, name);
        using (var bitmap = new Bitmap(width, height))
        using (var g = Graphics.FromImage(bitmap))
        using (var font = new Font("DejaVu Sans", size, GraphicsUnit.Pixel))
        {
            g.Clear(System.Drawing.Color.White);
            for (int i = 0; i < lines.Length; i++) g.DrawString(lines[i], font, Brushes.Black, 60, top + size * 7 / 4 * i);
            if (picture) g.FillRectangle(Brushes.DimGray, 800, 450, 300, 250);
            bitmap.Save(path, name.EndsWith(".jpg") ? ImageFormat.Jpeg : name.EndsWith(".bmp") ? ImageFormat.Bmp : ImageFormat.Png);
        }
        return path;
    }

    /// <summary>A PDF of A4 pages, one line of Helvetica text on each.</summary>
    public string Pdf(string name, params string[] texts)
    {
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
        string kids = string.Empty, font = (3 + 2 * texts.Length) + " 0 R";
        foreach (string text in texts)
        {
            int page = objects.Count + 1;
            kids += page + " 0 R ";
            string content = "BT /F1 36 Tf 72 720 Td (" + text + ") Tj ET";
            objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 " + font + " >> >> /Contents " + (page + 1) + " 0 R >>");
            objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
        }
        objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + texts.Length + " >>";
        objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
        foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
        pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
        string path = Path.Combine(Folder, name);
        File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        return path;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT { public int left, top, right, bottom; }
    [DllImport("user32")] public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

    /// <summary>The stand-in window's size and place, "WxH at X,Y".</summary>
    public static string Window()
    {
        GetWindowRect((IntPtr)1, out RECT r);
        return (r.right - r.left) + "x" + (r.bottom - r.top) + " at " + r.left + "," + r.top;
    }

    /// <summary>Runs a program of the output folder as a user does, with its input; returns what it printed.</summary>
    public static string Run(string exe, string input)
    {
        string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "out"));
        var start = new ProcessStartInfo("mono", exe)
        {
            WorkingDirectory = folder, UseShellExecute = false,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        using (var process = Process.Start(start))
        {
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output + "exit " + process.ExitCode;
        }
    }
}
