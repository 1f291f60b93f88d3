namespace GFMp3Provider.Wave
{
    /// <summary>
    /// 给播放设备提供 PCM 数据
    /// </summary>
    public interface IWaveProvider
    {
        WaveFormat WaveFormat { get; }

        int Read(byte[] buffer, int offset, int count);
    }
}
