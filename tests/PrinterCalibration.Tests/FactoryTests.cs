/*
 * Drives the program at factory levels 3 and 8 and translator level 5 against a ControllerRun,
 * then checks the files the program writes and the calls the controller logs. Each test starts the
 * program with Start, passing the run's Switches for a level, and ends it with ExitProcess.
 * Messages shown during the test are read back from dialogs.Shown. Helpers find the printer's
 * template and sent CLB by serial, patch the CalibSt template's first calibration row before
 * start, and wait for the Operation screen with its first row selected. The Program collection
 * keeps xUnit from running these tests in parallel with the other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// Factory levels (3, 4) and translator levels (5-9), started with the controller stand-in; a
    /// stand-in started with a factory level makes its data set without a CLB, as a new printer's.
    /// </summary>
    [Collection("Program")]
    public class FactoryTests
    {
        /// <summary>
        /// Joins name, serial and .dat inside the run's printer folder; for name CalibSt and serial
        /// AB12345 this gives CalibStAB12345.dat.
        /// </summary>
        private static string Template(ControllerRun controller, string name)
        {
            return Path.Combine(controller.PrinterFolder, name + controller.Serial + ".dat");
        }

        /// <summary>Sets the CalibSt template's row of calibration 1 (colorimeter, status and the rest).</summary>
        private static void TemplateRow1(ControllerRun controller, string fields)
        {
            // The template must still hold its unchanged row, ending 1,0 and empty fields, for the
            // match below to succeed.
            string template = Template(controller, "CalibSt");
            // Everything after the row's second field is replaced, so fields supplies the rest
            // with its own commas; with fields 1,7,,20240101000000,20240101010000 the row becomes
            // 000001,41725,1,7,,20240101000000,20240101010000. If the text is not found, Replace
            // changes nothing and the template is left as it was.
            File.WriteAllText(template, File.ReadAllText(template).Replace("000001,41725,1,0,,,", "000001,41725," + fields));
        }

        /// <summary>The CLB the program sent to the printer.</summary>
        private static CIni SentClb(ControllerRun controller)
        {
            // A new CIni is made on each call, pointed at the CLB in the printer's CBDATA\Correct
            // folder.
            CIni clb = new CIni();
            clb.SetIniFilePath(Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "CLB" + controller.Serial + ".dat"));
            return clb;
        }

        /// <summary>The Operation screen shown, with its first row chosen.</summary>
        private static frmM5583_Operation Operation(frmMdiBase mdi)
        {
            // The screen can appear after Start returns, so messages are pumped until the MDI
            // child is the Operation screen; IsType then fails the test if some other screen is
            // shown.
            Dialogs.PumpUntil(() => Child(mdi) is frmM5583_Operation);
            frmM5583_Operation op = Assert.IsType<frmM5583_Operation>(Child(mdi));
            // Row 0 is selected so that the buttons clicked afterwards have a calibration row to
            // act on.
            OperationTests.Select(op, 0);
            return op;
        }

        private static string[] Identifier(CIni clb)
        {
            // Reads the IDENTIFIER keys in the order printer, serial, colorimeter, which is the
            // order the tests' expected arrays use.
            return new[] { "PRT", "SN", "SPM" }.Select(key => clb.GetIniString("IDENTIFIER", key)).ToArray();
        }

        [Fact]
        public void FactoryBootOpensOperationOnTheCalibStCopyAndMakesAndSendsTheClb()
        {
            using (ControllerRun controller = new ControllerRun("/LV=3"))
            using (Dialogs dialogs = new Dialogs())
            {
                // The fresh folder means the CommonData copy checked below can only have been made
                // by this start.
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("3"));
                ListView list = ProgramStart.Field<ListView>(Operation(mdi), "lstvData");
                // The template has one calibration, which shows as the single row Glossy.
                Assert.Equal(new[] { "Glossy" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));
                string copy = Path.Combine(folder, "CommonData", "CalibSt" + controller.Serial + ".dat");
                // Equal text shows that the copy was taken from the printer's template without
                // changes.
                Assert.Equal(File.ReadAllText(Template(controller, "CalibSt")), File.ReadAllText(copy));
                // From the template: printer and serial written, the rest kept.
                Assert.Equal(new[] { controller.Printer, controller.Serial, "EyeOne" }, Identifier(SentClb(controller)));
                // The CALIB_DEFAULT entry for key 01 is carried into the CLB along with the
                // identifiers.
                Assert.Equal("1", SentClb(controller).GetIniString("CALIB_DEFAULT", "01"));

                Click(Child(mdi), "btnReturn");
                // Return on the Operation screen ends a factory-level program by itself, leaving
                // exactly one exit code, 0.
                Assert.Equal(new[] { 0 }, ProgramStart.ExitCodes);

                // No template and no CLB: made from nothing with the colorimeter of the newest
                // Correct.dat of index 0; the CalibSt copy is kept.
                File.WriteAllText(copy, File.ReadAllText(copy).Replace("000001,41725,1,0,", "000001,41725,1,3,"));
                // The CLB template and the CLB already sent are both deleted, so the next start
                // has no CLB to build from.
                File.Delete(Template(controller, "CLB"));
                File.Delete(Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "CLB" + controller.Serial + ".dat"));
                // A Correct.dat in the i1Pro3 folder under index folder 000000 is the only, and so
                // the newest, one for index 0.
                string correct = Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "i1Pro3", "Data", controller.Serial, "000000", "Correct.dat");
                Directory.CreateDirectory(Path.GetDirectoryName(correct));
                File.WriteAllText(correct, "0\t0\t0\n");
                mdi = Start(folder, controller.Switches("3"));

                Assert.Equal(new[] { controller.Printer, controller.Serial, "i1Pro3" }, Identifier(SentClb(controller)));
                // The index folder 000000 of the Correct.dat that was used is recorded in the CLB.
                Assert.Equal("000000", SentClb(controller).GetIniString("CALIB_INDEX", "12"));
                Assert.Contains("000001,41725,1,3,", File.ReadAllText(copy));
                // This start never clicked Return, so the program is ended directly.
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void FactoryPrintWritesTheColorimeterIntoTheClbAndAsksForIndex0()
        {
            using (ControllerRun controller = new ControllerRun("/LV=3", "/PRINTTIME=0"))
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("3"));
                ComboBox colorimeter = ProgramStart.Field<ComboBox>(Operation(mdi), "cmbColorimeter");
                // IndexOf returns -1 for an item that is not in the list, and a SelectedIndex of
                // -1 clears the selection rather than failing here, so i1Pro3 must be in the list.
                colorimeter.SelectedIndex = colorimeter.Items.IndexOf("i1Pro3");
                Click(Child(mdi), "btnPrintLeft");

                // One log line holds the call name followed by its switches separated by " | ":
                // chart index 0, CHT=0 and the chosen colorimeter.
                Assert.True(controller.Logged("PrintChart  /CI=0 | /CHT=0 | /N=i1Pro3"));
                Assert.Equal("i1Pro3", SentClb(controller).GetIniString("IDENTIFIER", "SPM"));
                // Index [1] is the first calibration row, after the header line; in the program's
                // copy its fields went from 1,0 to 3,1.
                Assert.StartsWith("000001,41725,3,1,", File.ReadAllLines(Path.Combine(folder, "CommonData", "CalibSt" + controller.Serial + ".dat"))[1]);
                // The factory copy is the program's own: the printer's CalibSt is not sent.
                Assert.StartsWith("000001,41725,1,0,", File.ReadAllLines(Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "CalibSt" + controller.Serial + ".dat"))[1]);
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void FactoryVerifyShowsDeltaE2000AndRenamesTheBackupMeasurementOKOrNG()
        {
            using (ControllerRun controller = new ControllerRun("/LV=3"))
            using (Dialogs dialogs = new Dialogs())
            {
                // Row 1 of the template gets status 7 and both timestamps before the program
                // starts and copies it.
                TemplateRow1(controller, "1,7,,20240101000000,20240101010000");
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("3"));
                string verify = Path.Combine(folder, "CommonData", "CBDATA", "Verify", "EyeOne");
                string standard = Path.Combine(verify, "Resources", "Default", "000001", "Standard.lab");
                // The measurement is read from index folder 000000, while the standard comes from
                // 000001.
                string measurement = Path.Combine(verify, "Data", controller.Serial, "000000", "Measurement.lab");
                string backups = Directory.CreateDirectory(Path.Combine(folder, "CommonData", "MeasurementLab")).FullName;
                File.WriteAllText(Path.Combine(backups, "Measurement.lab"), "backup");
                Operation(mdi);

                // The backup the colorimetry screen left is renamed; without one the measurement is copied.
                OperationTests.WriteShifted(standard, measurement, 1);
                Click(Child(mdi), "btnVerify");
                OperationTests.WriteShifted(standard, measurement, 10);
                Click(Child(mdi), "btnVerify");

                // Only messages with a DeltaE2000 value and a result are kept, so other prompts
                // cannot change the indexes; \r?\n accepts either line ending.
                Match[] results = dialogs.Shown.Select(s => Regex.Match(s, @"DeltaE2000 = ([\d.]+)\r?\nResult -> (\[OK\]|\[NG\])")).Where(m => m.Success).ToArray();
                Assert.Equal(new[] { "[OK]", "[NG]" }, results.Select(m => m.Groups[2].Value));
                Assert.InRange(double.Parse(results[0].Groups[1].Value), 0.1, 2.0);
                Assert.InRange(double.Parse(results[1].Groups[1].Value), 4.0, 100);
                string[] files = Directory.GetFiles(backups).Select(Path.GetFileName).ToArray();
                // The first verify renamed the one existing backup to [OK]; the second found no
                // backup and copied the measurement as [NG], leaving two files.
                Assert.Equal(2, files.Length);
                // Each name holds the serial, a date_time stamp of 8 and 6 digits, the colorimeter
                // and the result.
                Assert.All(files, f => Assert.Matches(@"^Measurement_\[" + controller.Serial + @"\]_\[\d{8}_\d{6}\]_\[EyeOne\]_\[(OK|NG)\]\.lab$", f));
                Assert.Equal("backup", File.ReadAllText(Path.Combine(backups, files.Single(f => f.EndsWith("[OK].lab")))));
                Assert.Equal(File.ReadAllText(measurement), File.ReadAllText(Path.Combine(backups, files.Single(f => f.EndsWith("[NG].lab")))));

                // Factory levels reflect off-line whatever the result, for index 0.
                Assert.True(controller.Logged("ReflectCorrectValue  /CI=0 | /N=EyeOne | /RFL=1"));
                // After the verifies, row 1 of the program's copy reads status 8 followed by 0.
                Assert.StartsWith("000001,41725,1,8,0,", File.ReadAllLines(Path.Combine(folder, "CommonData", "CalibSt" + controller.Serial + ".dat"))[1]);
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void FactoryEyeOneWithoutTheIOReloadsTheEyeOneLibrary()
        {
            ColorimetryTests.NoFactoryWait();
            using (ControllerRun controller = new ControllerRun("/LV=3"))
            using (Dialogs dialogs = new Dialogs(DialogResult.OK, DialogResult.Cancel))
            {
                TemplateRow1(controller, "1,2,,20240101000000,");
                frmMdiBase mdi = Start(ProgramStart.NewFolder(), controller.Switches("3"));
                // The object in slot 1 is kept from before the click so that NotSame can show a
                // new instance was put there.
                CColorimeterControl loaded = CSingleton.Ctrl.ColorimeterList[1];
                Environment.SetEnvironmentVariable("COLORIMETER_DISCONNECTED", "EyeOneIO");
                Click(Operation(mdi), "btnColorimetryLeft");
                // Passing null deletes the variable, so later starts in this process do not see
                // it.
                Environment.SetEnvironmentVariable("COLORIMETER_DISCONNECTED", null);

                // The EyeOne screen's calibration prompt, cancelled.
                Assert.True(dialogs.Showed("No.2443"));
                Assert.IsType<CControl_EyeOne>(CSingleton.Ctrl.ColorimeterList[1]);
                Assert.NotSame(loaded, CSingleton.Ctrl.ColorimeterList[1]);
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void TranslatorLevelSendsNothingSkipsTheInstrumentAndCyclesTheVerifyResults()
        {
            string folder = ProgramStart.NewFolder();
            using (ControllerRun serviceman = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                // A level 2 run first prepares the shared folder's data set and exits; the level 5
                // run below uses that folder.
                Start(folder, serviceman.Switches("2")).ExitProcess(0);
            }
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.OK, DialogResult.OK, DialogResult.No, DialogResult.No))
            {
                frmMdiBase mdi = Start(folder, controller.Switches("5"));
                string correct = Path.Combine(folder, "CommonData", "CBDATA", "Correct");
                // The header line is followed by row 1 with status 2 and one timestamp, then row 2
                // with status 7 and both timestamps.
                File.WriteAllText(Path.Combine(correct, "CalibStAB12345.dat"),
                    "2.00,25134,41601,40849,41596,41597,41598\n000001,41725,1,2,,20240101000000,\n000002,41726,1,7,,20240101000000,20240101010000\n");
                Click(Child(mdi), "btnOperation");
                OperationTests.Select((frmM5583_Operation)Child(mdi), 0);

                // No instrument is connected, checked or read; OK is open from the start.
                Environment.SetEnvironmentVariable("COLORIMETER_DISCONNECTED", "all");
                Click(Child(mdi), "btnColorimetryLeft");
                Environment.SetEnvironmentVariable("COLORIMETER_DISCONNECTED", null);
                Click(Assert.IsType<frmM5584_Colorimetry_EyeOne>(Child(mdi)), "btnOK");
                // Pressing OK moved row 1 from status 2 to 3, even though nothing was measured.
                Assert.Contains("000001,41725,1,3,", File.ReadAllText(Path.Combine(correct, "CalibStAB12345.dat")));
                // No Measurement.lab was written to row 1's index folder 000001.
                Assert.False(File.Exists(Path.Combine(correct, "EyeOne", "Data", "AB12345", "000001", "Measurement.lab")));

                // Each verify shows the next fake result: pass, then NG.
                OperationTests.Select((frmM5583_Operation)Child(mdi), 1);
                Click(Child(mdi), "btnVerify");
                Click(Child(mdi), "btnVerify");
                // Regex.Match gives an empty Value when there is no match, so the filter keeps
                // only the two message numbers, in the order they were shown.
                Assert.Equal(new[] { "No.2435", "No.2436" }, dialogs.Shown.Select(s => Regex.Match(s, @"No\.243[56]").Value).Where(s => s != "").ToArray());

                mdi.ExitProcess(0);
                // Pumping after the exit gives late traffic time to be logged before the check
                // that no entry contains <-.
                Dialogs.Pump(300);
                Assert.False(controller.Logged("<-"));
            }
        }

        [Fact]
        public void FactoryTranslatorLevelsShowTheEyeOneIOBoxWhichChoosesTheLibrary()
        {
            using (ControllerRun controller = new ControllerRun("/LV=3"))
            using (Dialogs dialogs = new Dialogs(DialogResult.No, DialogResult.OK, DialogResult.Cancel))
            {
                TemplateRow1(controller, "1,2,,20240101000000,");
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("3"));
                // At factory level 3 the EyeOneIO box is hidden.
                Assert.False(ProgramStart.Field<CheckBox>(Child(mdi), "ckEyeOneIO").Visible);
                mdi.ExitProcess(0);

                // The same folder is reused at level 8, where the box is shown.
                mdi = Start(folder, controller.Switches("8"));
                CheckBox io = ProgramStart.Field<CheckBox>(Operation(mdi), "ckEyeOneIO");
                Assert.True(io.Visible);
                io.Checked = true;
                Click(Child(mdi), "btnColorimetryLeft");
                // After the EyeOneIO screen closes, Operation waits for the Operation screen again
                // and reselects row 0, and the box is fetched from that screen.
                io = ProgramStart.Field<CheckBox>(Operation(mdi), "ckEyeOneIO");
                // The EyeOneIO screen's scan read nothing: rescan declined.
                Assert.True(dialogs.Showed("再測色しますか"));

                // Unchecked, the EyeOne screen: its calibration prompt, cancelled.
                io.Checked = false;
                Click(Child(mdi), "btnColorimetryLeft");
                Assert.True(dialogs.Showed("No.2443"));
                // Single shows that the second click, with the box unchecked, did not open the
                // EyeOneIO screen again.
                Assert.Single(dialogs.Shown, s => s.Contains("再測色しますか"));
                mdi.ExitProcess(0);
            }
        }
    }
}
