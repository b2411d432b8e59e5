/*
 * Drives the EyeOne IO scanning table and its colorimeter through EyeOneIOController.dll. Most
 * public methods forward to one native I1iO_ function. IsConnected adds a polling loop that waits
 * for the device, and a private Sleep pumps window messages so the form stays responsive during
 * that wait. GetLineData copies the native scan buffer into new CLab.Lab objects. Options are
 * passed to the DLL as integer keys taken from OptionType, and booleans are sent as 1 or 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

namespace PrinterCalibration
{
    internal class CControl_EyeOneIO : CColorimeterControl
    {
        /// <summary>
        /// These members have explicit values, unlike OptionType: Offline is 0 and Error is 0xFFFF.
        /// </summary>
        public enum NotifyMsg
        {
            Offline = 0x0000,
            Error = 0xFFFF,
        }

        private const string DLL_PATH = @".\Colorimeter\EyeOne\EyeOneIOController.dll";

        /// <summary>
        /// Members take implicit values 0 to 15 in declaration order, and those values are sent to
        /// the DLL as integer keys. Reordering or inserting a member changes which option each key
        /// selects.
        /// </summary>
        public enum OptionType
        {
            MajorVersion,
            MinorVersion,
            RevisionVersion,
            BuildVersion,
            SerialNumber,
            IsConnected,
            I1SerialNumber,
            HoldPosition,
            EnableElectrostaticFoil,
            EnableElectrostaticFoilButton,
            LastWhiteBaseTransferTime,
            FirmwareVersion,
            MoveSpeed,
            ScanSpeed,
            ScanDelay,
            UseVisorCoordinate,
        }

        /// <summary>
        /// Passing this as the timeout to IsConnected(int) removes the time limit, so polling
        /// continues until the device reports that it is connected.
        /// </summary>
        public const int INFINITE = -1;

        [DllImport(DLL_PATH)]
        private static extern int I1iO_InitializeLibrary();

        [DllImport(DLL_PATH)]
        private static extern void I1iO_FreeLibrary();

        [DllImport(DLL_PATH)]
        private static extern int I1iO_GetOptionValue(int keyType);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_SetOptionValue(int keyType, int value);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_GetOptionProperty(int keyType);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_SetOptionProperty(int keyType, int isEnabled);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_Reset();

        [DllImport(DLL_PATH)]
        private static extern void I1iO_GetSDKReleaseVersion(StringBuilder StringBuilder, uint nSize);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_IsConnected();

        [DllImport(DLL_PATH)]
        private static extern int I1iO_GetPosition(ref float positionX, ref float positionY);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_SetPosition(float positionX, float positionY);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_GoToHomePosition();

        [DllImport(DLL_PATH)]
        private static extern int I1iO_PresetSetting(NotifyDelegate notify);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_Calibrate();

        [DllImport(DLL_PATH)]
        private static extern int I1iO_AutoScan(float startPosX, float startPosY, float endPosX, float endPosY);

        [DllImport(DLL_PATH)]
        private static extern int I1iO_GetScanData(ref Lab pLab, ref int size);

        public override int InitLibrary()
        {
            return I1iO_InitializeLibrary();
        }
        public override void ReleaseLibrary()
        {
            I1iO_FreeLibrary();
        }

        public override int Calibrate()
        {
            return I1iO_Calibrate();
        }

        public override bool IsConnected()
        {
            // Waits up to 30 seconds for the device, checking every 3 seconds.
            return this.IsConnected(30000);
        }
        public bool IsConnected(int msecTimeOut)
        {
            const int interval = 3000;//!< XXXms interval

            DateTime startTime = DateTime.Now;
            TimeSpan elapsedTime = TimeSpan.Zero;

            // Each pass checks the timeout before querying the device. Because Sleep returns just
            // after 3000 ms, queries run at about 0, 3, …, 27 s (ten in all), and the pass just
            // after 30 s returns false without querying. With INFINITE the loop ends only when the
            // device reports 1.
            while (true)
            {
                #region 【Timeout判定】
                elapsedTime = DateTime.Now - startTime;
                if (msecTimeOut != CControl_EyeOneIO.INFINITE)
                {
                    if (elapsedTime.TotalMilliseconds > msecTimeOut)
                    {
                        return false;
                    }
                }

                #endregion

                #region 【TP_DEVICE_OK】
                if (1 == I1iO_IsConnected())
                {
                    return true;
                }
                #endregion

                // Uses the message-pumping Sleep below rather than Thread.Sleep, so the UI keeps
                // repainting and handling events during the 3-second wait.
                this.Sleep(interval);
            }
        }

        public override CLab.Lab[] GetLineData(int patchNum)
        {
            CColorimeterControl.Lab[] colorDataArray = new CColorimeterControl.Lab[m_PatchNum];
            int arraySize = colorDataArray.Length;
            // The patchNum argument and the updated size are ignored; entries the DLL does not fill
            // stay zero. A failed read returns null, and the line is scanned again.
            if (I1iO_GetScanData(ref colorDataArray[0], ref arraySize) != CErrorInfo.OK)
            {
                return null;
            }

            CLab.Lab[] retColorDataArray = new CLab.Lab[m_PatchNum];
            for (int index = 0; index < retColorDataArray.Length; index++)
            {
                retColorDataArray[index] = new CLab.Lab();
                retColorDataArray[index].L = colorDataArray[index].L;
                retColorDataArray[index].a = colorDataArray[index].a;
                retColorDataArray[index].b = colorDataArray[index].b;
            }
            // Returns a shallow copy of the array; the CLab.Lab objects in it are the same ones
            // created above.
            return (CLab.Lab[])retColorDataArray.Clone();
        }

        public int PresetSetting(NotifyDelegate notify)
        {
            return I1iO_PresetSetting(notify);
        }

        public int GoToHomePosition()
        {
            return I1iO_GoToHomePosition();
        }

        public int AutoScan(float startPosX, float startPosY, float endPosX, float endPosY)
        {
            return I1iO_AutoScan(startPosX, startPosY, endPosX, endPosY);
        }

        public int GetOptionValue(OptionType type)
        {
            return I1iO_GetOptionValue((int)type);
        }

        public int SetOptionValue(OptionType type, int value)
        {
            return I1iO_SetOptionValue((int)type, value);
        }
        
        public bool GetOptionProperty(OptionType type)
        {
            // True only when the DLL returns exactly 1.
            return I1iO_GetOptionProperty((int)type) == 1;
        }

        public int SetOptionProperty(OptionType type, bool isEnabled)
        {
            // The DLL receives 1 for enabled and 0 for disabled.
            int value = 0;
            if (isEnabled)
            {
                value = 1;
            }
            return I1iO_SetOptionProperty((int)type, value);
        }

        public int Reset()
        {
            return I1iO_Reset();
        }

        /// <summary>
        /// Loops in 1 ms steps until more than msecTimeOut milliseconds have passed. Each step
        /// calls Application.DoEvents, so queued window messages and their event handlers run
        /// before this method returns.
        /// </summary>
        private void Sleep(int msecTimeOut)
        {
            DateTime startTime = DateTime.Now;
            TimeSpan elapsedTime = TimeSpan.Zero;

            while (true)
            {
                #region 【Timeout判定】
                elapsedTime = DateTime.Now - startTime;
                if (elapsedTime.TotalMilliseconds > msecTimeOut)
                {
                    return;
                }
                #endregion

                System.Threading.Thread.Sleep(1);
                //!< ウインドウの再描画
                System.Windows.Forms.Application.DoEvents();
            }
        }
    }
}
