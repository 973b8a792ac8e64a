// Stand-in for the Unity engine (not Unity's code): textures and sprites (decoded and encoded
// through System.Drawing), WWW and WWWForm, PlayerPrefs, Resources, Screen and Input.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>RGBA pixels with Unity's origin: row 0 is the bottom row.</summary>
    public class Texture2D : Object
    {
        byte[] data;
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// Format and mipChain are ignored here, so pixels are always four RGBA bytes with no
        /// mipmaps, while Unity honours both.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        void Resize(int w, int h) { width = Math.Max(w, 0); height = Math.Max(h, 0); data = new byte[width * height * 4]; }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var colors = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int o = ((y + j) * width + x + i) * 4;
                    colors[j * blockWidth + i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f);
                }
            return colors;
        }

        public void SetPixels(Color[] colors)
        {
            for (int p = 0; p < width * height && p < colors.Length; p++)
            {
                Color c = colors[p];
                data[p * 4] = ToByte(c.r); data[p * 4 + 1] = ToByte(c.g); data[p * 4 + 2] = ToByte(c.b); data[p * 4 + 3] = ToByte(c.a);
            }
        }

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp(f, 0, 1) * 255);

        public void Apply() { }

        /// <summary>Copies a block of what the screen shows (the player's screen image) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // This copies from the player's screen image even when Unity would read an active
            // RenderTexture, and recalculateMipMaps is ignored.
            Texture2D screen = Player.screen;
            if (screen == null) return;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (sx < 0 || sy < 0 || sx >= screen.width || sy >= screen.height || dx >= width || dy >= height) continue;
                    Buffer.BlockCopy(screen.data, (sy * screen.width + sx) * 4, data, (dy * width + dx) * 4, 4);
                }
        }

        /// <summary>Decodes a PNG, JPG or BMP file's bytes into this texture, resizing it.</summary>
        public bool LoadImage(byte[] bytes)
        {
            try
            {
                // Any format System.Drawing decodes is accepted here, BMP and GIF included, while
                // Unity's LoadImage takes PNG and JPG data.
                using (var bitmap = new Bitmap(new MemoryStream(bytes)))
                {
                    Resize(bitmap.Width, bitmap.Height);
                    var locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    var row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(locked.Scan0 + y * locked.Stride, row, 0, row.Length);
                        int o = (height - 1 - y) * width * 4;
                        for (int i = 0; i < row.Length; i += 4)
                        {
                            data[o + i] = row[i + 2]; data[o + i + 1] = row[i + 1]; data[o + i + 2] = row[i]; data[o + i + 3] = row[i + 3];
                        }
                    }
                    bitmap.UnlockBits(locked);
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG() => Encode(ImageFormat.Png);
        public byte[] EncodeToJPG() => Encode(ImageFormat.Jpeg);

        byte[] Encode(ImageFormat format)
        {
            using (var bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb))
            {
                var locked = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                var row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    int o = (height - 1 - y) * width * 4;
                    for (int i = 0; i < row.Length; i += 4)
                    {
                        row[i] = data[o + i + 2]; row[i + 1] = data[o + i + 1]; row[i + 2] = data[o + i]; row[i + 3] = data[o + i + 3];
                    }
                    Marshal.Copy(row, 0, locked.Scan0 + y * locked.Stride, row.Length);
                }
                bitmap.UnlockBits(locked);
                var stream = new MemoryStream();
                if (format == ImageFormat.Jpeg)
                    using (var opaque = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb))
                    {
                        using (var g = Graphics.FromImage(opaque)) { g.Clear(System.Drawing.Color.White); g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height); }
                        opaque.Save(stream, format);
                    }
                else bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// Bounds stay centred on zero at 100 pixels a unit, whatever the pivot, whereas in Unity
        /// an off-centre pivot shifts their center.
        /// </summary>
        public Bounds bounds => new Bounds { size = new Vector3(rect.width / 100f, rect.height / 100f, 0) };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        /// <summary>Text fields only, so the body is url-encoded as Unity sends it.</summary>
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value))));
    }

    /// <summary>Fetches a file:/// or http(s) address in the background; a GET, or a POST of the form.</summary>
    public class WWW
    {
        public readonly string url;
        volatile bool finished;
        Texture2D decoded;
        public bool isDone => finished;
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text => bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                if (decoded == null) { decoded = new Texture2D(2, 2); if (bytes != null) decoded.LoadImage(bytes); }
                return decoded;
            }
        }

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Task.Run(() => Fetch(form));
        }

        void Fetch(WWWForm form)
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    bytes = File.ReadAllBytes(url.StartsWith("file:///") ? url.Substring(8) : url.Substring(7));
                    return;
                }
                var request = (HttpWebRequest)WebRequest.Create(url);
                if (form != null)
                {
                    byte[] body = form.data;
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    using (var s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (var response = request.GetResponse())
                using (var s = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    s.CopyTo(memory);
                    bytes = memory.ToArray();
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse r)
            {
                error = (int)r.StatusCode + " " + r.StatusDescription;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                finished = true;
            }
        }
    }

    /// <summary>Kept in PlayerPrefs.txt in the working folder, one "key=value" a line.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        public static string FilePath => Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.txt");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                        if (line.Contains("=")) values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                return values;
            }
        }

        /// <summary>
        /// Values are untyped text here, so GetInt reads a number stored by SetString, whereas
        /// Unity keeps each pref's type and gives the default on a mismatch.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        internal static void Forget() => values = null;
    }

    /// <summary>Loads images from the Resources folder beside the program.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, path + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(file));
            // Only image files load here: Texture2D gets the texture and any other T a centred
            // Sprite, so types such as GameObject give null, while Unity's Resources.Load loads
            // any asset type.
            if (typeof(T) == typeof(Texture2D)) return texture as T;
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) as T;
        }
    }

    /// <summary>The window (its client area) and the monitor, read from the user32 stand-in.</summary>
    public static class Screen
    {
        [StructLayout(LayoutKind.Sequential)]
        struct RECT { public int left, top, right, bottom; }

        [DllImport("user32")] static extern IntPtr GetForegroundWindow();
        [DllImport("user32")] static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
        [DllImport("user32")] static extern int GetSystemMetrics(int index);
        [DllImport("user32")] static extern bool SetWindowPos(IntPtr hWnd, int after, int x, int y, int cx, int cy, uint flags);

        static RECT Window { get { GetWindowRect(GetForegroundWindow(), out var r); return r; } }
        public static int width => Window.right - Window.left;
        public static int height => Window.bottom - Window.top;
        public static Resolution currentResolution => new Resolution { width = GetSystemMetrics(0), height = GetSystemMetrics(1) };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            RECT r = Window;
            // The fullscreen argument is ignored and only the window's size changes, at its
            // current place, while Unity also switches fullscreen mode.
            SetWindowPos(GetForegroundWindow(), 0, r.left, r.top, width, height, 0x0040);
        }
    }

    public static class Input
    {
        internal static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static float scroll;
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Only the scroll wheel axis is read and every other axis name gives 0 here, whereas Unity
        /// returns the input set up for axes such as Horizontal.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scroll : 0;

        internal static void EndFrame()
        {
            Array.Clear(down, 0, 3); Array.Clear(up, 0, 3); keysDown.Clear(); scroll = 0;
        }
    }
}
