/*
 * Decodes an MP3 through NLayer, or a .wav through NAudio when the extension says so, into
 * interleaved float samples, one frame of 1152 samples per channel at a time. The constructor
 * opens the decoder only to learn the format and length, then closes it, so DecoderOpen must be
 * called before scanning or reading. The loading scan pairs GetFFTs, which decodes a frame into
 * the shared frameBuffer, with FillFFTs, which raises AudioLoad from that frame. Read turns the
 * same buffer into 16-bit PCM and raises MaximumCalculated once per decoded chunk. Both paths
 * advance samplePosition, which backs CurrentTime.
 */
using System;
using System.IO;
using GFMp3Provider.Wave;
using NLayer;

namespace GFMp3Provider
{
    /// <summary>
    /// 解码 MP3（NLayer）或 .wav（NAudio），给加载扫描提供每帧的波形，给播放设备提供 16 位 PCM。
    /// 一帧为每声道 1152 个采样。
    /// </summary>
    public class Mp3WaveProvider : IWaveProvider
    {
        private const int FrameSamples = 1152;

        private readonly string fileName;
        /// <summary>
        /// Length in samples per channel, measured once in the constructor.
        /// </summary>
        private readonly long totalSamples;

        private MpegFile mpegFile;
        private NAudio.Wave.WaveFileReader waveFileReader;
        private NAudio.Wave.ISampleProvider sampleProvider;

        /// <summary>
        /// One frame interleaved across channels. The scan and Read both decode into it.
        /// </summary>
        private readonly float[] frameBuffer;
        /// <summary>
        /// Number of floats, counted across all channels, decoded by the last GetFFTs. It is 0
        /// after the end of the file or after Mp3WaveProviderInit, and then FillFFTs raises
        /// nothing.
        /// </summary>
        private int fftCount;
        /// <summary>
        /// 下一个读取的采样（每声道）
        /// </summary>
        private long samplePosition;

        public event EventHandler<MaxSampleEventArgs> MaximumCalculated;
        public event EventHandler<AudioLoadventArgs> AudioLoad;

        /// <summary>
        /// 读取文件的格式与长度；不是音频文件时抛出异常
        /// </summary>
        public Mp3WaveProvider(string fileName)
        {
            this.fileName = fileName;
            OpenDecoder();
            try
            {
                // The decoder's length is in bytes. For MP3 the code treats those bytes as
                // interleaved floats, so DecoderPosition divides by 4 and by Channels.
                totalSamples = DecoderPosition(mpegFile != null ? mpegFile.Length : waveFileReader.Length);
            }
            finally
            {
                // Closes the decoder even if reading the length throws.
                DecoderFFTClose();
            }
            // Sized once Channels is known. For stereo it holds 2304 floats.
            frameBuffer = new float[FrameSamples * Channels];
        }

        public int Channels { get; private set; }

        public int Frequency { get; private set; }

        public double Mp3TotalSecond
        {
            // For example, 441000 samples at 44100 Hz give 10 seconds.
            get { return (double)totalSamples / Frequency; }
        }

        /// <summary>
        /// 文件中的帧数，最后不满一帧的也算一帧
        /// </summary>
        public int FrameCount
        {
            // Ceiling division: 3556 samples give (3556 + 1151) / 1152 = 4 frames.
            get { return (int)((totalSamples + FrameSamples - 1) / FrameSamples); }
        }

        /// <summary>
        /// 一帧 16 位 PCM 的字节数
        /// </summary>
        public int PcmSize
        {
            // For stereo this is 1152 * 2 * 2 = 4608 bytes.
            get { return FrameSamples * Channels * 2; }
        }

        /// <summary>
        /// 每声道 180 一帧：波形画布每帧一个像素
        /// </summary>
        public int WidthMud
        {
            // For example, 100 stereo frames give 100 * 2 * 180 = 36000.
            get { return FrameCount * Channels * 180; }
        }

        public WaveFormat WaveFormat { get; set; }

        /// <summary>
        /// 为 true 时 Read 不解码，返回 0
        /// </summary>
        public bool StopFlag { get; set; }

        /// <summary>
        /// Read 给出的下一个采样的时间；设置时跳到该处（MP3 跳到所在帧的开头）
        /// </summary>
        public TimeSpan CurrentTime
        {
            get { return TimeSpan.FromSeconds((double)samplePosition / Frequency); }
            set
            {
                // Rounds to the nearest sample per channel, so 0.5 s at 44100 Hz gives 22050.
                long sample = (long)Math.Round(value.TotalSeconds * Frequency);
                if (mpegFile != null)
                {
                    // samplePosition is read back from the decoder rather than taken from sample,
                    // so it matches where the decoder actually landed.
                    mpegFile.Position = sample * Channels * sizeof(float);
                    samplePosition = DecoderPosition(mpegFile.Position);
                }
                else
                {
                    // BlockAlign is the bytes per sample across all channels. For mono 16-bit,
                    // sample 3456 becomes byte 6912.
                    waveFileReader.Position = sample * waveFileReader.BlockAlign;
                    samplePosition = DecoderPosition(waveFileReader.Position);
                }
            }
        }

