// Controller.cs - a plain stand-in for the printer-side controller, the host program that starts the
// calibration module (PrinterCalibration.exe) and serves its requests over IPC. Not the original
// controller: written from the module's own calls (CCBMIpc, CCommunication, CInformation,
// frmMdiBase, CPathManager). It does the real work on real files: it writes the calib-info INI,
// starts the module, packs and unpacks the printer's calibration data set with jlha and lhasa (the
// LHA archivers the module's unlha32 stand-in runs too), copies single files in and out, answers print,
// create, reflect and revert requests and keeps the record of applied charts in the data set.
//
// Folders, all beside Controller.exe (run/):
//   ControllerData/CBDATA         the shipped data set (stubs/controller/CBDATA, copied by the build)
//   Printer/<SN>/CBDATA           the printer's data set, made from the shipped one on first use
//   Printer/<SN>/CalibSt<SN>.dat  the CalibSt template ([PATH] Dat): the module copies it into its
//                                 work folder at its first boot and sends it back
//   Printer/<SN>/CLB<SN>.dat      the CLB template ([PATH] CLBDat, used at factory level)
//   Printer/<SN>/CalibInfo.ini    the calib-info INI passed with /IF=
//   Printer/<SN>/Controller.ini   the controller's own state (chart counter, applied charts)
//   Printer/<SN>/Log              the module's log folder
// Every request and reply is printed on stdout. Run `mono Controller.exe /?` for the options.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ZENROTIX.IPC;

namespace Controller
{
    internal static class Program
    {
        private const string Usage =
@"Controller.exe: stand-in for the printer-side controller. Writes the calib-info INI, starts
PrinterCalibration.exe (beside it) and serves its IPC requests until it exits, then exits with
its exit code. Options, /KEY=value:
  /M=0           boot mode passed to the module (0, 1, 2, 10, 100)
  /LV=0          access level: 0 operator, 1 owner, 2 serviceman, 3 factory, 4 developer,
                 5-9 translator (a data set made at 3, 4, 8 or 9 has no CLB yet)
  /PR=PRN1       printer name            /PRS=name   short printer name (optional)
  /SN=AB12345    printer serial: names the data set run/Printer/<SN>/ and the IPC names
  /REMOTE=0      remote calibration: 0 off, 1 on, 2 on-site       /VERIFY=1  verification 0/1
  /LANG=ENGLISH  language (message file MSG_<LANG>.ini)
  /DATE=0        date format: 0 yyyy/MM/dd, 1 MM/dd/yyyy, 2 dd/MM/yyyy
  /LEFT= /TOP=   window position (default: the last one the module reported, else centred)
  /PRINT=ok      print replies, used in turn and the last one repeated, e.g. busy,busy,ok:
                 ok, busy, printing, heat, 1003 (paper width), 1004 (sheet paper),
                 1005 (surface), 24 (drying temperature), fail (other code),
                 endfail (accepted, then fails at print end)
  /PRINTTIME=2   seconds from the print reply to the print-end reply
  /FAIL=list     requests answered with a failure, comma-separated: create, reflect, revert,
                 sendall, receiveall, sendfile, receivefile
  /FUNCBTN=0|1   sets FunctionBtn in the data set's CBMSetting.ini
  /CSTVER=x.yy   version written into the CalibSt template (a new one makes the module merge)
  /RESET         start again from the shipped data set (drops the printer folder and state)
  /SERVE         serve only, until its input ends: the module is started by someone else
                 (the tests) with /IF= the calib-info INI this prints
While it runs, a line on its input: ""offline"" sends OffLine (0xD000) to the module;
/PRINT=, /PRINTTIME= or /FAIL= change those options.
";
        private const string ShippedSerial = "AB12345";

