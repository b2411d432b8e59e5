/*
 * Drives the Operation screen end to end. Each test starts the program against a ControllerRun and
 * writes a CalibSt file whose rows it later reads back. It then opens Operation from the menu,
 * clicks its buttons and checks the rows, the controller's log and the dialogs shown. Open sets
 * the shared s_Mdi that Child and each test's closing ExitProcess use, so every test calls Open
 * before those helpers. Every selection and click is followed by a message pump, so the screen's
 * handlers have run and written their files before an assertion reads them. When schedules actions
 * on modal forms a click opens, because that click only returns once they close.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    /// <summary>The Operation screen with the controller stand-in serving.</summary>
    [Collection("Program")]
    public class OperationTests
    {
        /// <summary>
        /// OverlayDisplay content listing index 2 before index 1, which is why tests passing it
        /// treat the first shown row as the file's second row.
        /// </summary>
        private const string Reversed = "2.00,25134\n000002,41726\n000001,41725\n";

        /// <summary>
        /// Main window of the current run; Open replaces it on each start, and Child reads it
        /// without a parameter.
        /// </summary>
        private static frmMdiBase s_Mdi;

        /// <summary>
        /// Boots with the controller, writes the program's CalibSt rows (and an OverlayDisplay when
        /// given), opens Operation from the menu and selects the first shown row.
        /// </summary>
        private static frmM5583_Operation Open(ControllerRun controller, string level, Dialogs dialogs, string overlay, params string[] rows)
        {
            // One folder serves both starts, so the data set left by the serviceman boot is still
            // there for a translator-level start.
            string folder = ProgramStart.NewFolder();
            s_Mdi = Start(folder, controller.Switches("2"));
            if (level != "2")
            {
                // Translator levels receive nothing: the data set comes from a serviceman boot first.
                s_Mdi.ExitProcess(0);
                s_Mdi = Start(folder, controller.Switches(level));
            }
            // The header line plus the given rows make up the whole file. Each row starts with the
            // six-digit index that Row looks up, and field 3 holds the status most assertions
            // read.
            File.WriteAllText(Data(@"Correct/CalibStAB12345.dat"), "2.00,25134,41601,40849,41596,41597,41598\n" + string.Join("\n", rows) + "\n");
            // When null, no OverlayDisplay file is written by this helper.
            if (overlay != null)
            {
                File.WriteAllText(Data("OverlayDisplay.dat"), overlay);
            }
            // Child is the menu screen here; the click replaces m_frmChild with the Operation
            // screen, which the next line casts.
            Click(Child(), "btnOperation");
            frmM5583_Operation op = (frmM5583_Operation)Child();
            // Selecting a row makes the screen load its status into the buttons and the
            // colorimeter box, which tests read right after Open returns.
            Select(op, 0);
            return op;
        }

        private static frmBase Child()
        {
            // Read through reflection on every call, because the main window swaps this field
            // whenever it changes screens.
            return ProgramStart.Field<frmBase>(s_Mdi, "m_frmChild");
        }

        private static string Data(string relative)
        {
            // Resolved against the current directory, which RunIn sets to the run folder, so it
            // always points into the latest run.
            return Path.Combine(Directory.GetCurrentDirectory(), "CommonData", "CBDATA", relative);
        }

        internal static void Select(frmM5583_Operation op, int row)
        {
            // Both Focused and Selected are set, then events are pumped so the list's selection
            // handling has run before the caller continues.
            ListView list = ProgramStart.Field<ListView>(op, "lstvData");
            list.Items[row].Focused = true;
            list.Items[row].Selected = true;
            Dialogs.Pump(100);
        }

        private static bool Enabled(frmM5583_Operation op, string button)
        {
            return ProgramStart.Field<Button>(op, button).Enabled;
        }

        /// <summary>The fields of a row of the program's CalibSt file.</summary>
        private static string[] Row(int calibIndex)
        {
            // Reads the file afresh, so it sees the program's last write. For calibIndex 1 it
            // matches the row starting "000001". The header never matches, and First throws if no
            // row has the index.
            return File.ReadAllLines(Data(@"Correct/CalibStAB12345.dat")).First(l => l.StartsWith(calibIndex.ToString("000000"))).Split(',');
        }

        private static string Stamp(double minutesAgo)
        {
            // For example, 90 gives the local time an hour and a half back, as 14 digits in the
            // same form as the program's print-time fields.
            return DateTime.Now.AddMinutes(-minutesAgo).ToString("yyyyMMddHHmmss");
        }

        /// <summary>Runs an action on the first open form of type T once it shows (from a modal loop).</summary>
        private static Timer When<T>(Action<T> action) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside a modal
            // dialog's message loop and can act on that dialog.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Only visible forms count, so a form that is created but not yet shown is picked
                // up on a later tick.
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null)
                {
                    // Stopped before the action runs, so pumping inside the action cannot fire it
                    // a second time.
                    timer.Stop();
                    action(form);
                }
            };
            timer.Start();
            // Callers dispose it in a using block around the click, which also stops it if the
            // form never appeared.
            return timer;
        }

        /// <summary>Writes a Lab file: the Standard.lab values with L shifted.</summary>
        internal static void WriteShifted(string standard, string measurement, double shiftL)
        {
            // A fresh run may lack the measurement's folders.
            Directory.CreateDirectory(Path.GetDirectoryName(measurement));
            // Blank lines are dropped. Each remaining line is tab-separated, and only its first
            // value is shifted and rewritten with two decimals. With shiftL 1, "50.00\t1.5\t2.5"
            // becomes "51.00\t1.5\t2.5".
            File.WriteAllLines(measurement, File.ReadAllLines(standard).Where(l => l.Trim() != "").Select(l =>
            {
                string[] v = l.Split('\t');
                return (double.Parse(v[0]) + shiftL).ToString("F2") + "\t" + v[1] + "\t" + v[2];
            }));
        }

        [Fact]
        public void StatusListShowsOverlayOrderDryingAndTheButtonsEachStatusAllows()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                DateTime printed = DateTime.Now.AddMinutes(-5);
                // Index 1 is at status 1 with its first print five minutes ago. Index 2 is at
                // status 5, printed 90 minutes ago and again just now. Reversed shows index 2 as
                // row 0.
                frmM5583_Operation op = Open(controller, "2", dialogs, Reversed,
                    "000001,41725,1,1,," + printed.ToString("yyyyMMddHHmmss") + ",",
                    "000002,41726,3,5,," + Stamp(90) + "," + Stamp(0));
                ListView list = ProgramStart.Field<ListView>(op, "lstvData");

                // Shown order and texts from OverlayDisplay; a drying row counts down, a dried one moves on.
                Assert.Equal(new[] { "Semi-glossy", "i1Pro3" }, new[] { list.Items[0].SubItems[0].Text, list.Items[0].SubItems[1].Text });
                Assert.StartsWith("Verification chart drying: 1 min left", list.Items[0].SubItems[2].Text);
                Assert.Equal("Glossy", list.Items[1].SubItems[0].Text);
                Assert.StartsWith("Correction chart print date registered.", list.Items[1].SubItems[2].Text);
                Assert.Equal(printed.ToString("yyyy/MM/dd HH:mm"), list.Items[1].SubItems[4].Text);

                // Status 5: up to the verify print; the row's colorimeter is chosen.
                Assert.Equal("i1Pro3", ProgramStart.Field<ComboBox>(op, "cmbColorimeter").Text);
                // The row at status 5 enables left print, left colorimetry, create and right
                // print, but not right colorimetry or verify.
                Assert.Equal(new[] { true, true, true, true, false, false },
                    new[] { "btnPrintLeft", "btnColorimetryLeft", "btnCreate", "btnPrintRight", "btnColorimetryRight", "btnVerify" }.Select(b => Enabled(op, b)));
                Select(op, 1);
                // Selecting the other row switches the colorimeter box to that row's value.
                Assert.Equal("EyeOne", ProgramStart.Field<ComboBox>(op, "cmbColorimeter").Text);
                Assert.True(Enabled(op, "btnColorimetryLeft"));
                Assert.False(Enabled(op, "btnCreate"));
                // Hidden here; the function test starts the controller with /FUNCBTN=1 and sees it
                // visible.
                Assert.False(ProgramStart.Field<Button>(op, "btnFunction").Visible);
                s_Mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void PrintUpdatesTheShownRowStoresAndSendsIt()
        {
            using (ControllerRun controller = new ControllerRun("/PRINTTIME=0"))
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes))
            {
                // Index 1 is at status 4 and index 2 is at status 0; Reversed makes index 2 the
                // selected row 0.
                frmM5583_Operation op = Open(controller, "2", dialogs, Reversed,
                    "000001,41725,1,4,," + Stamp(90) + ",", "000002,41726,1,0,,,");

                // Row 0 shown is index 2, the second row of the file.
                Click(op, "btnPrintLeft");
                // The left button sends /CHT=0 and the right one /CHT=1, each with the selected
                // row's index as /CI.
                Assert.True(controller.Logged("PrintChart  /CI=2 | /CHT=0 | /N=EyeOne"));
                Assert.True(dialogs.Showed("Printing finished."));
                // Index 2 goes from 0 to 1 with today's stamp in field 5, while index 1 keeps its
                // status 4.
                Assert.Equal("1", Row(2)[3]);
                Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), Row(2)[5]);
                Assert.Equal("4", Row(1)[3]);

                Select(op, 1);
                Click(op, "btnPrintRight");
                Assert.True(controller.Logged("PrintChart  /CI=1 | /CHT=1"));
                // The right print moves index 1 from 4 to 5 and stamps field 6.
                Assert.Equal("5", Row(1)[3]);
                Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), Row(1)[6]);
                // The stored file is also sent, so the copy in the controller's printer folder
                // equals the local file exactly.
                Assert.Equal(File.ReadAllText(Data(@"Correct/CalibStAB12345.dat")),
                    File.ReadAllText(Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "CalibStAB12345.dat")));
                s_Mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void PrintErrorRepliesShowTheirDialogsAndLeaveTheStatus()
        {
            // Seven Yes/OK pairs, one for each of the seven print clicks in this test, including
            // the one after the controller is disposed.
            using (ControllerRun controller = new ControllerRun("/PRINT=printing,1003,1004,1005,24,fail"))
            using (Dialogs dialogs = new Dialogs(Enumerable.Repeat(new[] { DialogResult.Yes, DialogResult.OK }, 7).SelectMany(a => a).ToArray()))
            {
                frmM5583_Operation op = Open(controller, "2", dialogs, Reversed, "000001,41725,1,0,,,", "000002,41726,1,0,,,");
                // Six clicks, one per reply in the /PRINT list.
                for (int i = 0; i < 6; i++)
                {
                    Click(op, "btnPrintLeft");
                }

                Assert.True(dialogs.Showed("No.2434"));
                Assert.Contains(dialogs.Shown, s => s.Contains("No.2421") && s.Contains("10"));
                Assert.Contains(dialogs.Shown, s => s.Contains("No.2503") && s.Contains("8x10in."));
                // The paper of the row shown, not of the file's row at that position.
                Assert.Contains(dialogs.Shown, s => s.Contains("No.2449") && s.Contains("Semi-glossy"));
                Assert.True(dialogs.Showed("No.2525"));
                Assert.True(dialogs.Showed("No.2432"));
                // None of these replies moved index 2 off status 0.
                Assert.Equal("0", Row(2)[3]);

                // With the controller gone the print request fails with no reply: the print error again.
                controller.Dispose();
                Click(op, "btnPrintLeft");
                Assert.Equal(2, dialogs.Shown.Count(s => s.Contains("No.2432")));
                s_Mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void CreateReflectsToStatus4OrReturnsTo2WithErr2429()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                // Measurement for index 1 under the controller's printer folder, with L shifted by
                // 1 from that index's standard.
                string data = Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "EyeOne");
                WriteShifted(Path.Combine(data, "Resources", "Default", "000001", "Standard.lab"),
                    Path.Combine(data, "Data", "AB12345", "000001", "Measurement.lab"), 1);
                // Index 1 is at status 3, with a verify field of "1" and both print stamps set.
                frmM5583_Operation op = Open(controller, "2", dialogs, null, "000001,41725,1,3,1," + Stamp(90) + "," + Stamp(30), "000002,41726,1,0,,,");

                Click(op, "btnCreate");
                Assert.True(controller.Logged("ReflectCorrectValue  /CI=1 | /N=EyeOne | /RFL=0"));
                // A successful create moves the row to status 4 and empties field 6.
                Assert.Equal(new[] { "4", "" }, new[] { Row(1)[3], Row(1)[6] });

                // A failed reflect keeps the status; a failed creation goes back to status 2.
                controller.Type("/FAIL=reflect");
                // Pumped so the controller's new failure mode is in place before the next click.
                Dialogs.Pump(300);
                Click(op, "btnCreate");
                Assert.Equal("4", Row(1)[3]);
                controller.Type("/FAIL=create");
                Dialogs.Pump(300);
                Click(op, "btnCreate");
                Assert.Equal("2", Row(1)[3]);
                Assert.Equal(2, dialogs.Shown.Count(s => s.Contains("No.2429")));
                s_Mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void VerifyJudgesTheMeanDeltaE2000WithTheSettingLimits()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes, DialogResult.No, DialogResult.No))
            {
                // The three answers are taken by the three verify clicks in order: Yes for the
                // pass, then No for both NG results.
                frmM5583_Operation op = Open(controller, "2", dialogs, null, "000001,41725,1,7,," + Stamp(90) + "," + Stamp(30), "000002,41726,1,0,,,");
                string standard = Data(@"Verify/EyeOne/Resources/Default/000001/Standard.lab");
                // Written fresh by each step, the first time with its folders created by
                // WriteShifted.
                string measurement = Data(@"Verify/EyeOne/Data/AB12345/000001/Measurement.lab");

                // Within VerifyWarnDeltaE: the pass dialog, Yes reflects off-line and completes.
                WriteShifted(standard, measurement, 1);
                Click(op, "btnVerify");
                Assert.True(dialogs.Showed("No.2435"));
                Assert.True(controller.Logged("/RFL=1"));
                // The pass sets status 8 and writes 1 into the verify-result field.
                Assert.Equal(new[] { "8", "1" }, new[] { Row(1)[3], Row(1)[4] });

                // Beyond VerifyDeltaE: the NG dialog, No leaves it for later.
                WriteShifted(standard, measurement, 10);
                Click(op, "btnVerify");
                Assert.True(dialogs.Showed("No.2436"));
                Assert.True(controller.Logged("/RFL=0"));
                Assert.Equal("7", Row(1)[3]);

                // A measurement shorter than the standard is an error, judged NG.
                File.WriteAllLines(measurement, File.ReadAllLines(measurement).Take(1));
                // Cleared so Showed can only match the dialog of the next click.
                dialogs.Shown.Clear();
                Click(op, "btnVerify");
                Assert.True(dialogs.Showed("No.2436"));

                // Warning limit 2.0 first, then the verify limit 4.0; DECIMAL_POSITION scales them.
                Func<double, object> result = deltaE => ProgramStart.Call(op, "GetVerifyResult", deltaE, 1);
                // A value equal to a limit still counts inside it: 2.0 gives 1 and 2.01 gives 2,
                // while 4.0 gives 2 and 4.01 gives 0.
                Assert.Equal(new object[] { 1, 2, 2, 0 }, new[] { 2.0, 2.01, 4.0, 4.01 }.Select(result));
                CIni setting = new CIni();
                setting.SetIniFilePath(Data(@"Correct/EyeOne/Data/Setting.ini"));
                // With DECIMAL_POSITION 2, the warning limit acts as 0.20, so 0.2 gives 1 and 0.21
                // gives 2.
                setting.SetIniString("DECIMAL_POSITION", "VerifyWarnDeltaE", "2");
                Assert.Equal(new object[] { 1, 2 }, new[] { 0.2, 0.21 }.Select(result));
                s_Mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void FunctionPrintsTheChosenNumberOfVerifyCharts()
        {
            using (ControllerRun controller = new ControllerRun("/FUNCBTN=1", "/PRINTTIME=0"))
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                frmM5583_Operation op = Open(controller, "2", dialogs, null, "000001,41725,1,0,,,", "000002,41726,1,0,,,");
                Assert.True(ProgramStart.Field<Button>(op, "btnFunction").Visible);
                // Set up before the click, because the function form is modal and the click
                // returns only after the action's btnReturn closes it.
                using (When<frmFunction>(function =>
                {
                    ProgramStart.Field<NumericUpDown>(function, "numCounts").Value = 3;
                    Click(function, "btnTestPrint");
                    Click(function, "btnReturn");
                }))
                {
                    Click(op, "btnFunction");
                }

                // The chart numbered 00003 is logged and 00004 is not, so printing stopped at the
                // chosen count of 3.
                Assert.True(controller.Logged("printed chart AB1234500003 (verification chart, index 1, EyeOne)"));
                Assert.False(controller.Logged("AB1234500004"));
                Assert.True(dialogs.Showed("Printing finished."));
                s_Mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void TranslatorStepperWalksTheStatusesAndIpcAnswersWithoutSending()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                // Level 5 is a translator, so Open first boots the serviceman to create the data
                // set.
                frmM5583_Operation op = Open(controller, "5", dialogs, Reversed, "000001,41725,1,0,,,", "000002,41726,1,0,,,");
                string[] seen = new string[9];
                for (int i = 0; i < 9; i++)
                {
                    Click(op, "btnChangeStatus");
                    // Fields from status onward are each cut to their first character, so a
                    // timestamp shows as "2" and empty fields stay empty.
                    seen[i] = string.Join(",", Row(2).Skip(3).Select(f => f == "" ? "" : f.Substring(0, 1)));
                }
                // status, verify result, print times (first digit); the shown row 0 is index 2.
                Assert.Equal(new[] { "1,,2,", "2,,2,", "3,,2,", "4,,2,", "5,,2,2", "6,,2,2", "7,,2,2", "8,1,2,2", "0,,," }, seen);
                // The other row is never touched.
                Assert.Equal("0", Row(1)[3]);

                Click(op, "btnPrintLeft");
                Assert.Equal("1", Row(2)[3]);
                // At translator level a print advances the status without any PrintChart request
                // to the controller.
                Assert.False(controller.Logged("PrintChart"));
                s_Mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void OnSiteAsksTheChartNumberAndRunsTheNextStepAfterMeasuring()
        {
            using (ControllerRun controller = new ControllerRun("/REMOTE=2"))
            using (Dialogs dialogs = new Dialogs())
            {
                // Set for this test only and removed again once measuring is done, so later tests
                // run without it.
                Environment.SetEnvironmentVariable("COLORIMETER_INTERVAL_MS", "50");
                // Index 1 is at status 2, with only its first print stamp set.
                frmM5583_Operation op = Open(controller, "2", dialogs, null, "000001,41725,1,2,," + Stamp(90) + ",", "000002,41726,1,0,,,");
                // At status 2 every action but create is enabled.
                Assert.Equal(new[] { true, true, false, true, true, true },
                    new[] { "btnPrintLeft", "btnColorimetryLeft", "btnCreate", "btnPrintRight", "btnColorimetryRight", "btnVerify" }.Select(b => Enabled(op, b)));

                using (When<frmM5584_ChartNo_Input>(input =>
                {
                    TextBox chartNo = ProgramStart.Field<TextBox>(input, "txtChartNo");
                    // Three entries: one too short, one with another serial, and the one the
                    // controller finally receives as /CNO.
                    foreach (string text in new[] { "AB123", "XY1234500001", "AB1234500009" })
                    {
                        // No pumping here: after the dialog disposes itself that would leave Mono's modal loop waiting for ever.
                        chartNo.Text = text;
                        ProgramStart.Field<Button>(input, "btnOK").PerformClick();
                    }
                }))
                using (When<frmColorimetryChild>(colorimetry =>
                {
                    // Measuring runs on its own, so the action waits until OK is enabled before
                    // pressing it.
                    Dialogs.PumpUntil(() => ProgramStart.Field<Button>(colorimetry, "btnOK").Enabled);
                    Click(colorimetry, "btnOK");
                }))
                {
                    Click(op, "btnColorimetryLeft");
                    // The flow keeps going after the click returns, so pumping continues until the
                    // reflect reply is logged.
                    Dialogs.PumpUntil(() => controller.Logged("Res_Reflect"));
                }
                Environment.SetEnvironmentVariable("COLORIMETER_INTERVAL_MS", null);

                Assert.True(dialogs.Showed("No.2522"));
                Assert.True(dialogs.Showed("No.2523"));
                Assert.True(controller.Logged("CreateCorrectValue  /CI=1 | /N=EyeOne | /CNO=AB1234500009"));
                // Extra pumping lets the status write finish and the screen return to Operation
                // before the checks.
                Dialogs.Pump(500);
                Assert.Equal("4", Row(1)[3]);
                Assert.IsType<frmM5583_Operation>(Child());
                s_Mdi.ExitProcess(0);
            }
        }
    }
}