        private void OpenDecoder()
        {
            // Only the extension decides. Any other file goes to NLayer, and the tests expect a
            // non-audio .mp3 to throw here.
            if (string.Equals(Path.GetExtension(fileName), ".wav", StringComparison.OrdinalIgnoreCase))
            {
                waveFileReader = new NAudio.Wave.WaveFileReader(fileName);
                sampleProvider = NAudio.Wave.WaveExtensionMethods.ToSampleProvider(waveFileReader);
                Channels = waveFileReader.WaveFormat.Channels;
                Frequency = waveFileReader.WaveFormat.SampleRate;
            }
            else
            {
                mpegFile = new MpegFile(fileName);
                Channels = mpegFile.Channels;
                Frequency = mpegFile.SampleRate;
            }
        }

        /// <summary>
        /// 解码器的字节位置换算为每声道的采样位置
        /// </summary>
        private long DecoderPosition(long bytes)
        {
            // For a stereo MP3, byte 9216 gives 9216 / 4 / 2 = 1152.
            return mpegFile != null ? bytes / sizeof(float) / Channels : bytes / waveFileReader.BlockAlign;
        }

        /// <summary>
        /// 解码最多 count 个采样（各声道合计）到 frameBuffer
        /// </summary>
        private int DecodeFrame(int count)
        {
            // count and the result both count floats across all channels. The result is 0 at the
            // end of the file.
            int read = mpegFile != null ? mpegFile.ReadSamples(frameBuffer, 0, count) : sampleProvider.Read(frameBuffer, 0, count);
            // Advances per channel: 2304 stereo floats add 1152.
            samplePosition += read / Channels;
            return read;
        }

        private void FrameRange(int count, out float min, out float max)
        {
            // With count 0 these sentinels would be returned unchanged, which is why both callers
            // skip empty reads.
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                min = Math.Min(min, frameBuffer[i]);
                max = Math.Max(max, frameBuffer[i]);
            }
        }

        /// <summary>
        /// 在文件开头打开解码器
        /// </summary>
        public void DecoderOpen()
        {
            // Opens at the start of the file, so the position counters are reset to match.
            OpenDecoder();
            Mp3WaveProviderInit();
        }

        public void DecoderFFTClose()
        {
            if (mpegFile != null)
            {
                mpegFile.Dispose();
                mpegFile = null;
            }
            if (waveFileReader != null)
            {
                waveFileReader.Dispose();
                waveFileReader = null;
                sampleProvider = null;
            }
        }

        /// <summary>
        /// 关闭全部：解码器是唯一打开的资源
        /// </summary>
        public void Mp3WaveProviderClose()
        {
            DecoderFFTClose();
        }

        /// <summary>
        /// 把自身的读取状态重设到开头，不需要解码器
        /// </summary>
        public void Mp3WaveProviderInit()
        {
            samplePosition = 0;
            fftCount = 0;
        }

        public void SFBInit()
        {
            // NLayer and NAudio keep their own tables, and DecoderOpen has already put the decoder at the start.
        }

        /// <summary>
        /// 解码下一帧，文件结束后不解码
        /// </summary>
        public void GetFFTs()
        {
            // Asks for a whole frame. Past the end this yields 0, which silences FillFFTs.
            fftCount = DecodeFrame(frameBuffer.Length);
        }

        /// <summary>
        /// 以 GetFFTs 解码的帧的最低与最高采样值触发 AudioLoad
        /// </summary>
        public void FillFFTs()
        {
            // The check on fftCount lets extra scan calls past the end raise no events.
            if (fftCount > 0 && AudioLoad != null)
            {
                float min, max;
                FrameRange(fftCount, out min, out max);
                AudioLoad(this, new AudioLoadventArgs(min, max));
            }
        }

        /// <summary>
        /// 填入 16 位小端 PCM，每解码一帧触发一次 MaximumCalculated；读取 0 字节是设备的停止通知
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            // A zero-length read is the stop notice. -99 lies outside the -1..1 range of clamped
            // samples.
            if (count == 0)
            {
                OnMaximumCalculated(-99, -99);
                return 0;
            }
            // Checked after the zero-length case, so the stop notice still goes out while StopFlag
            // is set.
            if (StopFlag)
            {
                return 0;
            }
            int written = 0;
            // Two bytes per 16-bit sample in each channel.
            int blockAlign = Channels * 2;
            // Only whole sample frames are written, so the result is a multiple of blockAlign.
            while (count - written >= blockAlign)
            {
                // Decodes at most one frame per pass, so each frame raises its own event. A
                // 4608-byte stereo buffer asks for 1152 * 2 = 2304 floats.
                int read = DecodeFrame(Math.Min(FrameSamples, (count - written) / blockAlign) * Channels);
                if (read == 0)
                {
                    // At the end of the file, returns what was written so far, which is 0 if
                    // nothing was written.
                    break;
                }
                for (int i = 0; i < read; i++)
                {
                    // Clamps, then scales: 1.0 gives 32767 and -1.0 gives -32767.
                    short sample = (short)(Math.Max(-1f, Math.Min(1f, frameBuffer[i])) * short.MaxValue);
                    // Little-endian order: the low byte comes first.
                    buffer[offset + written++] = (byte)sample;
                    buffer[offset + written++] = (byte)(sample >> 8);
                }
                float min, max;
                // The event uses the float values from before quantization.
                FrameRange(read, out min, out max);
                OnMaximumCalculated(min, max);
            }
            return written;
        }

        private void OnMaximumCalculated(float min, float max)
        {
            if (MaximumCalculated != null)
            {
                MaximumCalculated(this, new MaxSampleEventArgs(min, max));
            }
        }
    }
}
