/*
 * Exercises Mp3WaveProvider against a stereo 44.1 kHz tone.mp3 read from the data folder under the
 * test output directory, and against a generated mono .wav. The tests cover frame counting, the
 * scan's AudioLoad count, Read's byte count and events, seeking, StopFlag, the zero-length stop
 * notice, and the rejection of a non-audio file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GFMp3Provider;
using GFMp3Provider.Wave;
using Xunit;

namespace AudioPlay.Tests
{
    public class Mp3WaveProviderTests
    {
        private static readonly string ToneMp3 = Path.Combine(AppContext.BaseDirectory, "data", "tone.mp3");

        /// <summary>
        /// Follows the loading sequence: open at the start, then GetFFTs and FillFFTs pairs. The
        /// handler is removed afterwards so it does not count later events.
        /// </summary>
        private static int Scan(Mp3WaveProvider provider, int frames)
        {
            int loads = 0;
            EventHandler<AudioLoadventArgs> onLoad = (s, a) => loads++;
            provider.AudioLoad += onLoad;
            provider.DecoderOpen();
            for (int i = 0; i < frames; i++)
            {
                provider.GetFFTs();
                provider.FillFFTs();
            }
            provider.AudioLoad -= onLoad;
            return loads;
        }

        [Fact]
        public void Scan_RaisesOneAudioLoadPerFrameAndNonePastTheEnd()
        {
            Mp3WaveProvider provider = new Mp3WaveProvider(ToneMp3);
            Assert.Equal(2, provider.Channels);
            Assert.Equal(44100, provider.Frequency);
            // FrameCount is the ceiling of the total samples divided by 1152.
            Assert.Equal(Math.Ceiling(provider.Mp3TotalSecond * 44100 / 1152), provider.FrameCount);
            Assert.Equal(provider.FrameCount, provider.WidthMud / (provider.Channels * 180));

            // The five calls past the end must raise nothing.
            Assert.Equal(provider.FrameCount, Scan(provider, provider.FrameCount + 5));
            provider.Mp3WaveProviderClose();
        }

        [Fact]
        public void Read_GivesOneFramePerPcmSizeSeeksAndSendsTheStopNotice()
        {
            Mp3WaveProvider provider = new Mp3WaveProvider(ToneMp3);
            // The provider never assigns WaveFormat itself, so the test sets it as a player would
            // need it.
            provider.WaveFormat = new WaveFormat(provider.Frequency, 16, provider.Channels);
            // Leaves the decoder partway through, then runs the close, reset, open and SFBInit
            // steps that precede playback.
            Scan(provider, 3);
            provider.DecoderFFTClose();
            provider.Mp3WaveProviderInit();
            provider.DecoderOpen();
            provider.SFBInit();

            List<MaxSampleEventArgs> maxima = new List<MaxSampleEventArgs>();
            provider.MaximumCalculated += (s, a) => maxima.Add(a);
            byte[] buffer = new byte[provider.PcmSize];
            Assert.Equal(1152 * 2 * 2, provider.PcmSize);
            // One PcmSize read decodes exactly one frame and raises one event.
            Assert.Equal(provider.PcmSize, provider.Read(buffer, 0, provider.PcmSize));
            Assert.Single(maxima);
            Assert.True(maxima[0].MinSample >= -1 && maxima[0].MaxSample <= 1 && maxima[0].MaxSample > maxima[0].MinSample);
            // The position has moved exactly 1152 samples.
            Assert.Equal(TimeSpan.FromSeconds(1152.0 / 44100), provider.CurrentTime);

            // Seeks to the start of frame 10, a frame boundary, so the MP3 decoder lands there
            // exactly.
            provider.CurrentTime = TimeSpan.FromSeconds(1152 * 10 / 44100.0);
            Assert.Equal(TimeSpan.FromSeconds(1152 * 10 / 44100.0), provider.CurrentTime);

            provider.StopFlag = true;
            // While stopped, Read returns 0 and raises no event.
            Assert.Equal(0, provider.Read(buffer, 0, provider.PcmSize));
            Assert.Single(maxima);

            // The zero-length notice still fires with StopFlag set.
            Assert.Equal(0, provider.Read(buffer, 0, 0));
            Assert.Equal(-99, maxima[1].MinSample);
            Assert.Equal(-99, maxima[1].MaxSample);

            provider.StopFlag = false;
            // At the end of the file there is nothing left to decode.
            provider.CurrentTime = TimeSpan.FromSeconds(provider.Mp3TotalSecond);
            Assert.Equal(0, provider.Read(buffer, 0, provider.PcmSize));
            provider.Mp3WaveProviderClose();
        }

        [Fact]
        public void Wav_CountsAPartialLastFrameAndSeeksToTheSample()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            using (NAudio.Wave.WaveFileWriter writer = new NAudio.Wave.WaveFileWriter(fileName, new NAudio.Wave.WaveFormat(8000, 16, 1)))
            {
                // 3556 mono samples: three full frames plus 100.
                for (int i = 0; i < 1152 * 3 + 100; i++)
                {
                    writer.WriteSample((float)Math.Sin(i / 10.0) / 2);
                }
            }
            try
            {
                Mp3WaveProvider provider = new Mp3WaveProvider(fileName);
                Assert.Equal(4, provider.FrameCount);
                Assert.Equal(4, Scan(provider, 6));

                // Seeks to sample 3456, which leaves 100 16-bit samples, so the read returns 200
                // bytes.
                provider.CurrentTime = TimeSpan.FromSeconds(1152 * 3 / 8000.0);
                byte[] buffer = new byte[provider.PcmSize];
                Assert.Equal(200, provider.Read(buffer, 0, provider.PcmSize));
                provider.Mp3WaveProviderClose();
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void Constructor_ThrowsOnAFileThatIsNotAudio()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp3");
            // Text with an .mp3 extension goes to NLayer.
            File.WriteAllText(fileName, "these are lyrics, not audio\n");
            try
            {
                Assert.ThrowsAny<Exception>(() => new Mp3WaveProvider(fileName));
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
