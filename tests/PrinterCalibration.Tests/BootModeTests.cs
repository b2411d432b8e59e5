using System.Drawing;
using System.Windows.Forms;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    [Collection("Program")]
    public class BootModeTests
    {
        [Fact]
        public void FFModeShowsTheTitleBarOverTheWindowWithItsTitle()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                frmMdiBase mdi = Start(ProgramStart.NewFolder(), controller.Switches("2", "2"));
                Dialogs.Pump(700);

                frmFFTitleBar bar = ProgramStart.Field<frmFFTitleBar>(mdi, "m_frmFFTitleBar");
                Assert.True(bar.Visible);
                Assert.Equal(mdi.Text, bar.Text);
                Assert.Equal(mdi.Location, bar.Location);
                Assert.Equal(mdi.Width, bar.Width);
                Assert.False(ProgramStart.Field<Timer>(mdi, "timer1").Enabled);

                // The bar lies over the window: the screen at its place shows the bar's own image.
                Color barColor = ProgramStart.Field<Bitmap>(bar, "m_Bitmap").GetPixel(0, 0);
                using (Bitmap shot = new Bitmap(1, 1))
                using (Graphics graphics = Graphics.FromImage(shot))
                {
                    graphics.CopyFromScreen(bar.Left + bar.Width / 2, bar.Top + 2, 0, 0, shot.Size);
                    Assert.Equal(barColor.ToArgb(), shot.GetPixel(0, 0).ToArgb());
                }

                // Under Mono the windows of a form whose handle was recreated outlive its disposal,
                // so this one is hidden, not ended, to leave the display to the next tests.
                bar.Hide();
                mdi.Hide();
                CSingleton.Com.End();
            }
        }
    }
}
