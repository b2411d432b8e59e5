using System;
using System.Windows.Forms;

namespace PrinterCalibration
{
    /// <summary>
    /// The DTP20 measuring window: the EyeOne window's patch lines and flow, with the chart's skip
    /// patches handed to the device and the DTP20's own notify codes.
    /// </summary>
    public class frmM5584_Colorimetry_DTP20 : frmM5584_Colorimetry_EyeOne
    {
        public frmM5584_Colorimetry_DTP20(Form dlgOwner, int calibIndex, CModuleDef.Chart chart)
            : base(dlgOwner, calibIndex, chart, CModuleDef.Colorimeter.DTP20)
        {
            this.Name = "frmM5584_Colorimetry_DTP20";
        }

        /// <summary>
        /// Runs inside the base constructor, so the skip counts are set before calibration.
        /// </summary>
        protected override int StartColorimetry(Form dlgOwner)
        {
            // DTP20 はストリップ両端のスキップパッチも読み取るため、読み飛ばす数を渡す
            m_ColorimeterCtrl.LeftSkipNum = GetPatchInfo(PatchInfo.LeftSkipNum);
            m_ColorimeterCtrl.RightSkipNum = GetPatchInfo(PatchInfo.RightSkipNum);

            return base.StartColorimetry(dlgOwner);
        }

        protected override int OnNotifyProc(int nMsg, int nType)
        {
            CControl_DTP20 dtp20 = (CControl_DTP20)m_ColorimeterCtrl;
            string log = string.Empty;

            switch (nMsg)
            {
                case (int)CControl_DTP20.NotifyMsg.GetTID:
                    int[] tid = dtp20.GetTIDdata();
                    log = "<" + dtp20.GetType().Name + "> TID:[" + (tid == null ? "-" : string.Join(",", tid)) + "]";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
                    return 0;
                case (int)CControl_DTP20.NotifyMsg.Error:
                    log = "<" + dtp20.GetType().Name + "> Error : 0x" + nType.ToString("X");
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, log);
                    CSingleton.Log.FileOut();
                    dtp20.ClearError();
                    return 0;
                default:
                    // GetData と OffLine は EyeOne と同じ番号
                    return base.OnNotifyProc(nMsg, nType);
            }
        }
    }
}
