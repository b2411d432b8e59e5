/*
 * Checks the program started with /M=0, without a controller: menu navigation, the language choice
 * kept across exit, and the exit on a missing installed file. It also checks message box layout,
 * the log setting file and the INI rules CIni keeps. Exit calls are recorded in
 * ProgramStart.ExitCodes instead of ending the test process, which lets tests assert exit codes.
 * Start clears that list, so each test sees only its own exits.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PrinterCalibration;
using Xunit;
using static PrinterCalibration.Tests.Screens;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// Shares the Program collection with the Operation tests, so none of them run in parallel over
    /// the process-wide state.
    /// </summary>
    [Collection("Program")]
    public class StandAloneTests
    {
        [Fact]
        public void MenuOpensEveryScreenAndReturnComesBack()
        {
            frmMdiBase mdi = Start(ProgramStart.NewFolder(), "/M=0");
            using (Dialogs dialogs = new Dialogs())
            {
                Assert.IsType<frmM5582_Menu>(Child(mdi));
                Assert.StartsWith("Color Correction Menu [ M5582 ]", mdi.Text);

                // Each pair is a menu button and the WindowNo of the screen it must open.
                string[][] screens =
                {
                    new[] { "btnOperation", "M5583" },
                    new[] { "btnFileIO", "M5585" },
                    new[] { "btnHistory", "M5586" },
                    new[] { "btnSelectLang", "M5581" },
                };
                foreach (string[] screen in screens)
                {
                    Click(Child(mdi), screen[0]);
                    Assert.Equal(screen[1], Child(mdi).WindowNo);
                    Click(Child(mdi), "btnReturn");
                    Assert.IsType<frmM5582_Menu>(Child(mdi));
                }
                // No navigation step called Exit.
                Assert.Empty(ProgramStart.ExitCodes);
            }
            mdi.ExitProcess(0);
        }

        [Fact]
        public void LanguageChosenIsUsedNextAndKeptAfterExit()
        {
            frmMdiBase mdi = Start(ProgramStart.NewFolder(), "/M=0");
            Click(Child(mdi), "btnSelectLang");
            ComboBox languages = ProgramStart.Field<ComboBox>(Child(mdi), "cmbLanguages");
            languages.SelectedIndex = languages.Items.IndexOf("JAPANESE");
            Click(Child(mdi), "btnReturn");
            // The Japanese menu text shows the chosen language is used as soon as the menu
            // returns.
            Assert.Equal("色味補正", ProgramStart.Field<Button>(Child(mdi), "btnOperation").Text);

            Click(Child(mdi), "btnExit");
            // btnExit records exit code 0 instead of ending the process.
            Assert.Equal(new[] { 0 }, ProgramStart.ExitCodes.ToArray());

            // Reads the state the program saved at exit in the current run folder.
            CModuleStateInfo state = new CModuleStateInfo(0, string.Empty);
            state.ReadStateInfo();
            Assert.Equal("MSG_JAPANESE.ini", state.LanguageFile);
            Assert.Contains("[STATE]", File.ReadAllText(@"CommonData/PrinterCalibration.ini", Encoding.Unicode));
        }

        [Fact]
        public void MissingInstalledFileShowsReinstallAndExitsWithMinusTwo()
        {
            string folder = ProgramStart.NewFolder();
            ProgramStart.CopyTree(Path.Combine(ProgramStart.BinFolder, "MSG"), Path.Combine(folder, "MSG"));
            // The executable folder is the new one, which holds only MSG, so Main finds its
            // installed files missing.
            ProgramStart.SetCommandLineIn(folder, "/M=0");
            ProgramStart.ExitCodes.Clear();
            using (Dialogs dialogs = new Dialogs())
            {
                ProgramStart.Call(typeof(CMain), "Main");
                Assert.True(dialogs.Showed("No.7402"));
            }
            Assert.Equal(-2, ProgramStart.ExitCodes[0]);
        }

        [Fact]
        public void MessageBoxButtonsSitBelowItsIcon()
        {
            frmMdiBase mdi = Start(ProgramStart.NewFolder(), "/M=0");
            int buttonTop;
            using (Dialogs dialogs = new Dialogs())
            {
                CMsgDialog.ShowMessageDialog(mdi, "Done.", CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                // Read before the using block ends, while the captured dialog is still available.
                buttonTop = ProgramStart.Field<Button>(dialogs.Boxes[0], "btnLeft").Top;
            }
            mdi.ExitProcess(0);

            // The icon is drawn at (10,10).
            Assert.True(buttonTop >= 10 + System.Drawing.SystemIcons.Asterisk.Height, "button top " + buttonTop);
        }

        [Fact]
        public void LogSettingIsWrittenAndEnabledLevelsAreAppended()
        {
            // With /PRS=P1, the log setting file and the log file both carry the P1_ prefix.
            string folder = ProgramStart.Run("/M=0", "/LV=1", "/PR=PRN1", "/PRS=P1", "/SN=AB12345");
            CIni ini = new CIni();
            ini.SetIniFilePath(Path.Combine(folder, "CommonData/Log/P1_PrinterCalibrationLog.ini"));
            Assert.Equal("3000", ini.GetIniString("log", "maxline"));
            string logFile = ini.GetIniString("log", "filename");
            Assert.EndsWith(@"CommonData\Log\P1_PrinterCalibration.log", logFile);

            // Logged before levelinfo is set to 1, so this line must not reach the file. The "]
            // info line" check matches its text after the bracketed prefix, not the later line.
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, "info line");
            ini.SetIniString("log", "levelinfo", "1");
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, "enabled info line");
            CSingleton.Log.FileOut();

            // The INI holds a backslash path, which is converted before opening.
            string log = File.ReadAllText(logFile.Replace('\\', '/'));
            Assert.Contains("enabled info line", log);
            Assert.DoesNotContain("] info line", log);
        }

        [Fact]
        public void IniKeepsWindowsRules()
        {
            string path = Path.Combine(ProgramStart.NewFolder(), "rules.ini");
            CIni ini = new CIni();
            ini.SetIniFilePath(path);

            Assert.Equal("dflt", ini.GetIniString("SETTING", "Missing", "dflt"));
            Assert.True(ini.SetIniString("Setting", "Key", "\"日本語 value\""));
            // Section and key names ignore case, so this write replaces the value stored just
            // before.
            Assert.True(ini.SetIniString("SETTING", "key", "2"));
            Assert.Equal("2", ini.GetIniString("setting", "KEY"));
            Assert.True(ini.SetIniString("SETTING", "Quoted", "\"a b\""));
            // The surrounding quotes are stripped on read.
            Assert.Equal("a b", ini.GetIniString("SETTING", "Quoted"));

            byte[] bytes = File.ReadAllBytes(path);
            // The file starts with the UTF-16 little-endian byte order mark.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { bytes[0], bytes[1] });
            // Three spellings of the section still produce a single header.
            Assert.Single(Regex.Matches(Encoding.Unicode.GetString(bytes), @"\[setting\]", RegexOptions.IgnoreCase));
        }
    }
}
