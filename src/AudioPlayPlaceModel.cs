/*
 * Builds the pieces of a waveform view: a red play-position line, a faint selection line, and one
 * vertical min/max bar per column, drawn either into a WPF DrawingVisual or onto a GDI+ bitmap.
 * Column x, sample y and the current position come from UseCPPDLL. After each bar, the position is
 * read back into renderPosition. Reset and SetPosition push width and position into UseCPPDLL and
 * then resync renderPosition. initBmpWave must run before AddValueGraphics, and AddSelectLineValue
 * reuses the x stored by AddLineValue or Reset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace VALNETO.AudioPlay
{
    /// <summary>
    /// 播放器控制模型
    /// </summary>
    public class AudioPlayPlaceModel
    {
        public double ActualHeight { get; set; }
        /// <summary>
        /// Passed to UseCPPDLL.SetWidth by Reset, so it must be set before Reset is called.
        /// </summary>
        public double ActualWidth { get; set; }
        /// <summary>
        /// Copy of UseCPPDLL's position, refreshed after each bar and by Reset and SetPosition;
        /// AddLineValue instead adds one to it.
        /// </summary>
        public int renderPosition;
        public int AudioSecond;
        public int BeginRenderPosition;
        /// <summary>
        /// Vertical offset added to both ends of every waveform bar.
        /// </summary>
        public double yTranslate;
        private System.Windows.Media.LineGeometry myLineGeometry;
        public System.Windows.Shapes.Path myPath;
        /// <summary>
        /// X of the last play line and the base for the selection line; Reset sets it to 0.
        /// </summary>
        public double _playLastXPos;
        /// <summary>
        /// Clamped x of the most recent waveform bar.
        /// </summary>
        public double _LoadXPos;
        public double _playLastTopYPos;
        public double _playLastBottomYPos;

        public System.Drawing.Bitmap bmpWave;
        public System.Drawing.Graphics graphics;

        /// <summary>
        /// 创建位图
        /// </summary>
        public void initBmpWave(int Width, int Height)
        {
            bmpWave = new System.Drawing.Bitmap(Width, Height);
            // graphics draws onto bmpWave; AddValueGraphics uses it, so calling that first throws
            // NullReferenceException.
            graphics = System.Drawing.Graphics.FromImage(bmpWave);
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
        }

        /// <summary>
        /// Integer half of Count, so a Count of 7 gives 3.
        /// </summary>
        private int Points { get { return this.Count / 2; } }
        

        /// <summary>
        /// 得到点击点的渲染位置
        /// </summary>
        public int getClickRenderPosition(double xPos)
        {
            return UseCPPDLL.GetClickPosition(xPos);
        }

        public double getXpos(int RenderPosition)
        {
            return UseCPPDLL.GetXpos();
        }

        /// <summary>
        /// 播放位置线
        /// </summary>
        public Path AddLineValue()
        {
            // With no visible pixels nothing is built and the previous myPath is returned, which
            // is null before the first successful call.
            if (UseCPPDLL.GetvisiblePixels() > 0)
            {
                double _xpos = UseCPPDLL.GetXpos();
                myPath = new Path();
                _playLastXPos = _xpos;
                myLineGeometry = new LineGeometry();
                myPath.Stroke = Brushes.Red;
                myPath.StrokeThickness = 1;
                myLineGeometry.StartPoint = new System.Windows.Point(_xpos, 138);
                myLineGeometry.EndPoint = new System.Windows.Point(_xpos, 0);
                if (myLineGeometry == null)
                {
                    myLineGeometry.StartPoint = new System.Windows.Point(0.2, 138);
                    myLineGeometry.EndPoint = new System.Windows.Point(0.2, 0);
                }
                // The geometry field is cleared once the path owns it, so each call builds a new
                // one.
                myPath.Data = myLineGeometry; myLineGeometry = null;
                renderPosition++;
            }
            return myPath;
        }
        /// <summary>
        /// 选择位置线
        /// </summary>
        public Path AddSelectLineValue()
        {
            if (UseCPPDLL.GetvisiblePixels() > 0)
            {
                // One unit left of the last play line, so a play line at x 50 puts the selection
                // line at x 49.
                double _xpos = _playLastXPos - 1;
                myPath = new Path();
                myLineGeometry = new LineGeometry();
                // An opacity of 0.02 makes each single line nearly invisible.
                myPath.Opacity = 0.02;
                myPath.Fill = Brushes.LightSlateGray;
                myPath.Stroke = Brushes.LightSlateGray;
                myPath.StrokeThickness = 1;
                myLineGeometry.StartPoint = new System.Windows.Point(_xpos, 138);
                myLineGeometry.EndPoint = new System.Windows.Point(_xpos, 0);
                myPath.Data = myLineGeometry; myLineGeometry = null;
            }
            return myPath;
        }

        /// <summary>
        /// 波形
        /// </summary>
        public DrawingVisual AddValue(float maxValue, float minValue)
        {
            // With no visible pixels an empty visual is returned.
            DrawingVisual dv = new DrawingVisual();
            if (UseCPPDLL.GetvisiblePixels() > 0)
            {
                double _maxYpos = UseCPPDLL.GetYPosition(maxValue);
                double _minYpos = UseCPPDLL.GetYPosition(minValue);
                double _xpos = UseCPPDLL.GetXpos(); 
                // A negative x is clamped to the left edge, so -3 becomes 0.
                if (_xpos < 0) 
                {
                    _xpos = 0;
                }
                _LoadXPos = _xpos;
                myLineGeometry = new LineGeometry();
                System.Windows.Media.DrawingContext drawingContext = dv.RenderOpen();
                System.Windows.Media.Pen myPen = new System.Windows.Media.Pen(Brushes.DarkGreen, 1);

                // Once renderPosition reaches Points, the top end moves down one unit; for
                // example, with Count 200, position 100 gets the shifted top.
                if (renderPosition >= this.Points)
                {
                    myLineGeometry.StartPoint = new System.Windows.Point(_xpos, yTranslate + _maxYpos + 1);
                    myLineGeometry.EndPoint = new System.Windows.Point(_xpos, yTranslate + _minYpos);

                    drawingContext.DrawGeometry(Brushes.DarkGreen, myPen, myLineGeometry);
                }
                else
                {
                    myLineGeometry.StartPoint = new System.Windows.Point(_xpos, yTranslate + _maxYpos);
                    myLineGeometry.EndPoint = new System.Windows.Point(_xpos, yTranslate + _minYpos);
                    drawingContext.DrawGeometry(Brushes.DarkGreen, myPen, myLineGeometry);

                }
                // Close commits the drawn geometry into dv; without it the visual stays empty.
                drawingContext.Close();
                // Resyncs with UseCPPDLL so the next Points comparison uses its current position.
                renderPosition = UseCPPDLL.GetPosition();
            }
            return dv;
        }

        public Path AddValueGraphics(float maxValue, float minValue)
        {
            // The returned Path carries only stroke settings; the bar itself is drawn onto bmpWave
            // through graphics.
            Path path = new Path();
            path.Stroke = Brushes.DarkGreen;
            path.StrokeThickness = 1;
            if (UseCPPDLL.GetvisiblePixels() > 0)
            {
                // Both ends are lifted 10 units compared with AddValue.
                double _maxYpos = UseCPPDLL.GetYPosition(maxValue) - 10;
                double _minYpos = UseCPPDLL.GetYPosition(minValue) - 10;
                double _xpos = UseCPPDLL.GetXpos();
                if (_xpos < 0)
                {
                    _xpos = 0;
                }
                _LoadXPos = _xpos;
                System.Drawing.Pen myPen = new System.Drawing.Pen(System.Drawing.Brushes.DarkGreen, 0.1f);
                if (renderPosition >= this.Points)
                {
                    graphics.DrawLine(myPen, (float)_xpos, (float)(yTranslate + _maxYpos + 1), (float)_xpos, (float)(yTranslate + _minYpos));
                }
                else
                {
                    graphics.DrawLine(myPen, (float)_xpos, (float)(yTranslate + _maxYpos), (float)_xpos, (float)(yTranslate + _minYpos));
                }
                // The GDI+ pen holds unmanaged resources, so it is released on each call.
                myPen.Dispose();
                renderPosition = UseCPPDLL.GetPosition();
            }
            return path;
        }

        public void Reset() 
        {
            // The width is set before the position is reset, and the resulting position is then
            // read back.
            UseCPPDLL.SetWidth(this.ActualWidth);  //设置像素每次宽度
            UseCPPDLL.SetPosition(0);//重设起始点为0
            _playLastXPos = 0;
            _playLastTopYPos = 0;
            _playLastBottomYPos = 0;
            renderPosition = UseCPPDLL.GetPosition();
            // With Count at 0, Points is 0, so subsequent bars take the shifted branch until Count
            // is raised.
            this.Count = 0;  
        }

        public void SetPosition(int Position) 
        {
            UseCPPDLL.SetPosition(Position);
            // Reads back the position UseCPPDLL actually holds rather than assuming the argument.
            renderPosition = UseCPPDLL.GetPosition();
        }

        /// <summary>
        /// Set by callers and cleared by Reset; Points is derived from it.
        /// </summary>
        public int Count { get; set; }
    }
}
