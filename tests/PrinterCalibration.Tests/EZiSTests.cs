/*
 * Drives the program's exchange with the remote utility through files under the run folder's EZiS
 * directory. Uploads are XML files written to EZiS/Upload and checked against the schema.
 * Deliveries are copied from RemoteFiles into EZiS/Download, with the chart number rewritten where
 * a test needs another chart. The tests cover a remote-mode print, the History screen reading,
 * applying and reverting correction data, the /M=100 upload start, and the /XML start that takes
 * its switches from an uploaded file. They also cover date formatting, schema rejection and the
 * choice of the newest history file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// The remote utility's jobs: uploads, the History screen, /M=100 and /XML starts. The files it
    /// delivers (history, correction data) come from RemoteFiles/.
    /// </summary>
    [Collection("Program")]
    public class EZiSTests
    {

        /// <summary>
        /// With the default empty name, Path.Combine skips it, so Ezis(folder, "Download") is the
        /// directory itself.
        /// </summary>
        private static string Ezis(string folder, string sub, string name = "")
        {
            return Path.Combine(folder, "EZiS", sub, name);
        }

        /// <summary>The file validates against the schema beside it, as the program checks it.</summary>
        private static bool Valid(string xml)
        {
            // The schema must sit in the same directory as the file being checked, because its
            // path is built from the file's own folder.
            return CEZiSRCxml.GetObject(Path.Combine(Path.GetDirectoryName(xml), "NkcRemoteCalibration.xsd")).IsValidXml(xml);
        }

        private static string Attribute(string xml, string name)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            // Reads one attribute of calibration_info anywhere in the document. If the attribute
            // is absent, SelectSingleNode returns null and reading Value throws.
            return doc.SelectSingleNode("//calibration_info/@" + name).Value;
        }

        /// <summary>A delivered file of RemoteFiles dropped into the download folder, chart ...02 renamed to chart.</summary>
        private static void Deliver(string folder, string file, string chart = "AB1234500002")
        {
            string text = File.ReadAllText(Path.Combine(ProgramStart.BinFolder, "RemoteFiles", file));
            // The chart number is replaced in both the file name and its text, so a chart of
            // AB1234500001 gives a consistent delivery; the default chart leaves the file as it
            // is.
            File.WriteAllText(Ezis(folder, "Download", file.Replace("AB1234500002", chart)), text.Replace("AB1234500002", chart));
        }

        /// <summary>A run with remote calibration on (Remote=1) and the data set's schema, not started.</summary>
        private static string RemoteRun()
        {
            string folder = ProgramStart.NewFolder();
            // Copies the controller's data set and writes a CalibInfo.ini with Remote=1, which the
            // /IF switch then points at.
            ProgramStart.CopyTree(Path.Combine(ProgramStart.BinFolder, "ControllerData", "CBDATA"), Path.Combine(folder, "CommonData", "CBDATA"));
            File.WriteAllText(Path.Combine(folder, "CalibInfo.ini"), "[SETTING]\nRemote=1\n");
            ProgramStart.RunIn(folder, "/M=0", "/LV=2", "/PR=PRN1", "/SN=AB12345", "/IF=" + Path.Combine(folder, "CalibInfo.ini"));
            // Reloads the EZiS settings once the run is set up, so the upload calls that follow
            // work without a started window.
            CSingleton.Inf.SetUpEZiSInfo();
            return folder;
        }

        /// <summary>A run folder holding the installed files, as CMain checks them.</summary>
        private static string InstalledFolder()
        {
            string folder = ProgramStart.NewFolder();
            foreach (string file in CPathManager.GetInstalledFileList())
            {
                // Installed-file names use backslashes, so they are turned into forward slashes to
                // resolve as paths here.
                string dst = Path.Combine(folder, file.Replace('\\', '/'));
                Directory.CreateDirectory(Path.GetDirectoryName(dst));
                File.Copy(Path.Combine(ProgramStart.BinFolder, file.Replace('\\', '/')), dst);
            }
            return folder;
        }

        [Fact]
        public void PrintInRemoteModeUploadsPrintInfoAndColorimetryData()
        {
            // The controller serves in remote mode with /PRINTTIME=0, and the single Yes answers
            // the first box the print raises.
            using (ControllerRun controller = new ControllerRun("/REMOTE=1", "/PRINTTIME=0"))
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("2"));
                // Taken one second before the clicks, so the upload time checked at the end must
                // fall after this point.
                DateTime start = DateTime.Now.AddSeconds(-1);
                Click(Child(mdi), "btnOperation");
                Click(Child(mdi), "btnPrintLeft");
                string xml = Ezis(folder, "Upload", "RegChartPrintInfoAB1234500001.xml");
                // PumpUntil gives up after 20 s; a file that never appears then fails the schema
                // check below.
                Dialogs.PumpUntil(() => File.Exists(xml));

                Assert.True(Valid(xml));
                Assert.Equal("000001", Attribute(xml, "calib_index"));
                // The upload records the command line a later /XML start will use: mode 10, the
                // printer, its serial and the chart number.
                Assert.Equal("/M=10 /PR=" + controller.Printer + " /PRS=" + controller.Printer + " /SN=AB12345 /CNO=AB1234500001", Attribute(xml, "command_line"));
                string unpacked = ProgramStart.NewFolder();
                // data_file_path names an archive. Unpacked, it must hold exactly four files,
                // among them index 000001's Standard.lab.
                Assert.Equal(CUnlha32Utility.Error.OK, CUnlha32Utility.Decompress(Attribute(xml, "data_file_path"), unpacked));
                Assert.Equal(4, Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories).Length);
                Assert.True(File.Exists(Path.Combine(unpacked, "Correct/EyeOne/Resources/Default/000001/Standard.lab")));
                Assert.True(CSingleton.Module.LastUploadDateTime >= start);
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void HistoryListsTheDeliveredHistoryReadsCorrectionDataAndReverts()
        {
            using (ControllerRun controller = new ControllerRun("/REMOTE=1"))
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes, DialogResult.Yes))
            {
                string folder = ProgramStart.NewFolder();
                // The download folder and the history delivery exist before the start, so the
                // History screen finds them when it opens.
                Directory.CreateDirectory(Ezis(folder, "Download"));
                Deliver(folder, "CalibrationHistoryAB12345.xml");
                frmMdiBase mdi = Start(folder, controller.Switches("2"));
                Click(Child(mdi), "btnHistory");
                frmBase history = Child(mdi);
                // Gives the screen time to read the delivered history before its controls are
                // checked.
                Dialogs.Pump(800);

                Assert.Equal(new[] { "Glossy", "Semi-glossy" }, ProgramStart.Field<ComboBox>(history, "cmbClbIndex").Items.Cast<string>());
                ListView list = ProgramStart.Field<CBMListView>(history, "lstvHistory");
                // The list keeps the order checked here, with chart 00001 last, not sorted by
                // chart number.
                Assert.Equal(new[] { "AB1234500002", "AB1234500003", "AB1234500001" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // Skip(1) drops the first subitem, which is the chart number shown by Text above.
                Assert.Equal("2025/11/10 09:00|Correction Chart|None|Yes|Yes|Remote", string.Join("|", list.Items[2].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text)));
                DataGridView cartridges = ProgramStart.Field<CBMDataGridView>(history, "dgvCartridge");
                // Row 0 shows a delivered cartridge date, and row 2 shows a dash for a cartridge
                // without one.
                Assert.Equal("2025/10/01 08:00|-", cartridges.Rows[0].Cells[1].Value + "|" + cartridges.Rows[2].Cells[1].Value);
                Assert.StartsWith("Last updated: ", ProgramStart.Field<Label>(history, "lblLastUpdate").Text);
                // Read stays disabled until correction data for a chart has been delivered.
                Assert.False(ProgramStart.Field<Button>(history, "btnRead").Enabled);

                // Delivered while the screen is open: read, created from and applied to index 1.
                Deliver(folder, "MeasurementAB1234500002.lab");
                Deliver(folder, "DownloadCorrectionDataAB1234500002.xml");
                // The screen notices the new files on its own, and Read becomes enabled once they
                // are read.
                Dialogs.PumpUntil(() => ProgramStart.Field<Button>(history, "btnRead").Enabled);
                // Delivered again just before Read is clicked: its refresh takes the screen's lock
                // first and waits for this thread to show the data (before the mend, a deadlock).
                // The lock is taken as the screen does, letting a refresh still holding it finish.
                object refresh = ProgramStart.Field<object>(history, "m_LockObject");
                // TryEnter with a short timeout, plus DoEvents, keeps the message loop turning, so
                // a refresh that needs this thread can finish and release the lock.
                while (!Monitor.TryEnter(refresh, 10))
                {
                    Application.DoEvents();
                }
                Deliver(folder, "DownloadCorrectionDataAB1234500002.xml");
                // While the lock is held, the screen's refresh for the new delivery is left
                // waiting. It runs once the lock is released, before Read is clicked.
                Dialogs.Pump(500);
                Monitor.Exit(refresh);
                Thread.Sleep(100);
                Click(history, "btnRead");
                Dialogs.PumpUntil(() => controller.Logged("applied chart AB1234500002"));
                // The controller must have been asked to create correction values for index 1 with
                // the EyeOne colorimeter from chart AB1234500002.
                Assert.True(controller.Logged("CreateCorrectValue  /CI=1 | /N=EyeOne | /CNO=AB1234500002"));
                Assert.True(Valid(Ezis(folder, "Upload", "RegApplyCorrectionDataAB1234500002.xml")));
                // Applying consumes every downloaded file of that chart.
                Assert.Empty(Directory.GetFiles(Ezis(folder, "Download"), "*AB1234500002.*"));
                Assert.NotEqual(string.Empty, ProgramStart.Field<Label>(history, "lblState").Text);

                // A second delivery applied makes the first one revertable.
                Deliver(folder, "MeasurementAB1234500002.lab", "AB1234500001");
                Deliver(folder, "DownloadCorrectionDataAB1234500002.xml", "AB1234500001");
                Dialogs.PumpUntil(() => ProgramStart.Field<Button>(history, "btnRead").Enabled);
                Click(history, "btnRead");
                Dialogs.PumpUntil(() => ProgramStart.Field<Button>(history, "btnRevert").Enabled);
                // Deleting the earlier upload means its reappearance proves that the revert wrote
                // it again.
                File.Delete(Ezis(folder, "Upload", "RegApplyCorrectionDataAB1234500002.xml"));
                Click(history, "btnRevert");
                Dialogs.PumpUntil(() => File.Exists(Ezis(folder, "Upload", "RegApplyCorrectionDataAB1234500002.xml")));
                // Reverting goes back to chart AB1234500002; the controller logs it with result 0,
                // and No.2517 is shown.
                Assert.True(controller.Logged("Res_RevertCorrectValue  0 | AB1234500002"));
                Assert.True(dialogs.Showed("No.2517"));
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void UploadModeWritesTheApplicationInfoOfAppliedRowsAndExitsWithZero()
        {
            using (ControllerRun controller = new ControllerRun("/REMOTE=1"))
            {
                // The printer applied chart AB1234500007 to index 1, as the controller records it.
                string data = Path.Combine(controller.PrinterFolder, "CBDATA", "Correct");
                // The controller's CLB marks index 01 as enabled with colorimeter EyeOne, and
                // CorrectInfo.dat records the chart applied to it.
                CIni ini = new CIni();
                ini.SetIniFilePath(Path.Combine(data, "CLBAB12345.dat"));
                ini.SetIniString("CALIB_ENABLE", "01", "1");
                ini.SetIniString("CALIB_COLORIMETER", "01", "EyeOne");
                ini.SetIniFilePath(Path.Combine(Directory.CreateDirectory(Path.Combine(data, "EyeOne", "Data", "AB12345", "000001")).FullName, "CorrectInfo.dat"));
                ini.SetIniString("INFO", "ChartNo", "AB1234500007");

                string folder = InstalledFolder();
                // Mode 100 is passed both as the run's switches and as the command line CMain
                // reads.
                ProgramStart.RunIn(folder, controller.Switches("2", "100"));
                ProgramStart.SetCommandLineIn(folder, controller.Switches("2", "100"));
                // Cleared first, so only this Main call's exit code is checked.
                ProgramStart.ExitCodes.Clear();
                ProgramStart.Call(typeof(CMain), "Main");

                Assert.Equal(new[] { 0 }, ProgramStart.ExitCodes.ToArray());
                string[] uploads = Directory.GetFiles(Ezis(folder, "Upload"), "RegApply*");
                // Exactly one RegApply upload is written, for the chart recorded in
                // CorrectInfo.dat.
                Assert.Equal(new[] { "RegApplyCorrectionDataAB1234500007.xml" }, uploads.Select(Path.GetFileName));
                Assert.True(Valid(uploads[0]));
            }
        }

        [Fact]
        public void UploadModeWithoutTheControllerExitsWithTwoAndNoDialog()
        {
            string folder = InstalledFolder();
            // No controller serves printer NOBODY, and the info file does not exist.
            string[] switches = { "/M=100", "/LV=2", "/PR=NOBODY", "/SN=AB12345", "/IF=none.ini" };
            ProgramStart.RunIn(folder, switches);
            ProgramStart.SetCommandLineIn(folder, switches);
            ProgramStart.ExitCodes.Clear();
            // Any message box opened during Main would be recorded here; none may appear, and the
            // exit code must be 2.
            using (Dialogs dialogs = new Dialogs())
            {
                ProgramStart.Call(typeof(CMain), "Main");
                Assert.Empty(dialogs.Shown);
            }
            Assert.Equal(2, ProgramStart.ExitCodes[0]);
        }

        [Fact]
        public void XmlStartMeasuresTheChartDirectlyAndUploadsTheCorrectionData()
        {
            // What a remote-mode print uploads is what the remote utility starts the program with.
            string folder = RemoteRun();
            // Writes the print-info upload that a remote-mode print would write; its path below is
            // the file the /XML start reads.
            Assert.Equal(CEZiSFileIO.Error.OK, new CEZiSFileIO().UploadPrintInfoXml(1, "Glossy", 1, 1, "AB1234500001"));
            string xml = Ezis(folder, "Upload", "RegChartPrintInfoAB1234500001.xml");

            // Shortens the colorimeter interval to 100 ms for this measurement and is cleared once
            // the run ends.
            Environment.SetEnvironmentVariable("COLORIMETER_INTERVAL_MS", "100");
            // A fresh folder with /XML as the only switch, so mode, printer and serial must come
            // from the XML's command line.
            ProgramStart.RunIn(ProgramStart.NewFolder(), "/XML=" + xml);
            ProgramStart.ExitCodes.Clear();
            using (Dialogs dialogs = new Dialogs())
            {
                frmMdiBase mdi = new frmMdiBase();
                mdi.Show();
                // The measuring screen enables OK once it has finished, and OK leads to No.2516
                // and the exit.
                Dialogs.PumpUntil(() => ProgramStart.Field<Button>(Child(mdi), "btnOK").Enabled);
                Assert.IsAssignableFrom<frmColorimetryChild>(Child(mdi));
                Click(Child(mdi), "btnOK");
                Dialogs.PumpUntil(() => ProgramStart.ExitCodes.Count > 0);
                Assert.True(dialogs.Showed("No.2516"));
            }
            Environment.SetEnvironmentVariable("COLORIMETER_INTERVAL_MS", null);

            Assert.Equal(new[] { 0 }, ProgramStart.ExitCodes.ToArray());
            // The XML the run started from is consumed, and the correction-data upload validates
            // against the schema with check_status 255.
            Assert.False(File.Exists(xml));
            string upload = Ezis(folder, "Upload", "UploadCorrectionDataAB1234500001.xml");
            Assert.True(Valid(upload));
            Assert.Equal("255", Attribute(upload, "check_status"));
            Assert.True(File.Exists(Attribute(upload, "data_file_path")));
        }

        [Fact]
        public void XmlSwitchAloneTakesTheStartOptionsOfItsXml()
        {
            string xml = Path.Combine(ProgramStart.NewFolder(), "a.xml");
            // The printer value holds a space: "/PR=PRN 1" must read as PRN 1, running up to the
            // next switch rather than to the next space.
            File.WriteAllText(xml, "<ezisupport><remote_calibration><calibration_info command_line=\"/M=10 /PR=PRN 1 /SN=AB12345\"/></remote_calibration></ezisupport>");
            ProgramStart.SetCommandLine("/XML=" + xml);
            CStartUpParameter param = new CStartUpParameter();

            Assert.Equal(xml, param[CStartUpParameter.SW.XML_PATH]);
            Assert.Equal("10", param[CStartUpParameter.SW.MODE]);
            Assert.Equal("AB12345", param[CStartUpParameter.SW.SERIALNO]);
            Assert.Equal("PRN 1", param[CStartUpParameter.SW.PRINTER]);
        }

        [Fact]
        public void DatesAreWrittenWithTheOffsetAfterATildeAndReadWithoutIt()
        {
            string xsd = Path.Combine(ProgramStart.BinFolder, "ControllerData", "CBDATA", "NkcRemoteCalibration.xsd");
            CEZiSRCxml written = CEZiSRCxml.GetObject(xsd);
            // Local and Unspecified times are written alike, as the wall-clock time followed by a
            // tilde and a four-digit signed offset.
            foreach (DateTimeKind kind in new[] { DateTimeKind.Local, DateTimeKind.Unspecified })
            {
                written.SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID.PrintDate, new DateTime(2025, 11, 10, 9, 8, 7, kind));
                Assert.Matches(@"^2025-11-10T09:08:07~[+-]\d{4}$", written.GetValuePrintInfoIDArea(CEZiSRCxml.PrintInfoID.PrintDate));
            }

            // Reading works both with the schema and with an empty schema path.
            foreach (CEZiSRCxml reader in new[] { CEZiSRCxml.GetObject(xsd), CEZiSRCxml.GetObject(string.Empty) })
            {
                reader.ReadXml(Path.Combine(ProgramStart.BinFolder, "RemoteFiles", "CalibrationHistoryAB12345.xml"));
                // The date is read back at its wall-clock time with the offset dropped, while the
                // Cyan cartridge reads as DateTime.MinValue.
                Assert.Equal(new DateTime(2025, 11, 10, 9, 0, 0), reader.GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID.PrintDate, 0));
                Assert.Equal(DateTime.MinValue, reader.GetValueCartridgeInfoArea(CEZiSRCxml.CartridgeInfoID.Cyan));
            }
        }

        [Fact]
        public void UploadsAreCheckedAgainstTheSchemaAndNeedAccountAndStore()
        {
            string folder = RemoteRun();
            CEZiSFileIO io = new CEZiSFileIO();
            // An index name of 257 characters fails the schema, so the call returns XmlIsInvalid
            // and writes no upload.
            Assert.Equal(CEZiSFileIO.Error.XmlIsInvalid, io.UploadApplicationInfoXml(1, new string('x', 257), "AB1234500001", 1, 1));
            Assert.Empty(Directory.GetFiles(Ezis(folder, "Upload"), "*.xml"));

            // Without ClientSetting.inf, the reloaded settings lack what uploads need, and the
            // call returns InsufficientInfo.
            File.Delete(Ezis(folder, "Setting", "ClientSetting.inf"));
            CSingleton.Inf.SetUpEZiSInfo();
            Assert.Equal(CEZiSFileIO.Error.InsufficientInfo, io.UploadApplicationInfoXml(1, "Glossy", "AB1234500001", 1, 1));
        }

        [Fact]
        public void HistoryTakesTheNewestFileOfItsSerial()
        {
            string folder = ProgramStart.Run("/M=0", "/LV=2", "/PR=PRN1", "/SN=AB12345");
            string[] names = { "CalibrationHistoryAB12345.xml", "CalibrationHistoryAB12345_2.xml", "CalibrationHistoryXY98765.xml" };
            // Write times go up one day per file, so the other serial's file is the newest and the
            // _2 file is the newest for AB12345.
            for (int i = 0; i < names.Length; i++)
            {
                File.WriteAllText(Ezis(folder, "Download", names[i]), "<ezisupport/>");
                File.SetLastWriteTimeUtc(Ezis(folder, "Download", names[i]), new DateTime(2025, 1, 1 + i));
            }
            using (frmM5586_History history = new frmM5586_History())
            {
                // The expected result is the _2 file: the newer XY98765 file is skipped because
                // its serial differs.
                string latest = (string)ProgramStart.Call(history, "GetLatestDataXmlPath", frmM5586_History.XmlID.History);
                Assert.Equal(names[1], Path.GetFileName(latest));
            }
        }
    }
}