        private static readonly Dictionary<string, string> Opt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "M", "0" }, { "LV", "0" }, { "PR", "PRN1" }, { "PRS", "" }, { "SN", ShippedSerial },
            { "REMOTE", "0" }, { "VERIFY", "1" }, { "LANG", "ENGLISH" }, { "DATE", "0" },
            { "LEFT", "" }, { "TOP", "" }, { "PRINT", "ok" }, { "PRINTTIME", "2" }, { "FAIL", "" },
            { "FUNCBTN", "" }, { "CSTVER", "" }, { "RESET", "" }, { "SERVE", "" },
        };

        private static readonly Dictionary<uint, string> Names = new Dictionary<uint, string>
        {
            { 0x1001, "PrintChart" }, { 0x1002, "Res_PrintChart" }, { 0x1004, "Res_PrintEnd" },
            { 0x2001, "CreateCorrectValue" }, { 0x2002, "Res_Create" },
            { 0x2003, "ReflectCorrectValue" }, { 0x2004, "Res_Reflect" },
            { 0x2005, "CheckRevertable" }, { 0x2006, "Res_CheckRevertable" },
            { 0x2007, "RevertCorrectValue" }, { 0x2008, "Res_RevertCorrectValue" },
            { 0x3001, "SendAllFile" }, { 0x3002, "Res_SendAllFile" },
            { 0x3003, "ReceiveAllFile" }, { 0x3004, "Res_ReceiveAllFile" },
            { 0x3005, "SendFile" }, { 0x3006, "Res_SendFile" },
            { 0x3007, "ReceiveFile" }, { 0x3008, "Res_ReceiveFile" },
            { 0xC000, "BootCompleted" }, { 0xC001, "SendPosition" }, { 0xD000, "OffLine" },
        };

        private static readonly uint[] Requests = { 0x1001, 0x2001, 0x2003, 0x2005, 0x2007, 0x3001, 0x3003, 0x3005, 0x3007, 0xC000, 0xC001 };

        private static readonly Encoding Sjis = Encoding.GetEncoding("Shift_JIS");
        private static readonly CNkcIpcServer Server = new CNkcIpcServer();
        private static readonly CNkcIpcClient Client = new CNkcIpcClient();
        private static readonly BlockingCollection<TIpcData> Queue = new BlockingCollection<TIpcData>();
        private static readonly object LogLock = new object();

        private static string baseDir, printerDir, dataDir, serial, serverName, targetName;
        private static Ini state;
        private static int printCount;

        private static string ClbPath { get { return Path.Combine(dataDir, "Correct", "CLB" + serial + ".dat"); } }

        private static int Main(string[] args)
        {
            foreach (string a in args)
            {
                if (a == "/?" || a == "-h" || a == "--help") { Console.Write(Usage); return 0; }
                if (!SetOption(a)) { Console.Error.WriteLine("unknown option: " + a); Console.Error.Write(Usage); return 2; }
            }
            serial = O("SN");
            baseDir = AppDomain.CurrentDomain.BaseDirectory;
            printerDir = Path.Combine(baseDir, "Printer", serial);
            dataDir = Path.Combine(printerDir, "CBDATA");
            string module = Path.Combine(baseDir, "PrinterCalibration.exe");
            if (!File.Exists(module)) { Console.Error.WriteLine("not found: " + module); return 2; }

            PrepareDataSet(O("RESET") != "");
            state = new Ini(Path.Combine(printerDir, "Controller.ini"));
            string infoIni = WriteCalibInfo();

            serverName = O("PR") + "_" + serial + "_MntUtility";
            targetName = O("PR") + "_" + serial + "_PrinterCalibration";
            Server.SetIpcName(serverName);
            Server.SetCallbackTblSize((uint)Requests.Length);
            foreach (uint id in Requests)
            {
                Server.SetCallbackFunc(id, o => { Queue.Add((TIpcData)o); return 1; });
            }
            Server.BeginMessageReceive(0);
            Thread worker = new Thread(Worker) { IsBackground = true };
            worker.Start();
            Thread console = new Thread(ReadConsole) { IsBackground = true };
            console.Start();
            Log("IPC server " + serverName + ", module " + targetName + ", data set " + dataDir);
            if (O("SERVE") != "")
            {
                Log("serving, /IF=" + infoIni);
                console.Join();
                Server.EndMessageReceive();
                return 0;
            }

            string moduleArgs = Arg("/M=" + O("M")) + " " + Arg("/LV=" + O("LV")) + " " + Arg("/PR=" + O("PR"))
                + (O("PRS") != "" ? " " + Arg("/PRS=" + O("PRS")) : "") + " " + Arg("/SN=" + serial) + " " + Arg("/IF=" + infoIni);
            bool windows = Path.DirectorySeparatorChar == '\\';
            ProcessStartInfo psi = new ProcessStartInfo(windows ? module : "mono", windows ? moduleArgs : Arg(module) + " " + moduleArgs)
            {
                UseShellExecute = false,
                WorkingDirectory = baseDir,
            };
            Log("start: " + psi.FileName + " " + psi.Arguments);
            int exitCode;
            using (Process proc = Process.Start(psi))
            {
                proc.WaitForExit();
                exitCode = proc.ExitCode;
            }
            Thread.Sleep(300);  // the last messages (SendPosition) may still be on their way
            Server.EndMessageReceive();
            Queue.CompleteAdding();
            worker.Join(5000);
            Log("module exited, code " + exitCode);
            return exitCode;
        }

        #region Options, data set and INI

        private static string O(string key)
        {
            lock (Opt) { return Opt[key]; }
        }

        private static bool SetOption(string a)
        {
            if (!a.StartsWith("/") && !a.StartsWith("-")) return false;
            string s = a.TrimStart('/', '-');
            int eq = s.IndexOf('=');
            string key = eq < 0 ? s : s.Substring(0, eq);
            lock (Opt)
            {
                if (!Opt.ContainsKey(key)) return false;
                Opt[key] = eq < 0 ? "1" : s.Substring(eq + 1);
                if (key.Equals("PRINT", StringComparison.OrdinalIgnoreCase)) printCount = 0;
            }
            return true;
        }

        private static bool Failing(string what)
        {
            return O("FAIL").Split(',').Any(x => x.Trim().Equals(what, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Makes the data set from the shipped copy when it is missing (or on /RESET), renaming the
        /// shipped serial to this one, and rewrites the two templates the INI names.
        /// </summary>
        private static void PrepareDataSet(bool reset)
        {
            string shipped = Path.Combine(baseDir, "ControllerData", "CBDATA");
            if (!Directory.Exists(shipped)) throw new DirectoryNotFoundException("shipped data set not found: " + shipped);
            if (reset && Directory.Exists(printerDir))
            {
                Directory.Delete(printerDir, true);
            }
            if (!Directory.Exists(dataDir))
            {
                CopyTree(shipped, dataDir, true);
                // The module copies CalibSt from the template at its first boot and sends it back.
                File.Delete(Path.Combine(dataDir, "Correct", "CalibSt" + serial + ".dat"));
                if (new[] { "3", "4", "8", "9" }.Contains(O("LV")))
                {
                    // A printer still at the factory has no CLB yet: the module makes it from the template.
                    File.Delete(ClbPath);
                }
                else
                {
                    Ini clb = new Ini(ClbPath);
                    clb.Set("IDENTIFIER", "PRT", O("PR"));
                    clb.Set("IDENTIFIER", "SN", serial);
                    clb.Save();
                }
                Log("data set made from " + shipped);
            }
            if (O("FUNCBTN") != "")
            {
                Ini setting = new Ini(Path.Combine(dataDir, "CBMSetting.ini"));
                setting.Set("SETTING", "FunctionBtn", O("FUNCBTN"));
                setting.Save();
            }
            string calibSt = File.ReadAllText(Path.Combine(shipped, "Correct", "CalibSt" + ShippedSerial + ".dat"));
            if (O("CSTVER") != "")
            {
                calibSt = O("CSTVER") + calibSt.Substring(calibSt.IndexOf(','));
            }
            File.WriteAllText(Path.Combine(printerDir, "CalibSt" + serial + ".dat"), calibSt);
            Ini clbTemplate = new Ini(Path.Combine(shipped, "Correct", "CLB" + ShippedSerial + ".dat"));
            clbTemplate.Set("IDENTIFIER", "PRT", O("PR"));
            clbTemplate.Set("IDENTIFIER", "SN", serial);
            clbTemplate.Save(Path.Combine(printerDir, "CLB" + serial + ".dat"));
        }

        /// <summary>Copies a folder tree over another; rename puts this serial in place of the shipped one.</summary>
        private static void CopyTree(string src, string dst, bool rename)
        {
            Directory.CreateDirectory(dst);
            foreach (string path in Directory.GetFileSystemEntries(src))
            {
                string name = Path.GetFileName(path);
                string target = Path.Combine(dst, rename ? name.Replace(ShippedSerial, serial) : name);
                if (Directory.Exists(path)) CopyTree(path, target, rename);
                else File.Copy(path, target, true);
            }
        }

        /// <summary>Writes the calib-info INI (read by CInformation) and returns its path.</summary>
        private static string WriteCalibInfo()
        {
            string log = Path.Combine(printerDir, "Log");
            string left = O("LEFT") != "" ? O("LEFT") : state.Get("POSITION", "Left");
            string top = O("TOP") != "" ? O("TOP") : state.Get("POSITION", "Top");
            StringBuilder ini = new StringBuilder();
            ini.Append("[PATH]\n");
            ini.Append("Dat=" + Path.Combine(printerDir, "CalibSt" + serial + ".dat") + "\n");
            ini.Append("CLBDat=" + Path.Combine(printerDir, "CLB" + serial + ".dat") + "\n");
            ini.Append("LogFolderPath=" + log + "\n");
            ini.Append("TodaysLogFolderPath=" + Path.Combine(log, DateTime.Now.ToString("yyyyMMdd")) + "\n");
            ini.Append("[SETTING]\n");
            ini.Append("Language=" + O("LANG") + "\nDate=" + O("DATE") + "\nRemote=" + O("REMOTE") + "\nVerify=" + O("VERIFY") + "\n");
            if (left != "" && top != "")
            {
                ini.Append("[Position]\nLeft=" + left + "\nTop=" + top + "\n");
            }
            string path = Path.Combine(printerDir, "CalibInfo.ini");
            File.WriteAllText(path, ini.ToString(), new UTF8Encoding(false));
            return path;
        }

        private static string Arg(string s)
        {
            return s.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? s : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        #endregion

        #region IPC

        private static void Log(string msg)
        {
            lock (LogLock)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg);
            }
        }

        private static string Name(uint id)
        {
            string name;
            return Names.TryGetValue(id, out name) ? name : "?";
        }

        /// <summary>Sends one message: the text in Shift_JIS followed by one NUL byte.</summary>
        private static bool Send(uint id, string text)
        {
            byte[] body = Sjis.GetBytes(text);
            byte[] data = new byte[body.Length + 1];
            Buffer.BlockCopy(body, 0, data, 0, body.Length);
            eNkcIpcResult r;
            lock (Client)
            {
                r = Client.BeginMessageSend(targetName, false, 1);
                if (r == eNkcIpcResult.NKC_IPC_RESULT_OK)
                {
                    r = Client.SendMessageController(id, (ushort)data.Length, data, serverName);
                    Client.EndMessageSend();
                }
            }
            Log("-> 0x" + id.ToString("X4") + " " + Name(id) + "  " + text.Replace("\t", " | ")
                + (r == eNkcIpcResult.NKC_IPC_RESULT_OK ? "" : "  [" + r + "]"));
            return r == eNkcIpcResult.NKC_IPC_RESULT_OK;
        }

        private static void Worker()
        {
            foreach (TIpcData m in Queue.GetConsumingEnumerable())
            {
                string text = Sjis.GetString(m.data ?? new byte[0], 0, Math.Min(m.dataLen, m.data == null ? 0 : m.data.Length)).TrimEnd('\0');
                Log("<- 0x" + m.messageID.ToString("X4") + " " + Name(m.messageID) + "  " + text.Replace("\t", " | "));
                try
                {
                    Handle(m.messageID, Fields(text));
                }
                catch (Exception e)
                {
                    Log("   error: " + e.Message);
                    // A failed print is answered with an error code the module does not retry.
                    if (m.messageID < 0xC000) Send(m.messageID + 1, m.messageID == 0x1001 ? "3" : "1");
                }
            }
        }

        /// <summary>Request text: tab-separated "/KEY=value" fields.</summary>
        private static Dictionary<string, string> Fields(string text)
        {
            Dictionary<string, string> f = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string field in text.Split('\t'))
            {
                int eq = field.IndexOf('=');
                if (eq > 0) f[field.Substring(0, eq).TrimStart('/')] = field.Substring(eq + 1);
            }
            return f;
        }

        private static void Handle(uint id, Dictionary<string, string> f)
        {
            switch (id)
            {
                case 0x1001: PrintChart(f); break;
                case 0x2001: Send(0x2002, Failing("create") ? "1" : Create(f)); break;
                case 0x2003: Send(0x2004, Failing("reflect") ? "1" : Reflect(f)); break;
                case 0x2005: Send(0x2006, CheckRevertable(f)); break;
                case 0x2007: Send(0x2008, Failing("revert") ? "1" : Revert(f)); break;
                case 0x3001: Send(0x3002, !Failing("sendall") && Unpack(Local(f["F"])) ? "0" : "1"); break;
                case 0x3003: Send(0x3004, !Failing("receiveall") && Pack(Local(f["F"])) ? "0" : "1"); break;
                case 0x3005: Send(0x3006, !Failing("sendfile") && CopyFile(Local(f["SRC"]), InData(f["DST"])) ? "0" : "1"); break;
                case 0x3007: Send(0x3008, !Failing("receivefile") && CopyFile(InData(f["SRC"]), Local(f["DST"])) ? "0" : "1"); break;
                case 0xC000: Log("   the module has started"); break;
                case 0xC001:
                    state.Set("POSITION", "Left", f["LEFT"]);
                    state.Set("POSITION", "Top", f["TOP"]);
                    state.Save();
                    break;
            }
        }

        private static void ReadConsole()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Equals("offline", StringComparison.OrdinalIgnoreCase)) Send(0xD000, "");
                else if (line.StartsWith("/") && SetOption(line)) Log("option " + line);
                else if (line != "") Log("commands: offline | /PRINT=... | /PRINTTIME=... | /FAIL=...");
            }
        }

        #endregion

        #region Files and archives

        /// <summary>A path of the module's, Windows-style, as a local path.</summary>
        private static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>A path relative to the data set (what follows the module's work folder).</summary>
        private static string InData(string relative)
        {
            string root = Path.GetFullPath(dataDir) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, Local(relative).TrimStart('\\', '/')));
            if (!full.StartsWith(root)) throw new ArgumentException("outside the data set: " + relative);
            return full;
        }

        private static bool CopyFile(string src, string dst)
        {
            if (!File.Exists(src)) { Log("   not found: " + src); return false; }
            Directory.CreateDirectory(Path.GetDirectoryName(dst));
            File.Copy(src, dst, true);
            Log("   copied " + src + " -> " + dst);
            return true;
        }

        /// <summary>Runs the archiver (jlha packs, lhasa unpacks) in workDir; false when it reports an error.</summary>
        private static bool Lha(string archiver, string workDir, IEnumerable<string> args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(archiver, string.Join(" ", args.Select(Arg)))
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                string e = err.Result.Trim();
                if (e != "") Log("   " + archiver + ": " + e);
                return p.ExitCode == 0 && e.IndexOf("rror", StringComparison.Ordinal) < 0 && e.IndexOf("xception", StringComparison.Ordinal) < 0;
            }
        }

        /// <summary>ReceiveAllFile: packs the data set into the archive, paths relative to its root.</summary>
        private static bool Pack(string archive)
        {
            if (File.Exists(archive)) File.Delete(archive);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(archive)));
            List<string> entries = Directory.GetFileSystemEntries(dataDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
            bool ok = entries.Count > 0 && Lha("jlha", dataDir, new[] { "c", Path.GetFullPath(archive) }.Concat(entries)) && File.Exists(archive);
            Log("   packed " + Directory.GetFiles(dataDir, "*", SearchOption.AllDirectories).Length + " files into " + archive + (ok ? "" : ": failed"));
            return ok;
        }

        /// <summary>
        /// SendAllFile: unpacks the archive into the data set, over the files there. Files the
        /// archive does not carry stay.
        /// </summary>
        private static bool Unpack(string archive)
        {
            if (!File.Exists(archive)) { Log("   not found: " + archive); return false; }
            string tmp = dataDir + ".new";
            if (Directory.Exists(tmp)) Directory.Delete(tmp, true);
            Directory.CreateDirectory(tmp);
            int count = 0;
            if (Lha("lhasa", tmp, new[] { "xqf", Path.GetFullPath(archive) }))
            {
                count = Directory.GetFiles(tmp, "*", SearchOption.AllDirectories).Length;
                if (count > 0) CopyTree(tmp, dataDir, false);
            }
            Directory.Delete(tmp, true);
            Log(count > 0 ? "   unpacked " + count + " files into the data set" : "   could not unpack " + archive);
            return count > 0;
        }

        #endregion

        #region Print, create, reflect, revert

        private static void PrintChart(Dictionary<string, string> f)
        {
            string choice;
            lock (Opt)
            {
                string[] seq = Opt["PRINT"].Split(',');
                choice = seq[Math.Min(printCount++, seq.Length - 1)].Trim().ToLowerInvariant();
            }
            string first;
            switch (choice)
            {
                case "ok": case "endfail": first = "0"; break;
                case "busy": first = "1"; break;
                case "printing": first = "2"; break;
                case "heat": first = "4294967295"; break;              // -1 as the module reads it
                case "1003": first = "1003\t2540\t0"; break;          // paper width 2540 (10 in.), unit 0
                case "1004": case "1005": case "24": first = choice; break;
                default: first = "3"; break;                          // any other error code
            }
            Send(0x1002, first);
            if (first != "0") return;
            Thread.Sleep((int)(double.Parse(O("PRINTTIME"), CultureInfo.InvariantCulture) * 1000));
            if (choice == "endfail")
            {
                Send(0x1004, "5\t0\t0\t");
                return;
            }
            int counter = int.Parse(state.Get("STATE", "ChartCounter", "0")) + 1;
            string prefix = serial.Length > 11 ? serial.Substring(0, 11) : serial;
            int digits = 12 - prefix.Length;
            string chartNo = prefix + (counter % (int)Math.Pow(10, Math.Min(9, digits))).ToString().PadLeft(digits, '0');
            string section = "CI_" + int.Parse(f["CI"]).ToString("000000");
            state.Set("STATE", "ChartCounter", counter.ToString());
            state.Set(section, f["CHT"] == "0" ? "CorrectChart" : "VerifyChart", chartNo);
            state.Save();
            Log("   printed chart " + chartNo + " (" + (f["CHT"] == "0" ? "correction" : "verification") + " chart, index " + f["CI"] + ", " + f["N"] + ")");
            // Status, paper width, unit, chart number.
            Send(0x1004, "0\t2540\t0\t" + chartNo);
        }

        private static string DataFolder(string device, int ci)
        {
            return Path.Combine(dataDir, "Correct", device, "Data", serial, ci.ToString("000000"));
        }

        /// <summary>The Standard.lab the module reads for this index (CPathManager.GetStandardLabList).</summary>
        private static string StandardLab(string device, int ci)
        {
            ci = Math.Max(1, ci);
            string res = Path.Combine(dataDir, "Correct", device, "Resources");
            if (new Ini(ClbPath).Get("CALIB_DEFAULT", ci.ToString("00")) != "0") res = Path.Combine(res, "Default");
            return Path.Combine(res, ci.ToString("000000"), "Standard.lab");
        }

        private static List<double[]> ReadLab(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Trim() != "")
                .Select(l => l.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries).Take(3)
                    .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
        }

        /// <summary>
        /// CreateCorrectValue: the correction is standard minus measured per patch, written to
        /// Correct.dat beside the measurement; it waits there until a reflect applies it.
        /// </summary>
        private static string Create(Dictionary<string, string> f)
        {
            int ci = int.Parse(f["CI"]);
            string device = f["N"];
            string folder = DataFolder(device, ci);
            string measurement = Path.Combine(folder, "Measurement.lab");
            string standard = StandardLab(device, ci);
            if (!File.Exists(measurement) || !File.Exists(standard))
            {
                Log("   missing " + (File.Exists(measurement) ? standard : measurement));
                return "1";
            }
            List<double[]> m = ReadLab(measurement), s = ReadLab(standard);
            int n = Math.Min(m.Count, s.Count);
            double worst = 0;
            List<string> lines = new List<string>();
            for (int i = 0; i < n; i++)
            {
                double dL = s[i][0] - m[i][0], da = s[i][1] - m[i][1], db = s[i][2] - m[i][2];
                worst = Math.Max(worst, Math.Sqrt(dL * dL + da * da + db * db));
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0:F2}\t{1:F2}\t{2:F2}", dL, da, db));
            }
            File.WriteAllText(Path.Combine(folder, "Correct.dat"), string.Join("\n", lines) + "\n");
            string section = "CI_" + ci.ToString("000000");
            string chartNo = f.ContainsKey("CNO") && f["CNO"] != "" ? f["CNO"]
                : new Ini(Path.Combine(folder, "UploadAppInfo.dat")).Get("INFO", "ChartNo", state.Get(section, "CorrectChart"));
            state.Set(section, "Pending", chartNo + "/" + device);
            state.Save();
            Log(string.Format(CultureInfo.InvariantCulture, "   correction for index {0} from {1} patches (largest dE {2:F2}), chart {3}", ci, n, worst, chartNo));
            return "0";
        }

        /// <summary>ReflectCorrectValue: /RFL=0 keeps the created correction waiting, 1 and 2 apply it.</summary>
        private static string Reflect(Dictionary<string, string> f)
        {
            int ci = int.Parse(f["CI"]);
            string section = "CI_" + ci.ToString("000000");
            string pending = state.Get(section, "Pending");
            if (f["RFL"] == "0" || pending == "")
            {
                Log(pending == "" ? "   nothing created to reflect" : "   kept for later (RFL=0)");
                return "0";
            }
            int correctIndex = int.Parse(state.Get("STATE", "CorrectCounter", "0")) + 1;
            string entry = pending + "/" + correctIndex.ToString("000000");
            string applied = state.Get(section, "Applied");
            state.Set("STATE", "CorrectCounter", correctIndex.ToString());
            state.Set(section, "Applied", applied == "" ? entry : applied + ";" + entry);
            state.Set(section, "Pending", "");
            state.Save();
            Apply(ci, entry);
            return "0";
        }

        private static List<string> Applied(int ci)
        {
            return state.Get("CI_" + ci.ToString("000000"), "Applied").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>Records an applied chart ("chart/device/correct index") in the CLB and CorrectInfo.dat.</summary>
        private static void Apply(int ci, string entry)
        {
            string[] p = entry.Split('/');
            string key = ci.ToString("00");
            Ini clb = new Ini(ClbPath);
            clb.Set("CALIB_INDEX", key, p[2]);
            clb.Set("CALIB_ENABLE", key, "1");
            clb.Set("CALIB_COLORIMETER", key, p[1]);
            clb.Set("IDENTIFIER", "SPM", p[1]);
            clb.Save();
            Ini info = new Ini(Path.Combine(DataFolder(p[1], ci), "CorrectInfo.dat"));
            info.Set("INFO", "ChartNo", p[0]);
            info.Set("INFO", "Name", p[1]);
            info.Set("INFO", "CorrectIndex", p[2]);
            info.Set("INFO", "Date", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
            info.Save();
            Log("   applied chart " + p[0] + " (" + p[1] + ") as correction " + p[2] + " of index " + ci);
        }

        /// <summary>CheckRevertable: status, revertable flag, chart number it would go back to.</summary>
        private static string CheckRevertable(Dictionary<string, string> f)
        {
            List<string> applied = Applied(int.Parse(f["CI"]));
            return applied.Count < 2 ? "0\t0" : "0\t1\t" + applied[applied.Count - 2].Split('/')[0];
        }

        /// <summary>RevertCorrectValue: goes back to the chart applied before; status, its chart number.</summary>
        private static string Revert(Dictionary<string, string> f)
        {
            int ci = int.Parse(f["CI"]);
            List<string> applied = Applied(ci);
            if (applied.Count < 2)
            {
                Log("   nothing to revert to");
                return "1";
            }
            applied.RemoveAt(applied.Count - 1);
            state.Set("CI_" + ci.ToString("000000"), "Applied", string.Join(";", applied));
            state.Save();
            Apply(ci, applied[applied.Count - 1]);
            return "0\t" + applied[applied.Count - 1].Split('/')[0];
        }

        #endregion
    }

    /// <summary>
    /// A small INI file kept as lines: keys are found case-insensitively, new keys go to the end of
    /// their section. A UTF-16 file (as the module's profile writes may leave) stays UTF-16.
    /// </summary>
    internal sealed class Ini
    {
        private readonly string m_Path;
        private readonly List<string> m_Lines = new List<string>();
        private readonly Encoding m_Encoding = new UTF8Encoding(false);

        public Ini(string path)
        {
            m_Path = path;
            if (!File.Exists(path)) return;
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE) m_Encoding = Encoding.Unicode;
            using (StreamReader r = new StreamReader(new MemoryStream(bytes), m_Encoding, true))
            {
                string line;
                while ((line = r.ReadLine()) != null) m_Lines.Add(line);
            }
        }

        /// <summary>Index of the key's line, or -1; end is where a new key of the section goes (-1: no section).</summary>
        private int Find(string section, string key, out int end)
        {
            end = -1;
            for (int i = 0; i < m_Lines.Count; i++)
            {
                string t = m_Lines[i].Trim();
                if (t.StartsWith("[") && t.EndsWith("]"))
                {
                    if (end >= 0) break;
                    if (t.Substring(1, t.Length - 2).Trim().Equals(section, StringComparison.OrdinalIgnoreCase)) end = i + 1;
                    continue;
                }
                if (end < 0) continue;
                int eq = t.IndexOf('=');
                if (eq > 0 && t.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase)) return i;
                if (t != "") end = i + 1;
            }
            return -1;
        }

        public string Get(string section, string key, string def = "")
        {
            int end;
            int i = Find(section, key, out end);
            return i < 0 ? def : m_Lines[i].Substring(m_Lines[i].IndexOf('=') + 1).Trim();
        }

        public void Set(string section, string key, string value)
        {
            int end;
            int i = Find(section, key, out end);
            if (i >= 0) m_Lines[i] = key + "=" + value;
            else if (end >= 0) m_Lines.Insert(end, key + "=" + value);
            else m_Lines.AddRange(new[] { "[" + section + "]", key + "=" + value });
        }

        public void Save()
        {
            Save(m_Path);
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Join("\n", m_Lines) + "\n", m_Encoding);
        }
    }
}
