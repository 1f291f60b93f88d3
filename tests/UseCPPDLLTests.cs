/*
 * Checks UseCPPDLL's pixel mapping: the width truncates to whole pixels, GetXpos returns and then
 * advances, positions past the width do not wrap, clicks truncate back, and -1 maps to -50.
 */
using VALNETO.AudioPlay;
using Xunit;

namespace AudioPlay.Tests
{
    public class UseCPPDLLTests
    {
        [Fact]
        public void GetXpos_StepsOnePixelAndClicksMapBack()
        {
            UseCPPDLL.SetWidth(100.7);
            UseCPPDLL.SetPosition(0);
            Assert.Equal(100, UseCPPDLL.GetvisiblePixels());
            Assert.Equal(0, UseCPPDLL.GetXpos());
            Assert.Equal(1, UseCPPDLL.GetXpos());
            Assert.Equal(2, UseCPPDLL.GetPosition());

            // No wrap-around past the width.
            UseCPPDLL.SetPosition(150);
            double x = UseCPPDLL.GetXpos();
            Assert.Equal(150, x);
            // Adding 0.9 still truncates back to 150.
            Assert.Equal(150, UseCPPDLL.GetClickPosition(x + 0.9));
            Assert.Equal(-50, UseCPPDLL.GetYPosition(-1f));
        }
    }
}
