// Stand-in for the outside log library (nkcLogCommonCs.dll, namespace ZENROTIX.COMMON.LOG). Not
// the original library: written from the program's calls. It reads the [log] section of the
// setting INI it is given (filename, maxline, maxfilenum, levelfatal/levelwarn/levelinfo/
// leveldebug), keeps the lines of the enabled levels in memory and appends them to that file on
// FileOut, moving a full file to <filename>.1, .2, ... up to maxfilenum files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZENROTIX.COMMON.LOG
{
    public abstract class CNkcLogCommonBase
    {
        public enum LOG_LEVEL_ID
        {
            FATAL,
            WARN,
            INFO,
            DEBUG,
        }

        private readonly string m_SettingPath;
        private readonly List<string> m_Lines = new List<string>();

        protected CNkcLogCommonBase(string settingIniPath)
        {
            m_SettingPath = settingIniPath;
        }

        public void LogToMemory(int level, string message, int depth)
        {
            Dictionary<string, string> setting = ReadSetting();
            string key = "level" + ((LOG_LEVEL_ID)level).ToString().ToLowerInvariant();
            string enabled;
            if (!setting.TryGetValue(key, out enabled) || enabled != "1")
            {
                return;
            }
            lock (m_Lines)
            {
                m_Lines.Add(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + (LOG_LEVEL_ID)level + "] " + message);
            }
        }

        public void FileOut()
        {
            Dictionary<string, string> setting = ReadSetting();
            string fileName;
            if (!setting.TryGetValue("filename", out fileName) || fileName.Length == 0)
            {
                return;
            }
            int maxLine = ReadInt(setting, "maxline", 3000);
            int maxFileNum = ReadInt(setting, "maxfilenum", 10);
            lock (m_Lines)
            {
                foreach (string line in m_Lines)
                {
                    if (File.Exists(fileName) && File.ReadAllLines(fileName).Length >= maxLine)
                    {
                        Rotate(fileName, maxFileNum);
                    }
                    File.AppendAllText(fileName, line + Environment.NewLine, Encoding.UTF8);
                }
                m_Lines.Clear();
            }
        }

        private static void Rotate(string fileName, int maxFileNum)
        {
            File.Delete(fileName + "." + (maxFileNum - 1));
            for (int i = maxFileNum - 2; i >= 1; i--)
            {
                if (File.Exists(fileName + "." + i))
                {
                    File.Move(fileName + "." + i, fileName + "." + (i + 1));
                }
            }
            if (maxFileNum > 1)
            {
                File.Move(fileName, fileName + ".1");
            }
            else
            {
                File.Delete(fileName);
            }
        }

        private static int ReadInt(Dictionary<string, string> setting, string key, int defaultValue)
        {
            string text;
            int value;
            return setting.TryGetValue(key, out text) && int.TryParse(text, out value) && value > 0 ? value : defaultValue;
        }

        private Dictionary<string, string> ReadSetting()
        {
            Dictionary<string, string> setting = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(m_SettingPath))
            {
                return setting;
            }
            bool inLog = false;
            foreach (string raw in File.ReadAllLines(m_SettingPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("["))
                {
                    inLog = string.Equals(line.Trim('[', ']').Trim(), "log", StringComparison.OrdinalIgnoreCase);
                }
                else if (inLog && line.Contains("="))
                {
                    int pos = line.IndexOf('=');
                    setting[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim().Trim('"');
                }
            }
            return setting;
        }
    }

    public class CNkcLogCommon : CNkcLogCommonBase
    {
        public CNkcLogCommon(string settingIniPath) : base(settingIniPath)
        {
        }
    }

    public class CNkcLogCommon2 : CNkcLogCommonBase
    {
        public CNkcLogCommon2(string settingIniPath) : base(settingIniPath)
        {
        }
    }
}
