using System.Windows.Forms;
using PrinterCalibration;
using Xunit;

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
                frmMdiBase mdi = ControllerBootTests.Boot(ProgramStart.NewFolder(), controller, "2", dialogs, "2");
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
