/*
 * Event data for one frame's lowest and highest sample, fixed when it is constructed. Read also
 * sends -99 for both values as its stop notice.
 */
using System;

namespace GFMp3Provider
{
    /// <summary>
    /// 播放时一帧的最低与最高采样值
    /// </summary>
    public class MaxSampleEventArgs : EventArgs
    {
        public MaxSampleEventArgs(float minValue, float maxValue)
        {
            MinSample = minValue;
            MaxSample = maxValue;
        }

        public float MinSample { get; private set; }
        public float MaxSample { get; private set; }
    }
}
