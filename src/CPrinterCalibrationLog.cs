/*
 * Builds a printer-specific log on top of CLog. It forms file names prefixed by the printer name,
 * makes sure both folders exist, and writes a settings INI in the log folder that points at a log
 * file in today's folder. It then passes that INI path to CLog. The finalizer calls FileOut.
 */
using System;
using System.IO;

namespace PrinterCalibration
{
    class CPrinterCalibrationLog : CLog
    {
        private String settingFileName;
        private String settingFileNameFull;
        private String logFileName;
        private String logFileNameFull;
        private String APName;

        public CPrinterCalibrationLog(String printerName, String logFolderPath, String todaysLogFolderPath)
            : this(printerName, logFolderPath, todaysLogFolderPath, false)
        {
        }

        public CPrinterCalibrationLog(String printerName, String logFolderPath, String todaysLogFolderPath, bool isMultiple)
        {

            // Example: printer "P1" gives P1_PrinterCalibrationLog.ini and
            // P1_PrinterCalibration.log. A null or empty name gives the bare names, since += on a
            // null string just appends.
            if (!String.IsNullOrEmpty(printerName))
            {
                settingFileName = printerName + "_";
                logFileName = printerName + "_";
            }
            settingFileName += "PrinterCalibrationLog.ini";
            logFileName += "PrinterCalibration.log";
            APName = "PrinterCalibration";

            CFileUtility.CreateDirectory(logFolderPath);
            CFileUtility.CreateDirectory(todaysLogFolderPath);

            // Paths are joined with a backslash, so a folder ending in one ends up with a doubled
            // separator.
            settingFileNameFull = logFolderPath + "\\" + settingFileName;
            logFileNameFull = todaysLogFolderPath + "\\" + logFileName;

            // Runs before setLogFileName, whose existence check on this same path decides whether
            // CLog logs anything.
            CreateSettingFile(settingFileNameFull, logFileNameFull);

            setLogFileName(settingFileNameFull, isMultiple);

        }

        protected void CreateSettingFile(String settingFileName, String logFileName)
        {
            CIni ini = new CIni();
            ini.SetIniFilePath(Path.GetFullPath(settingFileName));

            Int32 iTmp;

            // All values are rewritten on every construction: maxline 3000, maxfilenum 10, fatal
            // and debug set to 1, warn and info set to 0.
            ini.SetIniString("log", "logger", APName);
            iTmp = 3000;
            ini.SetIniString("log", "maxline", iTmp.ToString());
            ini.SetIniString("log", "filename", logFileName);
            iTmp = 1;
            ini.SetIniString("log", "levelfatal", iTmp.ToString());
            iTmp = 0;
            ini.SetIniString("log", "levelwarn", iTmp.ToString());
            iTmp = 0;
            ini.SetIniString("log", "levelinfo", iTmp.ToString());
            iTmp = 1;
            ini.SetIniString("log", "leveldebug", iTmp.ToString());
            iTmp = 10;
            ini.SetIniString("log", "maxfilenum", iTmp.ToString());

        }

        protected override void startLog()
        {
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object, so the final FileOut happens at an
        /// unpredictable time.
        /// </summary>
        ~CPrinterCalibrationLog()
        {
            FileOut();
        }
    }

}
