/*
 * Holds a logger object built by setLogFileName and forwards LogToMemory and FileOut to it through
 * reflection. Both calls do nothing unless the given file existed when setLogFileName ran.
 * Subclasses can hook changeLogPath, which runs before the logger is built, and startLog, which
 * runs after.
 */
using System;
using System.IO;


namespace PrinterCalibration
{
    class CLog
    {
        public enum LEVEL
        {
            LOG_FATAL = 0,
            LOG_WARN = 1,
            LOG_INFO = 2,
            LOG_DEBUG = 3,
        };

        private String m_fileName = "";
        private ZENROTIX.COMMON.LOG.CNkcLogCommonBase m_cnkclogcommon;
        /// <summary>
        /// Set only in setLogFileName and never reset. While false it also shields LogToMemory and
        /// FileOut from a logger that was never built.
        /// </summary>
        private bool m_fileExist = false;

        public void setLogFileName(String fileName, bool isMultiple)
        {

            m_fileName = fileName;

            if (System.IO.File.Exists(m_fileName))
            {
                m_fileExist = true;
            }
            // Runs before the logger is constructed, so an override can act on the path first.
            changeLogPath(m_fileName);

            // A relative name is resolved against the process's current directory.
            String fileFullPath = Path.GetFullPath(m_fileName);

            // isMultiple selects CNkcLogCommon2; otherwise CNkcLogCommon is built.
            if (isMultiple)
            {
                m_cnkclogcommon = new ZENROTIX.COMMON.LOG.CNkcLogCommon2(fileFullPath);
            }
            else
            {
                m_cnkclogcommon = new ZENROTIX.COMMON.LOG.CNkcLogCommon(fileFullPath);
            }

            startLog();
        }

        public void LogToMemory(CLog.LEVEL level, String message)
        {
            if (!m_fileExist)
            {
                return;
            }

            Type t = m_cnkclogcommon.GetType();

            // The method is looked up by name and signature on the runtime type. If it is absent,
            // mi is null and Invoke throws.
            System.Reflection.MethodInfo mi = t.GetMethod("LogToMemory", new Type[] { typeof(Int32), typeof(String), typeof(Int32) });


            switch (level)
            {
                case LEVEL.LOG_FATAL:
                    mi.Invoke(m_cnkclogcommon, new object[] { ((int)ZENROTIX.COMMON.LOG.CNkcLogCommonBase.LOG_LEVEL_ID.FATAL), message, 2 });
                    break;

                case LEVEL.LOG_WARN:
                    mi.Invoke(m_cnkclogcommon, new object[] { ((int)ZENROTIX.COMMON.LOG.CNkcLogCommonBase.LOG_LEVEL_ID.WARN), message, 2 });
                    break;

                case LEVEL.LOG_INFO:
                    mi.Invoke(m_cnkclogcommon, new object[] { ((int)ZENROTIX.COMMON.LOG.CNkcLogCommonBase.LOG_LEVEL_ID.INFO), message, 2 });
                    break;

                case LEVEL.LOG_DEBUG:
                    mi.Invoke(m_cnkclogcommon, new object[] { ((int)ZENROTIX.COMMON.LOG.CNkcLogCommonBase.LOG_LEVEL_ID.DEBUG), message, 2 });
                    break;
            }
        }
        public void FileOut()
        {
            if (!m_fileExist)
            {
                return;
            }

            Type t = m_cnkclogcommon.GetType();

            // Resolved the same way, as a parameterless FileOut on the runtime logger type.
            System.Reflection.MethodInfo mi = t.GetMethod("FileOut", new Type[] { });

            mi.Invoke(m_cnkclogcommon, new object[] { });

        }

        protected virtual void startLog()
        {

        }

        protected virtual void changeLogPath(String fileName)
        {
        }


    }

}
