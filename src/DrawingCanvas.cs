using System.Windows.Controls;

namespace VALNETO.AudioPlay
{
    /// <summary>
    /// 加载时的波形画布
    /// </summary>
    public class DrawingCanvas : Canvas
    {
    }
}
