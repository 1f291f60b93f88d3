/*
 * Parses an .lrc file into Lrc entries, one for each time tag. The entries are sorted by start
 * time and numbered from 1, and each one ends where the next begins. ItemWidth is copied onto
 * every entry, so it must be set before loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace VALNETO.LrcInfo
{
    /// <summary>
    /// 读取 .lrc 歌词文件
    /// </summary>
    public class LrcInfoInit
    {
        // [mm:ss]、[mm:ss.xx] 或 [mm:ss.xxx]
        private static readonly Regex TimeTag = new Regex(@"^\[(\d+):(\d+)(?:\.(\d{1,3}))?\]");

        /// <summary>
        /// Copied into each Lrc during loading. Changing it later does not touch entries already
        /// loaded.
        /// </summary>
        public double ItemWidth { get; set; }

        public List<Lrc> ListLrc { get; private set; } = new List<Lrc>();

        /// <summary>
        /// 读取歌词文件，无法读取时返回 false
        /// </summary>
        public bool LoadLrcFile(string fileName)
        {
            string[] lines;
            try
            {
                // 有 BOM 时按 BOM 读取，否则按系统默认编码（Windows 上为 ANSI 代码页，GBK 歌词可正确读取）
                using (StreamReader reader = new StreamReader(fileName, Encoding.Default, true))
                {
                    // The "\r\n" separator comes first so that a CRLF ending is split once and
                    // does not leave an empty line.
                    lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                // Only IO and access errors give false; other exceptions propagate. A missing file
                // counts as an IOException.
                return false;
            }

            List<Lrc> entries = new List<Lrc>();
            foreach (string line in lines)
            {
                // 一行有几个时间标签就生成几条；ID 标签和没有时间标签的行跳过
                List<TimeSpan> times = new List<TimeSpan>();
                string text = line.Trim();
                Match match;
                while ((match = TimeTag.Match(text)).Success)
                {
                    // Pads the fraction to milliseconds: ".5" and ".50" both give 500, and ".123"
                    // gives 123.
                    string fraction = match.Groups[3].Value.PadRight(3, '0');
                    // "[00:10.50]" becomes 10 s 500 ms.
                    times.Add(new TimeSpan(0, 0, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(fraction)));
                    // Strips the matched tag so the loop can test the next one.
                    // "[00:01.00][00:20.123]chorus" yields two times with the text "chorus".
                    text = text.Substring(match.Length);
                }
                foreach (TimeSpan time in times)
                {
                    entries.Add(new Lrc { LrcBeginTime = time, LrcText = text.Trim(), ItemWidth = this.ItemWidth });
                }
            }

            // OrderBy is stable, so entries with equal times keep their file order.
            ListLrc = entries.OrderBy(l => l.LrcBeginTime).ToList();
            for (int i = 0; i < ListLrc.Count; i++)
            {
                ListLrc[i].LrcNo = i + 1;
                // The last entry gets TimeSpan.Zero.
                ListLrc[i].LrcEndTime = i + 1 < ListLrc.Count ? ListLrc[i + 1].LrcBeginTime : TimeSpan.Zero;
            }
            return true;
        }

        /// <summary>
        /// 按 ListLrc 的顺序给出各行的开始时间
        /// </summary>
        public TimeSpan[] BuildTimeSpanArr()
        {
            return ListLrc.Select(l => l.LrcBeginTime).ToArray();
        }
    }
}
