// Stand-in for the sound card's wave-out device, which this machine does not have.
// It makes no sound: it reads the provider in real time, one PcmSize block per block's duration,
// and drops the bytes, so the play line, the lyrics and the loops run as they would.
using System;
using System.Threading;

namespace GFMp3Provider.Wave
{
    public class WaveOut : IWavePlayer
    {
        private readonly SynchronizationContext context;
        private IWaveProvider waveProvider;
        private byte[] buffer;
        private Timer timer;
        private int readPending;

        /// <summary>
        /// 在 UI 线程上创建时，Read 在 UI 线程上运行，如同真正的 wave-out 的窗口回调
        /// </summary>
        public WaveOut()
        {
            context = SynchronizationContext.Current;
            Volume = 1;
        }

        public int DesiredLatency { get; set; }

        public float Volume { get; set; }

        public int PcmSize { get; set; }

        public bool StopFlag { get; private set; }

        public PlaybackState PlaybackState { get; private set; }

        public void Init(IWaveProvider waveProvider)
        {
            this.waveProvider = waveProvider;
        }

        public void Play()
        {
            StopFlag = false;
            if (PlaybackState == PlaybackState.Playing)
            {
                return;
            }
            PlaybackState = PlaybackState.Playing;
            buffer = new byte[PcmSize];
            int period = Math.Max(1, (int)Math.Round(PcmSize * 1000.0 / waveProvider.WaveFormat.AverageBytesPerSecond));
            timer = new Timer(OnTick, null, 0, period);
        }

        public void Pause()
        {
            PlaybackState = PlaybackState.Paused;
            CloseTimer();
        }

        /// <summary>
        /// 停止，然后在调用者之外读取 0 字节：停止通知
        /// </summary>
        public void Stop()
        {
            PlaybackState = PlaybackState.Stopped;
            StopFlag = true;
            CloseTimer();
            if (context != null)
            {
                context.Post(_ => waveProvider.Read(new byte[0], 0, 0), null);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(_ => waveProvider.Read(new byte[0], 0, 0));
            }
        }

        private void CloseTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void OnTick(object state)
        {
            // One read at a time: a tick that finds the last read still waiting is dropped.
            if (Interlocked.Exchange(ref readPending, 1) == 1)
            {
                return;
            }
            if (context != null)
            {
                context.Post(_ => ReadBlock(), null);
            }
            else
            {
                ReadBlock();
            }
        }

        private void ReadBlock()
        {
            try
            {
                if (PlaybackState == PlaybackState.Playing && waveProvider.Read(buffer, 0, buffer.Length) == 0
                    && PlaybackState == PlaybackState.Playing)
                {
                    PlaybackState = PlaybackState.Stopped;
                    CloseTimer();
                }
            }
            finally
            {
                readPending = 0;
            }
        }
    }
}
