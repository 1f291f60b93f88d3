namespace GFMp3Provider.Wave
{
    /// <summary>
    /// 播放设备
    /// </summary>
    public interface IWavePlayer
    {
        void Init(IWaveProvider waveProvider);

        void Play();

        void Pause();

        void Stop();

        PlaybackState PlaybackState { get; }

        float Volume { get; set; }

        /// <summary>
        /// 每次向 IWaveProvider 读取的字节数（一帧）
        /// </summary>
        int PcmSize { get; set; }

        /// <summary>
        /// Stop() 之后为 true，Play() 清除
        /// </summary>
        bool StopFlag { get; }
    }
}
