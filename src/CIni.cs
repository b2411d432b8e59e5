/*
 * Reads and writes key/value strings in one INI file through the Win32 private-profile functions.
 * SetIniFilePath must be called first. It stores the path that every later read and write uses,
 * and it creates the file if it is missing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PrinterCalibration
{
    internal class CIni
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpDefault,
            StringBuilder StringBuilder,
            uint nSize,
            string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint WritePrivateProfileString(
            string lpApplicationName,
            string lpEntryName,
            string lpEntryString,
            string lpFileName);

        #region 【Define】
        /// <summary>
        /// Reads use a buffer of MAX_PATH - 1 = 247 characters, so values longer than the buffer
        /// come back truncated.
        /// </summary>
        private const int MAX_PATH = 248;
        #endregion

        #region 【クラス変数】
        private string m_strIniFileName;                            //!< ini file path (absolute)
        #endregion

        #region 【Public Function】
        public void SetIniFilePath(string strIniFilePath)
        {
            m_strIniFileName = strIniFilePath;
            if (!File.Exists(m_strIniFileName))
            {
                StreamWriter sw = null;
                try
                {
                    // The empty file is written as UTF-16 with a byte-order mark, which the
                    // profile functions recognise, so later entries are stored as Unicode. A
                    // failure to create the file is ignored.
                    sw = new StreamWriter(m_strIniFileName, true, Encoding.Unicode);
                    sw.Write("");
                }
                catch
                {
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }
            }
        }

        public string GetIniString(string lpszSection, string lpszEntry, string lpszDefault)
        {
            StringBuilder sbIniString = new StringBuilder(MAX_PATH - 1); //!< read data
            string strDefault = lpszDefault;
            try
            {
                // When the section or key is missing, the API copies lpszDefault into the buffer,
                // so the default comes back through the same path. If the call throws, the
                // caller's default is returned unchanged.
                GetPrivateProfileString(lpszSection, lpszEntry, lpszDefault, sbIniString, Convert.ToUInt32(sbIniString.Capacity), m_strIniFileName);
                strDefault = sbIniString.ToString();
            }
            catch
            {
            }
            return strDefault;
        }

        public string GetIniString(string lpszSection, string lpszEntry)
        {
            string strDefault = string.Empty;
            return GetIniString(lpszSection, lpszEntry, strDefault);
        }

        public Boolean SetIniString(string lpszSection, string lpszEntry, string lpszString)
        {
            // The API returns non-zero on success, and that result is passed back as true.
            uint itmp = WritePrivateProfileString(lpszSection, lpszEntry, lpszString, m_strIniFileName);
            if (itmp != 0)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
