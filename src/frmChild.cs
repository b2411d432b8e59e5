/*
 * Extends the base form with print-error reporting, verification grading and settings lookups for
 * calibration screens. PrintError takes a print reply, replaces its result with -1 when the
 * printer is busy or printing, and ShowPrintErrDialog picks the error message from that code.
 * GetVerifyResult grades a DeltaE2000 value against two thresholds read through GetSettingDeltaE,
 * which reads a per-colorimeter INI file and divides the stored integer by a power of ten.
 * GetPaperTypeName reads the calibration status data, finds the column whose header is a fixed
 * code and returns the message text numbered by that column's cell on the calibration index's row.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PrinterCalibration
{
    public class frmChild : frmBase
    {
        /// <summary>
        /// Selects which key and default value GetSettingDeltaE reads.
        /// </summary>
        protected enum DeltaEType
        {
            ForDisplay,
            ForVerify,
            ForVerifyWarning,
        }
        public frmChild() : base()
        {
        }

        /// <summary>
        /// プリント結果からエラーダイアログを表示します。
        /// </summary>
        /// <param name="paper">用紙/媒体名</param>
        protected void PrintError(CCommunication.Error result, CCommunication.PrintChartReply reply, string paper)
        {
            int errResult = reply.Result;

            if (result == CCommunication.Error.PrinterBusy || result == CCommunication.Error.Printing)
            {
                // A busy or printing state overrides whatever result code the reply carried, so
                // the busy dialog is shown instead.
                errResult = -1;
            }
            ShowPrintErrDialog(errResult, reply.PaperWidth, reply.Unit, paper);
        }

        /// <summary>
        /// プリント結果からエラーダイアログを表示します。
        /// </summary>
        /// <param name="errCode">エラー番号(RIPからの返事)</param>
        /// <param name="paper">用紙/媒体名</param>
        private void ShowPrintErrDialog(int errCode, int width, int unit, string paper)
        {
            // Used only by the 1003 case below, together with the width and unit arguments.
            CMsgIniDef.ErrorID errID = CMsgIniDef.ErrorID.ERR_2421_SET_PAPER;
            string[] arg;
            switch (errCode)
            {
                case -1:
                    CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2434_PRINTER_BUSY, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                    break;
                case 1003:
                    arg = new string[2];
                    // Unit 1 divides by ten and keeps the fraction, so 2105 shows "210.5"; any
                    // other unit divides by 254 and rounds up, so 2540 shows "10" and 2541 shows
                    // "11".
                    switch (unit)
                    {
                        case 1:
                            arg[0] = ((double)width / 10.0).ToString();
                            arg[1] = CSingleton.Msg.GetMessage(41691);
                            break;
                        case 0:
                        default:
                            arg[0] = Convert.ToInt32(Math.Ceiling((double)width / 254.0)).ToString();
                            arg[1] = CSingleton.Msg.GetMessage(40773);
                            break;
                    }
                    CMsgDialog.ShowErrDialog(this, errID, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK, arg);
                    break;
                case 1004:
                    // This case passes a fixed paper name constant, whereas 1005 passes the
                    // caller's paper name.
                    CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2503_SET_SHEETPAPER, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK, CMsgIniDef.PAPER_NAME_8x10);
                    break;
                case 1005:
                    CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2449_SURFACE_MISMATCHING, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK, paper);
                    break;
                case 2525:
                    CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2525_DRY_TEMP_ERROR, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                    break;
                // Every code not listed above, 0 included, falls back to the generic print error.
                default:
                    CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2432_PRINT_ERROR, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                    break;
            }
        }

        /// <summary>
        /// ベリファイの結果を取得する
        /// </summary>
        /// <param name="deltaE2k">ベリファイの差分結果</param>
        protected int GetVerifyResult(double deltaE2k, int colorimeterType)
        {
            // Both thresholds are read from the settings file on each call.
            double settingDeltaE = GetSettingDeltaE(DeltaEType.ForVerify, colorimeterType);
            double settingWarnDeltaE = GetSettingDeltaE(DeltaEType.ForVerifyWarning, colorimeterType);

            // Logged with the warning threshold first, e.g. "DeltaE2000 = 1.2 [ 1.5 | 2 ]".
            string outputString = "DeltaE2000 = " + deltaE2k.ToString() + " [ " + settingWarnDeltaE.ToString() + " | " + settingDeltaE.ToString() + " ]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, outputString);
            CSingleton.Log.FileOut();

            // A value equal to a threshold falls in the better band; with both defaults at 1.5,
            // WARNING cannot occur: 1.5 grades OK and 1.6 grades NG.
            if (deltaE2k <= settingWarnDeltaE)
            {
                return (int)CModuleDef.VerifyResult.OK;
            }
            else if (deltaE2k <= settingDeltaE)
            {
                return (int)CModuleDef.VerifyResult.WARNING;
            }
            else
            {
                return (int)CModuleDef.VerifyResult.NG;
            }
        }

        /// <summary>
        /// 設定値を取得する
        /// </summary>
        /// <param name="type">設定値のタイプ</param>
        /// <param name="colorimeterType">取り込み測色機</param>
        /// <returns>設定値　セッティングファイルが存在しない場合はデフォルト値を返す</returns>
        protected double GetSettingDeltaE(DeltaEType type, int colorimeterType)
        {
            // If the Settings file does not exist, return the default value.
            CPathManager pathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);
            List<string[]> iniFiles = pathMgr.GetSettingIniList();
            CIni settingIni = new CIni();
            // The file is taken from the second list returned by GetSettingIniList, indexed by
            // colorimeterType, which must be a valid index into it.
            settingIni.SetIniFilePath(iniFiles[1][colorimeterType]);

            string strSection = String.Empty;
            string strDefaultValue = String.Empty;
            switch (type)
            {
                case DeltaEType.ForDisplay:
                    strSection = "DisplayDeltaE";
                    strDefaultValue = "200";
                    break;
                case DeltaEType.ForVerify:
                    strSection = "VerifyDeltaE";
                    strDefaultValue = "15";
                    break;
                case DeltaEType.ForVerifyWarning:
                    strSection = "VerifyWarnDeltaE";
                    strDefaultValue = "15";
                    break;
            }

            string strValue = settingIni.GetIniString("SETTING", strSection, strDefaultValue);
            // The DECIMAL_POSITION section holds, under the same key, how many decimal places the
            // stored integer has, defaulting to one.
            string strDecimalPoint = settingIni.GetIniString("DECIMAL_POSITION", strSection, "1");

            // For example, "200" with "1" gives 20.0, and "15" with "2" gives 0.15; text that is
            // not an integer, such as "1.5", makes Int32.Parse throw.
            return Int32.Parse(strValue)/Math.Pow(10.0, Int32.Parse(strDecimalPoint));
        }

        protected string GetPaperTypeName(int clbIndex)
        {
            // Stays -1 only when the status data could not be read.
            int colorMeasureCol = -1;

            CCalibStatusDatOL calibStatus = new CCalibStatusDatOL(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo, String.Empty);
            CCalibStatusDat.Error err = calibStatus.ReadCalibStatusDat();
            if (err == CCalibStatusDat.Error.OK)
            {
                for (colorMeasureCol = 0; colorMeasureCol < calibStatus.ColumnNoColorimeter; colorMeasureCol++)
                {
                    int value = 0;
                    // A header that is not numeric parses as 0 and so never matches.
                    Int32.TryParse(calibStatus.HeaderData[colorMeasureCol], out value);
                    if (value == 25134)// at 色測定
                    {
                        break;
                    }
                }
            }

            // When no header matches, the loop leaves the index equal to ColumnNoColorimeter, and
            // an empty string is returned as for a failed read.
            if (colorMeasureCol != -1 && colorMeasureCol < calibStatus.ColumnNoColorimeter)
            {
                // Rows are keyed by the calibration index as six zero-padded digits in the first
                // column, so index 42 matches "000042".
                int row = calibStatus.GetData().FindIndex(data => data[0] == clbIndex.ToString("000000"));
                int value = 0;
                // A cell that is not numeric leaves value at 0, which is then passed to
                // GetMessage.
                Int32.TryParse(calibStatus.GetData(row)[colorMeasureCol], out value);

                return CSingleton.Msg.GetMessage(value);
            }
            else
            {
                return String.Empty;
            }
        }
    }
}
