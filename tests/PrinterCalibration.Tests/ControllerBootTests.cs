/*
 * Starts the program in-process against a running controller process and checks what happens at
 * startup. At boot the data set arrives and CalibSt is copied both into the run's CommonData and
 * back to the printer's folder. A CalibSt of another version is merged, a damaged one is repaired,
 * and an offline controller ends the run. Each test opens a ControllerRun and a Dialogs and starts
 * the program with the controller's switches. It then inspects files, the controller's log, the
 * dialogs shown and the recorded exit codes.
 */
using System.IO;
using System.Linq;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time. These tests need that because they
    /// share static program state such as ProgramStart.ExitCodes.
    /// </summary>
    [Collection("Program")]
    public class ControllerBootTests
    {
        /// <summary>
        /// Builds the CalibSt path under a data root's CBDATA/Correct for this controller's serial.
        /// With serial AB12345 it ends in CBDATA/Correct/CalibStAB12345.dat. It serves both the
        /// run's CommonData and the printer folder.
        /// </summary>
        private static string CalibSt(string root, ControllerRun controller)
        {
            return Path.Combine(root, "CBDATA", "Correct", "CalibSt" + controller.Serial + ".dat");
        }

        [Fact]
        public void BootReceivesDataCopiesCalibStAndReportsPosition()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("1"));

                Assert.True(dialogs.Showed("Starting"));
                Assert.True(File.Exists(Path.Combine(folder, "CommonData", "CBDATA", "CBMSetting.ini")));
                // The CalibSt file at the top of the printer folder is the template, and the
                // program's copy under CommonData must match it text for text.
                Assert.Equal(File.ReadAllText(Path.Combine(controller.PrinterFolder, "CalibSt" + controller.Serial + ".dat")),
                    File.ReadAllText(CalibSt(Path.Combine(folder, "CommonData"), controller)));
                // The program also sends its copy back, so it must appear in the printer folder's
                // CBDATA/Correct.
                Assert.True(File.Exists(CalibSt(controller.PrinterFolder, controller)));
                Assert.True(controller.Logged("BootCompleted"));
                Assert.Contains(controller.Printer + " S/N:" + controller.Serial, mdi.Text);

                mdi.ExitProcess(0);
                // Pumping lets the exit path run, and lets the controller log the position it was
                // sent, before that log is checked.
                Dialogs.Pump(300);
                Assert.True(controller.Logged("SendPosition  /LEFT="));
            }
        }

        [Fact]
        public void CalibStOfAnotherVersionIsMergedKeepingTheStatus()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                string folder = ProgramStart.NewFolder();
                // A first run creates the printer's copy of CalibSt, which the edits below then
                // alter.
                Start(folder, controller.Switches("2")).ExitProcess(0);

                string sent = CalibSt(controller.PrinterFolder, controller);
                // Changes the field after "1," in the 000001 row from 0 to 3. The second run must
                // keep that 3, which is read back below as the status of index 1.
                File.WriteAllText(sent, File.ReadAllText(sent).Replace("000001,41725,1,0,", "000001,41725,1,3,"));
                string template = Path.Combine(controller.PrinterFolder, "CalibSt" + controller.Serial + ".dat");
                // Raises the template's version from 2.00 to 2.01, so the second run finds a
                // CalibSt of another version and merges it. The merged file must carry minor
                // version 1 while keeping the edited status.
                File.WriteAllText(template, File.ReadAllText(template).Replace("2.00,", "2.01,"));
                Start(folder, controller.Switches("2")).ExitProcess(0);

                CCalibStatusDat calibSt = new CCalibStatusDat(0, string.Empty, sent);
                calibSt.ReadCalibStatusDat();
                Assert.Equal(1, calibSt.FileVersion.Minor);
                int status;
                calibSt.GetStatus(calibSt.GetIndex(1), out status);
                Assert.Equal(3, status);
            }
        }

        [Fact]
        public void DamagedCalibStAndClbAreRepairedWithErr2520()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                string folder = ProgramStart.NewFolder();
                Start(folder, controller.Switches("2")).ExitProcess(0);

                // A row cut short in the printer's copy of CalibSt, and an empty CLB.
                string sent = CalibSt(controller.PrinterFolder, controller);
                // Only the second line (index 1) loses its last comma-separated field; for example
                // a,b,c becomes a,b.
                File.WriteAllLines(sent, File.ReadAllLines(sent).Select((line, i) => i == 1 ? line.Substring(0, line.LastIndexOf(',')) : line));
                string clb = Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "CLB" + controller.Serial + ".dat");
                File.WriteAllText(clb, "[IDENTIFIER]\n");
                Start(folder, controller.Switches("2")).ExitProcess(0);

                // The assertion message lists every dialog shown, so a failure shows which codes
                // did appear.
                Assert.True(dialogs.Showed("No.2520-0003"), string.Join("\n", dialogs.Shown));
                CCalibStatusDat calibSt = new CCalibStatusDat(0, string.Empty, sent);
                calibSt.ReadCalibStatusDat();
                // After the repair, the printer's copy must read back without error.
                Assert.False(calibSt.IsError());
            }
        }

        [Fact]
        public void OffLineShowsErr2504AndEnds()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                Start(ProgramStart.NewFolder(), controller.Switches("0"));
                // Typing offline makes the controller report the printer as offline. The run must
                // then show No.2504 and record exit code 0xD000 as its first exit code.
                controller.Type("offline");
                Dialogs.PumpUntil(() => ProgramStart.ExitCodes.Count > 0);
                Assert.True(dialogs.Showed("No.2504"));
                Assert.Equal(0xD000, ProgramStart.ExitCodes[0]);
            }
        }
    }
}
