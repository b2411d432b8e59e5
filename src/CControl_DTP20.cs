/*
 * Connects the calibration program to the DTP20 colorimeter through the native
 * DTP20Controller.dll. Each override forwards to one exported function and turns its integer
 * result into what the caller expects: a boolean, a Lab array, a serial number or a TID buffer.
 * InitLibrary and ReleaseLibrary wrap the DLL's Init and End. GetLineData reads the patches of one
 * strip after a colorimetry session has been started with a notify callback.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PrinterCalibration
{
    [ErrorMessageAttriibute("SET_CARIB_TABLE", CMsgIniDef.ErrorID.ERR_2508_SET_DTP20)]
    internal class CControl_DTP20 : CColorimeterControl
    {
        /// <summary>
        /// Numbered from 1, so Offline, GetTID and Error follow as 2, 3 and 4; inserting a member
        /// shifts the values of all later members.
        /// </summary>
        public enum NotifyMsg
        {
            GetData = 1,
            Offline,
            GetTID,
            Error,
        }

        /// <summary>
        /// The path is relative, so it resolves against the current directory, which Main sets to
        /// the executable's folder at start-up.
        /// </summary>
        private const string DLL_PATH = @".\Colorimeter\DTP20\DTP20Controller.dll";

        [DllImport(DLL_PATH, EntryPoint = "Init")]
        private static extern int InitDTP20();

        [DllImport(DLL_PATH, EntryPoint = "End")]
        private static extern void EndDTP20();

        [DllImport(DLL_PATH, EntryPoint = "StartColorimetry")]
        private static extern int StartDTP20Colorimetry(NotifyDelegate notify);

        [DllImport(DLL_PATH, EntryPoint = "EndColorimetry")]
        private static extern void EndDTP20Colorimetry();

        [DllImport(DLL_PATH, EntryPoint = "Calibration")]
        private static extern int CalibrateDTP20();

        [DllImport(DLL_PATH, EntryPoint = "GetLineData")]
        private static extern int GetDTP20PatchData(int nStrip, int nIndex, ref Lab pColor);

        [DllImport(DLL_PATH, EntryPoint = "GetSerialNo")]
        private static extern int GetDTP20SerialNo(out UInt64 ulSerialNo);

        [DllImport(DLL_PATH, EntryPoint = "GetTID")]
        private static extern int GetDTP20TID(ref int pTargetID);

        [DllImport(DLL_PATH, EntryPoint = "ClearError")]
        private static extern void ClearDTP20Error();

        [DllImport(DLL_PATH, EntryPoint = "ClearDatabase")]
        private static extern void ClearDTP20Database();

        [DllImport(DLL_PATH, EntryPoint = "Configuration")]
        private static extern void ConfigDTP20();

        [DllImport(DLL_PATH, EntryPoint = "IsConnected")]
        private static extern int IsDTP20Connected();

        [DllImport(DLL_PATH, EntryPoint = "IsCalibrated")]
        private static extern int IsDTP20Calibrated();

        public override int InitLibrary()
        {
            return InitDTP20();
        }
        public override void ReleaseLibrary()
        {
            EndDTP20();
        }
        public override int Calibrate()
        {
            return CalibrateDTP20();
        }
        public override int StartColorimetry(NotifyDelegate notify)
        {
            return StartDTP20Colorimetry(notify);
        }
        public override void EndColorimetry()
        {
			EndDTP20Colorimetry();
        }
        public override CLab.Lab[] GetLineData(int lineNo)
        {
            // The native patch index is the column plus m_LeftSkipNum. For example, with
            // m_PatchNum 3 and m_LeftSkipNum 2, native patches 2, 3 and 4 fill slots 0, 1 and 2.
            CLab.Lab[] retColorDataArray = new CLab.Lab[m_PatchNum];
            // A failed read, or a failure part-way, drops the whole strip: null is returned, as
            // after a scan error, and the strip is measured again.
            try
            {
                for (int index = 0; index < m_PatchNum; index++)
                {
                    Lab color = new Lab();
                    retColorDataArray[index] = new CLab.Lab();
                    if (GetDTP20PatchData(lineNo, index + m_LeftSkipNum, ref color) != 0)
                    {
                        return null;
                    }
                    retColorDataArray[index].L = color.L;
                    retColorDataArray[index].a = color.a;
                    retColorDataArray[index].b = color.b;
                }
            }
            catch
            {
                return null;
            }
            return retColorDataArray;
        }
        public override System.UInt64 GetSerialNo()
        {
            // A non-zero native result returns 0, so a caller cannot tell a failed read from a
            // serial number of 0.
            ulong uRetValue = 0;
            int iRet = GetDTP20SerialNo(out uRetValue);
            if (0 == iRet)
            {
                return uRetValue;
            }
            return 0;
        }

        public int[] GetTIDdata()
        {
            // The native call receives a reference to element 0 and writes through it into this
            // 12-int buffer. A non-zero result returns null; success returns a copy of the buffer.
            const int ARRAY_SIZE = 12;
            int[] sourceData = new int[ARRAY_SIZE];
            int iRet = GetDTP20TID(ref sourceData[0]);
            if (0 == iRet)
            {
                return (int[])sourceData.Clone();
            }
            return null;
        }

        public override bool IsConnected()
        {
            // Only a native result of exactly 1 counts as connected; any other value, including an
            // error code, gives false.
            return 1 == IsDTP20Connected();
        }

        public override bool IsCalibrated()
        {
            return 1 == IsDTP20Calibrated();
        }

        public void ClearError()
        {
            ClearDTP20Error();
        }
        public void ClearDatabase()
        {
            ClearDTP20Database();
        }
	}
}
