/*
 * Derives from NAudio's WaveFormat, passing rate, bits and channels straight to its constructor.
 */
namespace GFMp3Provider.Wave
{
    /// <summary>
    /// 播放格式（采样率、位数、声道数）
    /// </summary>
    public class WaveFormat : NAudio.Wave.WaveFormat
    {
        public WaveFormat(int rate, int bits, int channels)
            : base(rate, bits, channels)
        {
        }
    }
}
