using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using HarmonyLib;
using Microsoft.Win32;
using PrinterCalibration;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// Starts the program's own shared state (CSingleton) as the program would for a given command
    /// line, in a fresh run folder. The only seam: CStartUpParameter reads its arguments from here
    /// instead of from the process command line; everything else runs the program's own code.
    /// </summary>
    internal static class ProgramStart
    {
        private static string[] s_Args = { "PrinterCalibration.exe" };
        private static bool s_Patched;

        /// <summary>Exit codes the program passed to Environment.Exit; the process goes on.</summary>
        public static readonly List<int> ExitCodes = new List<int>();

        /// <summary>Folder of the test assembly: the run folder's files lie beside it.</summary>
        public static readonly string BinFolder = Path.GetDirectoryName(typeof(ProgramStart).Assembly.Location);

        public static string[] CommandLineArgs()
        {
            return (string[])s_Args.Clone();
        }

        private static IEnumerable<CodeInstruction> UseTestCommandLine(IEnumerable<CodeInstruction> code)
        {
            return code.MethodReplacer(AccessTools.Method(typeof(Environment), nameof(Environment.GetCommandLineArgs)),
                AccessTools.Method(typeof(ProgramStart), nameof(CommandLineArgs)));
        }

        private static bool RecordExit(int exitCode)
        {
            ExitCodes.Add(exitCode);
            return false;
        }

        /// <summary>
        /// Sets the command line only; CStartUpParameter and CMain read it from then on, with the
        /// executable in exeFolder.
        /// </summary>
        public static void SetCommandLineIn(string exeFolder, params string[] args)
        {
            if (!s_Patched)
            {
                Harmony harmony = new Harmony("PrinterCalibration.Tests");
                HarmonyMethod useArgs = new HarmonyMethod(typeof(ProgramStart), nameof(UseTestCommandLine));
                harmony.Patch(AccessTools.Method(typeof(CStartUpParameter), "GetCommandLineArgs"), transpiler: useArgs);
                harmony.Patch(AccessTools.Method(typeof(CMain), "Main"), transpiler: useArgs);
                harmony.Patch(AccessTools.Method(typeof(Environment), nameof(Environment.Exit)),
                    prefix: new HarmonyMethod(typeof(ProgramStart), nameof(RecordExit)));
                s_Patched = true;
            }
            List<string> list = new List<string> { Path.Combine(exeFolder, "PrinterCalibration.exe") };
            list.AddRange(args);
            s_Args = list.ToArray();
        }

        public static void SetCommandLine(params string[] args)
        {
            SetCommandLineIn(BinFolder, args);
        }

        /// <summary>
        /// Makes a fresh run folder (with MSG\), makes it current as CMain does, and builds the
        /// program's shared objects for these switches. Returns the folder.
        /// </summary>
        public static string Run(params string[] args)
        {
            return RunIn(NewFolder(), args);
        }

        /// <summary>As Run, in a run folder kept from an earlier start.</summary>
        public static string RunIn(string folder, params string[] args)
        {
            CopyTree(Path.Combine(BinFolder, "MSG"), Path.Combine(folder, "MSG"));
            Directory.SetCurrentDirectory(folder);
            // As start.sh does: the remote utility's folders lie in the run folder.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Talnovex\Zenrotix-eNet"))
            {
                foreach (string[] value in new[] { new[] { "SettingDir", "Setting" }, new[] { "UploadDataDir", "Upload" }, new[] { "DownloadFilesDir", "Download" } })
                {
                    key.SetValue(value[0], Directory.CreateDirectory(Path.Combine(folder, "EZiS", value[1])).FullName);
                }
            }
            File.WriteAllText(Path.Combine(folder, "EZiS", "Setting", "ClientSetting.inf"), "[SETTING]\r\nAccountNo=ACC0001\r\nStoreID=ST01\r\n");
            SetCommandLine(args);
            RuntimeHelpers.RunClassConstructor(typeof(CSingleton).TypeHandle);
            typeof(CSingleton).TypeInitializer.Invoke(null, null);
            return folder;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pctest", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void CopyTree(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src))
            {
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(src))
            {
                CopyTree(dir, Path.Combine(dst, Path.GetFileName(dir)));
            }
        }

        /// <summary>Calls a non-public method of the program's object or type.</summary>
        public static object Call(object target, string method, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            MethodInfo info = AccessTools.Method(type, method);
            return info.Invoke(info.IsStatic ? null : target, args);
        }

        public static T Field<T>(object target, string field)
        {
            return (T)AccessTools.Field(target.GetType(), field).GetValue(target);
        }
    }

    /// <summary>The program's main window and its screens, as a user reaches them.</summary>
    internal static class Screens
    {
        /// <summary>Starts the program for these switches in folder and shows its main window.</summary>
        public static frmMdiBase Start(string folder, params string[] args)
        {
            ProgramStart.RunIn(folder, args);
            ProgramStart.ExitCodes.Clear();
            frmMdiBase mdi = new frmMdiBase();
            mdi.Show();
            Dialogs.Pump(300);
            return mdi;
        }

        /// <summary>The screen the main window shows.</summary>
        public static frmBase Child(frmMdiBase mdi)
        {
            return ProgramStart.Field<frmBase>(mdi, "m_frmChild");
        }

        /// <summary>Presses a button of a screen, as a click does.</summary>
        public static void Click(Control screen, string button)
        {
            ProgramStart.Field<Button>(screen, button).PerformClick();
            Dialogs.Pump(100);
        }
    }
}
