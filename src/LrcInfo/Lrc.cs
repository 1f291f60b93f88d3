using System;

namespace VALNETO.LrcInfo
{
    /// <summary>
    /// 一行歌词
    /// </summary>
    public class Lrc
    {
        /// <summary>
        /// 按时间顺序从 1 开始的行号
        /// </summary>
        public int LrcNo { get; set; }
        public TimeSpan LrcBeginTime { get; set; }
        /// <summary>
        /// 下一行的开始时间；最后一行为 TimeSpan.Zero，表示到文件结尾
        /// </summary>
        public TimeSpan LrcEndTime { get; set; }
        public string LrcText { get; set; }
        /// <summary>
        /// 歌词文字换行的宽度
        /// </summary>
        public double ItemWidth { get; set; }
    }
}
