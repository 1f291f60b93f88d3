/*
 * Loads an MP3 or WAV file through Mp3WaveProvider, decodes it once on background threads to paint
 * a waveform bitmap that becomes the canvas background, then plays it through a WaveOut device
 * while lyric (LRC) lines are highlighted in step. The provider's events are re-raised through
 * this control's own events and reach OnAudioLoad and OnMaxCalculated; _Play decides which one
 * acts, so the waveform is drawn only while not playing and the play line only while playing. A
 * clip to loop can be chosen by dragging on the canvas, by the A/B buttons or keys, or by
 * selecting lyric lines; each path fills _SelectBeginMillisecond, _SelectEndMillisecond and the
 * model's render positions. When a clip or the file reaches its end the device is stopped, and the
 * stop notification in OnMaxCalculated seeks back and plays again. Load must run before any
 * playback handler, because most handlers use _WaveProvider, playbackDevice and
 * audioPlayPlaceModel without checking them for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using GFMp3Provider;
using System.Diagnostics;
using System.Windows.Media.Animation;
using System.Drawing.Imaging;
using Microsoft.Win32;
using System.Management;
using VALNETO.LrcInfo;
using GFMp3Provider.Wave;

namespace VALNETO.AudioPlay
{
    public partial class AudioPlayPlaceView : System.Windows.Controls.UserControl
    {
        #region public event
        /// <summary>
        /// Re-raised from the provider's MaximumCalculated event during playback; the constructor
        /// subscribes audioGraph_MaximumCalculated, which forwards the sample pair to
        /// OnMaxCalculated.
        /// </summary>
        public event EventHandler<MaxSampleEventArgs> MaximumCalculated;
        /// <summary>
        /// Re-raised from the provider's AudioLoad event; the constructor subscribes
        /// audioGraph_AudioLoad, which forwards to OnAudioLoad for waveform drawing.
        /// </summary>
        public event EventHandler<AudioLoadventArgs> AudioLoad;
        #endregion

        //*************************************Process the Wave Event*************************************.
        #region Variable definition for Wave Process

        public ICommand OpenFileCommand { get; private set; }

        public ICommand PlayCommand { get; private set; }

        public ICommand PauseCommand { get; private set; }

        public ICommand StopCommand { get; private set; }

        /// <summary>
        /// True while the waveform sits in grid row 2 below the lyric list; Button_Frame_Click
        /// swaps the layout and flips this.
        /// </summary>
        private bool _WaveAreaBottom = true;
        /// <summary>
        /// True while playing. SetButtonPauseImage sets it and SetButtonPlayImage clears it, so the
        /// flag always follows the play/pause icon.
        /// </summary>
        private bool _Play = true;

        /// <summary>
        /// False while muted; CreateDevice reads it so a device built for a new file starts silent
        /// if the user had muted.
        /// </summary>
        private bool _Volume = true;

        /// <summary>
        /// Set when a looping clip reaches its end, so the next stop notification seeks back to the
        /// clip start.
        /// </summary>
        private bool _Repeat = true;//Playback repeatedly
        /// <summary>
        /// Set when playback nears the end of the file, so the next stop notification rewinds to
        /// zero; the rewind clears it again.
        /// </summary>
        private bool _AllRepeat = true; //All the time to repeat playback 

        /// <summary>
        /// Width given to lyric items, less 90 px, in LoadLrcFile.
        /// </summary>
        private double _ItemWidth;

        /// <summary>
        /// Holds the waveform bitmap, the drawing positions of the play line and the clip begin
        /// position; replaced on every load.
        /// </summary>
        private AudioPlayPlaceModel audioPlayPlaceModel;
        /// <summary>
        /// Baseline y of the time ruler; every tick runs upward from a point 5 or 9 px below it to
        /// this line.
        /// </summary>
        private int rule_yTranslate = 10;

        private string selectedFile;
        /// <summary>
        /// Built once per file by EnsureDeviceCreated and bound to _WaveProvider through Init.
        /// </summary>
        private GFMp3Provider.Wave.IWavePlayer playbackDevice;

        private GFMp3Provider.Mp3WaveProvider _WaveProvider;

        /// <summary>
        /// File name with extension, filled by GetLrcFileName and shown in the window title.
        /// </summary>
        private string _ShortFileName;

        private double _TotalSeconds = 0;
        /// <summary>
        /// Counts play-line updates; incremented once per handled playback event and reset when a
        /// file loads or rewinds.
        /// </summary>
        private int _TotalSecondsCount = 0;  //Total Stop Seconds.
        /// <summary>
        /// Set in InitAudioFile as total milliseconds divided by canvas width; for example 240 s on
        /// a 12,000 px canvas gives 20 ms per pixel. Click, drag and lyric seeks all convert
        /// between x and time with it.
        /// </summary>
        private double _MillisecondPerPixel = 0;
        public int AudioSecond = 0; //Now I play the time.

        /// <summary>
        /// Channel count of the file; picks the canvas width divider and scales the ruler.
        /// </summary>
        private int _Channels = 0;

        /// <summary>
        /// Only when both this and _ClipRepeat are true does OnMaxCalculated take the clip-loop
        /// branch instead of the whole-file branch.
        /// </summary>
        private bool _ClipSelect = false;//Did you select a piece of music?

        private bool _ClipRepeat = false;//Do you want "AB Playback?


        //Click A,B key string.
        private bool _boolSelectAB = false;

        /// <summary>
        /// Set on lyric list mouse up; arms ListViewLrd_MouseMove to turn the current lyric
        /// selection into a loop.
        /// </summary>
        private bool boolLrdListViewMouseMove = false;
        /// <summary>
        /// True while the loop came from lyric lines; CheckLrcTime then leaves the list selection
        /// alone.
        /// </summary>
        private bool boolLrcdListMulitSelect = false;
        /// <summary>
        /// True between the press and release of a double click in the lyric list; it disarms the
        /// range handling so a double click only seeks.
        /// </summary>
        private bool boolListViewLrd_MouseDoubleClick = false;
        /// <summary>
        /// Set once a press is seen in the lyric list; cleared after a range loop is built.
        /// </summary>
        private bool booListViewLrd_MousePressed = false;

        /// <summary>
        /// True while a drag selection on the wave canvas is in progress; the first mouse move
        /// after release with this set finalizes the clip.
        /// </summary>
        private bool _buttonDown = false;

        //play line StackPanel 
        private int waveScroolViewerPageCount = 0;
        /// <summary>
        /// Recomputed from total seconds and canvas width in InitAudioFile and on resize.
        /// </summary>
        private int waveScroolViewerPage = 0;

        /// <summary>
        /// A value of (0,0) means no press is pending; MouseMove ignores the canvas until a press
        /// sets a different point.
        /// </summary>
        private Point _MouseLeftButtonDownPoint = new Point(0, 0);
        private Point _MouseLeftButtonUpPoint = new Point(0, 0);

        /// <summary>
        /// Clip bounds in milliseconds; an end of 0 means no end, and the clip end check in
        /// OnMaxCalculated then never fires.
        /// </summary>
        private double _SelectBeginMillisecond = 0;
        private double _SelectEndMillisecond = 0;

        /// <summary>
        /// Render position up to which the play line is drawn while a clip loops.
        /// </summary>
        private int _EndRenderPosition = 0;

        private LineGeometry myLineGeometry;
        /// <summary>
        /// Shared between the play line, the drag rectangle and ruler ticks; whichever path was
        /// stored last is what the next Children.Remove(myPath) removes.
        /// </summary>
        private System.Windows.Shapes.Path myPath;

        /// <summary>
        /// Created in Load and sized in InitAudioFile; cleared and set to null once the waveform is
        /// built.
        /// </summary>
        private DrawingCanvas drawingCanvas;

        private System.Windows.Media.Pen pen;
        /// <summary>
        /// Receives the waveform as a BMP at the end of the build; replaced with a fresh stream on
        /// every Load.
        /// </summary>
        MemoryStream ms;

        #endregion

        //*****************************************LRC Proc******************************
        #region LRC Variable

        private int tempLrcItemCount = 0;
        /// <summary>
        /// Begin time of each lyric line, in list order; CheckLrcTime scans it to choose the
        /// highlighted line.
        /// </summary>
        private TimeSpan[] timeSpanArr;
        /// <summary>
        /// Holds whichever background thread was started last; the ruler thread and the decode
        /// thread are both stored here in turn.
        /// </summary>
        private System.Threading.Thread thread;
        #endregion



        /*********constructor...***************AudioPlayPlaceView*************************************AudioPlayPlaceView*******************/
        public AudioPlayPlaceView()
        {
            // XAML elements such as mainCanvas and ListViewLrd exist only after this call, so
            // every line below depends on it.
            InitializeComponent();

            // Transport buttons stay disabled until a file's waveform build finishes and
            // re-enables them.
            CommandButtonStackPanel.IsEnabled = false;

            ListViewLrd.View = (ViewBase)ListViewLrd.TryFindResource("GridView");

            // The control subscribes to its own events, so provider events re-raised by
            // OnMaximumCalculated and OnAudioLoad end in OnMaxCalculated and OnAudioLoad.
            MaximumCalculated += audioGraph_MaximumCalculated;

            AudioLoad += audioGraph_AudioLoad;

            // Widths start at the screen work-area width; InitAudioFile later widens mainCanvas to
            // the full waveform length.
            ListViewLrd.Width = SystemParameters.WorkArea.Width;
            waveScroolViewer.Visibility = Visibility.Hidden;

            mainCanvas.Width = SystemParameters.WorkArea.Width;
            _ItemWidth = SystemParameters.WorkArea.Width;
            pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.DarkGreen, 1);
            ms = new MemoryStream();
        }
        #region Wave Event


        protected virtual void OnMaximumCalculated(MaxSampleEventArgs e)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            var handler = MaximumCalculated;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        protected virtual void OnAudioLoad(AudioLoadventArgs e)
        {
            // Same local copy as in OnMaximumCalculated, for the AudioLoad event.
            var handler = AudioLoad;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Tears down the previous file, resets every playback and selection flag, clears the
        /// canvases, reads a matching LRC file and then hands off to InitAudioFile. Callers on the
        /// UI thread block here for the fixed sleep below.
        /// </summary>
        public void Load(string fileName)
        {
            // The old provider gets its StopFlag set and is closed before the reference is
            // dropped.
            if (_WaveProvider != null)
            {
                _WaveProvider.StopFlag = true;
                _WaveProvider.Mp3WaveProviderClose();
            }
            _WaveProvider = null;
            if (audioPlayPlaceModel != null) {
                audioPlayPlaceModel = null;
            }
            if (ms != null)
            {
                ms.Dispose();
                ms = null;
            }
            audioPlayPlaceModel = new AudioPlayPlaceModel();
            ms = new MemoryStream();
            // Stops the old device; InitAudioFile later sets playbackDevice to null so a new
            // device is created for the new provider.
            Stop();
            _Repeat = false; //Playback repeat flag 
            _AllRepeat = false;//Repeatedly play File flag
            CloseFile();
            // SetButtonPlayImage also clears _Play, so provider events during the waveform build
            // go to the drawing path in OnAudioLoad rather than the play-line path.
            SetButtonPlayImage();
            _Play = false;
            _TotalSecondsCount = 0;
            _ClipSelect = false;
            _ClipRepeat = false;
            _buttonDown = false;

            _SelectBeginMillisecond = 0;
            _SelectEndMillisecond = 0;

            boolLrdListViewMouseMove = false;
            boolLrcdListMulitSelect = false;

            // Clearing the ruler and overlays here keeps marks of the previous file off the new
            // one.
            CanvasRule.Children.Clear();
            RectangleProcessLoad.Visibility = Visibility.Visible;

            PlayLineCanvas.Children.Clear();
            PlayLineCanvas.Opacity = 1;
            SelectedCanvas.Children.Clear();
            SelectedCanvas.Opacity = 1;

            drawingCanvas = new DrawingCanvas();
            mainCanvas.Background = null;

            // Children.Clear also removes SelectedCanvas and PlayLineCanvas, so both are added
            // back straight after.
            mainCanvas.Children.Clear();//of memory really 
            mainCanvas.Children.Add(SelectedCanvas);
            mainCanvas.Children.Add(PlayLineCanvas);

            waveScroolViewerPage = 0;
            waveScroolViewerPageCount = 1;
            waveScroolViewer.Width = mainCanvas.ActualWidth;
            waveScroolViewer.ScrollToHorizontalOffset(0);
            ListViewLrdScroolViewer.ScrollToVerticalOffset(0);

            ListViewLrd.ItemsSource = null;

            LabelAudioCurrentTime.Content = "Loding... ";

            //Lrc  Process
            string FileName = GetLrcFileName(fileName);

            Window.GetWindow(this).Title = _ShortFileName + "  R2-RepeatMp3";

            // Pixel height per lyric row, used for scrolling; it stays 0 unless lyrics load with
            // items. For example a 600 px list with 30 lines gives 20 px.
            _LrcItemStep = 0;

            if (FileName != null)
            {
                LoadLrcFile(FileName);
                if (ListViewLrd.Items.Count != 0)
                {
                    _LrcItemStep = ListViewLrd.ActualHeight / ListViewLrd.Items.Count;
                }
            }
            System.Threading.Thread.Sleep(500);

            // The lyric list stays hidden and disabled until the background build shows it again.
            ListViewLrd.Visibility = Visibility.Hidden;
            ListViewLrd.IsEnabled = false;

            // The model is sized to the visible canvas before Reset; InitAudioFile replaces the
            // model afterwards.
            audioPlayPlaceModel.ActualWidth = mainCanvas.ActualWidth;
            audioPlayPlaceModel.ActualHeight = mainCanvas.ActualHeight;
            audioPlayPlaceModel.Reset();

            waveScroolViewer.Visibility = Visibility.Hidden;



            InitAudioFile(fileName);

        }

        private void CloseFile()
        {

        }

        /// <summary>
        /// Stops the current device and waits briefly before loading the chosen file.
        /// </summary>
        private void OpenFile()
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "All Supported Files (*.wav;*.mp3)|*.wav;*.mp3|All Files (*.*)|*.*";

            if (op.ShowDialog() == true)
            {
                Stop();
                Thread.Sleep(200);
                this.selectedFile = op.FileName;
                Load(this.selectedFile);
            }
        }

        /// <summary>
        /// Loads lyrics for the file already open; LoadLrcFile only replaces the list contents when
        /// the chosen file has lines.
        /// </summary>
        private void OpenLrcFile()
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "All Supported Files (*.wav;*.mp3)|*.lrc|All Files (*.*)|*.*";

            if (op.ShowDialog() == true)
            {
                LoadLrcFile(op.FileName);
            }
        }

        /// <summary>
        /// Does nothing before a file has been chosen, and does not restart a device that is
        /// already playing.
        /// </summary>
        private void Play()
        {
            if (this.selectedFile != null)
            {
                if (this.playbackDevice.PlaybackState != GFMp3Provider.Wave.PlaybackState.Playing)
                {
                    this.playbackDevice.Play();
                }
            }

        }

        private void Stop()
        {
            // Before the first file loads no device exists.
            if (this.playbackDevice != null)
            {
                this.playbackDevice.Stop();
            }

        }

        /// <summary>
        /// The position read before the device pauses is written back to the provider afterwards,
        /// so playback resumes from the time shown at the pause.
        /// </summary>
        private void Pause()
        {
            double time = _WaveProvider.CurrentTime.TotalMilliseconds;
            this.playbackDevice.Pause();
            _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(time);
        }

        #endregion
        //*****************************Audio File Load Event***************************************
        #region Audio File Event
        public void Dispose()
        {
            // Stops the device and closes the current provider, if one exists.
            Stop();
            if (_WaveProvider != null)
            {
                _WaveProvider.Mp3WaveProviderClose();
            }
        }

        /// <summary>
        /// Opens the provider, creates the device, sizes the canvas from the file length, then
        /// starts a ruler thread and a decode thread. The decode thread paints the waveform bitmap,
        /// reopens the decoder for playback, sets the bitmap as background and starts playing.
        /// Exceptions from this method's synchronous part end in a message box.
        /// </summary>
        private void InitAudioFile(string fileName)
        {
            try
            {
                // The open button stays off until the build finishes, so a second load cannot
                // start in the middle of one.
                Button_OpenFile.IsEnabled = false;
                audioPlayPlaceModel = new AudioPlayPlaceModel();

                // If this constructor throws, the catch below shows the message and no device is
                // created.
                _WaveProvider = new GFMp3Provider.Mp3WaveProvider(fileName);

                _Channels = _WaveProvider.Channels;

                _TotalSeconds = _WaveProvider.Mp3TotalSecond;

                // Output is 16-bit PCM at the file's sample rate with its channel count.
                _WaveProvider.WaveFormat = new WaveFormat(_WaveProvider.Frequency, 16, _Channels);
                // Provider events are relayed through this control's events, which the constructor
                // routed to OnMaxCalculated and OnAudioLoad.
                _WaveProvider.MaximumCalculated += (s, a) => OnMaximumCalculated(a);

                _WaveProvider.AudioLoad += (s, a) => OnAudioLoad(a);






                // Dropping the reference makes EnsureDeviceCreated build a new device bound to
                // this provider.
                playbackDevice = null;
                EnsureDeviceCreated(_WaveProvider.PcmSize);

                int divider;
                // The canvas width is WidthMud divided by 180 for mono and by 360 otherwise, so
                // with the same WidthMud a stereo file gets half the width. Both branches show the
                // total time truncated to whole seconds; 245.7 s shows as "/00:04:05".
                if (_Channels == 1)
                {
                    divider = 180;
                    LabelAudioTotalTime.Content = "/" + new TimeSpan(0, 0, (int)_TotalSeconds).ToString();
                }
                else
                {
                    divider = 360;
                    LabelAudioTotalTime.Content = "/" + new TimeSpan(0, 0, (int)_TotalSeconds).ToString();
                }

                mainCanvas.Width = _WaveProvider.WidthMud / divider;
                // The waveform is drawn around the vertical middle of the canvas.
                audioPlayPlaceModel.yTranslate = mainCanvas.ActualHeight / 2;
                audioPlayPlaceModel.ActualWidth = mainCanvas.Width;
                drawingCanvas.Width = mainCanvas.Width;
                // Number of whole visible widths the waveform spans; for example 9000 px shown in
                // 1500 px gives 6.
                waveScroolViewerPageCount = (int)(mainCanvas.Width / mainCanvas.ActualWidth);

                _MillisecondPerPixel = _TotalSeconds * 1000 / mainCanvas.Width;


                // The page value divides by whichever of the full and visible widths is smaller.
                if (mainCanvas.ActualWidth > mainCanvas.Width)
                {
                    waveScroolViewerPage = Convert.ToInt32(_TotalSeconds * 10 / mainCanvas.Width);
                }
                else
                {
                    waveScroolViewerPage = Convert.ToInt32(_TotalSeconds * 10 / mainCanvas.ActualWidth);
                }


                CommandButtonStackPanel.IsEnabled = false;


                // Frames are decoded in batches of one percent, at least one frame each; 2500
                // frames give a step of 25 and about 100 UI updates. ProcessLoadStep lets the
                // progress bar reach the control's width after the last frame.
                int frame_Count = _WaveProvider.FrameCount;
                double ProcessLoadStep = this.ActualWidth / frame_Count;

                int frame_step = frame_Count / 100;
                if (frame_step < 1) frame_step = 1;

                // The bitmap covers the whole waveform width, not only the visible part.
                audioPlayPlaceModel.initBmpWave(Convert.ToInt32(mainCanvas.Width), Convert.ToInt32(mainCanvas.Height));

                _WaveProvider.DecoderOpen();

                // The ruler is built on the UI thread through Dispatcher.Invoke, because its
                // shapes are WPF elements.
                thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    this.Dispatcher.Invoke(new Action(() => {
                        InitCanvasRule((int)_TotalSeconds);
                    }), null);
                }));
                thread.Start();

                // Each batch runs on the UI thread through a synchronous Invoke, so the closure
                // sees the current i; the 5 ms sleep between batches gives the UI thread time to
                // render the progress bar.
                thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    for (int i = 0; i < frame_Count; i += frame_step)
                    {
                        this.Dispatcher.Invoke(new Action(() => {
                            if (i < frame_Count)
                            {
                                for (int w = 0; w < frame_step; w++)
                                {
                                    // Decodes one frame per pass; the waveform columns are drawn
                                    // by OnAudioLoad, which only draws while _Play is false.
                                    _WaveProvider.GetFFTs();
                                    _WaveProvider.FillFFTs();
                                }
                            }

                            LinearGradientBrush GradientBrush = new LinearGradientBrush(Color.FromRgb(6, 17, 1), Color.FromRgb(50, 141, 8), 0);

                            // Progress width grows with the frames processed; at i = 500, a step
                            // of 25 and 0.6 px per frame it is 315 px.
                            RectangleProcessLoad.Width = (i + frame_step) * ProcessLoadStep;
                            RectangleProcessLoad.Fill = GradientBrush;
                        }), null);
                        Thread.Sleep(5);
                    }

                    // After the last batch the model is reset and paging returns to the first page
                    // before playback begins.
                    audioPlayPlaceModel.Reset();
                    waveScroolViewerPageCount = 1;
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // The decoder used for the waveform pass is closed and the provider
                        // reinitialized and reopened, so playback starts from the beginning of the
                        // file.
                        _WaveProvider.DecoderFFTClose();
                        _WaveProvider.Mp3WaveProviderInit();
                        Thread.Sleep(100);
                        _WaveProvider.DecoderOpen();

                        _WaveProvider.SFBInit();

                        ImageSourceConverter imageSourceConverter = new ImageSourceConverter();
                        // The GDI bitmap is written as BMP into the shared stream and converted
                        // into a WPF ImageSource that becomes the canvas background.
                        audioPlayPlaceModel.bmpWave.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                        ImageBrush myBrush = new ImageBrush();
                        myBrush.ImageSource = (ImageSource)(imageSourceConverter.ConvertFrom(ms));

                        mainCanvas.Background = myBrush;
                        // Once converted, the GDI graphics and bitmap are disposed and their model
                        // fields set to null.
                        audioPlayPlaceModel.graphics.Dispose();
                        audioPlayPlaceModel.graphics = null;
                        audioPlayPlaceModel.bmpWave.Dispose();
                        audioPlayPlaceModel.bmpWave = null;
                        // NaN makes the scroll viewer size itself from its layout instead of a
                        // fixed width.
                        waveScroolViewer.Width = double.NaN;
                        waveScroolViewer.Visibility = Visibility.Visible;
                        drawingCanvas.Children.Clear();
                        drawingCanvas = null;

                        RectangleProcessLoad.Fill = null;
                        RectangleProcessLoad.Width = 0;
                        RectangleProcessLoad.Visibility = Visibility.Hidden;


                        LabelAudioCurrentTime.Content = new TimeSpan(0, 0, 0);

                        ListViewLrd.IsEnabled = true;
                        ListViewLrd.Visibility = Visibility.Visible;
                        CommandButtonStackPanel.IsEnabled = true;
                        Button_OpenFile.IsEnabled = true;
                        // B stays off until A marks a start point.
                        Button_B.IsEnabled = false;

                        Button_Play.Focus();

                        _ClipSelect = false;
                        _ClipRepeat = false;

                        // _Play is false at this point, so this call starts playback as soon as
                        // the waveform is ready.
                        SetPlayPause();

                    }), null);
                }));
                thread.Start();
            }
            catch (Exception e)
            {
                // The caption asks the user to check that the opened file is an MP3.
                MessageBox.Show(e.Message, "请检查是否打开的是Mp3格式的文件.");
                CloseFile();
            }

        }
        private void WaveProviderInit()
        {

        }

        private void PlaybackDeviceInit()
        {

        }

        private void EnsureDeviceCreated(int pcmSize)
        {
            // A device is only built when none exists; InitAudioFile nulls it first so each file
            // gets its own.
            if (this.playbackDevice == null)
            {
                CreateDevice(pcmSize);
            }
        }

        private void CreateDevice(int pcmSize)
        {
            // WaveOut with 200 ms latency, sized with the provider's PCM size and bound to the
            // provider.
            this.playbackDevice = new GFMp3Provider.Wave.WaveOut() { DesiredLatency = 200 };
            this.playbackDevice.PcmSize = pcmSize;
            this.playbackDevice.Init(this._WaveProvider);

            // A device starting at full volume is halved; a muted control then forces it to 0.
            if (this.playbackDevice.Volume == 1)
            {
                this.playbackDevice.Volume = 0.5f;
            }
            if (_Volume == false)
            {
                this.playbackDevice.Volume = 0;
            }
        }

        /// <summary>
        /// Draws a long tick with a time label every 10 seconds and a short tick every second,
        /// spaced by canvas width divided by total seconds. For a mono 245 s file, i runs 0 to 24,
        /// so long ticks mark 0 to 240 s. sec comes from integer division, so a stereo 245 s file
        /// gives sec = 122 and sectotal = 244.
        /// </summary>
        private void InitCanvasRule(int AudioTotalSecondes)
        {
            CanvasRule.Width = mainCanvas.Width;

            double sec = AudioTotalSecondes / _Channels;

            if (sec < 1) sec = 1;

            int sectotal = Convert.ToInt32(Math.Ceiling(sec)) * _Channels;

            int step = 10;
            double longStep = mainCanvas.Width / AudioTotalSecondes;
            for (int i = 0; i <= sectotal / step; i++)
            {
                CanvasRule.Children.Add(CreatRule(i * longStep * step, true));

                Label lbl = new Label();
                if (_Channels == 1)
                {
                    lbl.Content = new TimeSpan(0, 0, i * step).ToString();
                }
                else
                {
                    lbl.Content = new TimeSpan(0, 0, i * step).ToString();
                }
                lbl.FontSize = 9;
                lbl.BorderThickness = new Thickness(0.0);
                lbl.Foreground = System.Windows.Media.Brushes.LightGray;
                Canvas.SetTop(lbl, -7);
                // Labels are shifted 26 px left of their tick.
                Canvas.SetLeft(lbl, i * longStep * step - 26);
                CanvasRule.Children.Add(lbl);

                for (int j = 0; j < step; j++)
                {
                    // Short ticks are only added while they stay within the canvas width.
                    if (i * longStep * step + j * longStep <= mainCanvas.Width)
                        CanvasRule.Children.Add(CreatRule(i * longStep * step + j * longStep, false));
                }
                // myPath is cleared after each group because CreatRule stores every tick in that
                // shared field.
                myPath = null;
                Thread.Sleep(5);
            }
        }

        private System.Windows.Shapes.Path CreatRule(double xPos, bool LongMark)
        {
            // Each tick is a new Path, kept in the shared myPath field until returned.
            myPath = new System.Windows.Shapes.Path();
            int yTranslateSite = 0;

            myLineGeometry = new LineGeometry();
            myPath.Stroke = System.Windows.Media.Brushes.LightGray;
            myPath.StrokeThickness = 1;

            // Long ticks are 9 px tall and short ticks 5 px, both ending on the baseline
            // rule_yTranslate.
            if (LongMark)
            {
                yTranslateSite = 9;
            }
            else
            {
                yTranslateSite = 5;
            }
            myLineGeometry.StartPoint = new System.Windows.Point(xPos, rule_yTranslate + yTranslateSite);
            myLineGeometry.EndPoint = new System.Windows.Point(xPos, rule_yTranslate + 0);

            myPath.Data = myLineGeometry;
            myLineGeometry = null;
            return myPath;
        }


        //*********************************Process the wave event****************************

        public void OnAudioLoad(float min, float max)
        {

            // Samples only reach the waveform bitmap while not playing, which is the build phase;
            // the model receives max first, then min.
            if (!_Play)
            {
                audioPlayPlaceModel.AddValueGraphics(max, min);
            }
        }

        /// <summary>
        /// Runs once per playback event. A min and max of -99 with the device's StopFlag set is
        /// handled as a stop notification and restarts play; any other event updates the time
        /// label, lyric highlight, paging and play line, and checks whether the clip or the file
        /// has reached its end.
        /// </summary>
        public void OnMaxCalculated(float min, float max)
        {

            if (_Play)
            {
                // The previous play line is removed before a new one is added, so only one is
                // visible.
                PlayLineCanvas.Children.Remove(myPath);
                if (min == -99 && max == -99 && this.playbackDevice.StopFlag)
                {
                    // Whole-file repeat: scroll, lyrics, model and counters are reset, the
                    // provider reinitialized at 0, and the flag cleared so the rewind happens once
                    // per end.
                    if (_AllRepeat == true)
                    {
                        _WaveProvider.StopFlag = true;
                        PlayLineCanvas.Children.Remove(myPath);
                        waveScroolViewer.ScrollToHorizontalOffset(0);
                        ListViewLrdScroolViewer.ScrollToVerticalOffset(0);
                        audioPlayPlaceModel.Reset();

                        CheckLrcTime();
                        waveScroolViewerPageCount = 1;
                        _TotalSecondsCount = 0;
                        _WaveProvider.Mp3WaveProviderInit();
                        _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(0);
                        _AllRepeat = false;

                    }
                    // Clip repeat: seek back to the clip start and put the model at its stored
                    // begin position.
                    if (_Repeat == true)
                    {
                        _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(_SelectBeginMillisecond);
                        audioPlayPlaceModel.SetPosition(audioPlayPlaceModel.BeginRenderPosition);
                    }

                    // After a 300 ms pause the provider's StopFlag is cleared and the device plays
                    // again; the return skips drawing for this event.
                    Thread.Sleep(300);
                    _WaveProvider.StopFlag = false;
                    this.playbackDevice.Play();
                    return;
                }
            }

            if (_Play)
            {
                CheckLrcTime();

                // Convert.ToInt32 rounds to the nearest second with ties to even, so 12.5 s shows
                // 12 and 13.5 s shows 14.
                LabelAudioCurrentTime.Content = new TimeSpan(0, 0, Convert.ToInt32(_WaveProvider.CurrentTime.TotalSeconds)).ToString();
                // Between A and B each event adds a selection segment, so the marked area grows
                // behind the play head.
                if (_boolSelectAB)
                {
                    SelectedCanvas.Children.Add(audioPlayPlaceModel.AddSelectLineValue());
                }

                audioPlayPlaceModel.myPath = null;
                //******************************play line StackPanel********************************
                if (audioPlayPlaceModel._playLastXPos > (this.ActualWidth * waveScroolViewerPageCount))
                {
                    // Pages forward when the play line passes the right edge of the current page;
                    // with a 1000 px control, a count of 1 and x = 1005, the count becomes 2 and
                    // the view scrolls to 1000.
                    waveScroolViewerPageCount++;
                    waveScroolViewer.ScrollToHorizontalOffset(this.ActualWidth * (waveScroolViewerPageCount - 1));
                }
                if (audioPlayPlaceModel._playLastXPos < (this.ActualWidth * (waveScroolViewerPageCount - 1)))
                {
                    // Pages back when the play line is left of the current page, as after a seek
                    // to an earlier clip start.
                    waveScroolViewerPageCount--;
                    waveScroolViewer.ScrollToHorizontalOffset(this.ActualWidth * (waveScroolViewerPageCount - 1));
                }

                // Clip loop: the play line is drawn only up to the clip's end position, and once
                // the time reaches a nonzero clip end the device is stopped with _Repeat set, so
                // the stop notification seeks back to the start.
                if (_ClipSelect && _ClipRepeat)
                {
                    if (audioPlayPlaceModel.renderPosition <= _EndRenderPosition)
                    {
                        myPath = audioPlayPlaceModel.AddLineValue();
                        PlayLineCanvas.Children.Add(myPath);
                    }

                    // _Repeat is cleared on every event, so only the end check can leave it set.
                    _Repeat = false;
                    if (_WaveProvider.CurrentTime.TotalMilliseconds >= _SelectEndMillisecond && _SelectEndMillisecond != 0)
                    {
                        _Repeat = true;
                        this.playbackDevice.Stop();
                        return;
                    }

                }
                else
                {
                    myPath = audioPlayPlaceModel.AddLineValue();
                    PlayLineCanvas.Children.Add(myPath);

                    // The whole file is stopped 500 ms before its end, but never earlier than 1000
                    // ms; 180 s stops at 179,500 ms, a 1.2 s file at 1000 ms. _AllRepeat then
                    // makes the stop notification rewind to 0.
                    double StopMilliseconds = _TotalSeconds * 1000 - 500;

                    if (StopMilliseconds < 1000) StopMilliseconds = 1000;

                    if (_WaveProvider.CurrentTime.TotalMilliseconds >= StopMilliseconds)
                    {
                        _AllRepeat = true;
                        this.playbackDevice.Stop();
                    }
                }
                _TotalSecondsCount++;
            }
        }



        private void audioGraph_MaximumCalculated(object sender, MaxSampleEventArgs e)
        {
            // Passes the sample pair with min first.
            this.OnMaxCalculated(e.MinSample, e.MaxSample);
        }
        private void audioGraph_AudioLoad(object sender, AudioLoadventArgs e)
        {
            // Passes the sample pair with min first; OnAudioLoad hands it to the model with max
            // first.
            this.OnAudioLoad(e.MinSample, e.MaxSample);
        }

        #endregion

        //*************************Mouse Event********************************************
        #region Mouse Event

        private void Button_OpenFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFile();

        }

        private void Button_LoadLrc_Click(object sender, RoutedEventArgs e)
        {
            OpenLrcFile();
            // Clearing the clip flags after loading lyrics returns playback to the whole-file
            // branch.
            Thread.Sleep(500);
            _ClipSelect = _ClipRepeat = false;
        }

        private void Button_Play_Click(object sender, RoutedEventArgs e)
        {
            // With no file yet, the play button opens the file dialog instead.
            if (selectedFile == null)
            {
                OpenFile();
            }
            else
            {
                SetPlayPause();
            }
        }

        private void Button_Volume_Click(object sender, RoutedEventArgs e)
        {
            //******************Audio Play************************************************************
            if (this.playbackDevice != null)
            {
                // Muting sets the device volume to 0; unmuting restores the slider value through
                // SetButtonVolumeImage.
                if (_Volume)
                {
                    this.playbackDevice.Volume = 0;
                    SetButtonVolumeXImage();
                }
                else
                {
                    SetButtonVolumeImage();
                }
            }
        }

        private void Button_A_Click(object sender, RoutedEventArgs e)
        {
            // Only acts while playing: marks the clip start time and render position, starts
            // growing the selection and enables B.
            if (_Play)
            {
                SelectedCanvas.Children.Clear();
                _SelectBeginMillisecond = _WaveProvider.CurrentTime.TotalMilliseconds;

                _boolSelectAB = true;
                audioPlayPlaceModel.BeginRenderPosition = audioPlayPlaceModel.renderPosition;

                Button_A.IsEnabled = false;
                Button_B.IsEnabled = true;
            }

        }

        private void Button_B_Click(object sender, RoutedEventArgs e)
        {
            // Marks the clip end, turns on the loop, highlights the matching lyric and seeks back
            // to A, so looping starts at once. Both buttons then stay off until a click or lyric
            // seek re-enables A.
            if (_Play)
            {
                _EndRenderPosition = audioPlayPlaceModel.renderPosition;
                _SelectEndMillisecond = _WaveProvider.CurrentTime.TotalMilliseconds;


                _boolSelectAB = false;
                _buttonDown = false;
                _ClipSelect = true;
                _ClipRepeat = true;

                //Lrc Select
                CheckLrcTime();

                _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(_SelectBeginMillisecond);
                audioPlayPlaceModel.SetPosition(audioPlayPlaceModel.BeginRenderPosition);

                Button_A.IsEnabled = false;
                Button_B.IsEnabled = false;
            }
        }
        #endregion
        //**********************Button Image*********************************

        private void SetButtonPlayImage()
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            // Relative URI resolved against the application's resources.
            bitmap.UriSource = new System.Uri("/Images/play.png", System.UriKind.Relative);
            bitmap.EndInit();
            ImagePlayPause.Source = bitmap;

            // Clearing _Play here keeps the flag tied to the icon; SetPlayPause relies on it.
            _Play = false;
        }

        private void SetButtonPauseImage()
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new System.Uri("/Images/pause.png", System.UriKind.Relative);
            bitmap.EndInit();
            ImagePlayPause.Source = bitmap;
            _Play = true;
        }

        private void SetButtonVolumeImage()
        {
            // Applies the slider value, so unmuting restores the last chosen volume; callers check
            // playbackDevice for null first.
            this.playbackDevice.Volume = (float)SilderVomlue.Value;

            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new System.Uri("/Images/Volmue.png", System.UriKind.Relative);
            bitmap.EndInit();
            ImageVolmue.Source = bitmap;

            _Volume = true;

        }

        private void SetButtonVolumeXImage()
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new System.Uri("/Images/VolmueX.png", System.UriKind.Relative);
            bitmap.EndInit();
            ImageVolmue.Source = bitmap;

            _Volume = false;
        }

        private void SilderVomlue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            //******************Audio Play************************************************************
            if (this.playbackDevice != null)
            {
                //will point this.playbackDevice is null,so,add null.
                this.playbackDevice.Volume = (float)SilderVomlue.Value;
                // Moving the slider also unmutes, since SetButtonVolumeImage sets the volume icon
                // and _Volume.
                SetButtonVolumeImage();
            }
        }

        //*************************Mouse Event Proc***************************************//



        private void mainCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {



            //******************************************Move to mouse position***************************************
            _MouseLeftButtonDownPoint = e.GetPosition(mainCanvas);
            // Starts a possible drag and stops any A/B selection that was growing.
            _buttonDown = true;
            _boolSelectAB = false;
        }

        /// <summary>
        /// A press and release at the same point is a seek: time and play line jump to the click
        /// and any clip is cleared. A release elsewhere only marks a selection; the next mouse move
        /// finalizes it.
        /// </summary>
        private void mainCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (_WaveProvider != null)
            {
                boolLrcdListMulitSelect = false;

                _boolSelectAB = false;
                _MouseLeftButtonUpPoint = e.GetPosition(mainCanvas);
                if (_MouseLeftButtonDownPoint == _MouseLeftButtonUpPoint)
                {
                    double xPos = _MouseLeftButtonDownPoint.X;
                    SelectedCanvas.Children.Clear();

                    // A click x converts straight to a time. At 100 ms/px, a click at x = 350 seeks to
                    // 35,000 ms.
                    double millisecond = _MillisecondPerPixel * xPos;

                    // The model's play position follows the same x so the line and audio stay
                    // aligned.
                    _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(millisecond);

                    audioPlayPlaceModel.SetPosition(audioPlayPlaceModel.getClickRenderPosition(xPos));

                    PlayLineCanvas.Children.Remove(myPath);

                    myPath = audioPlayPlaceModel.AddLineValue();
                    PlayLineCanvas.Children.Add(myPath);

                    // Resetting the press point to (0,0) tells MouseMove no press is pending.
                    _MouseLeftButtonDownPoint.X = 0;
                    _MouseLeftButtonDownPoint.Y = 0;
                    Button_A.IsEnabled = true;
                    Button_B.IsEnabled = false;

                    _ClipSelect = false;
                    _ClipRepeat = false;
                    _buttonDown = false;

                    _SelectBeginMillisecond = 0;
                    _SelectEndMillisecond = 0;

                    audioPlayPlaceModel.BeginRenderPosition = 0;

                    //*************************Update play start picture****
                    if (mainCanvas.ActualWidth != 0)
                    {
                        // Page that contains the click; x = 2500 on a 1000 px canvas gives 2.
                        waveScroolViewerPageCount = (int)(xPos / mainCanvas.ActualWidth);
                    }



                }
                else
                {
                    // The drag is finished by the first mouse move after release, which calls
                    // PlayClipSelect.
                    _ClipSelect = true;
                }
                Button_Play.Focus();
            }
        }

        /// <summary>
        /// While the left button is down after a press on the canvas, draws a translucent rectangle
        /// from the press point to the mouse; once the button is up with a drag in progress, the
        /// rectangle becomes a looping clip.
        /// </summary>
        private void mainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_WaveProvider != null)
            {
                if (_MouseLeftButtonDownPoint != new Point(0, 0))
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        _buttonDown = true;
                        _MouseLeftButtonUpPoint = e.GetPosition(mainCanvas);
                        double point1X = _MouseLeftButtonDownPoint.X;
                        double point2X = _MouseLeftButtonUpPoint.X;
                        double dis = 0;
                        if (point1X > point2X)
                        {
                            dis = point1X - point2X;
                        }
                        else
                        {
                            dis = point2X - point1X;
                        }

                        // Drags under 10 px do not count: with a press at 300 and the mouse at
                        // 305, the end is set to 320 and _buttonDown cleared, so release does not
                        // start a clip.
                        if (dis < 10)
                        {
                            point2X = point1X + 20;
                            _MouseLeftButtonUpPoint.X = point2X;
                            _buttonDown = false;
                            return;
                        }

                        PlayLineCanvas.Children.Remove(myPath);
                        SelectedCanvas.Children.Clear();

                        Point rectStartPoint = new Point(point1X, 0);
                        // The selection rectangle spans the full canvas height.
                        Point rectEndPoint = new Point(point2X, mainCanvas.Height);
                        RectangleGeometry myRectGeometry = new RectangleGeometry();//实体长方体
                        myRectGeometry.Rect = new Rect(rectStartPoint, rectEndPoint);

                        myPath = new System.Windows.Shapes.Path();
                        myPath.Opacity = 0.2;
                        myPath.Fill = System.Windows.Media.Brushes.LightSlateGray;
                        myPath.Stroke = System.Windows.Media.Brushes.LightSlateGray;
                        myPath.StrokeThickness = 1;
                        myPath.Data = myRectGeometry;

                        _ClipSelect = true;
                        SelectedCanvas.Children.Add(myPath);
                    }
                }

                // Runs on the first move after release and only if the drag passed the 10 px
                // threshold.
                if (_MouseLeftButtonDownPoint != new Point(0, 0) && e.LeftButton == MouseButtonState.Released && _buttonDown == true)
                {
                    boolLrcdListMulitSelect = false;
                    _buttonDown = false;
                    _ClipSelect = true;
                    _ClipRepeat = true;
                    PlayClipSelect();

                    CheckLrcTime();

                    Button_A.IsEnabled = false;
                    Button_B.IsEnabled = false;

                }

            }
        }

        /// <summary>
        /// Orders the two x values, converts them to clip times and render positions, and seeks to
        /// the start. At 10 ms/px, a press at 800 and release at 500 give 5000 to 8000 ms.
        /// </summary>
        private void PlayClipSelect()
        {
            if (_WaveProvider != null)
            {
                _boolSelectAB = false;
                double point1 = _MouseLeftButtonDownPoint.X;
                double point2 = _MouseLeftButtonUpPoint.X;

                double tempPoint = point1;
                if (point1 > point2)
                {
                    point1 = point2;
                    point2 = tempPoint;
                }
                _SelectBeginMillisecond = _MillisecondPerPixel * point1;
                _SelectEndMillisecond = _MillisecondPerPixel * point2;

                _EndRenderPosition = audioPlayPlaceModel.getClickRenderPosition(point2);
                audioPlayPlaceModel.BeginRenderPosition = audioPlayPlaceModel.getClickRenderPosition(point1);
                _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(_SelectBeginMillisecond);
                audioPlayPlaceModel.SetPosition(audioPlayPlaceModel.BeginRenderPosition);
            }
        }



        private void SetPlayPause()
        {

            // Keyboard focus returns to the play button after every toggle.
            Button_Play.Focus();
            // The icon setters also flip _Play, so each call alternates between pause and play.
            if (_Play)
            {

                Pause();
                SetButtonPlayImage();
            }
            else
            {
                Play();
                SetButtonPauseImage();
            }

        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys only act while playing. A marks a clip start like Button_A; B closes the clip
            // like Button_B, but only after A.
            if (_Play)
            {

                switch (e.Key.ToString())
                {
                    case "a":
                    case "A":
                        SelectedCanvas.Children.Clear();
                        _SelectBeginMillisecond = _WaveProvider.CurrentTime.TotalMilliseconds;
                        _boolSelectAB = true;
                        audioPlayPlaceModel.BeginRenderPosition = audioPlayPlaceModel.renderPosition;
                        Button_A.IsEnabled = false;
                        Button_B.IsEnabled = true;
                        break;
                    case "b":
                    case "B":
                        if (_boolSelectAB)
                        {
                            _EndRenderPosition = audioPlayPlaceModel.renderPosition;
                            _SelectEndMillisecond = _WaveProvider.CurrentTime.TotalMilliseconds;


                            _boolSelectAB = false;
                            _buttonDown = false;
                            _ClipSelect = true;
                            _ClipRepeat = true;
                            //Lrc Select
                            CheckLrcTime();


                            _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(_SelectBeginMillisecond);
                            audioPlayPlaceModel.SetPosition(audioPlayPlaceModel.BeginRenderPosition);

                            Button_A.IsEnabled = false;
                            Button_B.IsEnabled = false;
                        }
                        break;
                }




            }
        }

        //**************************Process The LRC Event*******************************************
        #region LRC Event

        private void LoadLrcFile(string FileName)
        {
            try
            {
                LrcInfoInit lrcInfoInit = new LrcInfoInit();
                // Lyric items are 90 px narrower than the control width.
                lrcInfoInit.ItemWidth = this._ItemWidth - 90;
                if (lrcInfoInit.LoadLrcFile(FileName))
                {
                    // An empty or unreadable LRC file leaves the previous list and time table in
                    // place.
                    if (lrcInfoInit.ListLrc.Count > 0)
                    {
                        timeSpanArr = lrcInfoInit.BuildTimeSpanArr();

                        ListViewLrd.ItemsSource = lrcInfoInit.ListLrc;
                    }
                }
                // The clip start and end position are reset whenever lyrics load.
                tempLrcItemCount = ListViewLrd.Items.Count;
                _SelectBeginMillisecond = 0;
                _EndRenderPosition = 0;
            }
            catch (InvalidCastException) { }
        }




        /// <summary>
        /// Derives the lyric path from the audio path by swapping the extension:
        /// "C:\music\song.mp3" looks for "C:\music\song.lrc" and returns it if it exists, otherwise
        /// null. It also stores "song.mp3" in _ShortFileName. A path with no backslash gives an
        /// empty folder part, so the name is looked up as given.
        /// </summary>
        private string GetLrcFileName(string FileName)
        {
            string midFileName;
            string shortLeft;

            int findPos = FileName.LastIndexOf(".");
            int leftfindPos = FileName.LastIndexOf("\\");
            // A name with no extension (no dot after the last folder separator) is taken whole.
            if (findPos <= leftfindPos) findPos = FileName.Length;

            _ShortFileName = FileName.Substring(leftfindPos + 1, FileName.Length - leftfindPos - 1);

            midFileName = FileName.Substring(leftfindPos + 1, findPos - leftfindPos - 1);

            shortLeft = FileName.Substring(0, leftfindPos + 1);
            if (File.Exists(shortLeft + midFileName + ".lrc"))
            {
                midFileName = shortLeft + midFileName + ".lrc";
            }
            else
            {
                midFileName = null;
            }
            return midFileName;

        }

        /// <summary>
        /// Seeks to the double-clicked lyric's begin time, clears any clip, re-enables A and starts
        /// playback if paused. The cast truncates ms to whole milliseconds before dividing:
        /// 12,345.6 ms at 10 ms/px gives x = 1234.5; the render position is then moved back by
        /// _Channels * 9.
        /// </summary>
        private void ListViewLrd_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_WaveProvider != null)
            {
                if (ListViewLrd.SelectedItem != null)
                {
                    boolListViewLrd_MouseDoubleClick = true;
                    double ms = (ListViewLrd.SelectedItem as Lrc).LrcBeginTime.TotalMilliseconds;
                    _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(ms);

                    SelectedCanvas.Children.Clear();
                    PlayLineCanvas.Children.Remove(myPath);

                    audioPlayPlaceModel.SetPosition(audioPlayPlaceModel.getClickRenderPosition((int)ms / _MillisecondPerPixel) - _Channels * 9);
                    if (mainCanvas.ActualWidth != 0)
                    {
                        waveScroolViewerPageCount = (int)(audioPlayPlaceModel.getXpos(audioPlayPlaceModel.renderPosition) / mainCanvas.ActualWidth);
                    }
                    myPath = audioPlayPlaceModel.AddLineValue();
                    PlayLineCanvas.Children.Add(myPath);
                    _boolSelectAB = false;
                    _ClipSelect = false;
                    _ClipRepeat = false;
                    _buttonDown = false;

                    boolLrcdListMulitSelect = false;

                    _SelectBeginMillisecond = 0;
                    _SelectEndMillisecond = 0;

                    audioPlayPlaceModel.BeginRenderPosition = 0;
                    if (_Play == false)
                    {
                        SetPlayPause();
                    }
                }
                Button_A.IsEnabled = true;
                Button_B.IsEnabled = false;
                Button_Play.Focus();
            }
        }

        private void ListViewLrd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above 1 marks a double click, which disarms the range handling in
            // MouseMove.
            if (e.ClickCount == 1)
            {
                boolListViewLrd_MouseDoubleClick = false;
            }
            else
            {
                boolListViewLrd_MouseDoubleClick = true;
            }
        }

        private void ListViewLrd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse up arms the range handling; the next move with the button released builds the
            // loop.
            boolLrdListViewMouseMove = true;
            boolListViewLrd_MouseDoubleClick = false;
        }


        /// <summary>
        /// Turns a lyric selection into a loop once the button is released: from the first selected
        /// line's begin to the last selected line's end, with the same flag resets as a canvas
        /// drag.
        /// </summary>
        private void ListViewLrd_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {

            if (_WaveProvider != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {

                    booListViewLrd_MousePressed = true;
                }
                if (boolListViewLrd_MouseDoubleClick)
                {
                    boolLrdListViewMouseMove = false;
                }

                int selectedLrcCount = ListViewLrd.SelectedItems.Count;
                if (selectedLrcCount >= 1 && boolLrdListViewMouseMove && booListViewLrd_MousePressed)
                {
                    if (e.LeftButton == MouseButtonState.Released)
                    {
                        boolLrdListViewMouseMove = false;
                        Lrc LrcFront = ListViewLrd.SelectedItems[0] as Lrc;
                        double selectBeginMilliseconds = LrcFront.LrcBeginTime.TotalMilliseconds;
                        double selectEndMilliseconds = LrcFront.LrcEndTime.TotalMilliseconds;
                        int LrcFrontIndex = LrcFront.LrcNo;
                        Lrc LrcBack = ListViewLrd.SelectedItems[selectedLrcCount - 1] as Lrc;
                        double LrcBackEndMilliseconds;
                        int LrcBackIndex = LrcBack.LrcNo;
                        // The selection must be contiguous by LrcNo; with a first line of 4 and
                        // three selected, the last must be 6. Otherwise the last selected item is
                        // dropped and the loop ends where the first line ends.
                        if (LrcFrontIndex + selectedLrcCount - 1 != LrcBackIndex)
                        {
                            ListViewLrd.SelectedItems.Remove(ListViewLrd.SelectedItems[selectedLrcCount - 1]);
                            LrcBackEndMilliseconds = selectEndMilliseconds;
                        }
                        else
                        {
                            LrcBackEndMilliseconds = LrcBack.LrcEndTime.TotalMilliseconds;
                            // A line whose LrcNo equals the item count is taken as the last line,
                            // and an end of 0 there means play to the end of the file.
                            if (ListViewLrd.Items.Count == LrcBackIndex)
                            {
                                if (LrcBack.LrcEndTime.TotalMilliseconds == 0)
                                {
                                    LrcBackEndMilliseconds = TimeSpan.FromSeconds(_TotalSeconds).TotalMilliseconds;
                                }
                            }
                        }
                        // An end of 0, or one less than 2 ms after the begin, is replaced by the
                        // end of the file.
                        if (LrcBackEndMilliseconds == 0 || LrcBackEndMilliseconds < (selectBeginMilliseconds + 2))
                        {
                            LrcBackEndMilliseconds = TimeSpan.FromSeconds(_TotalSeconds).TotalMilliseconds;
                        }

                        _WaveProvider.CurrentTime = TimeSpan.FromMilliseconds(selectBeginMilliseconds);

                        SelectedCanvas.Children.Clear();
                        PlayLineCanvas.Children.Remove(myPath);

                        audioPlayPlaceModel.SetPosition(audioPlayPlaceModel.getClickRenderPosition((int)selectBeginMilliseconds / _MillisecondPerPixel) - _Channels * 9);
                        _EndRenderPosition = audioPlayPlaceModel.getClickRenderPosition((int)LrcBackEndMilliseconds / _MillisecondPerPixel);
                        if (mainCanvas.ActualWidth != 0)
                        {
                            waveScroolViewerPageCount = (int)(audioPlayPlaceModel.getXpos(audioPlayPlaceModel.renderPosition) / mainCanvas.ActualWidth);
                        }
                        myPath = audioPlayPlaceModel.AddLineValue();
                        PlayLineCanvas.Children.Add(myPath);

                        _ClipSelect = true;
                        _ClipRepeat = true;
                        _buttonDown = false;
                        _boolSelectAB = false;
                        // Keeps CheckLrcTime from moving the selection away from the chosen lines
                        // while they loop.
                        boolLrcdListMulitSelect = true;
                        booListViewLrd_MousePressed = false;
                        _SelectBeginMillisecond = selectBeginMilliseconds;
                        _SelectEndMillisecond = LrcBackEndMilliseconds;
                        // The begin position is the one SetPosition just applied, so the loop
                        // returns there.
                        audioPlayPlaceModel.BeginRenderPosition = audioPlayPlaceModel.renderPosition;

                        Button_A.IsEnabled = false;
                        Button_B.IsEnabled = false;
                        Button_Play.Focus();

                    }
                }
            }
        }

        /// <summary>
        /// Selects the last lyric line whose begin time is at or before the current time; with
        /// begins 0, 5000 and 9000 ms at 7000 ms it picks index 1, and before the first begin it
        /// picks 0. It then scrolls so the line sits about 90 px below the top: index 10 with 20 px
        /// rows scrolls to 110.
        /// </summary>
        private void CheckLrcTime()
        {
            //****************************Lrc Play Select*********************************
            if (!boolLrcdListMulitSelect && timeSpanArr != null)
            {
                double Milliseconds = _WaveProvider.CurrentTime.TotalMilliseconds;

                int selectIndex = 0;
                for (int i = 0; i < timeSpanArr.Length; i++)
                {
                    if (Milliseconds >= timeSpanArr[i].TotalMilliseconds)
                    {
                        selectIndex = i;
                    }
                } 
                if (ListViewLrd.Items.Count != 0 && selectIndex != ListViewLrd.Items.Count)
                {
                    ListViewLrd.SelectedIndex = selectIndex;
                    ListViewLrdScroolViewer.ScrollToVerticalOffset(selectIndex * _LrcItemStep - 90);
                }
            }
        }

        private void ListViewLrd_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // The list follows the control width, and the row height estimate is recomputed for
            // the new height.
            ListViewLrd.Width = this.Width;
            if (ListViewLrd.Items.Count != 0)
            {
                _LrcItemStep = ListViewLrd.ActualHeight / ListViewLrd.Items.Count;
            }
        }
        #endregion


        /// <summary>
        /// Estimated height of one lyric row: list height divided by item count, used by
        /// CheckLrcTime to scroll.
        /// </summary>
        private double _LrcItemStep;

        #region Process The Resize Event

        /// <summary>
        /// Swaps the layout: either waveform on top (row 0, 160 px) with the lyric list at the
        /// bottom, or the lyric list on top with the waveform in row 2. Commands take 35 px either
        /// way. The lyric viewer gets the control height less 197 px; a 700 px control gives 503
        /// px.
        /// </summary>
        private void Button_Frame_Click(object sender, RoutedEventArgs e)
        {

            double LrcScroolHeight;

            if (_WaveAreaBottom)
            {
                ListViewLrdScroolViewer.SetValue(Grid.RowProperty, 4);
                waveScroolViewer.SetValue(Grid.RowProperty, 0);
                RectangleProcessLoad.SetValue(Grid.RowProperty, 2);
                CommandGrid.SetValue(Grid.RowProperty, 2);

                GridLeft.RowDefinitions[0].Height = new GridLength(160);
                GridLeft.RowDefinitions[2].Height = new GridLength(35);
                GridLeft.RowDefinitions[4].Height = GridLength.Auto;

                LrcScroolHeight = this.ActualHeight - 35 - 162;

                ListViewLrdScroolViewer.Height = LrcScroolHeight;


                _WaveAreaBottom = false;
            }
            else
            {
                ListViewLrdScroolViewer.SetValue(Grid.RowProperty, 0);
                waveScroolViewer.SetValue(Grid.RowProperty, 2);
                RectangleProcessLoad.SetValue(Grid.RowProperty, 4);
                CommandGrid.SetValue(Grid.RowProperty, 4);

                GridLeft.RowDefinitions[0].Height = GridLength.Auto;
                GridLeft.RowDefinitions[2].Height = new GridLength(160);
                GridLeft.RowDefinitions[4].Height = new GridLength(35);
                LrcScroolHeight = this.ActualHeight - 35 - 162;

                ListViewLrdScroolViewer.Height = LrcScroolHeight;
                _WaveAreaBottom = true;
            }
        }

        private void UserControl_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            // Row heights are reset only in the default layout; in both layouts the lyric viewer
            // gets the control height less 197 px.
            if (_WaveAreaBottom)
            {
                GridLeft.RowDefinitions[0].Height = GridLength.Auto;
                GridLeft.RowDefinitions[2].Height = new GridLength(160);
                GridLeft.RowDefinitions[4].Height = new GridLength(35);

                double LrcScroolHeight = this.ActualHeight - 35 - 162;

                ListViewLrdScroolViewer.Height = LrcScroolHeight;
            }
            else
            {
                double LrcScroolHeight = this.ActualHeight - 35 - 162;
                ListViewLrdScroolViewer.Height = LrcScroolHeight;
            }
            //play line StackPanel 
            waveScroolViewerPageCount = (int)(mainCanvas.Width / mainCanvas.ActualWidth);
            if (audioPlayPlaceModel != null)
            {
                // The wave view scrolls to the play line's x after a resize.
                waveScroolViewer.ScrollToHorizontalOffset(audioPlayPlaceModel._playLastXPos);
            }
            // The page value is only recomputed once the canvas has a nonzero width.
            if (mainCanvas.ActualWidth != 0)
            {
                if (mainCanvas.ActualWidth > mainCanvas.Width)
                {
                    waveScroolViewerPage = Convert.ToInt32(_TotalSeconds * 10 / mainCanvas.Width);
                }
                else
                {
                    waveScroolViewerPage = Convert.ToInt32(_TotalSeconds * 10 / mainCanvas.ActualWidth);
                }
            }
        }
        #endregion

    }
}
