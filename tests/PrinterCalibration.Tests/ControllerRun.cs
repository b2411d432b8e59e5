using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PrinterCalibration.Tests
{
    /// <summary>
    /// The controller stand-in (stubs/controller), serving a printer of its own name while the test
    /// runs the program in-process with the switches the controller would pass.
    /// </summary>
    internal sealed class ControllerRun : IDisposable
    {
        private readonly Process m_Process;
        private readonly List<string> m_Output = new List<string>();
        private readonly ManualResetEvent m_Serving = new ManualResetEvent(false);
        private bool m_Stopped;

        public readonly string Printer = "T" + Guid.NewGuid().ToString("N").Substring(0, 7);
        public readonly string Serial = "AB12345";
        public string InfoIni { get; private set; }

        public ControllerRun(params string[] options)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "Controller.exe /SERVE /RESET /PR=" + Printer + " " + string.Join(" ", options))
            {
                WorkingDirectory = ProgramStart.BinFolder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            m_Process = Process.Start(psi);
            m_Process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }
                lock (m_Output)
                {
                    m_Output.Add(e.Data);
                }
                int at = e.Data.IndexOf("serving, /IF=");
                if (at >= 0)
                {
                    InfoIni = e.Data.Substring(at + "serving, /IF=".Length);
                    m_Serving.Set();
                }
            };
            m_Process.BeginOutputReadLine();
            if (!m_Serving.WaitOne(30000))
            {
                throw new TimeoutException("controller stand-in did not start");
            }
        }

        /// <summary>The program's switches for this printer, as the controller starts it.</summary>
        public string[] Switches(string level, string mode = "0")
        {
            return new[] { "/M=" + mode, "/LV=" + level, "/PR=" + Printer, "/SN=" + Serial, "/IF=" + InfoIni };
        }

        /// <summary>The controller's printer folder: its data set is CBDATA inside.</summary>
        public string PrinterFolder
        {
            get { return Path.Combine(ProgramStart.BinFolder, "Printer", Serial); }
        }

        /// <summary>A line typed on the controller's input ("offline", "/PRINT=busy", ...).</summary>
        public void Type(string line)
        {
            m_Process.StandardInput.WriteLine(line);
        }

        /// <summary>True when the controller logged a line holding this text.</summary>
        public bool Logged(string text)
        {
            lock (m_Output)
            {
                return m_Output.Exists(line => line.Contains(text));
            }
        }

        public void Dispose()
        {
            // A test may stop the controller before its using block ends.
            if (m_Stopped)
            {
                return;
            }
            m_Stopped = true;
            m_Process.StandardInput.Close();
            if (!m_Process.WaitForExit(10000))
            {
                m_Process.Kill();
            }
            m_Process.Dispose();
        }
    }
}
