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

                // Under Mono the windows of a form whose handle was recreated outlive its disposal,
                // so this one is hidden, not ended, to leave the display to the next tests.
                bar.Hide();
                mdi.Hide();
                CSingleton.Com.End();
            }
        }
    }
}
