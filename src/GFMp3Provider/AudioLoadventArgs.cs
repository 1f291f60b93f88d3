/*
 * Carries one frame's lowest and highest sample from the loading scan, reusing MaxSampleEventArgs
 * for both values.
 */
namespace GFMp3Provider
{
    /// <summary>
    /// 加载扫描时一帧的最低与最高采样值
    /// </summary>
    public class AudioLoadventArgs : MaxSampleEventArgs
    {
        public AudioLoadventArgs(float minValue, float maxValue)
            : base(minValue, maxValue)
        {
        }
    }
}
