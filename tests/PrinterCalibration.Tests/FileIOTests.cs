/*
 * Tests the file read/write screen in both directions: with a ControllerRun, and started without
 * one. Backup copies the printer's CBDATA tree to a fresh folder, lets the test edit it, and packs
 * it into a .CBD with CUnlha32Utility for the read path to use. Tree turns a folder into sorted
 * strings, each a relative path plus content, so two data sets compare with one equality check;
 * Rows does the same for the Operation list. A test types a path into a box, clicks the button
 * beside it, and judges the result by the dialog numbers shown, the files on disk, the paths
 * stored in CSingleton.Module and the controller log.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    /// <summary>File read/write screen (frmM5585_FileIO): backups to .CBD archives and restores.</summary>
    [Collection("Program")]
    public class FileIOTests
    {
        private static frmBase Open(frmMdiBase mdi, string menuButton)
        {
            // The current child must be the menu screen; the screen the button opens is returned.
            Click(Child(mdi), menuButton);
            return Child(mdi);
        }

        /// <summary>Types the path into the screen's box and presses the button beside it.</summary>
        private static void Press(frmBase screen, string box, string path, string button)
        {
            ProgramStart.Field<TextBox>(screen, box).Text = path;
            Click(screen, button);
        }

        /// <summary>Every file under root with its content, by relative path.</summary>
        private static string[] Tree(string root)
        {
            // Substring keeps the path below root, so C:\x\CBDATA\Correct\CLB.dat becomes
            // \Correct\CLB.dat followed by a newline and its content. Sorting removes any
            // dependence on the order GetFiles lists files in.
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(root.Length) + "\n" + File.ReadAllText(f)).OrderBy(s => s).ToArray();
        }

        private static string[] Rows(frmBase operation)
        {
            // Each row becomes its cells joined by |, so two screens' lists compare as string
            // arrays.
            return ProgramStart.Field<ListView>(operation, "lstvData").Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        /// <summary>The printer's data set, changed by edit, packed into a .CBD through the archiver.</summary>
        private static string Backup(ControllerRun controller, System.Action<string> edit)
        {
            string root = Path.Combine(ProgramStart.NewFolder(), "CBDATA");
            ProgramStart.CopyTree(Path.Combine(controller.PrinterFolder, "CBDATA"), root);
            edit(root);
            string cbd = Path.Combine(ProgramStart.NewFolder(), "backup.CBD");
            // The archiver must report OK, so a broken archive fails the test here rather than in
            // the read being tested.
            Assert.Equal(CUnlha32Utility.Error.OK, CUnlha32Utility.Compress(root, cbd));
            return cbd;
        }

        private static string Clb(string root)
        {
            // The serial AB12345 is fixed here, so these paths match only the runs that use that
            // serial.
            return Path.Combine(root, "Correct", "CLBAB12345.dat");
        }

        [Fact]
        public void WriteWithControllerReceivesTheCurrentDataAndPacksItIntoTheDefaultFile()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("2").Concat(new[] { "/PRS=P7" }).ToArray());
                frmBase screen = Open(mdi, "btnFileIO");
                string printerData = Path.Combine(controller.PrinterFolder, "CBDATA");
                // The printer's file is changed after the program has started, so the archive
                // matches only if the write takes the current data from the controller.
                File.AppendAllText(Path.Combine(printerData, "OverlayDisplay.dat"), "\r\n");

                TextBox box = ProgramStart.Field<TextBox>(screen, "txtWritingPath");
                box.Text = folder + "/out/";
                // The Leave handler turns a folder path ending in / into a full default file name,
                // P7_AB12345.CBD.
                ProgramStart.Call(screen, "txtWritingPath_Leave", box, System.EventArgs.Empty);
                Assert.EndsWith("P7_AB12345.CBD", box.Text);
                Press(screen, "txtWritingPath", box.Text, "btnDataWriting");

                Assert.True(dialogs.Showed("Writing complete"), string.Join("\n", dialogs.Shown));
                string unpacked = ProgramStart.NewFolder();
                Assert.Equal(CUnlha32Utility.Error.OK, CUnlha32Utility.Decompress(box.Text, unpacked));
                // The unpacked archive has the same files and contents as the printer's tree,
                // including the appended line.
                Assert.Equal(Tree(printerData), Tree(unpacked));
                Assert.Equal(box.Text, CSingleton.Module.WritingPath);
                // The Temporary work folder does not remain after the write.
                Assert.False(Directory.Exists(Path.Combine(folder, "CommonData", "Temporary")));
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void ReadWithControllerAsksBeforeOverwritingThenSendsTheDataAndReceivesIt()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes, DialogResult.Yes, DialogResult.Yes, DialogResult.Yes, DialogResult.Yes))
            {
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("2"));
                // The backup's OverlayDisplay.dat ends with an extra CRLF, which marks its data on
                // the printer after the read.
                string cbd = Backup(controller, root => File.AppendAllText(Path.Combine(root, "OverlayDisplay.dat"), "\r\n"));

                Press(Open(mdi, "btnFileIO"), "txtReadingPath", cbd, "btnDataReading");

                // No.2440 asks before overwriting, and the queued Yes answers lets the read go on.
                Assert.True(dialogs.Showed("No.2440"));
                Assert.True(dialogs.Showed("Reading complete"), string.Join("\n", dialogs.Shown));
                Assert.True(controller.Logged("Res_SendAllFile  0"));
                string overlay = File.ReadAllText(Path.Combine(controller.PrinterFolder, "CBDATA", "OverlayDisplay.dat"));
                Assert.EndsWith("\r\n", overlay);
                // The printer's file and the program's CommonData copy are equal after the read.
                Assert.Equal(overlay, File.ReadAllText(Path.Combine(folder, "CommonData", "CBDATA", "OverlayDisplay.dat")));
                Assert.Equal(cbd, CSingleton.Module.ReadingPath);

                // A data folder read through its CLB file named with an upper-case extension (the
                // lower-case name stays for the checks, as Windows names ignore case).
                string data = Path.Combine(ProgramStart.NewFolder(), "CBDATA");
                ProgramStart.CopyTree(Path.Combine(controller.PrinterFolder, "CBDATA"), data);
                File.Copy(Clb(data), Path.ChangeExtension(Clb(data), ".DAT"));
                // Clearing Shown keeps Showed from matching messages left by the first read.
                dialogs.Shown.Clear();
                Press(Child(mdi), "txtReadingPath", Path.ChangeExtension(Clb(data), ".DAT"), "btnDataReading");
                Assert.True(dialogs.Showed("Reading complete"), string.Join("\n", dialogs.Shown));
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void BackupWrittenWithControllerReadsBackStandAloneToTheSameData()
        {
            string cbd = Path.Combine(ProgramStart.NewFolder(), "backup.CBD");
            // These are declared outside the first run so that its snapshot can be compared with
            // the second run.
            string[] data, rows;
            string printer;
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                printer = controller.Printer;
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("2"));
                Press(Open(mdi, "btnFileIO"), "txtWritingPath", cbd, "btnDataWriting");
                // A snapshot of the program's data after the write, to compare with what the read
                // restores.
                data = Tree(Path.Combine(folder, "CommonData", "CBDATA"));
                ProgramStart.Field<Button>(Child(mdi), "btnReturn").PerformClick();
                rows = Rows(Open(mdi, "btnOperation"));
                mdi.ExitProcess(0);
            }

            using (Dialogs dialogs = new Dialogs(DialogResult.Yes))
            {
                string folder = ProgramStart.NewFolder();
                // This start has no ControllerRun, so the read below takes its data only from the
                // archive.
                frmMdiBase mdi = Start(folder, "/M=0");
                frmBase screen = Open(mdi, "btnFileIO");
                // Writing stays disabled until data has been read.
                Assert.False(ProgramStart.Field<GroupBox>(screen, "grpDataWriting").Enabled);
                Press(screen, "txtReadingPath", cbd, "btnDataReading");

                // With no controller to overwrite, No.2440 is not asked.
                Assert.False(dialogs.Showed("No.2440"));
                Assert.True(ProgramStart.Field<GroupBox>(screen, "grpDataWriting").Enabled);
                Assert.Equal(data, Tree(Path.Combine(folder, "CommonData", "CBDATA")));
                ProgramStart.Field<Button>(screen, "btnReturn").PerformClick();
                // The title shows the printer and serial from the restored data.
                Assert.Contains(printer + " S/N:AB12345", mdi.Text);
                Assert.Equal(rows, Rows(Open(mdi, "btnOperation")));
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void ReadRejectsMissingFilesAndBackupsOfTheWrongPrinterWithTheirNumbers()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs())
            {
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("2"));
                frmBase screen = Open(mdi, "btnFileIO");
                string work = Path.Combine(folder, "CommonData", "CBDATA");
                // A snapshot of the work data, to show below that no failed read changed it.
                string[] before = Tree(work);

                // A path to a file that does not exist gives No.2439.
                Press(screen, "txtReadingPath", Path.Combine(folder, "none.CBD"), "btnDataReading");
                Assert.True(dialogs.Showed("No.2439"));

                System.Action<string>[] edits =
                {
                    root => File.Copy(Clb(root), Path.Combine(root, "Correct", "CLBXY99999.dat")),
                    root => File.Delete(Clb(root)),
                    root => File.WriteAllText(Clb(root), File.ReadAllText(Clb(root)).Replace("SN=AB12345", "SN=")),
                    root => File.Delete(Path.Combine(root, "Verify", "i1Pro3", "Resources", "Colorimetry.dat")),
                    root => File.Move(Clb(root), Path.Combine(root, "Correct", "CLBXY99999.dat")),
                    root => File.WriteAllText(Clb(root), File.ReadAllText(Clb(root)).Replace("SN=AB12345", "SN=AB1")),
                };
                // numbers[i] is the message expected for edits[i]: an extra CLB of another serial
                // gives 0001; a missing CLB, an empty SN or a missing Colorimetry.dat gives 0002;
                // a CLB for another serial only, or a shortened SN, gives 0003.
                string[] numbers = { "No.2505-0001", "No.2505-0002", "No.2505-0002", "No.2505-0002", "No.2505-0003", "No.2505-0003" };
                for (int i = 0; i < edits.Length; i++)
                {
                    dialogs.Shown.Clear();
                    Press(screen, "txtReadingPath", Backup(controller, edits[i]), "btnDataReading");
                    // The failing index is put in the assertion message so a failure points to its
                    // edit.
                    Assert.True(dialogs.Showed(numbers[i]), i + ": " + string.Join("\n", dialogs.Shown));
                }

                // None of the rejected reads changed the work data, left a Temporary folder
                // behind, or sent files to the controller.
                Assert.Equal(before, Tree(work));
                Assert.False(Directory.Exists(Path.Combine(folder, "CommonData", "Temporary")));
                Assert.False(controller.Logged("SendAllFile"));
                mdi.ExitProcess(0);
            }
        }

        [Fact]
        public void WriteKeepsAnExistingFileWhenToldAndFailsWithErr2506OnAnUnwritableDestination()
        {
            using (ControllerRun controller = new ControllerRun())
            using (Dialogs dialogs = new Dialogs(DialogResult.Yes, DialogResult.No, DialogResult.Yes, DialogResult.Yes))
            {
                string folder = ProgramStart.NewFolder();
                frmMdiBase mdi = Start(folder, controller.Switches("2"));
                frmBase screen = Open(mdi, "btnFileIO");
                string existing = Path.Combine(folder, "old.CBD");
                File.WriteAllText(existing, "old");

                // The first Yes goes to a different prompt, and the No then answers No.2441, which
                // keeps the existing file.
                Press(screen, "txtWritingPath", existing, "btnDataWriting");
                Assert.True(dialogs.Showed("No.2441"));
                Assert.Equal("old", File.ReadAllText(existing));

                // A path that uses an existing file as a folder fails with No.2506-0001.
                Press(screen, "txtWritingPath", Path.Combine(existing, "new.CBD"), "btnDataWriting");
                Assert.True(dialogs.Showed("No.2506-0001"), string.Join("\n", dialogs.Shown));
                // A relative path fails with No.2506-0000.
                Press(screen, "txtWritingPath", "relative.CBD", "btnDataWriting");
                Assert.True(dialogs.Showed("No.2506-0000"), string.Join("\n", dialogs.Shown));
                Assert.False(dialogs.Showed("Writing complete"));
                mdi.ExitProcess(0);
            }
        }
    }
}
