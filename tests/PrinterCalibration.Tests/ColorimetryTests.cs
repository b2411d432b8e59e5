using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HarmonyLib;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// Measuring a chart on every colorimeter, opened from the Operation screen with the controller
    /// stand-in serving; the colorimeter stand-ins deliver the input the test writes (their
    /// switches are read from the environment on each call).
    /// </summary>
    [Collection("Program")]
    public class ColorimetryTests : IDisposable
    {
        private static readonly string[] Switches = { "COLORIMETER_INPUT", "COLORIMETER_DISCONNECTED", "COLORIMETER_UVCUT", "COLORIMETER_ERROR_STRIP", "COLORIMETER_TID" };
        /// <summary>
        /// Static because a Harmony patch stays in effect for the whole process; once true,
        /// NoFactoryWait does nothing, so the transpiler is applied at most once however many tests
        /// ask for it.
        /// </summary>
        private static bool s_NoFactoryWait;
        /// <summary>
        /// Set by Operation so Dispose can end the run this test booted; stays null in tests that
        /// never boot.
        /// </summary>
        private frmMdiBase m_Mdi;

        public ColorimetryTests()
        {
            // xUnit makes a new instance for each test, so m_Mdi is null here and this call only
            // clears switches left in the environment before the test sets its own.
            Dispose();
            Environment.SetEnvironmentVariable("COLORIMETER_INTERVAL_MS", "300");
        }

        public void Dispose()
        {
            if (m_Mdi != null)
            {
                m_Mdi.ExitProcess(0);
            }
            foreach (string name in Switches)
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        /// <summary>The shipped input's strips: the data set's Standard.lab of calibration 1.</summary>
        private static string[] Strips()
        {
            // Lines that are empty or start with '#' are left out; every other line is one strip
            // of space-separated values, three per patch.
            return File.ReadAllLines(Path.Combine(ProgramStart.BinFolder, "Colorimeter", "Measurement.txt"))
                .Where(line => line.Length > 0 && line[0] != '#').ToArray();
        }

        private static void Input(params string[] strips)
        {
            string path = Path.Combine(ProgramStart.NewFolder(), "input.txt");
            File.WriteAllLines(path, strips);
            Environment.SetEnvironmentVariable("COLORIMETER_INPUT", path);
        }

        /// <summary>The Measurement.lab lines these strips give: "L\ta\tb" per patch.</summary>
        private static string[] LabLines(IEnumerable<string> strips, bool single = false)
        {
            List<string> lines = new List<string>();
            foreach (string strip in strips)
            {
                // For example the strip "50 2.6772 -79.7751 50 0 0" gives
                // "50.0000000000\t2.6772000000\t-79.7751000000" and
                // "50.0000000000\t0.0000000000\t0.0000000000"; a trailing group of fewer than
                // three values gives a shorter line.
                string[] v = strip.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // With single set each value goes through float before formatting, so the ten
                // decimals show float rounding (2.6772 no longer prints as 2.6772000000), as the
                // i1Pro3 data does.
                for (int i = 0; i < v.Length; i += 3)
                {
                    // i1Pro3 hands its values over as float.
                    lines.Add(string.Join("\t", v.Skip(i).Take(3).Select(x => double.Parse(x, CultureInfo.InvariantCulture))
                        .Select(x => (single ? (double)(float)x : x).ToString("F10", CultureInfo.InvariantCulture))));
                }
            }
            return lines.ToArray();
        }

        /// <summary>Factory levels wait 30 s for the instrument before choosing the EyeOne library.</summary>
        private static IEnumerable<CodeInstruction> NoWait(IEnumerable<CodeInstruction> code)
        {
            // MethodReplacer swaps every call to Thread.Sleep(int) in the patched method's IL for
            // Skip, so the factory wait, and any other such sleep in that method, returns at once.
            return code.MethodReplacer(AccessTools.Method(typeof(System.Threading.Thread), "Sleep", new[] { typeof(int) }),
                AccessTools.Method(typeof(ColorimetryTests), nameof(Skip)));
        }

        /// <summary>
        /// Has Thread.Sleep(int)'s signature so the replaced call consumes the same int argument
        /// and leaves the stack as before.
        /// </summary>
        private static void Skip(int milliseconds)
        {
        }

        /// <summary>Patches the factory wait out of the program, once.</summary>
        internal static void NoFactoryWait()
        {
            if (!s_NoFactoryWait)
            {
                new Harmony("PrinterCalibration.Tests.Colorimetry").Patch(AccessTools.Method(typeof(CChildFormControl), "GetColorimetryChild"),
                    transpiler: new HarmonyMethod(typeof(ColorimetryTests), nameof(NoWait)));
                s_NoFactoryWait = true;
            }
        }

        /// <summary>
        /// Boots with the controller, CalibSt rows "colorimeter,status" for calibrations 1 and 2,
        /// and shows Operation (the first screen at factory levels).
        /// </summary>
        private frmMdiBase Operation(ControllerRun controller, string level, Dialogs dialogs, params string[] rows)
        {
            string template = Path.Combine(controller.PrinterFolder, "CalibSt" + controller.Serial + ".dat");
            string[] lines = File.ReadAllLines(template);
            for (int i = 0; i < rows.Length; i++)
            {
                // Each line keeps its first 13 characters and the rest is replaced: rows[i] "1,2"
                // gives those 13 characters followed by "1,2,,,". Lines beyond rows.Length stay as
                // they were.
                lines[i + 1] = lines[i + 1].Substring(0, 13) + rows[i] + ",,,";
            }
            File.WriteAllLines(template, lines);
            // Stored in m_Mdi at once, so Dispose ends this run even when a later assert fails.
            frmMdiBase mdi = m_Mdi = Start(ProgramStart.NewFolder(), controller.Switches(level));
            if (!(Child(mdi) is frmM5583_Operation))
            {
                Click(Child(mdi), "btnOperation");
            }
            return mdi;
        }

        /// <summary>Chooses a CalibSt row on Operation and clicks a measure button.</summary>
        private static frmBase Measure(frmMdiBase mdi, int row, string button)
        {
            ListView list = ProgramStart.Field<ListView>(Child(mdi), "lstvData");
            list.Items[row].Focused = true;
            list.Items[row].Selected = true;
            Click(Child(mdi), button);
            // The child after the click: the measuring screen, or Operation still when the program
            // refuses to open one, as for a UV-cut mismatch or a missing instrument.
            return Child(mdi);
        }


        private static bool OKEnabled(frmBase screen)
        {
            return ProgramStart.Field<Button>(screen, "btnOK").Enabled;
        }

        private static string Patch(frmBase screen, int index)
        {
            object patch = ProgramStart.Field<Array>(screen, "m_PatchDispArray").GetValue(index);
            return ProgramStart.Field<CPatch.PatchType>(patch, "type").ToString();
        }

        private static int Status(ControllerRun controller, int calibIndex)
        {
            // Read from disk on each call, so it shows what the program wrote after OK or Return;
            // GetIndex turns the calibration number into the row index GetStatus expects.
            CCalibStatusDat calibSt = new CCalibStatusDat(0, string.Empty,
                Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "CalibSt" + controller.Serial + ".dat"));
            calibSt.ReadCalibStatusDat();
            int status;
            calibSt.GetStatus(calibSt.GetIndex(calibIndex), out status);
            return status;
        }

        private static string[] Sent(ControllerRun controller, string chart, string device, int calibIndex)
        {
            // The calibration number is padded to six digits, so calibIndex 1 reads
            // .../Data/<serial>/000001/Measurement.lab; a missing file makes ReadAllLines throw
            // and fails the test.
            string lab = Path.Combine(controller.PrinterFolder, "CBDATA", chart, device, "Data", controller.Serial, calibIndex.ToString("000000"), "Measurement.lab");
            return File.ReadAllLines(lab);
        }

        [Fact]
        public void EyeOneFillsStripsRemeasuresTheChosenOneAndOKWritesAndSends()
        {
            string[] strips = Strips();
            // Index 15 is the first value of the strip's sixth patch (three values per patch), so
            // this copy of the second strip has one wrong patch.
            List<string> bad = strips[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            bad[15] = "20.00";
            // The four good strips fill the four lines; the bad copy is read when the second line
            // is chosen again, and the last good copy of the second strip is read after that.
            Input(strips[0], strips[1], strips[2], strips[3], string.Join(" ", bad), strips[1]);
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                frmMdiBase mdi = Operation(controller, "1", dialogs, "1,2");
                frmBase screen = Measure(mdi, 0, "btnColorimetryLeft");
                Assert.IsType<frmM5584_Colorimetry_EyeOne>(screen);
                Assert.True(dialogs.Showed("No.2446") && dialogs.Showed("No.2443"));

                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                Assert.Equal(3, ProgramStart.Call(screen, "GetNextLineNo", 3));
                // Checking the second line's radio button starts a remeasure of that line, which
                // disables OK until the line is read again.
                ProgramStart.Field<RadioButton[]>(screen, "m_radBtnPatchLineNo")[1].Checked = true;
                Assert.True(Dialogs.PumpUntil(() => !OKEnabled(screen)));
                Assert.Equal(new[] { "Fill", "Fill", "Failure", "Fill" }, new[] { 9, 10, 11, 12 }.Select(i => Patch(screen, i)));
                // While that line holds a Failure patch, GetNextLineNo gives 1 from starts 3, 2
                // and 0 alike; OK returns only after the next good strip.
                Assert.Equal(1, ProgramStart.Call(screen, "GetNextLineNo", 3));
                Assert.Equal(1, ProgramStart.Call(screen, "GetNextLineNo", 2));
                Assert.Equal(1, ProgramStart.Call(screen, "GetNextLineNo", 0));
                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                Click(screen, "btnOK");

                Assert.IsType<frmM5583_Operation>(Child(mdi));
                // OK sends the four original strips, the bad copy replaced, and moves calibration
                // 1 from status 2 to 3.
                Assert.Equal(LabLines(strips), Sent(controller, "Correct", "EyeOne", 1));
                Assert.Equal(3, Status(controller, 1));
            }
        }

        [Fact]
        public void UVCutTypeMustMatchTheEyeOneChosenAndEyeOneUVMeasuresTheVerifyChart()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                // Calibration 1 uses colorimeter 1 and calibration 2 colorimeter 2, both at status
                // 6; the right button measures the Verify chart.
                frmMdiBase mdi = Operation(controller, "1", dialogs, "1,6", "2,6");
                // First with COLORIMETER_UVCUT unset, then set with the other instrument chosen:
                // each pairing is refused with No.2442 and the program stays on Operation.
                Measure(mdi, 1, "btnColorimetryRight");
                Environment.SetEnvironmentVariable("COLORIMETER_UVCUT", "1");
                Measure(mdi, 0, "btnColorimetryRight");
                Assert.Equal(2, dialogs.Shown.Count(s => s.Contains("No.2442")));
                Assert.IsType<frmM5583_Operation>(Child(mdi));

                // With UV cut set, colorimeter 2 is accepted; its data goes to Verify/EyeOneUV for
                // calibration 2, whose status moves from 6 to 7.
                frmBase screen = Measure(mdi, 1, "btnColorimetryRight");
                Assert.True(dialogs.Showed("No.2447") && dialogs.Showed("No.2515"));
                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                Click(screen, "btnOK");

                Assert.Equal(LabLines(Strips()), Sent(controller, "Verify", "EyeOneUV", 2));
                Assert.Equal(7, Status(controller, 2));
            }
        }

        [Fact]
        public void I1Pro3ReadsAStripPerButtonPressAndGoesOnAfterAScanError()
        {
            Environment.SetEnvironmentVariable("COLORIMETER_ERROR_STRIP", "2");
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                frmMdiBase mdi = Operation(controller, "1", dialogs, "3,6");
                frmBase screen = Measure(mdi, 0, "btnColorimetryRight");
                Assert.True(dialogs.Showed("No.2524"));
                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                Click(screen, "btnOK");

                Assert.Equal(LabLines(Strips(), true), Sent(controller, "Verify", "i1Pro3", 1));
                Assert.Equal(7, Status(controller, 1));
            }
        }

        [Fact]
        public void DTP20SkipsTheChartsSkipPatchesAndHandlesTIDAndErrorNotices()
        {
            // The first strip lacks its last patch, which the DTP20 fails to read: that strip is
            // dropped, not stored with a zero patch, and the next one measures the line again.
            string[] strips = Strips().Select(strip => "1 1 1 " + strip + " 2 2 2 3 3 3").ToArray();
            // The first input line is the first padded strip cut to its first 18 values; all
            // padded strips follow, so the first line is read twice.
            Input(new[] { string.Join(" ", strips[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Take(18)) }.Concat(strips).ToArray());
            Environment.SetEnvironmentVariable("COLORIMETER_ERROR_STRIP", "3");
            Environment.SetEnvironmentVariable("COLORIMETER_TID", "7 8 9");
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                // Written before boot so the DTP20 screen reads this chart description; the
                // padding added to each strip must be left out, since the sent file is compared
                // with the unpadded strips.
                File.WriteAllText(Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "DTP20", "Resources", "Colorimetry.dat"),
                    "[PATCH_DATA]\r\nKEY_FORMAT=CHART_%02d\r\nCHART_00=4 0 6 0\r\nCHART_01=4 1 6 2\r\n");
                // Row "0,2": calibration 1 on colorimeter 0, the DTP20, at status 2.
                frmMdiBase mdi = Operation(controller, "1", dialogs, "0,2");
                CIni log = new CIni();
                log.SetIniFilePath(Directory.GetFiles(Path.Combine(controller.PrinterFolder, "Log"), "*.ini")[0]);
                // Info and warn levels are switched on in the program's log INI after boot; the
                // TID and error lines asserted below are written only at enabled levels.
                log.SetIniString("log", "levelinfo", "1");
                log.SetIniString("log", "levelwarn", "1");

                frmBase screen = Measure(mdi, 0, "btnColorimetryLeft");
                Assert.IsType<frmM5584_Colorimetry_DTP20>(screen);
                Assert.True(dialogs.Showed("No.2508"));
                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                Click(screen, "btnOK");

                Assert.Equal(LabLines(Strips()), Sent(controller, "Correct", "DTP20", 1));
                Assert.Equal(3, Status(controller, 1));
                // The INI holds the file name with backslashes; they become '/' so the path also
                // opens where '/' is the only separator.
                string text = File.ReadAllText(log.GetIniString("log", "filename").Replace('\\', '/'));
                // The three TID values set above, padded with zeros to twelve entries.
                Assert.Contains("TID:[7,8,9,0,0,0,0,0,0,0,0,0]", text);
                Assert.Contains("<CControl_DTP20> Error : 0x5", text);
            }
        }

        [Fact]
        public void FactoryEyeOneIOScansEveryStripRescansAFailedOneAndOKsByItself()
        {
            NoFactoryWait();
            Environment.SetEnvironmentVariable("COLORIMETER_ERROR_STRIP", "2");
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                frmMdiBase mdi = Operation(controller, "3", dialogs, "1,2");
                frmBase io = null;
                // The IO screen scans, OKs and returns to Operation on its own while Measure's
                // click is still being handled, so a timer samples the child every 20 ms while
                // messages are pumped; the ?? keeps the last IO screen seen once Operation is
                // back.
                using (Timer watch = new Timer { Interval = 20 })
                {
                    watch.Tick += (sender, e) => io = Child(mdi) as frmM5584_Colorimetry_EyeOneIO ?? io;
                    watch.Start();
                    Measure(mdi, 0, "btnColorimetryLeft");
                    Assert.True(Dialogs.PumpUntil(() => Child(mdi) is frmM5583_Operation));
                }

                // Each line's button sits beside its patch row.
                int top = ProgramStart.Field<int>(io, "PATCH_Y"), spacing = ProgramStart.Field<int>(io, "SPACING");
                // For example, with PATCH_Y 100 and SPACING 10 the four buttons sit at Y 102, 142,
                // 182 and 222.
                Assert.Equal(new[] { 0, 1, 2, 3 }.Select(i => top + 2 + i * (30 + spacing)),
                    ProgramStart.Field<RadioButton[]>(io, "m_radBtnPatchLineNo").Select(b => b.Location.Y));

                Assert.True(dialogs.Showed("再測色しますか"));
                // At this factory level the data goes to calibration 0 (folder 000000), not to the
                // row's calibration 1.
                Assert.Equal(LabLines(Strips()), Sent(controller, "Correct", "EyeOne", 0));
                // After the factory wait, slot 1 of the colorimeter list holds the EyeOne control.
                Assert.IsType<CControl_EyeOne>(CSingleton.Ctrl.ColorimeterList[1]);
            }
        }

        [Fact]
        public void OnSiteCorrectionChartSendsUploadAppInfoWithTheChartNumber()
        {
            using (ControllerRun controller = new ControllerRun("/REMOTE=2"))
            using (Dialogs dialogs = new Dialogs())
            using (Timer input = new Timer { Interval = 50 })
            {
                input.Tick += (sender, e) =>
                {
                    // ToList copies OpenForms first, since clicking OK may close the form and
                    // change the collection during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().OfType<frmM5584_ChartNo_Input>().ToList())
                    {
                        ProgramStart.Field<TextBox>(form, "txtChartNo").Text = controller.Serial + "00001";
                        ProgramStart.Field<Button>(form, "btnOK").PerformClick();
                    }
                };
                input.Start();
                frmMdiBase mdi = Operation(controller, "1", dialogs, "1,2");
                frmBase screen = Measure(mdi, 0, "btnColorimetryLeft");
                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                Click(screen, "btnOK");

                CIni appInfo = new CIni();
                appInfo.SetIniFilePath(Path.Combine(controller.PrinterFolder, "CBDATA", "Correct", "EyeOne", "Data", controller.Serial, "000001", "UploadAppInfo.dat"));
                Assert.Equal("EyeOne", appInfo.GetIniString("INFO", "Name"));
                Assert.Equal(controller.Serial + "00001", appInfo.GetIniString("INFO", "ChartNo"));
            }
        }

        [Fact]
        public void ReturnOrAnInstrumentGoneOffLineLeavesWithoutWritingAndAMissingOneShows2438()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.OK, DialogResult.OK, DialogResult.OK, DialogResult.No, DialogResult.Yes))
            {
                frmMdiBase mdi = Operation(controller, "1", dialogs, "1,2", "0,2");
                Environment.SetEnvironmentVariable("COLORIMETER_DISCONNECTED", "all");
                Measure(mdi, 0, "btnColorimetryLeft");
                Assert.True(dialogs.Showed("No.2438"));
                Environment.SetEnvironmentVariable("COLORIMETER_DISCONNECTED", null);

                frmBase screen = Measure(mdi, 0, "btnColorimetryLeft");
                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                // The first Return is answered No, so the screen stays; the second, answered Yes,
                // leaves with No.2416.
                Click(screen, "btnReturn");
                Assert.Same(screen, Child(mdi));
                Click(screen, "btnReturn");

                Assert.True(dialogs.Showed("No.2416"));
                Assert.IsType<frmM5583_Operation>(Child(mdi));

                // The DTP20 reports it went off line (its notify code 2) while measuring.
                screen = Measure(mdi, 1, "btnColorimetryLeft");
                Assert.True(Dialogs.PumpUntil(() => Patch(screen, 0) == "Fill"));
                // Calls the screen's Notify directly with code 2, as the DTP20 would when going
                // off line mid-measurement.
                ProgramStart.Call(screen, "Notify", 2, 0);
                Assert.True(Dialogs.PumpUntil(() => Child(mdi) is frmM5583_Operation));
                Assert.True(dialogs.Showed("No.2448"));
                foreach (string[] lab in new[] { new[] { "EyeOne", "000001" }, new[] { "DTP20", "000002" } })
                {
                    string path = Path.Combine("CBDATA", "Correct", lab[0], "Data", controller.Serial, lab[1], "Measurement.lab");
                    // Neither screen may have written its Measurement.lab, whether under
                    // CommonData relative to the working folder or under the printer folder.
                    Assert.False(File.Exists(Path.Combine("CommonData", path)) || File.Exists(Path.Combine(controller.PrinterFolder, path)));
                }
                Assert.Equal(2, Status(controller, 1));

                // OK while another program holds the measurement file open: it cannot be written,
                // and the screen still leaves with the status unchanged.
                screen = Measure(mdi, 0, "btnColorimetryLeft");
                Assert.True(Dialogs.PumpUntil(() => OKEnabled(screen)));
                string held = Path.Combine("CommonData", "CBDATA", "Correct", "EyeOne", "Data", controller.Serial, "000001", "Measurement.lab");
                Directory.CreateDirectory(Path.GetDirectoryName(held));
                // FileShare.None keeps the program from opening the file while OK is clicked.
                using (new FileStream(held, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    Click(screen, "btnOK");
                }
                Assert.IsType<frmM5583_Operation>(Child(mdi));
                Assert.Equal(2, Status(controller, 1));
            }
        }

        [Fact]
        public void DeltaE76AndCIEDE2000MatchPublishedPairs()
        {
            CLab lab = new CLab();
            double d;
            // ΔE76 is the straight distance: sqrt(3² + 4²) = 5 for ΔL 3 and Δa 4.
            lab.DeltaE(new CLab.Lab { L = 50 }, new CLab.Lab { L = 53, a = 4 }, out d);
            Assert.Equal(5.0, d, 10);
            double[][] pairs =
            {
                new[] { 50, 2.6772, -79.7751, 50, 0, -82.7485, 2.0425 },
                new[] { 50, 2.49, -0.001, 50, -2.49, 0.0012, 7.2195 },
                new[] { 50, -0.001, 2.49, 50, 0.0009, -2.49, 4.8045 },
                new[] { 50, 2.5, 0, 73, 25, -18, 27.1492 },
                new[] { 60.2574, -34.0099, 36.2677, 60.4626, -34.1751, 39.4387, 1.2644 },
                new[] { 90.8027, -2.0831, 1.441, 91.1528, -1.6435, 0.0447, 1.4441 },
            };
            // Each row is L, a, b of the first colour, L, a, b of the second and the expected
            // ΔE2000, checked to four decimals.
            foreach (double[] p in pairs)
            {
                lab.DeltaE2000(new CLab.Lab { L = p[0], a = p[1], b = p[2] }, new CLab.Lab { L = p[3], a = p[4], b = p[5] }, out d);
                Assert.Equal(p[6], d, 4);
            }
        }

        [Fact]
        public void LabFilesRoundTripAndAShortLineFailsTheRead()
        {
            string folder = ProgramStart.NewFolder();
            string a = Path.Combine(folder, "a.lab"), b = Path.Combine(folder, "b.lab");
            CLab lab = new CLab();
            // Each file holds two patches: the first pair is the first table row above (2.0425)
            // and the second pair is identical (0).
            lab.CreateLabFile(new[] { new CLab.Lab { L = 50, a = 2.6772, b = -79.7751 }, new CLab.Lab { L = 50 } }, a);
            lab.CreateLabFile(new[] { new CLab.Lab { L = 50, b = -82.7485 }, new CLab.Lab { L = 50 } }, b);
            Assert.Equal("50.0000000000\t2.6772000000\t-79.7751000000", File.ReadAllLines(a)[0]);
            double d;
            Assert.Equal(CLab.Error.OK, lab.DeltaE2000(a, b, out d));
            // The file form gives the mean over the patches: (2.0425 + 0) / 2.
            Assert.Equal(2.0425 / 2, d, 4);

            // A line with only two values.
            File.AppendAllText(b, "50\t0\n");
            CLab.Lab[] read;
            Assert.Equal(CLab.Error.LabReadFailure, lab.ReadLabFile(out read, b));
            Assert.Equal(CLab.Error.LabReadFailure, lab.DeltaE2000(a, b, out d));
        }
    }
}
