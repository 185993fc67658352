/*
 * Static helpers for a browser-hosted client: UI-thread dispatch and waiting, reading init
 * parameters and the query string, URL and HTML coding, in-place bitmask dilation, array filling,
 * JSON string quoting, brightness tests, FNV-based hashing, and mapping localized angle labels to
 * AngleType. The members are independent of each other, apart from MergeInitParams building on the
 * two parameter readers and the wait methods building on IsOnUiThread and BeginOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Globalization;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading;
using System.Text;
using Galtevik;

public sealed class ClientHelpers
{
    /// <summary>
    /// A TextBlock gets the brush as its foreground. A Canvas gets it as the fill of each child,
    /// and every child must be a Path or the cast throws. Any other element type throws.
    /// </summary>
    public static void SetElementBrush(FrameworkElement ui, Brush brush)
    {
        if (ui is TextBlock)
        {
            FrameworkExtensions.CastOrThrow<TextBlock>(ui).Foreground = brush;
            return;
        }
        if (ui is Canvas)
        {
            foreach (UIElement child in FrameworkExtensions.CastOrThrow<Canvas>(ui).Children)
            {
                FrameworkExtensions.CastOrThrow<System.Windows.Shapes.Path>(child).Fill = brush;
            }
            return;
        }

        throw new Exception();
    }



    public static void BeginOnUiThread(Action action)
    {
        Deployment.Current.Dispatcher.BeginInvoke(action);
    }

    public static IDictionary<string, string> GetInitParams()
    {
        IDictionary<string, string> results = System.Windows.Application.Current.Host.InitParams;
        if (results == null) results = new Dictionary<string, string>();

        return results;
    }

    public static IDictionary<string, string> GetQueryString()
    {
        IDictionary<string, string> results = System.Windows.Browser.HtmlPage.Document.QueryString;
        if (results == null) results = new Dictionary<string, string>();

        return results;
    }

    public static object EvalScript(string script)
    {
        return HtmlPage.Window.Eval(script);
    }

    public static Pair2<string, Stream> ReadSelectedFile(OpenFileDialog ofd)
    {
        // A null dialog yields a pair of two nulls. Otherwise the caller owns the opened stream
        // and must dispose it.
        if (ofd == null) return new Pair2<string, Stream>(null, null);
        return new Pair2<string, Stream>(ofd.File.Name, ofd.File.OpenRead());
    }

    public static string EncodeUrl(string str)
    {
        return HttpUtility.UrlEncode(str);
    }

    public static string DecodeUrl(string str)
    {
        return HttpUtility.UrlDecode(str);
    }

    public static string EncodeHtml(string html)
    {
        return HttpUtility.HtmlEncode(html);
    }

    public static string DecodeHtml(string html)
    {
        return HttpUtility.HtmlDecode(html);
    }

    public static bool IsOnUiThread()
    {
        return Deployment.Current.Dispatcher.CheckAccess();
    }

    /// <summary>
    /// The timer is not returned and keeps ticking, so the action runs at every interval. The
    /// interval is milliseconds only, so 1500 gives 1.5 s.
    /// </summary>
    public static void StartTimer(int milliseconds, Action action)
    {
        var timer = new DispatcherTimer();
        timer.Interval = new TimeSpan(0, 0, 0, 0, milliseconds);
        timer.Tick += (object sender, EventArgs e) =>
        {
            action();
        };
        
        timer.Start();
    }

    public static void InvokeOnUiThreadAndWait(Action action)
    {
        // Running inline when already on the UI thread matters: queueing and then waiting there
        // would block the thread that has to run the action.
        if (IsOnUiThread())
        {
            action();
            return;
        }

        using var waitEvent = new ManualResetEvent(false);
        BeginOnUiThread(() =>
        {
            action();

            waitEvent.Set();
        });
        waitEvent.WaitOne();
    }

    public delegate T ResultDelegate<T>();
    public static T InvokeFuncOnUiThreadAndWait<T>(ResultDelegate<T> func)
    {
        if (IsOnUiThread())
        {
            return func();
        }

        // The lambda captures value, so the result assigned on the UI thread is read here once the
        // wait returns.
        T value = default(T);
        using var waitEvent = new ManualResetEvent(false);
        BeginOnUiThread(() =>
        {
            value = func();

            waitEvent.Set();
        });
        waitEvent.WaitOne();

        return value;
    }

    /// <summary>
    /// Dilates a row-major width×height mask in place. Every cell within bX columns and bY rows of
    /// a nonzero cell becomes -1, so each nonzero cell spreads into a (2bX+1)×(2bY+1) rectangle.
    /// Cells out of reach keep their value. The work is done as a row pass followed by a column
    /// pass over its result. Example: the row 0,0,1,0,0 with bX=1 becomes 0,-1,-1,-1,0.
    /// </summary>
    public static void DilateBitmask(int[] a, int width, int height, int bX, int bY)
    {
        int thresholdX;
        int thresholdY;
        int x;
        int y;
        int value;
        int to;
        int pos;
        int from;
        int col;
        int lookAheadLimit;

        thresholdX = -bX;
        thresholdY = -bY;

        x = 0;
        from = 0;
        while (x < height)
        {
            // In this pass x counts rows and y columns. col is the offset of the nearest nonzero
            // cell relative to the current one. -bX-1 means out of reach, and the scan below seeds
            // col from the first bX+1 cells of the row.
            col = -bX - 1;
            to = Math.Min(width - 1, bX);
            for (pos = 0; pos <= to; pos++)
            {
                if (a[from + pos] != 0) col = pos;
            }
            
            // The last bX cells of a row have no cell bX ahead inside the row, so the look-ahead
            // is skipped there rather than reading into the next row.
            lookAheadLimit = from + width - bX;
            y = 0;
            while (y < width)
            {
                if (from < lookAheadLimit)
                {
                    if (a[from + bX] != 0) col = bX;
                }

                // Only the current cell is marked, and the look-ahead reads cells further on, so
                // new -1 marks never feed back into this row's scan.
                if (col >= thresholdX) a[from] = -1;

                y++;
                from++;
                col--;
            }
            x++;
        }

        // The column pass steps down each column by width and sees the -1 marks from the row pass,
        // which turns the horizontal spread into a rectangle.
        col = 0;
        while (col < width)
        {
            value = -bY - 1;
            to = Math.Min(height - 1, bY);

            from = col;
            lookAheadLimit = from + width * height - width * bY;

            pos = 0;
            x = 0;
            while (pos <= to)
            {
                if (a[from + x] != 0) value = pos;

                pos++;
                x += width;
            }

            y = 0;
            while (y < height)
            {
                if (from < lookAheadLimit)
                {
                    if (a[from + width * bY] != 0) value = bY;
                }

                if (value >= thresholdY) a[from] = -1;

                y++;
                from += width;
                value--;
            }
            col++;
        }
    }

    /// <summary>
    /// Sets the first min(length,16) slots directly, then repeatedly copies the filled prefix
    /// forward, doubling each time. For length 100 the copies are 16, 32 and then the remaining 36.
    /// A length of zero or less writes nothing.
    /// </summary>
    public static void FillRange<T>(T[] a, int start, int length, T value)
    {
        int min = Math.Min(length, 16);
        int end = start + length;
        int i = start + min;
        int j;
        for (j = start; j < i; j++)
        {
            a[j] = value;
        }

        int width = min;

        while (i < end)
        {
            j = i;
            i = Math.Min(end, j + width);
            // Copying from start is sound because width always equals the number of slots already
            // filled, so each copy reads only filled slots.
            Array.Copy(a, start, a, j, i - j);
            width <<= 1;
        }
    }

    public static string ToJsonString(string text)
    {
        if (text == null || text.Length == 0)
        {
            return "\"\"";
        }

        int len = text.Length;
        StringBuilder sb = new StringBuilder(len + 4);
        sb.Append('"');
        for (int i = 0; i < len; i += 1)
        {
            char cx = text[i];
            if ((cx == '\\') || (cx == '"'))
            {
                sb.Append('\\');
                sb.Append(cx);
            }
            else if (cx == '\b')
            {
                sb.Append("\\b");
            }
            else if (cx == '\t')
            {
                sb.Append("\\t");
            }
            else if (cx == '\n')
            {
                sb.Append("\\n");
            }
            else if (cx == '\f')
            {
                sb.Append("\\f");
            }
            else if (cx == '\r')
            {
                sb.Append("\\r");
            }
            else if (cx < ' ' || cx == '>')
            {
                String t;

                t = "000" + ((int)cx).ToString("X", CultureInfo.InvariantCulture);
                sb.Append("\\u" + t.Substring(t.Length - 4));
            }
            else
            {
                sb.Append(cx);
            }
        }
        sb.Append('"');

        return sb.ToString();
    }

    // input color is ARGB
    public static bool IsDarkColor(Color color)
    {
        // Alpha is ignored. Pure red (255,0,0) weighs 76.5, which is below 128, so it counts as
        // dark.
        return color.R * .3 + color.G * .59 + color.B * .11 < 128;
    }

    // input is RGB
    public static int ToGrayscale(int color)
    {
        // Bits 0–7 are blue, 8–15 green and 16–23 red. Anything higher is ignored, and the result
        // is truncated to 0..255. Example: 0xFF0000 gives 255*30/100 = 76.
        int b = color & 0xff;
        color = color >> 8;
        int g = color & 0xff;
        color = color >> 8;
        int r = color & 0xff;
        return (r * 30 + g * 59 + b * 11) / 100;
    }

    public static uint ComputeHashBytes(byte[] bytes, uint? hash)
    {
        // With no seed this starts from the FNV-1a offset basis. With a seed it continues from an
        // earlier result, but the final mix runs on every call, so hashing A and then B with a
        // seed differs from hashing AB once. The multiplication wraps modulo 2^32 in the default
        // unchecked context.
        var ret = hash == null ? 2166136261 : hash.Value;
        //Compute_FNV_hash
        for (int i = 0; i < bytes.Length; ++i)
        {
            ret = (ret ^ bytes[i]) * 16777619;
        }

        ret += (ret << 13);
        ret ^= (ret >> 7);
        ret += (ret << 3);
        ret ^= (ret >> 17);
        ret += (ret << 5);
        return ret;
    }

    public static uint ComputeHashText(string text, uint? hash)
    {
        // Each UTF-16 char is xored in whole, so the result differs from hashing the string's
        // encoded bytes with ComputeHashBytes.
        var ret = hash == null ? 2166136261 : hash.Value;
        //Compute_FNV_hash
        for (int i = 0; i < text.Length; ++i)
        {
            ret = (ret ^ text[i]) * 16777619;
        }

        ret += (ret << 13);
        ret ^= (ret >> 7);
        ret += (ret << 3);
        ret ^= (ret >> 17);
        ret += (ret << 5);
        return ret;
    }

    public static Dictionary<string, string> MergeInitParams()
    {
        // Init parameters go in first, and a query-string key is added only when it is absent, so
        // on a clash the init parameter wins.
        Dictionary<string, string> dict = new Dictionary<string, string>();

        if (ClientHelpers.GetInitParams() != null)
        {
            foreach (KeyValuePair<string, string> p in ClientHelpers.GetInitParams())
            {
                if (!dict.ContainsKey(p.Key))
                {
                    dict.Add(p.Key, p.Value);
                }
            }
        }
        
        foreach (KeyValuePair<string, string> p in ClientHelpers.GetQueryString())
        {
            if (!dict.ContainsKey(p.Key))
            {
                dict.Add(p.Key, p.Value);
            }
        }

        return dict;
    }

    public static AngleType ParseAngleType(string type)
    {
        // The input must be the label text in the current language. Both the "0" label and the
        // Orthogonal label give Orthogonal, and anything unmatched, including null, falls back to
        // Random.
        if (type == Localization.GetString("FontMenu_Angle_Any")) return AngleType.Any;
        if (type == Localization.GetString("FontMenu_Angle_Horizontal")) return AngleType.Horizontal;
        if (type == Localization.GetString("FontMenu_Angle_Vertical")) return AngleType.Vertical;
        if (type == Localization.GetString("FontMenu_Angle_Orthogonal")) return AngleType.Orthogonal;
        if (type == Localization.GetString("FontMenu_Angle_0")) return AngleType.Orthogonal;
        if (type == Localization.GetString("FontMenu_Angle_Random")) return AngleType.Random;
        return AngleType.Random;
    }
}
