namespace VALNETO.AudioPlay
{
    /// <summary>
    /// 波形列、播放线与点击位置的换算，一个位置占一个像素（原为本地 DLL，这里用 C# 实现）
    /// </summary>
    public static class UseCPPDLL
    {
        private static double width;
        private static int position;

        /// <summary>
        /// 设置画布宽度
        /// </summary>
        public static void SetWidth(double Width)
        {
            width = Width;
        }

        public static void SetPosition(int Position)
        {
            position = Position;
        }

        public static int GetPosition()
        {
            return position;
        }

        /// <summary>
        /// 当前位置的 x，然后移到下一个位置；不回绕，超出宽度的列仍画在自己的 x 上
        /// </summary>
        public static double GetXpos()
        {
            return position++;
        }

        /// <summary>
        /// 采样值（-1..1）相对波形中线的像素偏移
        /// </summary>
        public static double GetYPosition(float value)
        {
            return value * 50.0;
        }

        /// <summary>
        /// 宽度中的整像素数，未设置宽度时为 0
        /// </summary>
        public static int GetvisiblePixels()
        {
            return (int)width;
        }

        /// <summary>
        /// x 所在的位置，GetXpos 的逆运算
        /// </summary>
        public static int GetClickPosition(double xPos)
        {
            return (int)xPos;
        }
    }
}
