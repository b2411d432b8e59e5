/*
 * Runs the calibration screen for a printer: it lists the calibration rows read from a status data
 * file and moves the focused row through the steps correction print, drying, correction
 * colorimetry, correction value creation, verify print, drying, verify colorimetry and verify.
 * Each step handler first calls GetCalibIndex to load the focused row's position and CalibIndex
 * into fields, and disables the controls. It then calls the print or correction service through
 * CSingleton.Com, or changes screen, and records the row's new status, print time, colorimeter and
 * verify result in m_CCalibStDatOL. Outside factory mode the file is written and sent. The list
 * row is then rebuilt from that data, and ChangeEnabled works out which step buttons the row's
 * status allows in normal, remote or on-site mode. After a print, a per-row thread-pool timer
 * fires once a minute, passes the update back to the UI thread, and moves the row past drying once
 * the colorimeter's dry time has run out.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO; // for File Read/Write
using System.Xml.Serialization; // for XML
using System.Drawing;
using Timer = System.Threading.Timer;

namespace PrinterCalibration
{
    /// <summary>
    /// frmOperation クラスのための概要の説明です。
    /// </summary>
    public class frmM5583_Operation : frmChild
    {
        #region "定数"

        /// <summary>
        /// The value order matches m_btnArray and m_lblArray in CreateControlArray, so a ButtonID
        /// value is also the array position that ChangeEnabled passes to IsButtonEnabled.
        /// Reordering either the enum or the arrays breaks which rule applies to which button.
        /// </summary>
        public enum ButtonID
        {

            PrintCorrect = 0,       // 補正用印刷
            ColorimetryCorrect,     // 補正用測色
            Create,                 // 補正値の作成
            PrintVerify,            // 検証用印刷
            ColorimetryVerify,      // 検証用測色
            Verify,                 // 検証
        }
        #endregion

        #region "フィールド"

        #region " Class"
        private CPathManager m_CPathMgr = null;
        /// <summary>
        /// Holds the calibration status rows. Every step reads and writes a row's status, print
        /// times, colorimeter and verify result through it by row index, then persists the change
        /// with WriteCalibStatusDat.
        /// </summary>
        private CCalibStatusDatOL m_CCalibStDatOL = null;
        /// <summary>
        /// Read once in the constructor for the boot mode. It supplies the colorimeter list (an ID
        /// and a message ID per entry), the auto-reflect flag and the function button flag.
        /// </summary>
        private CModuleSettingInfo m_CModuleSettingInfo = null;
        #endregion

        /// <summary>
        /// Filled in Verify and read afterwards by ShowVerifyResultDialog and
        /// RenameFactoryBackUpMeasurementLab, so in factory mode those two depend on Verify having
        /// run earlier in the same click.
        /// </summary>
        private FactoryInstance m_Factory = null;  // 工場モード用インスタンスのラップクラス

        /// <summary>
        /// Indexed the same way as m_btnArray, so ChangeEnabled can copy each button's enabled
        /// state onto its label.
        /// </summary>
        private Label[] m_lblArray = null;         // （補正、検証）（印刷、測色、補正値作成（検証）/検証）
        private Button[] m_btnArray = null;
        /// <summary>
        /// Dry time in minutes for each colorimeter type, indexed by the type number stored on a
        /// row. It is loaded in Load from the setting files and read by GetRemainingMinutes.
        /// </summary>
        private List<int> m_DryTimeList = null;
        /// <summary>
        /// One timer slot per row, sized in Load to the row count. A slot can hold null, a running
        /// timer or one that ReleaseTimer has disposed.
        /// </summary>
        private Timer[] m_CountDownTimer = null;

        /// <summary>
        /// Parsed from the first raw field of the focused row by GetCalibIndex. It is sent to the
        /// service (converted to 0 in factory mode) and used for paper names and uploads.
        /// </summary>
        private int m_CalibIndex = 0;               // キャリブレーションINDEX
        /// <summary>
        /// Position of the focused row, set by GetCalibIndex. It is used both as the list item
        /// index and as the row index into m_CCalibStDatOL.
        /// </summary>
        private int m_ListViewIndex = 0;            // 一覧のINDEX
        /// <summary>
        /// Colorimeter ID, not the combo position, taken from the selected combo entry.
        /// IsCorrespondColorimeter compares it with the colorimeter stored on the row.
        /// </summary>
        private int m_ColorimeterIndex = 0;         // 測色器IDEX
        /// <summary>
        /// Set only by the one-argument constructor and cleared after the first Shown event uses
        /// it.
        /// </summary>
        private bool m_isAutoRunNextState = false;  // 次の状態で自動的に動かすか 

        /// <summary>
        /// Used only in translater mode, where each Verify click raises it to cycle through the
        /// result dialogs without measuring.
        /// </summary>
        private int m_VerifyResult = 0;             // 結果

        /// <summary>
        /// False while a step handler runs. lstvData_SelectedIndexChanged ignores selection changes
        /// during that time.
        /// </summary>
        private bool m_isCtrlEnabled = true;
        /// <summary>
        /// Last row the selection handler processed. A repeated event for the same row is skipped,
        /// so rebuilding that row does not reset the combo box.
        /// </summary>
        private int m_PastListIndex = -1;

        #region " Controls"
        private System.ComponentModel.IContainer components = null;
        private CBMListView lstvData;
        private System.Windows.Forms.ColumnHeader clmColorimeter;
        private System.Windows.Forms.ColumnHeader clmStatus;
        private System.Windows.Forms.ColumnHeader clmVerifyResult;
        private System.Windows.Forms.ColumnHeader clmPrintDate1;
        private System.Windows.Forms.ColumnHeader clmPrintDate2;
        private System.Windows.Forms.Label lblColorimeter;
        private System.Windows.Forms.Label lblPrintLeft;
        private System.Windows.Forms.Label lblPrintRight;
        private System.Windows.Forms.Label lblColorimetryLeft;
        private System.Windows.Forms.Label lblColorimetryRight;
        private System.Windows.Forms.Label lblCreate;
        private System.Windows.Forms.Label lblVerify;
        private System.Windows.Forms.ComboBox cmbColorimeter;
        private System.Windows.Forms.GroupBox grpChartLeft;
        private System.Windows.Forms.GroupBox grpChartRight;
        private System.Windows.Forms.Button btnPrintLeft;
        private System.Windows.Forms.Button btnPrintRight;
        private System.Windows.Forms.Button btnColorimetryLeft;
        private System.Windows.Forms.Button btnColorimetryRight;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.Button btnVerify;
        private System.Windows.Forms.Button btnReturn;
        protected System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Button btnChangeStatus;
        private System.Windows.Forms.Button btnFunction;
        private System.Windows.Forms.CheckBox ckEyeOneIO;
        #endregion

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isAutoRunNextState">次の状態で自動的に動かすか</param>
        public frmM5583_Operation(bool isAutoRunNextState) : this()
        {
            this.m_isAutoRunNextState = isAutoRunNextState;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmM5583_Operation()
        {
            //
            // Windows フォーム デザイナ サポートに必要です。
            //
            this.InitializeComponent();

            m_strWindowName = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41594_CB_MAIN);
            m_strWindowNo = "M5583";

            // 初期化
            m_CPathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);
            // GetCalibStDatPath reads m_CPathMgr, so the path manager has to be created on the
            // line above first. Outside factory mode the path passed here is empty.
            m_CCalibStDatOL = new CCalibStatusDatOL(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo, this.GetCalibStDatPath());
            m_CCalibStDatOL.OverlayDispDataEnabled = !CSingleton.Inf.IsFactoryMode;

            // The settings must be read before InitializeControl fills the colorimeter combo and
            // the create label from them.
            m_CModuleSettingInfo = new CModuleSettingInfo();
            m_CModuleSettingInfo.ReadModuleSettingInfo(CSingleton.Inf.BootMode);

            m_Factory = new FactoryInstance();    // インスタンスのラップクラスを作る

            // This runs after the settings are loaded. It builds the control arrays that
            // ChangeEnabled and SetButtonFocus later index.
            this.InitializeControl();
        }
        #endregion

        private string GetCalibStDatPath()
        {
            // 通常モードはファイル名付きのフルパスをサーバーから受け取る
            if (CSingleton.Inf.IsFactoryMode)
            {
                // Only factory mode supplies a local path. The empty string returned in other
                // modes is passed on to the status object unchanged.
                return m_CPathMgr.FactoryCalibStatusDatPath;
            }
            return String.Empty;
        }

        #region フォームイベント

        /// <summary>
        /// Loadイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmM5583_Operation_Load(object sender, EventArgs e)
        {
            try
            {
                // Reading the status file decides what the screen can do. On any error no columns
                // or rows are added, and both chart groups are disabled below.
                CCalibStatusDat.Error err = m_CCalibStDatOL.ReadCalibStatusDat();
                if (err == CCalibStatusDat.Error.OK)
                {
                    // 一覧の初期化
                    AddColumns();           // 一覧にヘッダカラムを追加
                    // Dry times must be loaded before the loop below, because RunCountDownTimer
                    // calls RemainingMinutesUpDate, which reads m_DryTimeList for drying rows.
                    m_DryTimeList = GetDryTime();

                    // 一覧の作成
                    List<string[]> list = GetDisplayData();
                    // One slot per displayed row. Later RunCountDownTimer calls index this array
                    // by row, so the row count here sets the highest usable index.
                    m_CountDownTimer = new Timer[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        lstvData.Items.Add(new ListViewItem(list[i]));
                        // Every row gets a timer. For a row that is not drying, the first tick
                        // finds a non-drying status and disposes the timer.
                        RunCountDownTimer(i);
                    }

                    // Columns are sized to their headers once all rows are in. Drying cells are
                    // later resized to their content by RemainingMinutesUpDate.
                    lstvData.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
                }

                // The error code is logged and the log is written out. The list stays empty, and
                // with both groups disabled no step can run.
                if (err != CCalibStatusDat.Error.OK)
                {
                    grpChartLeft.Enabled = false;
                    grpChartRight.Enabled = false;

                    string logMsg = "Load Error, ErrorCode = " + err.ToString();
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                    CSingleton.Log.FileOut();
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the screen in the same state as a read error: both groups
                // are disabled and the message is logged.
                grpChartLeft.Enabled = false;
                grpChartRight.Enabled = false;

                string logMsg = "*** !!! Load Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
        }

        /// <summary>
        /// Shownイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmM5583_Operation_Shown(object sender, EventArgs e)
        {
            // Auto-run clicks the button for the next step of the focused row's status. Statuses
            // outside 0 to 7 click nothing, and with no focused row (no rows read) nothing is
            // clicked. The flag is cleared so this happens only on the first Shown.
            if (m_isAutoRunNextState && lstvData.FocusedItem != null)
            {
                // FocusedItem has already been checked for null by the condition above, which
                // GetCalibIndex depends on.
                this.GetCalibIndex();
                int index = m_ListViewIndex;
                int status = 0;
                m_CCalibStDatOL.GetStatus(index, out status);

                // Each drying status clicks the colorimetry button of the same chart, just as the
                // matching waiting status does.
                switch (status)
                {
                    case (int)CModuleDef.Status.WaitingPrintCorrect:
                        btnPrintLeft.PerformClick();
                        break;

                    case (int)CModuleDef.Status.DryingCorrect:
                    case (int)CModuleDef.Status.WaitingColorimetryCorrect:
                        btnColorimetryLeft.PerformClick();
                        break;

                    case (int)CModuleDef.Status.WaitingCreateCorrect:
                        btnCreate.PerformClick();
                        break;

                    case (int)CModuleDef.Status.WaitingPrintVerify:
                        btnPrintRight.PerformClick();
                        break;

                    case (int)CModuleDef.Status.DryingVerify:
                    case (int)CModuleDef.Status.WaitingColorimetryVerify:
                        btnColorimetryRight.PerformClick();
                        break;

                    case (int)CModuleDef.Status.WaitingVerify:
                        btnVerify.PerformClick();
                        break;
                }

                m_isAutoRunNextState = false;
            }
        }

        /// <summary>
        /// Activatedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmM5583_Operation_Activated(object sender, EventArgs e)
        {
            try
            {
                // 画面表示中に、グローバル変数が書き換わる場合がある。
                if (lstvData.Items.Count > 0)
                {
                    // ListViewIndex is saved by FormTransition and can be out of date. Math.Min
                    // keeps it inside the current row count: for example, a saved 5 with 3 rows
                    // focuses row 2.
                    int index = Math.Min(lstvData.Items.Count - 1, CSingleton.Temp.ListViewIndex);
                    lstvData.Items[index].Focused = true;
                    lstvData.Items[index].Selected = true;
                    // SetButtonFocus moves focus to the furthest enabled step button for the row
                    // just selected.
                    this.SetButtonFocus();
                }
            }
            catch (Exception ex)
            {
                string logMsg = "*** !!! Activated Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
        }
        #endregion

        #region コントロールイベント
        /// <summary>
        /// ListViewの選択Indexが変更した時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstvData_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Skipped while a handler has the controls disabled, and when the focused row has
                // not changed. So rebuilding the same row in ListViewUpDate does not run this
                // again.
                if ((lstvData.FocusedItem != null) && (m_isCtrlEnabled) &&
                    (lstvData.FocusedItem.Index >= 0) && (lstvData.FocusedItem.Index != m_PastListIndex))
                {
                    m_PastListIndex = lstvData.FocusedItem.Index;
                    // Recomputes which step buttons and labels are enabled for the newly focused
                    // row's status.
                    this.ChangeEnabled(lstvData.FocusedItem.Index, true);

                    int colorimeterType = 0;
                    CCalibStatusDat.Error err = m_CCalibStDatOL.GetColorimeter(lstvData.FocusedItem.Index, out colorimeterType);
                    // In factory mode the combo box follows the row only when its colorimeter was
                    // read successfully. In other modes the value from GetColorimeter is applied
                    // whatever error code came back.
                    if (!CSingleton.Inf.IsFactoryMode || (err == CCalibStatusDat.Error.OK))
                    {
                        this.SelectCmbColorimeter(colorimeterType);
                    }
                }
            }
            catch (Exception ex)
            {
                string logMsg = "*** !!! ListViewSelectedIndexChanged Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
        }

        #region "Develop"

        /// <summary>
        /// ステイタス変更ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChangeStatus_Click(object sender, EventArgs e)
        {
            // Development button, visible only in translater mode. It moves the focused row one
            // status forward without printing, measuring or calling the service.
            this.GetCalibIndex();
            int index = m_ListViewIndex;

            int tmpStatus = 0;
            m_CCalibStDatOL.GetStatus(index, out tmpStatus);
            // Statuses whose step normally records data get that data here, either a print time or
            // a verify result of 1, so that later statuses find what they read.
            switch (tmpStatus)
            {
                case (int)CModuleDef.Status.WaitingPrintCorrect:
                    m_CCalibStDatOL.SetPrintedTime(index, (int)CModuleDef.Chart.Correct, DateTime.Now);
                    break;

                case (int)CModuleDef.Status.WaitingPrintVerify:
                    m_CCalibStDatOL.SetPrintedTime(index, (int)CModuleDef.Chart.Verify, DateTime.Now);
                    break;

                case (int)CModuleDef.Status.WaitingVerify:
                    m_CCalibStDatOL.SetVerifyResult(index, 1);
                    break;

                // Complete wraps the row back to the start: its verify result and both print times
                // are removed before the status is set.
                case (int)CModuleDef.Status.Complete:
                    m_CCalibStDatOL.DeleteVerifyResult(index);
                    m_CCalibStDatOL.DeletePrintedTime(index, (int)CModuleDef.Chart.Correct);
                    m_CCalibStDatOL.DeletePrintedTime(index, (int)CModuleDef.Chart.Verify);
                    tmpStatus = -1;     // 再加算処理で0になる
                    break;
            }

            // Every status moves to the next value. The combo's colorimeter ID is stored on the
            // row whatever it was before.
            m_CCalibStDatOL.SetStatus(index, tmpStatus + 1);
            m_CCalibStDatOL.SetColorimeter(index, m_ColorimeterIndex);

            // The file is written but not sent. The row is rebuilt and the buttons are recomputed
            // for the new status.
            m_CCalibStDatOL.WriteCalibStatusDat();
            this.ListViewUpDate(index, false);
            this.ChangeEnabled(index, true);
        }

        /// <summary>
        /// コンボボックスのSelectedIndexChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbColorimeter_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Combo entries were added in the same order as m_CModuleSettingInfo.Colorimeter,
                // so the combo position indexes that list directly. An exception leaves
                // m_ColorimeterIndex unchanged and is only logged.
                m_ColorimeterIndex = m_CModuleSettingInfo.Colorimeter[cmbColorimeter.SelectedIndex].ID;
            }
            catch (Exception ex)
            {
                string logMsg = "*** !!! ComboBoxSelectedIndexChanged Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
        }
        #endregion

        /// <summary>
        /// 戻るボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReturn_Click(object sender, System.EventArgs e)
        {
            // The one-argument overload stops all timers and saves the focused row before the
            // screen changes.
            this.FormTransition(ButtonKey.Return);
        }

        /// <summary>
        /// 機能ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFunction_Click(object sender, System.EventArgs e)
        {
            using (frmFunction frm = new frmFunction())
            {
                try
                {
                    // GetCalibIndex needs a focused row. Without one the exception is logged and
                    // the dialog is not shown.
                    this.GetCalibIndex();
                    string str = "Function Button Click, CalibIndex = " + m_CalibIndex + ", Colorimeter = " + m_ColorimeterIndex;
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, str);

                    // The dialog receives the unconverted CalibIndex, the chosen colorimeter ID
                    // and the paper name for that index.
                    frm.SetChartPrintInfo(m_CalibIndex, m_ColorimeterIndex, this.GetPaperTypeName(m_CalibIndex));
                    frm.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    string logMsg = "*** !!! Function Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                    CSingleton.Log.FileOut();
                }
                finally
                {
                    // Close runs even after a failure, and the using block then disposes the
                    // dialog.
                    frm.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Sets both the row index and the CalibIndex from the focused row, and every step handler
        /// calls it first. It throws when no row is focused. When the first field is not a number,
        /// TryParse sets m_CalibIndex to 0.
        /// </summary>
        private void GetCalibIndex()
        {
            m_ListViewIndex = this.lstvData.FocusedItem.Index;
            int.TryParse(m_CCalibStDatOL.GetData(m_ListViewIndex)[0], out m_CalibIndex);
        }

        /// <summary>
        /// 変換するCalibIndexを取得する
        /// </summary>
        /// <param name="calibIndex"></param>
        private int ConvertCalibIndex(int calibIndex)
        {
            // In factory mode the service always receives index 0, whatever the row holds. Other
            // modes pass the index through unchanged.
            if (CSingleton.Inf.IsFactoryMode)
            {
                calibIndex = 0;
            }

            return calibIndex;
        }


        #region 補正
        /// <summary>
        /// 補正用チャート印刷ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrintLeft_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetCalibIndex();
                // The controls stay disabled for the whole handler. The finally block enables them
                // again according to the row's status, which may have changed by then.
                this.ChangeEnabled(m_ListViewIndex, false);
                string logMsg = "Correct Chart Print Button Click, List = " + m_ListViewIndex + ", Colorimeter = " + m_ColorimeterIndex;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                // ユーザー確認
                if (CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2500_PRINT_CONFIRMATION, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo)
                    == System.Windows.Forms.DialogResult.Yes)
                {
                    // A Yes answer prints the correction chart with the chosen colorimeter. Print
                    // records the status change through PrintSuccess.
                    this.Print(0, (int)CModuleDef.Chart.Correct, m_ColorimeterIndex);
                }
            }
            catch (Exception ex)
            {
                string logMsg = "*** !!! Correct Chart Print Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
            finally
            {
                // This runs after a No answer and after an exception as well, so the controls
                // always come back.
                this.ChangeEnabled(m_ListViewIndex, true);
                this.SetButtonFocus();
            }
        }

        /// <summary>
        /// 補正用測色ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnColorimetryLeft_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetCalibIndex();
                this.ChangeEnabled(m_ListViewIndex, false);

                // In on-site mode the chart number dialog can cancel the step. In other modes
                // ChartNoInputDlgProc returns true at once.
                if (this.ChartNoInputDlgProc((int)CModuleDef.Chart.Correct))
                {
                    string logMsg = "Correct Chart Colorimetry Button Click, List = " + m_ListViewIndex + ", Colorimeter = " + m_ColorimeterIndex;
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                    // Colorimetry checks the colorimeter match again and, if it holds, leaves this
                    // screen.
                    this.Colorimetry((int)CModuleDef.Chart.Correct);
                }
            }
            catch (Exception ex)
            {
                string logMsg = "*** !!! Correct Chart Colorimetry Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
            finally
            {
                this.ChangeEnabled(m_ListViewIndex, true);
                this.SetButtonFocus();
            }
        }

        /// <summary>
        /// 補正値の作成ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCreate_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetCalibIndex();
                this.ChangeEnabled(m_ListViewIndex, false);
                string logMsg = "Create Correct Value Button Click, List = " + m_ListViewIndex + ", Colorimeter = " + m_ColorimeterIndex;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                // 測色器チェック
                if (!IsCorrespondColorimeter())
                {
                    this.ShowErr2433Dialog();
                    return;     // 分岐後、finallyを行い処理するため
                }

                // The progress dialog stays open while CreateCorrectValue runs. It is closed
                // before the result dialog, and the catch closes it too if creation throws.
                CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41614_CORRECTION_VALUE_CREATING);

                // The correction chart number kept by on-site printing or by the chart number
                // dialog. It can be empty in other modes.
                string chartNo = CSingleton.Temp.OnSiteInfo.CorrectChartNo;
                int retCode = this.CreateCorrectValue(chartNo);

                // 画面表示時間を伸ばす
                if (CSingleton.Inf.IsTranslaterMode)
                {
                    Sleep(3000);
                }

                CMsgDialog.CloseDialog();
                // A return of 0 means both creation and reflection succeeded. Any other code shows
                // the creation failure dialog.
                if (retCode == 0)
                {

                    CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41615_CREATED_CORRECTION_VALUE, 3000);

#region EZiSログアップロード

                    // EZiSかつ機上モード、CorrectChartNoが空ではない、ならApplictioninfoをアップロード
                    bool isValid = true;
                    // Application info is uploaded only in on-site mode and only when a chart
                    // number is known. A failed upload is logged and does not change the result
                    // shown.
                    isValid &= CSingleton.Inf.IsEnabledEZiSOnSite;
                    isValid &= String.IsNullOrEmpty(chartNo) == false;
                    if (isValid)
                    {
                        int index = this.m_CalibIndex;
                        string name = this.GetPaperTypeName(m_CalibIndex);
                        int type = (int)CModuleDef.Chart.Correct; // 固定でcorrect
                        int colorimeter = m_ColorimeterIndex;
                        // The suffix is the local time down to milliseconds, so it differs between
                        // uploads made at different moments.
                        string suffix = "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");

                        CEZiSFileIO fileIO = new CEZiSFileIO();
                        CEZiSFileIO.Error retUpload = fileIO.UploadApplicationInfoXml(index, name, chartNo, type, colorimeter, suffix);
                        if (retUpload != CEZiSFileIO.Error.OK)
                        {
                            logMsg = "Upload ApplicationInfo Failure, ErrorCode = " + retUpload + ", CalibIndex = " + index + ", Name = " + name + ", ChartNo = " + chartNo + ", Type = " + type + ", Colorimeter = " + colorimeter;
                            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                            CSingleton.Log.FileOut();
                        }
                    }
#endregion
                }
                else
                {
                    CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2429_CREATE_FAILURE_CORRECTION_VALUE, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                }

                // The row is rebuilt on both outcomes, because success and failure each change its
                // status.
                this.ListViewUpDate(m_ListViewIndex, false);
            }
            catch (Exception ex)
            {
                CMsgDialog.CloseDialog();
                string logMsg = "*** !!! Create Correct Value Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
            finally
            {
                this.ChangeEnabled(m_ListViewIndex, true);
                this.SetButtonFocus();
            }
        }

        /// <summary>
        /// 補正値を作成する
        /// </summary>
        /// <param name="chartNo"></param>
        /// <returns>0 = 正常に作成, 0以外 = 失敗</returns>
        private int CreateCorrectValue(string chartNo )
        {
            // Creates the values on the service first, then reflects them. On success the row
            // moves to WaitingPrintVerify, and this method returns the code from
            // ReflectCorrectValue, so 0 needs both calls to succeed.
            CCommunication.Error retError = CSingleton.Com.CreateCorrectValue(this.ConvertCalibIndex(m_CalibIndex), m_ColorimeterIndex, chartNo);
            if (retError == CCommunication.Error.CreateSuccess)
            {
                // 反映設定：しない(0)、オフライン(1)、オンライン(2)
                int reflect_type = (int)CCorrectValueCreation.ReflectType.NoRefrect;
                // Reflection is offline when verification is turned off, when auto-reflect is set,
                // or in factory mode. Otherwise nothing is reflected now, and the values wait for
                // the verify step.
                if ((CSingleton.Inf.VerifyEnabled == false) ||      // 現場校正なら自動的に反映
                    m_CModuleSettingInfo.IsAutoReflectEnabled ||    // 検証するが、個体パラで自動反映（ラベル、結果表示）
                    CSingleton.Inf.IsFactoryMode                    // 工場モードなら自動的に反映
                    )
                {
                    reflect_type = (int)CCorrectValueCreation.ReflectType.OfflineReflect;   // オフライン自動
                }

                string logMsg = "ReflectType = " + reflect_type;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                return this.ReflectCorrectValue(m_ColorimeterIndex, reflect_type, (int)CModuleDef.Status.WaitingPrintVerify);
            }
            else
            {
                // A failed creation puts the row back to WaitingColorimetryCorrect and clears its
                // verify result and verify print time. The file is written (and sent outside
                // factory mode), and -1 is returned.
                m_CCalibStDatOL.SetStatus(m_ListViewIndex, (int)CModuleDef.Status.WaitingColorimetryCorrect);  // 作成チャート測色済みに戻す
                m_CCalibStDatOL.DeleteVerifyResult(m_ListViewIndex);
                m_CCalibStDatOL.DeletePrintedTime(m_ListViewIndex, (int)CModuleDef.Chart.Verify);
                // CalibStatus.dat書き込み
                m_CCalibStDatOL.WriteCalibStatusDat();
                if (!CSingleton.Inf.IsFactoryMode)
                {
                    this.SendCalibStatusDat();
                }
            }

            return -1;
        }
        #endregion

        #region 検証

        /// <summary>
        /// 検証用チャート印刷ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPrintRight_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetCalibIndex();
                this.ChangeEnabled(m_ListViewIndex, false);
                string logMsg = "Verify Chart Print Button Click, List = " + m_ListViewIndex + ", Colorimeter = " + m_ColorimeterIndex;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                // 検証用チャートのほうが測色器を多く使う
                if (!CSingleton.Inf.IsEnabledEZiSOnSite && !this.IsCorrespondColorimeter())
                {
                    this.ShowErr2433Dialog();
                    return;     // 分岐後、finallyを行い処理するため
                }

                // ユーザー確認
                if (CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2500_PRINT_CONFIRMATION, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo)
                    == System.Windows.Forms.DialogResult.Yes)
                {
                    this.Print(0, (int)CModuleDef.Chart.Verify, m_ColorimeterIndex);
                }
            }
            catch (Exception ex)
            {
                string logMsg = "*** !!! Verify Chart Print Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
            finally
            {
                this.ChangeEnabled(m_ListViewIndex, true);
                this.SetButtonFocus();
            }
        }

        /// <summary>
        /// 印刷処理
        /// </summary>
        /// <param name="command">印刷指示可を判定するフラグ(不要？)</param>
        /// <param name="chartTypeNo">チャートタイプ：1つ目(補正用:1)のチャート、2つ目(検証用:2)のチャート</param>
        /// <param name="colorimeterType">測色器タイプ</param>
        private void Print(int command, int chartTypeNo, int colorimeterType)
        {
            try
            {
                // A progress dialog is open for the whole call. The catch closes it and rethrows,
                // so the button handler logs the error and enables the controls again.
                CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41689_NOW_PRINTING);

                bool isFactoryMode = false;

                CCommunication.PrintChartRequest printChartRequest = new CCommunication.PrintChartRequest();
                CCommunication.PrintChartReply printChartReply = new CCommunication.PrintChartReply();
                // Factory mode sends CalibIndex 0. The reference value type is 1 in on-site mode
                // and 0 otherwise, and the EZiS account and store IDs go with every request.
                printChartRequest.CalibIndex = this.ConvertCalibIndex(m_CalibIndex);
                printChartRequest.ChartType = chartTypeNo;
                printChartRequest.ColorimeterType = colorimeterType;
                printChartRequest.RefValueType = CSingleton.Inf.IsEnabledEZiSOnSite ? 1 : 0; // EZiSon-siteは測定値を使わない
                printChartRequest.AccountId = CSingleton.Inf.EZiS.AccountId;
                printChartRequest.StoreId = CSingleton.Inf.EZiS.StoreId;
                // isFactoryMode is always false here, whatever the real mode. printChartReply is
                // filled by the call, and its ChartNo is used on success.
                CCommunication.Error retError = CSingleton.Com.PrintColorChart(printChartRequest, 30, 3000, isFactoryMode,ref printChartReply);

                // 画面表示時間を伸ばす
                if (CSingleton.Inf.IsTranslaterMode)
                {
                    Sleep(3000);
                }

                CMsgDialog.CloseDialog();
                if (retError == CCommunication.Error.PrintSuccess)
                {
                    // プリント終了
                    CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41690_PRINTEND, 3000);
                    // The unconverted m_CalibIndex is passed on, so uploads and paper names use
                    // the row's own index even in factory mode.
                    this.PrintSuccess(m_CalibIndex, chartTypeNo, colorimeterType, printChartReply.ChartNo);
                }
                else
                {
                    // A failed print leaves the row status unchanged. Only the error handling for
                    // the service code and reply runs.
                    this.PrintError(retError, printChartReply, this.GetPaperTypeName(m_CalibIndex));
                }
            }
            catch
            {
                CMsgDialog.CloseDialog();
                throw;
            }
        }

        /// <summary>
        /// プリント実行成功時
        /// </summary>
        /// <param name="calibIndex">補正用ケイリヴINDEX</param>
        /// <param name="chartTypeNo">補正、検証のインデックス</param>
        /// <param name="colorimeterType">測色器タイプ</param>
        /// <param name="chartNo">検証用チャート番号(Print完了後のデータを取得してください)</param>
        private void PrintSuccess(
            int calibIndex, 
            int chartTypeNo,
            int colorimeterType,
            string chartNo)
        {
            // Moves the row to the drying status of the printed chart, stamps the print time,
            // starts the dry-time countdown and, when EZiS is on, stores the chart number and
            // uploads print info.
            int index = m_ListViewIndex;
            int nextStatus = (int)CModuleDef.Status.DryingVerify;
            // A correction print also removes any verify print time, so the row's verify print
            // date cell shows empty again.
            if (chartTypeNo == (int)CModuleDef.Chart.Correct)
            {
                nextStatus = (int)CModuleDef.Status.DryingCorrect;
                m_CCalibStDatOL.DeletePrintedTime(index, (int)CModuleDef.Chart.Verify);

                // 工場モードなら該当するCLBここで書き換え＆送信
                if (CSingleton.Inf.IsFactoryMode)
                {
                    // Factory mode rewrites and sends the CLB data file for the chosen
                    // colorimeter. This is before the try, so a failure here throws to the button
                    // handler before the row status changes or the file is sent.
                    this.CLBdatColorimeterUpdate(m_ColorimeterIndex);
                }
            }


            try
            {
                m_CCalibStDatOL.SetStatus(index, nextStatus);
                m_CCalibStDatOL.SetPrintedTime(index, chartTypeNo, DateTime.Now);
                m_CCalibStDatOL.SetColorimeter(index, colorimeterType);
                m_CCalibStDatOL.DeleteVerifyResult(index);      // ゴミ消し

                // CalibStatus.dat書き込み
                m_CCalibStDatOL.WriteCalibStatusDat();
                this.ListViewUpDate(index, false);

                // The timer slot used is the shown row, so it must match the slot that
                // RemainingMinutesUpDate later releases.
                this.RunCountDownTimer(index);      // ここでないとタイマーが機能しない

                if (CSingleton.Inf.IsEnabledEZiS)
                {
                    if (CSingleton.Inf.IsEnabledEZiSOnSite)
                    {
                        // In on-site mode the reply's chart number is kept per chart type. The
                        // chart number dialog and correction value creation read it later.
                        CSingleton.Temp.OnSiteInfo.SetChartNo(chartTypeNo, chartNo);
                    }

                    // 機上モード、または非機上モードの補正用印刷
                    bool isValid = CSingleton.Inf.IsEnabledEZiSOnSite;
                    // Print info is uploaded in on-site mode for either chart, and otherwise only
                    // for the correction chart.
                    isValid |= !CSingleton.Inf.IsEnabledEZiSOnSite && chartTypeNo==(int)CModuleDef.Chart.Correct;

                    if (isValid)
                    { 
                        CEZiSFileIO fileIO = new CEZiSFileIO();
                        CEZiSFileIO.Error retUpload = fileIO.UploadPrintInfoXml(calibIndex,
                                                                               this.GetPaperTypeName(calibIndex), 
                                                                               chartTypeNo,
                                                                               colorimeterType,
                                                                               chartNo);
                        if (retUpload != CEZiSFileIO.Error.OK)
                        {
                            string logMsg = "Upload PrintInfo Failure, ErrorCode = " + retUpload + ", CalibIndex = " + calibIndex + ", Paper = " + GetPaperTypeName(m_CalibIndex) + ", Chart = " + chartTypeNo + ", Colorimeter = " + colorimeterType;
                            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                            CSingleton.Log.FileOut();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure after the status change restores the row with Revert and writes the
                // file again.
                m_CCalibStDatOL.Revert(index);
                m_CCalibStDatOL.WriteCalibStatusDat();
                string logMsg = "*** !!! PrintSuccess Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
            finally
            {
                // Outside factory mode the status file is sent even after a revert, so the
                // receiver gets the restored state.
                if (!CSingleton.Inf.IsFactoryMode)
                {
                    this.SendCalibStatusDat();
                }
            }
        }

        /// <summary>
        /// カウントダウンタイマーを開始する
        /// </summary>
        /// <param name="index"></param>
        private void RunCountDownTimer(int index)
        {
            // Shows the current remaining minutes at once rather than waiting for the first tick.
            this.RemainingMinutesUpDate(index);

            TimerCallback tcb = this.DryTimeCountDown;
            // The first tick falls on the next whole minute counted from the print time. For
            // example, 5 min 20 s elapsed gives Seconds 20 and a due time of 40000 ms, so the tick
            // comes at 6 min, then every 60000 ms.
            int dueTime = (60 - this.GetElapsedTimeSpan(index).Seconds) * 1000;
            // The callback runs on a thread-pool thread, with the row index boxed as its state.
            // The slot is indexed by data row, so the array must be at least as long as the row
            // count built in Load. A timer still in the slot (a chart printed again while drying)
            // is released first.
            this.ReleaseTimer(index);
            m_CountDownTimer[index] = new Timer(tcb, index, dueTime, 60000);
        }

        /// <summary>
        /// 印刷後のプリンタ時間経過カウントダウン
        /// </summary>
        /// <param name="obj"></param>
        private void DryTimeCountDown(object obj)
        {
            // Runs on a thread-pool thread. Invoke runs RemainingMinutesUpDate on the UI thread
            // and waits for it to finish.
            try
            {
                DryTimeCountDownDelegate dtcd = this.RemainingMinutesUpDate;
                if (!this.IsDisposed)
                {
                    this.Invoke(dtcd, (int)obj);
                }
            }
            catch
            {
                // formは破棄されていたときのチェック。Invokeはタイマー開放に少し遅れる。無視するしかない。
            }
        }
        /// <summary>
        /// Has the same signature as RemainingMinutesUpDate so that DryTimeCountDown can pass it to
        /// Invoke.
        /// </summary>
        private delegate void DryTimeCountDownDelegate(int index);
        private delegate void PrintErrorDelegate(int errCode, string[] args);
        private delegate void PrintSuccessDelegate(int calibIndex, int chartType);

        /// <summary>
        /// プリンタ時間の時間とステイタスを更新
        /// </summary>
        /// <param name="index"></param>
        private void RemainingMinutesUpDate(int index)
        {
            // Called on each tick and once straight from RunCountDownTimer. While drying with time
            // left it rewrites the status cell; when time is up it moves the status on and stops
            // the timer. For any other status it only stops the timer.
            int status = 0;
            m_CCalibStDatOL.GetStatus(index, out status);
            if ((status == (int)CModuleDef.Status.DryingCorrect) || (status == (int)CModuleDef.Status.DryingVerify))
            {
                int minutes = this.GetRemainingMinutes(index);
                if (minutes > 0)
                {
                    string remainingMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41618_DRYING_CORRECT);
                    if (status == (int)CModuleDef.Status.DryingVerify)
                    {
                        remainingMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41622_DRYING_VERIFY);
                    }
                    // ColumnNoStatus counts the leading CalibIndex field, which the display row
                    // drops; that is why one is subtracted.
                    int remainingColumnNo = m_CCalibStDatOL.ColumnNoStatus - 1;     // ステイタスカラムは可変かも知れないが、必ず2つ目
                    // For example, a dry time of 30 with 12 minutes elapsed replaces %d with 18.
                    lstvData.Items[index].SubItems[remainingColumnNo].Text = remainingMsg.Replace("%d", minutes.ToString());      // カラム幅を変えないように

                    lstvData.AutoResizeColumn(remainingColumnNo, ColumnHeaderAutoResizeStyle.ColumnContent);
                }
                else
                {
                    // Moves DryingCorrect or DryingVerify on to the next status in memory. This
                    // method neither writes nor sends the file.
                    m_CCalibStDatOL.SetStatus(index, status + 1);

                    // 背景の場合は選択を奪わない
                    int fIndex = 0;
                    try
                    {
                        // FocusedItem can be null. fIndex then stays 0, so row 0 is treated as the
                        // focused row.
                        fIndex = lstvData.FocusedItem.Index;
                    }
                    catch
                    {
                        // ごくまれに発生するFocusdItemが未設定のnullチェック。無視
                    }
                    bool isBackGround = true;
                    // Only the focused row gets its buttons recomputed and keeps the selection. A
                    // background row is rebuilt without taking the selection.
                    if (fIndex == index)
                    {
                        isBackGround = false;
                        this.ChangeEnabled(fIndex, true);
                    }

                    this.ListViewUpDate(index, isBackGround);
                    this.ReleaseTimer(index);       // ここでisDisposedがtrueになるのでListViewUpDateの前で実行してはいけない
                }
            }
            else
            {
                this.ReleaseTimer(index);
            }
        }

        /// <summary>
        /// 経過時間を取得し、残り時間を算出
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private int GetRemainingMinutes(int index)
        {
            // Remaining minutes are the dry time minus elapsed minutes rounded to the nearest
            // whole number: a dry time of 30 with 12.6 minutes elapsed rounds to 13 and leaves 17.
            // Zero or less ends drying.
            TimeSpan passedTime = this.GetElapsedTimeSpan(index);
            int type = 0;
            // The stored colorimeter type indexes m_DryTimeList directly, so it has to be lower
            // than the number of setting files read in GetDryTime.
            m_CCalibStDatOL.GetColorimeter(index, out type);
            int spareTime = m_DryTimeList[type] - System.Convert.ToInt32(passedTime.TotalMinutes);

            return spareTime;
        }

        /// <summary>
        /// ドライ時間から残り時間を取得する
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private TimeSpan GetElapsedTimeSpan(int index)
        {
            int status = 0;
            m_CCalibStDatOL.GetStatus(index, out status);

            // The verify print time is used only when the status equals DryingVerify. Every
            // other status measures from the correction print time.
            int chartTypeNo = (int)CModuleDef.Chart.Correct;
            if (status == (int)CModuleDef.Status.DryingVerify)
            {
                chartTypeNo = (int)CModuleDef.Chart.Verify;
            }

            // The elapsed time is now minus the print time stored for that chart on the row.
            DateTime printTime = new DateTime();
            m_CCalibStDatOL.GetPrintedTime(index, chartTypeNo, out printTime);

            return DateTime.Now - printTime;
        }
        #endregion

        #region 測色
        /// <summary>
        /// 検証用測色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnColorimetryRight_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetCalibIndex();
                this.ChangeEnabled(m_ListViewIndex, false);
                
                // Same flow as the correction colorimetry, but for the verify chart: the on-site
                // chart number dialog first, then Colorimetry.
                if (this.ChartNoInputDlgProc((int)CModuleDef.Chart.Verify))
                {
                    string logMsg = "Verify Chart Colorimetry Button Click, List = " + m_ListViewIndex + ", Colorimeter = " + m_ColorimeterIndex;
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                    this.Colorimetry((int)CModuleDef.Chart.Verify);
                }
            }
            catch (Exception ex)
            {
                string logMsg = "*** !!! Verify Chart Colorimetry Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
            finally
            {
                this.ChangeEnabled(m_ListViewIndex, true);
                this.SetButtonFocus();
            }
        }

        /// <summary>
        /// Only on-site mode asks for a chart number. The dialog starts with the number stored for
        /// that chart; OK stores the entry, Cancel stops the step, and any other result goes on
        /// with the stored number. A dialog failure is logged and stops the step. Other modes
        /// return true.
        /// </summary>
        private bool ChartNoInputDlgProc(int chartTypeNo)
        {
            bool isContinue = true;         // 継続するかのフラグ

            if (CSingleton.Inf.IsEnabledEZiSOnSite)
            {
                string inputChartNo = String.Empty;
                inputChartNo = CSingleton.Temp.OnSiteInfo.GetChartNo(chartTypeNo);

                using (frmM5584_ChartNo_Input frm = new frmM5584_ChartNo_Input(inputChartNo))
                {
                    try
                    {
                        DialogResult ret = frm.ShowDialog(this);

                        if (ret == DialogResult.OK)
                        {
                            string chartNo = frm.GetInputChartNo();
                            CSingleton.Temp.OnSiteInfo.SetChartNo(chartTypeNo, chartNo);
                        }
                        else if (ret == DialogResult.Cancel)
                        {
                            isContinue = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        string logMsg = "*** !!!  Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                        CSingleton.Log.FileOut();
                        isContinue = false;
                    }
                    finally
                    {
                        // Close runs on every path, and the using block then disposes the dialog.
                        frm.Close();
                    }
                }
            }

            return isContinue;
        }

        /// <summary>
        /// 測色
        /// </summary>
        /// <param name="chartTypeNo">測色するチャートの種類</param>
        private void Colorimetry(int chartTypeNo)
        {
            // Checks the colorimeter match, then sets the EyeOne IO flag from the checkbox and the
            // UV flag from the row's stored colorimeter in CSingleton.Temp before the screen
            // changes.
            if (this.IsCorrespondColorimeter())
            {
                int colorimeterType = 0;
                m_CCalibStDatOL.GetColorimeter(m_ListViewIndex, out colorimeterType);
                CSingleton.Temp.IsUseEyeOneIO = ckEyeOneIO.Checked;
                CSingleton.Temp.IsUseEyeOneUV = (colorimeterType == (int)CModuleDef.Colorimeter.EyeOneUV);
                // FormTransition stops every row timer and saves the focused row before the
                // colorimetry screen opens.
                this.FormTransition(ButtonKey.Colorimetry, (CModuleDef.Chart)chartTypeNo, (CModuleDef.Colorimeter)colorimeterType, m_CalibIndex);
            }
            else
            {
                this.ShowErr2433Dialog();
            }
        }
        #endregion

        #region 検証

        #region "ボタン押下処理"

        /// <summary>
        /// 補正値の作成（再補正）ボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVerify_Click(object sender, EventArgs e)
        {
            try
            {
                this.GetCalibIndex();
                this.ChangeEnabled(m_ListViewIndex, false);
                string logMsg = "Verify Button Click, List = " + m_ListViewIndex + ", Colorimeter = " + m_ColorimeterIndex;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                // 測色器チェック
                if (!this.IsCorrespondColorimeter())
                {
                    this.ShowErr2433Dialog();
                    return;     // 分岐後、finallyを行い処理するため
                }

                CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41616_PROCESSING);

                int result = (int)CCorrectValueCreation.VerifyResultType.Error;

                // Translater mode does not measure. Each click raises m_VerifyResult by one and
                // wraps it to the Error value past the maximum (1, or 2 on-site), after a 3 s
                // pause.
                if (CSingleton.Inf.IsTranslaterMode)
                {
                    m_VerifyResult++;  // 結果ダイアログを側だけ確認
                    int max = 1;
                    if (CSingleton.Inf.IsEnabledEZiSOnSite)
                    {
                        max = 2;
                    }

                    if (m_VerifyResult > max)
                    {
                        m_VerifyResult = (int)CCorrectValueCreation.VerifyResultType.Error;
                    }
                    result = m_VerifyResult;

                    // 画面表示時間を伸ばす
                    Sleep(3000);
                }
                else
                {
                    // Verify returns a VerifyResultType code from the DeltaE 2000 comparison, or
                    // Error when the comparison fails.
                    result = this.Verify();
                }

                CMsgDialog.CloseDialog();

                // These defaults hold when the dialog returns anything other than No, Yes or OK:
                // nothing is reflected, and the status becomes WaitingVerify.
                int reflectType = (int)CCorrectValueCreation.ReflectType.NoRefrect;
                int nextStatus = (int)CModuleDef.Status.WaitingVerify;
                // The answer sets the reflect mode and next status. No leaves the values
                // unreflected at WaitingVerify, Yes reflects offline and completes, and OK
                // reflects online and completes.
                DialogResult ret = this.ShowVerifyResultDialog(result);
                switch (ret)
                {

                    case DialogResult.No:           // 後で反映するボタンを押下
                        reflectType = (int)CCorrectValueCreation.ReflectType.NoRefrect;
                        break;

                    case DialogResult.Yes:          // オフライン反映ボタンを押下
                        reflectType = (int)CCorrectValueCreation.ReflectType.OfflineReflect;
                        nextStatus = (int)CModuleDef.Status.Complete;

                        // 最後にやると値が残らない
                        m_CCalibStDatOL.SetVerifyResult(m_ListViewIndex, result);
                        break;

                    case DialogResult.OK:           // 次へボタンを押下
                        reflectType = (int)CCorrectValueCreation.ReflectType.OnlineReflect;
                        nextStatus = (int)CModuleDef.Status.Complete;

                        // 最後にやると値が残らない
                        m_CCalibStDatOL.SetVerifyResult(m_ListViewIndex, result);
                        break;

                }

                // 補正不十分 or チャート不適切等々、OKではない場合
                if ((ret == DialogResult.OK) && (result != (int)CCorrectValueCreation.VerifyResultType.PassVerification))
                {
                    // 未印刷まで戻す
                    nextStatus = (int)CModuleDef.Status.WaitingPrintCorrect;
                }
                // At this point an OK answer without a pass has set nextStatus back to
                // WaitingPrintCorrect, while reflectType is still OnlineReflect.
                logMsg = "ReflectType = " + reflectType;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

                // The return code is not checked. ReflectCorrectValue changes the status and
                // writes the file only when the service reports success.
                this.ReflectCorrectValue(m_ColorimeterIndex, reflectType, nextStatus);

                // 一覧に反映
                this.ListViewUpDate(m_ListViewIndex, false);
            }
            catch (Exception ex)
            {
                CMsgDialog.CloseDialog();
                string logMsg = "*** !!! Verify Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
            finally
            {
                this.ChangeEnabled(m_ListViewIndex, true);
                this.SetButtonFocus();
            }

        }

        /// <summary>
        /// 検証
        /// </summary>
        /// <returns>0：検証失敗、1：検証成功、2：検証フェーズでの再補正成功</returns>
        private int Verify()
        {
            // Compares the standard and measured Lab files for the row's stored colorimeter with
            // DeltaE 2000, and turns the value into a result code with GetVerifyResult.
            int colorimeterType = 0;
            m_CCalibStDatOL.GetColorimeter(m_ListViewIndex, out colorimeterType);

            // The standard list uses the row's CalibIndex as is. The measurement list uses the
            // converted index, which is 0 in factory mode.
            List<string[]> listStandardLab = m_CPathMgr.GetStandardLabList(m_CalibIndex);
            List<string[]> listMeasurementLab = m_CPathMgr.GetMeasurementLabList(this.ConvertCalibIndex(m_CalibIndex));

            // The entry at position 2 of each list, indexed by colorimeter type, is used as the
            // Lab file path for that type.
            string standardLab = listStandardLab[2][colorimeterType];             // StandardLabファイルのファイル名は一定
            string measurementLab = listMeasurementLab[2][colorimeterType];           // MeasurementLabファイルのファイル名は測色器、CalibIndexで変更

            string logMsg = String.Empty;
            logMsg = "StandardLab Path:[" + standardLab + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

            logMsg = "MeasurementLab Path:[" + measurementLab + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);

            double deltaE2k = double.MaxValue;      // 前提条件は、とてつもない値。MAXで問題ない
            CLab fLab = new CLab();
            CLab.Error err = fLab.DeltaE2000(standardLab, measurementLab, out deltaE2k);

            // The factory record is filled before the error check, so it keeps whatever DeltaE2000
            // returned even when the comparison failed.
            m_Factory.ColorimeterType = colorimeterType;
            m_Factory.DeltaE2k = deltaE2k;
            m_Factory.OriginalMeasurementLab = measurementLab;     // ユーザが後からファイル名を手入力することで、
                                                                    // null参照、ファイルに上書き保存してしまう可能性があるので、
                                                                    // ファイルは置いた直後に上書き保存する設計です

            if (err == CLab.Error.OK)
            {
                return this.GetVerifyResult(deltaE2k, colorimeterType);
            }
            else
            {
                logMsg = "Verify Failure, ErrorCode = " + err;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }

            return (int)CCorrectValueCreation.VerifyResultType.Error;
        }
        #endregion

        /// <summary>
        /// 補正値を反映する
        /// </summary>
        /// <param name="colorimeterType">選択した測色器</param>
        /// <param name="reflectType">反映種別</param>
        /// <param name="nextStatusNo">次に設定するStatusNo(補正値の作成ボタン押下でのエラー時、すべての補正済みの値を残すため)</param>
        /// <returns>0正常、0以外失敗</returns>
        private int ReflectCorrectValue(int colorimeterType, int reflectType, int nextStatusNo)
        {
            // Returns 0 when the service reflects and the status is saved, and 1 when the service
            // call fails; in that case the row is untouched and nothing is sent. It returns -1
            // when saving fails after reflection, and the row is reverted.
            CCommunication.Error retError = CSingleton.Com.ReflectCorrectValue(this.ConvertCalibIndex(m_CalibIndex), colorimeterType, reflectType);
            if (retError == CCommunication.Error.ReflectSuccess)
            {
                try
                {
                    // 作成→検証スルーが有る場合を考慮
                    if (nextStatusNo == (int)CModuleDef.Status.WaitingPrintVerify)
                    {
                        // Moving to WaitingPrintVerify clears any verify result and verify print
                        // time, so the verify steps start empty.
                        m_CCalibStDatOL.DeleteVerifyResult(m_ListViewIndex);
                        m_CCalibStDatOL.DeletePrintedTime(m_ListViewIndex, (int)CModuleDef.Chart.Verify);
                    }

                    m_CCalibStDatOL.SetStatus(m_ListViewIndex, nextStatusNo);

                    // CalibStatus.dat書き込み
                    m_CCalibStDatOL.WriteCalibStatusDat();
                }
                catch (Exception ex)
                {
                    m_CCalibStDatOL.Revert(m_ListViewIndex);
                    m_CCalibStDatOL.WriteCalibStatusDat();
                    string logMsg = "*** !!! Send CalibStatusDat Exception !!! ***, Msg=\"" + ex.Message + "\"";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                    CSingleton.Log.FileOut();
                    return -1;
                }
                finally
                {
                    // The finally block also runs after the -1 return, so outside factory mode the
                    // reverted file is still sent.
                    if (!CSingleton.Inf.IsFactoryMode)
                    {
                        // どの場合も、StatusDatは送信する
                        this.SendCalibStatusDat();
                    }
                }
            }
            else
            {
                return 1;
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// コリメータ判定(補正用データの測色器は問わないため)
        /// </summary>
        private bool IsCorrespondColorimeter()
        {
            // True only when the row's colorimeter can be read and equals the combo's ID. Create,
            // Verify, Colorimetry and the non-on-site verify print all check this.
            int colorimeterType = 0;
            CCalibStatusDat.Error err = m_CCalibStDatOL.GetColorimeter(m_ListViewIndex, out colorimeterType);
            if (err != CCalibStatusDat.Error.OK)
            {
                return false;
            }

            if (colorimeterType != m_ColorimeterIndex)
            {
                return false;
            }

            return true;
        }

        #region "一覧"
        /// <summary>
        /// CalibStatus.dat送信
        /// </summary>
        private void SendCalibStatusDat()
        {
            // Sends the file at the status object's own path. A send failure is only logged;
            // nothing is rolled back.
            string datFilePath = m_CCalibStDatOL.DatPath;       // 工場モードはブートモードによって異なる
            CCommunication.Error retError = CSingleton.Com.SendFile(datFilePath);
            if (retError != CCommunication.Error.OK)
            {
                string logMsg = "Send Failure [" + datFilePath + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }

        }

        /// <summary>
        /// ListViewを更新する
        /// </summary>
        /// <param name="index">更新するList:Index</param>
        private void ListViewUpDate(int index, bool isBackGround)
        {
            // Replaces one list row in place: the new item is inserted at index, which pushes the
            // old item to index + 1, and that one is removed.
            string[] list = this.GetDisplayData(index);

            lstvData.BeginUpdate();
            lstvData.Items.Insert(index, new ListViewItem(list));
            lstvData.Items.RemoveAt(index + 1);     // 入れたことで1個増えるので、増えたIndexは抜く
            lstvData.EndUpdate();

            lstvData.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

            // isBackGroundがfalseならフォーカスを立てる
            if (!isBackGround)
            {
                // Foreground updates focus and select the rebuilt item so the same row stays
                // highlighted.
                lstvData.Items[index].Focused = true;
                lstvData.Items[index].Selected = true;
            }
        }

        /// <summary>
        /// 一覧表示用データ取得
        /// </summary>
        /// <returns>一覧表示用データ（現場校正はServer（デフォルト）と同じ、工場モードは2段目の測色器固定）</returns>
        private List<string[]> GetDisplayData()
        {
            List<string[]> list = new List<string[]>();

            // Factory mode shows only data row 0; other modes show every data row. A row whose
            // message ID fields include an empty one comes back null and is not added.
            int max = 0;
            if (CSingleton.Inf.IsFactoryMode)
            {
                max = 1;
            }
            else
            {
                max = m_CCalibStDatOL.GetData().Count;
            }

            for (int i = 0; i < max; i++)
            {
                string[] data = this.GetDisplayData(i);
                if (data != null)
                {
                    list.Add(data);
                }
            }

            return list;
        }

        /// <summary>
        /// 一覧表示用データ取得（表示用に文字列設定）
        /// </summary>
        /// <param name="index">行数</param>
        /// <returns>一覧表示用データ</returns>
        private string[] GetDisplayData(int index)
        {
            // 先頭のCalibIndex（増減で意味ないので）を削った配列を作る
            string[] orgData = new String[m_CCalibStDatOL.GetData(index).Length - 1];
            // Drops field 0, the CalibIndex, so a status object column number n becomes display
            // column n - 1.
            Array.Copy(m_CCalibStDatOL.GetData(index), 1, orgData, 0, orgData.Length);

            string[] dstData = new String[orgData.Length];
            dstData = (string[])orgData.Clone();

            // 背景に表示する値
            dstData[m_CCalibStDatOL.ColumnNoColorimeter - 1] = this.ConvertToStringColorimeter(index);
            dstData[m_CCalibStDatOL.ColumnNoStatus - 1] = this.ConvertToStringStatus(index);
            dstData[m_CCalibStDatOL.ColumnNoVerifyResult - 1] = this.ConvertToStringVerifyResult(index);
            dstData[m_CCalibStDatOL.ColumnNoDateTimeCorrect - 1] = this.ConvertToDateTimeFormat(index, (int)CModuleDef.Chart.Correct);    // 印刷日時（補正）
            dstData[m_CCalibStDatOL.ColumnNoDateTimeVerify - 1] = this.ConvertToDateTimeFormat(index, (int)CModuleDef.Chart.Verify);      // 印刷日時（検証）

            // MessageTable対応
            for (int i = 0; i < m_CCalibStDatOL.ColumnNoColorimeter - 1; i++)
            {
                if (String.IsNullOrEmpty(orgData[i]))
                {
                    dstData = null;
                    break;
                }
                
                int msgId = 0;
                int.TryParse(orgData[i], out msgId);
                dstData[i] = CSingleton.Msg.GetMessage(this.DependenceConverter(msgId));
            }

            if (dstData != null)
            {
                return (string[])dstData.Clone();       // 不要かも。参照渡ししていないため
            }

            return null;       // NULL返しは表示していいものかという問題がある
        }

        /// <summary>
        /// ブートモード依存するメッセージIDを差し替える関数
        /// </summary>
        /// <param name="msgId"></param>
        /// <returns></returns>
        private int DependenceConverter(int msgId)
        {
            // Only the FF boot mode changes IDs: 41725 becomes 41891 and 41726 becomes 41892.
            // Every other mode or ID passes through unchanged.
            int ret = msgId;
            switch (CSingleton.Inf.BootMode)
            {
                case (int)CModuleDef.BootMode.TALMEVEX:
                case (int)CModuleDef.BootMode.BERG:
                    ret = msgId;
                    break;

                case (int)CModuleDef.BootMode.FF:
                    if (msgId == 41725)
                    {
                        ret = 41891;
                    }
                    else if (msgId == 41726)
                    {
                        ret = 41892;
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 測色器を文字に変換
        /// </summary>
        /// <returns>指定したIndexの表示用データ測色器</returns>
        private string ConvertToStringColorimeter(int index)
        {
            // Gives an empty cell when the row has no readable colorimeter, and otherwise the
            // colorimeter's message text.
            int type = 0;
            CCalibStatusDat.Error err = m_CCalibStDatOL.GetColorimeter(index, out type);
            if (err != CCalibStatusDat.Error.OK)
            {
                return String.Empty;
            }

            return this.GetColorimeterName(type);
        }

        /// <summary>
        /// ステイタス番号を文字に変換
        /// （メッセージID定数は１始まりのため、Indexと一致させたらそのままConvert()）
        /// </summary>
        /// <returns>指定したIndexの表示用データステイタス</returns> 
        private string ConvertToStringStatus(int index)
        {
            string retMsg = String.Empty;
            string tmpMsg = String.Empty;
            int tmpStatus = 0;
            m_CCalibStDatOL.GetStatus(index, out tmpStatus);

            // Drying statuses show their message with %d replaced by -, until the timer writes
            // real minutes into the cell.
            switch (tmpStatus)
            {
                case (int)CModuleDef.Status.WaitingPrintCorrect:
                    retMsg = CSingleton.Msg.GetMessage(41617);
                    break;
                case (int)CModuleDef.Status.DryingCorrect:
                    tmpMsg = CSingleton.Msg.GetMessage(41618);
                    retMsg = tmpMsg.Replace("%d","-");
                    break;

                case (int)CModuleDef.Status.WaitingColorimetryCorrect:
                    retMsg = CSingleton.Msg.GetMessage(41619);
                    break;

                // The WaitingCreateCorrect text depends on the auto-reflect setting, just as the
                // create label and button text do in InitializeControl.
                case (int)CModuleDef.Status.WaitingCreateCorrect:
                    if (m_CModuleSettingInfo.IsAutoReflectEnabled)
                    {
                        retMsg = CSingleton.Msg.GetMessage(42192);
                    }
                    else
                    {
                        retMsg = CSingleton.Msg.GetMessage(41620);
                    }
                    break;

                case (int)CModuleDef.Status.WaitingPrintVerify:
                    retMsg = CSingleton.Msg.GetMessage(41621);
                    break;

                case (int)CModuleDef.Status.DryingVerify:
                    tmpMsg = CSingleton.Msg.GetMessage(41622);
                    retMsg = tmpMsg.Replace("%d", "-");
                    break;

                case (int)CModuleDef.Status.WaitingColorimetryVerify:
                    retMsg = CSingleton.Msg.GetMessage(41623);
                    break;

                case (int)CModuleDef.Status.WaitingVerify:
                    retMsg = CSingleton.Msg.GetMessage(41624);
                    break;

                case (int)CModuleDef.Status.Complete:
                    // 一旦はその他の扱い
                    retMsg = CSingleton.Msg.GetMessage(7852);
                    // In on-site mode a completed row whose verify result reads 0 shows the same
                    // text as a row waiting for the correction print.
                    if (CSingleton.Inf.IsEnabledEZiSOnSite)
                    {
                        // 検証確認画面にて「NG」を押下
                        int verifyResult = 0;
                        m_CCalibStDatOL.GetVerifyResult(index, out verifyResult);
                        if (verifyResult == 0)
                        {
                            retMsg = CSingleton.Msg.GetMessage(41617);
                        }
                    }
                    break;

                default:
                    // Any status without a case shows the same text as WaitingPrintCorrect.
                    retMsg = CSingleton.Msg.GetMessage(41617);
                    break;
            }

            return retMsg;
        }

        /// <summary>
        /// 検証結果番号を文字列に変換
        /// （メッセージID定数は１始まりのため、Indexと一致させたらそのままConvert()）
        /// </summary>
        /// <returns>
        /// 指定したIndexの表示用データ検証結果</returns>
        private string ConvertToStringVerifyResult(int index)
        {
            string retMsg = String.Empty;
            int tmpResult = 0;
            // No stored result gives an empty cell. A result other than the three handled types
            // also gives an empty string.
            CCalibStatusDat.Error err = m_CCalibStDatOL.GetVerifyResult(index, out tmpResult);
            if (err != CCalibStatusDat.Error.OK)
            {
                return string.Empty;
            }

            switch (tmpResult)
            {
                case (int)CCorrectValueCreation.VerifyResultType.LooseTolerance:
                    retMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41665_FAILED);
                    break;

                case (int)CCorrectValueCreation.VerifyResultType.PassVerification:
                    retMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41664_PASSED);
                    break;

                case (int)CCorrectValueCreation.VerifyResultType.OK:
                    retMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_8592_WARNING);
                    break;
            }

            return retMsg;
        }

        /// <summary>
        /// 印刷日時を文字に変換（文字変換方法 = ファイルに記載）
        /// </summary>
        /// <param name="index"></param>
        /// <param name="chartTypeNo">
        /// 補正用印刷、検証用印刷のためのインデックス。Const定数クラスと同じ番号</param>
        /// <returns>指定したIndexの表示用データ経過時間を日時変換した結果</returns>
        private string ConvertToDateTimeFormat(int index, int chartTypeNo)
        {
            DateTime tmpDateTime = new DateTime();
            // Empty when that chart has no print time; otherwise the time is formatted with the
            // configured date format.
            CCalibStatusDat.Error err = m_CCalibStDatOL.GetPrintedTime(index, chartTypeNo, out tmpDateTime);
            if (err != CCalibStatusDat.Error.OK)
            {
                return string.Empty;
            }

            return tmpDateTime.ToString(CSingleton.Inf.DateFormat);
        }
        #endregion

        #region DISABLE
        /// <summary>
        /// ボタンを押下できないようにする
        /// </summary>
        /// <param name="listViewIndex">その時に更新するListViewIndex</param>
        /// <param name="isEnabled">コントロールの使用可不可 true=使用可能, false=使用不可</param>
        private void ChangeEnabled(int listViewIndex, bool isEnabled)
        {
            // Disabling turns off both chart groups, the return, function and status buttons, and
            // the MDI parent's minimize button. Enabling turns these back on, then sets each step
            // button and its label from IsButtonEnabled. Each group ends up enabled only if one of
            // its three buttons is.
            m_isCtrlEnabled = isEnabled;                       // ★このDialogのみ有効にする

            grpChartLeft.Enabled = isEnabled;                  // 印刷（補正用）
            grpChartRight.Enabled = false;                     // 印刷（検証用）

            btnReturn.Enabled = isEnabled;
            btnFunction.Enabled = isEnabled;

            btnChangeStatus.Enabled = isEnabled;

            // 親フォームの最小化ボタンも制御する。
            if ((MdiParent as frmMdiBase) != null) ((frmMdiBase)MdiParent).MinimizeEnabled = isEnabled;

            if (isEnabled)
            {
                // 校正・検証を使う、使わないの判断
                if (CSingleton.Inf.VerifyEnabled)
                {
                    grpChartRight.Enabled = true;                   // 印刷（検証用）
                }

                bool isStandAlone = CSingleton.Inf.IsStandAlone;

                // i is both the position in the control arrays and the ButtonID value passed to
                // IsButtonEnabled.
                for (int i = 0; i < m_btnArray.Length; i++)
                {
                    m_btnArray[i].Enabled = this.IsButtonEnabled(listViewIndex, i, isStandAlone);
                    m_lblArray[i].Enabled = m_btnArray[i].Enabled;
                }

                //　ボタンをまとめて制御する
                grpChartLeft.Enabled = btnPrintLeft.Enabled | btnColorimetryLeft.Enabled | btnCreate.Enabled;
                grpChartRight.Enabled = btnPrintRight.Enabled | btnColorimetryRight.Enabled | btnVerify.Enabled;
            }
        }

        /// <summary>
        /// 押下できるボタンにフォーカスを設定する
        /// </summary>
        private void SetButtonFocus()
        {
            // Scans from the last step backwards, so focus lands on the furthest enabled step.
            // Nothing is focused when no step is enabled.
            for (int i = m_btnArray.Length - 1; i >= 0; i--)
            {
                if (this.m_btnArray[i].Enabled)
                {
                    this.m_btnArray[i].Focus();
                    break;
                }
            }
        }

        /// <summary>
        /// 測色器ごとのドライ時間を取得する
        /// </summary>
        /// <returns>ドライ時間の一覧</returns>
        private List<int> GetDryTime()
        {
            List<int> dryTimeList = new List<int>();
            // Reads DryTime from the SETTING section of each file in the list at position 1, in
            // order, so a file's position is the colorimeter type it serves. A missing or
            // non-numeric value gives 0, which ends drying at the first check.
            List<string[]> iniList = m_CPathMgr.GetSettingIniList();
            int dryTime = 0;
            CIni ini = new CIni();
            for (int i = 0; i < iniList[1].Length; i++)
            {
                ini.SetIniFilePath(iniList[1][i]);
                int.TryParse(ini.GetIniString("SETTING", "DryTime"), out dryTime);
                dryTimeList.Add(dryTime);
            }

            return dryTimeList;
        }

        /// <summary>
        /// タイマーを解放する
        /// </summary>
        /// <param name="index"></param>
        private void ReleaseTimer(int index)
        {
            try
            {
                // Disposes the slot's timer but leaves the reference in the array. A later call
                // for the same slot disposes it again.
                if (m_CountDownTimer[index] != null)
                {
                    m_CountDownTimer[index].Dispose();
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }

        /// <summary>
        /// 測色器名を取得する
        /// </summary>
        /// <param name="id">測色器ID</param>
        /// <returns>測色器名</returns>
        private string GetColorimeterName(int id)
        {
            int msgId = 0;
            // Linear search by ID. With duplicate IDs the last match wins; with no match, message
            // ID 0 is looked up.
            for (int i = 0; i < m_CModuleSettingInfo.Colorimeter.Count; i++)
            {
                if (m_CModuleSettingInfo.Colorimeter[i].ID == id)
                {
                    msgId = m_CModuleSettingInfo.Colorimeter[i].MsgID;
                }
            }

            return CSingleton.Msg.GetMessage(msgId);
        }

        #region "ボタンのEnable制御"
        /// <summary>
        /// ボタンを押下できるか
        /// </summary>
        /// <param name="listViewIndex">リストビューの何Index目か</param>
        /// <param name="btnIndex">押下できるか検証するボタン</param>
        /// <param name="isStandAlone">スタンドアロンモードなら、作成、検証の印刷は使用できない</param>
        /// <returns>true=押下できる,false=押下できない</returns>
        private bool IsButtonEnabled(int listViewIndex, int btnIndex, bool isStandAlone)
        {
            int calibStatus = 0;
            try
            {
                // The status is read from the raw row at ColumnNoStatus, without dropping the
                // leading field. A value that cannot be parsed, or one below 0 or above Complete,
                // counts as 0.
                calibStatus = Int32.Parse(this.m_CCalibStDatOL.GetData()[listViewIndex][m_CCalibStDatOL.ColumnNoStatus]);
                if ((calibStatus < 0) || (calibStatus > (int)CModuleDef.Status.Complete))
                {
                    calibStatus = 0;        // 未印刷の扱い
                }
            }
            catch
            {
                calibStatus = 0;        // 未印刷の扱い
            }

            // On-site rules take priority over remote rules, and remote rules over normal ones.
            if (CSingleton.Inf.IsEnabledEZiSOnSite)
            {
                return this.IsButtonEnabledForOnSite(calibStatus, btnIndex);
            }
            else if (CSingleton.Inf.IsEnabledEZiS)
            {
                return this.IsButtonEnabledForRemote(calibStatus, btnIndex);
            }
            else
            {
                return this.IsButtonEnabledForNormal(calibStatus, btnIndex, isStandAlone);
            }
        }

        private bool IsButtonEnabledForNormal(int calibStatus, int btnIndex, bool isStandAlone)
        {
            // Each step is allowed once the row reaches that step's waiting status, and stays
            // allowed at later statuses, so earlier steps can be redone. Stand-alone mode blocks
            // both prints, create and verify, which leaves only the two colorimetry buttons.
            bool isEnabled = false;
            switch (btnIndex)
            {
                case (int)ButtonID.PrintCorrect:
                    if ((calibStatus >= (int)CModuleDef.Status.WaitingPrintCorrect) && (isStandAlone == false))
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.ColorimetryCorrect:
                    if (calibStatus >= (int)CModuleDef.Status.WaitingColorimetryCorrect)
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.Create:
                    if ((calibStatus >= (int)CModuleDef.Status.WaitingCreateCorrect) && (isStandAlone == false))
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.PrintVerify:
                    if ((calibStatus >= (int)CModuleDef.Status.WaitingPrintVerify) && (isStandAlone == false))
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.ColorimetryVerify:
                    if (calibStatus >= (int)CModuleDef.Status.WaitingColorimetryVerify)
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.Verify:
                    if ((calibStatus >= (int)CModuleDef.Status.WaitingVerify) && (isStandAlone == false))
                    {
                        isEnabled = true;
                    }
                    break;
            }

            return isEnabled;
        }

        private bool IsButtonEnabledForRemote(int calibStatus, int btnIndex)
        {
            // Remote mode allows only the correction print, at any status from WaitingPrintCorrect
            // upward. Every other button stays off.
            bool isEnabled = false;
            switch (btnIndex)
            {
                case (int)ButtonID.PrintCorrect:
                    if (calibStatus >= (int)CModuleDef.Status.WaitingPrintCorrect)
                    {
                        isEnabled = true;
                    }
                    break;
            }

            return isEnabled;
        }

        /// <summary>
        /// In on-site mode the rules are ranges rather than thresholds, so steps can be repeated.
        /// Print correct is allowed up to WaitingCreateCorrect, colorimetry correct from 2 up to
        /// WaitingCreateCorrect, and create only at exactly WaitingCreateCorrect.
        /// </summary>
        private bool IsButtonEnabledForOnSite(int calibStatus, int btnIndex)
        {
            bool isEnabled = false;
            switch (btnIndex)
            {
                case (int)ButtonID.PrintCorrect:
                    if (((int)CModuleDef.Status.WaitingPrintCorrect <= calibStatus) && (calibStatus <= (int)CModuleDef.Status.WaitingCreateCorrect))       // OffLine反映以外
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.ColorimetryCorrect:
                    if (((int)CModuleDef.Status.WaitingColorimetryCorrect <= calibStatus) && (calibStatus <= (int)CModuleDef.Status.WaitingCreateCorrect))       // 補正用チャート印刷以上、OffLine反映以外
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.Create:
                    if (calibStatus == (int)CModuleDef.Status.WaitingCreateCorrect)
                    {
                        isEnabled = true;
                    }
                    break;

                // The verify print is allowed at every status from WaitingPrintCorrect through
                // Complete.
                case (int)ButtonID.PrintVerify:
                    if (((int)CModuleDef.Status.WaitingPrintCorrect <= calibStatus) && (calibStatus <= (int)CModuleDef.Status.Complete))
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.ColorimetryVerify:
                    // Colorimetry verify is enabled below 4 or above DryingVerify, which leaves out
                    // the statuses from 4 to DryingVerify.
                    if (((int)CModuleDef.Status.WaitingPrintVerify > calibStatus) || (calibStatus > (int)CModuleDef.Status.DryingVerify))
                    {
                        isEnabled = true;
                    }
                    break;

                case (int)ButtonID.Verify:
                    // Verify is enabled below 4 or above WaitingColorimetryVerify, which leaves out
                    // the statuses from 4 to WaitingColorimetryVerify.
                    if (((int)CModuleDef.Status.WaitingPrintVerify > calibStatus) || (calibStatus > (int)CModuleDef.Status.WaitingColorimetryVerify))
                    {
                        isEnabled = true;
                    }
                    break;
            }

            return isEnabled;
        }
        #endregion

        /// <summary>
        /// 画面遷移する
        /// </summary>
        /// <param name="btnKey">ボタン情報</param>
        private void FormTransition(ButtonKey btnKey)
        {
            // Defaults for screens that need no chart data: the correction chart, EyeOne and index
            // 0.
            this.FormTransition(btnKey, CModuleDef.Chart.Correct, CModuleDef.Colorimeter.EyeOne, 0);
        }

        /// <summary>
        /// 画面遷移する
        /// </summary>
        /// <param name="btnKey">ボタン情報</param>
        /// <param name="chart">測色チャートタイプ</param>
        /// <param name="colorimeter">測色器</param>
        /// <param name="calibIndex">補正用CalibIndex</param>
        private void FormTransition(ButtonKey btnKey, CModuleDef.Chart chart, CModuleDef.Colorimeter colorimeter, int calibIndex)
        {
            // タイマー解放
            if (m_CountDownTimer != null)
            {
                // Every row's timer is stopped first; otherwise the callbacks would keep invoking
                // RemainingMinutesUpDate on this form.
                for (int i = 0; i < m_CountDownTimer.Length; i++)
                {
                    this.ReleaseTimer(i);
                }
            }

            // 選択したリストを保存
            if (this.lstvData.FocusedItem != null)
            {
                // Saved so that Activated can focus the same row again when this screen comes
                // back.
                CSingleton.Temp.ListViewIndex = this.lstvData.FocusedItem.Index;
            }
            else if (this.lstvData.SelectedItems.Count > 0)
            {
                CSingleton.Temp.ListViewIndex = this.lstvData.SelectedItems[0].Index;
            }

            this.ScreenTransition(btnKey, chart, colorimeter, calibIndex);
        }

        /// <summary>
        /// 測色器が異なる旨のダイアログを表示する
        /// </summary>
        private void ShowErr2433Dialog()
        {
            // The message names the colorimeter stored on the row, which is the one the combo has
            // to match.
            int type = 0;
            m_CCalibStDatOL.GetColorimeter(m_ListViewIndex, out type);
            CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2433_COLORIMETER_DIFFERENT_CORRECT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK, new string[] { this.GetColorimeterName(type) });
        }

        /// <summary>
        /// 検証判定結果ダイアログを返す。
        /// </summary>
        /// <param name="verifyResult">検証判定結果0：検証失敗、1：検証成功、2：検証フェーズでの再補正成功</param>
        /// <returns>YesNoキャンセルダイアログ結果（基本的に工場モード、現場校正で異なるが、現場校正/個体パラでは「はい」「いいえ」ボタン処理を「次へ「「あとで反映」に置き換える処理を含む。 </returns>
        private DialogResult ShowVerifyResultDialog(int verifyResult)
        {
            // Factory mode always answers Yes, so the result is reflected offline and the status
            // moves to Complete whatever the DeltaE outcome.
            if (CSingleton.Inf.IsFactoryMode)
            {
                string dE2k = "[NG]";
                if (verifyResult == (int)CCorrectValueCreation.VerifyResultType.PassVerification)
                {
                    dE2k = "[OK]";
                }

                // Shows the DeltaE value kept by Verify, marked [OK] only for a pass. It then
                // stores the result and renames the measurement backup.
                string msg = "DeltaE2000 = " + m_Factory.DeltaE2k + Environment.NewLine + "Result -> " + dE2k;
                CMsgDialog.ShowMessageDialog(this, msg, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);

                m_Factory.VerifyResult = verifyResult;

                this.RenameFactoryBackUpMeasurementLab();
                return DialogResult.Yes;
            }

            // On-site mode shows one confirmation with the result text and returns whatever that
            // dialog returns. Results other than pass or OK show the failed text.
            if (CSingleton.Inf.IsEnabledEZiSOnSite)
            {
                // EZiSon-site時の検証結果を表示する「検証チャートの色を確認してください」
                string verifyResultMsg = String.Empty;
                switch (verifyResult)
                {
                    case (int)CCorrectValueCreation.VerifyResultType.PassVerification:
                        verifyResultMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41664_PASSED);
                        break;
                    case (int)CCorrectValueCreation.VerifyResultType.OK:
                        verifyResultMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_8592_WARNING);
                        break;

                    case (int)CCorrectValueCreation.VerifyResultType.LooseTolerance:
                    default:
                        verifyResultMsg = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41665_FAILED);
                        break;

                }

                return CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2516_CONFIRM_RESULT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK, new string[] {verifyResultMsg});
            }

            // Other modes ask Yes or No. The message depends on pass versus anything else and on
            // the auto-reflect setting.
            switch (verifyResult)
            {
                case (int)CCorrectValueCreation.VerifyResultType.PassVerification:
                    if (m_CModuleSettingInfo.IsAutoReflectEnabled)
                    {
                        return CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2512_VERIFY_OK, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
                    }

                    return CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2435_VERIFY_OK, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);

                case (int)CCorrectValueCreation.VerifyResultType.Error:
                default:
                    if (m_CModuleSettingInfo.IsAutoReflectEnabled)
                    {
                        return CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2513_VERIFY_NG, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
                    }

                    return CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2436_VERIFY_NG, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
            }
        }

        /// <summary>
        /// 工場モードで、検証ファイルをリネームする
        /// </summary>
        private void RenameFactoryBackUpMeasurementLab()
        {
            try
            {
                // [XX]_[yyyyMMdd_hhmmss]_[種別or測色器]_[OK|NG].Lab
                // File名の末尾を取得
                string suffix = LabelAttribute.GetLabel<FactoryBackupMeasurementLabAttribute>((CModuleDef.Colorimeter)m_Factory.ColorimeterType);

                string verifyResult = "[NG]";
                if (m_Factory.VerifyResult == (int)CCorrectValueCreation.VerifyResultType.PassVerification)
                {
                    verifyResult = "[OK]";
                }

                // The new name is the measurement file's base name, then the serial number, the
                // local time to the second, the colorimeter suffix and [OK] or [NG], with the
                // original extension kept.
                string retName = Path.GetFileNameWithoutExtension(m_CPathMgr.File.MeasurementLab) // キャリブレーション対象のファイル名なら連番は増えない
                                    + "_[" + CSingleton.Inf.SerialNo + "]"
                                    + "_[" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "]"
                                    + "_" + suffix + "_" + verifyResult 
                                    + Path.GetExtension(m_CPathMgr.File.MeasurementLab);
                string srcFile = m_CPathMgr.FactoryBackUpMeasurementLabPath;    // ファイル名も含めて。
                string dstFile = Path.GetDirectoryName(srcFile) + @"\" + retName;

                // An existing backup file is moved to the new name. Otherwise the Lab file Verify
                // used is copied, with overwriting allowed. Any failure is only logged.
                if (File.Exists(srcFile))
                {
                    File.Move(srcFile, dstFile);
                }
                else
                {
                    CFileUtility.CopyFile(m_Factory.OriginalMeasurementLab, dstFile, true);
                }
            }
            catch
            {
                string logMsg = "RenameFactoryBackUpMeasurementLab Failure";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();
            }
        }

        /// <summary>
        /// 工場モードで、CLBdat書き換え、送信処理
        /// </summary>
        /// <param name="colorimeterType"></param>
        private void CLBdatColorimeterUpdate(int colorimeterType)
        {
            int bootMode = CSingleton.Inf.BootMode;
            string printerName = CSingleton.Inf.PrinterName;
            string serialNo = CSingleton.Inf.SerialNo;

            // Writes the colorimeter folder name as the default into the CLB data file, then sends
            // the file. Either failure throws, which PrintSuccess lets through before the row
            // status changes.
            CCLBdat clbDat = new CCLBdat(bootMode, serialNo);
            string datPath = clbDat.DatPath;
            string colorimeterFolderName = m_CPathMgr.Folder.GetColorimeterFolderName(colorimeterType);
            CCLBdat.Error retError = clbDat.WriteDefaultColorimeter(colorimeterFolderName); // ファイル名を含める想定の変数名
            if (retError != CCLBdat.Error.OK)
            {
                throw new Exception("Update CLB*.dat Failure, result = " + retError);
            }

            CCommunication.Error retComErr = CSingleton.Com.SendFile(datPath);
            if (retComErr != CCommunication.Error.OK)
            {
                throw new Exception("Send CLB*.dat Failure");
            }
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// 初期化処理
        /// </summary>
        private void InitializeControl()
        {
            // The control arrays must exist before any ChangeEnabled or SetButtonFocus call.
            this.CreateControlArray();

            // ListView初期化処理
            this.clmColorimeter.Text = CSingleton.Msg.GetMessage(41601);
            this.clmStatus.Text = CSingleton.Msg.GetMessage(40849);
            this.clmVerifyResult.Text = CSingleton.Msg.GetMessage(41596);
            this.clmPrintDate1.Text = CSingleton.Msg.GetMessage(41597);
            this.clmPrintDate2.Text = CSingleton.Msg.GetMessage(41598);
            

            // 測色器初期化処理
            for (int i = 0; i < m_CModuleSettingInfo.Colorimeter.Count; i++)
            {
                cmbColorimeter.Items.Add(CSingleton.Msg.GetMessage(m_CModuleSettingInfo.Colorimeter[i].MsgID));
            }

            // The default selection is colorimeter ID 1. In factory mode it becomes ID 0 when the
            // first controller colorimeter reports it is connected.
            this.SelectCmbColorimeter(1);   // 初期値は分光測色器
            if (CSingleton.Inf.IsFactoryMode && CSingleton.Ctrl.ColorimeterList[0].IsConnected())
            {
                this.SelectCmbColorimeter(0);       // EyeOneが接続されていたら初期値はEyeOne
            }

            // チャートエリア初期化
            this.grpChartLeft.Text = CSingleton.Msg.GetMessage(41604);
            this.grpChartRight.Text = CSingleton.Msg.GetMessage(41610);

            // ラベル初期化処理
            this.lblColorimeter.Text = CSingleton.Msg.GetMessage(41601);

            this.lblPrintLeft.Text = CSingleton.Msg.GetMessage(41604);
            this.lblPrintRight.Text = CSingleton.Msg.GetMessage(41610);

            this.lblColorimetryLeft.Text = CSingleton.Msg.GetMessage(41606);
            this.lblColorimetryRight.Text = CSingleton.Msg.GetMessage(41612);
            this.lblVerify.Text = CSingleton.Msg.GetMessage(41613);

            // These texts overwrite the ones set just above for the same two labels.
            this.lblPrintLeft.Text = CSingleton.Msg.GetMessage(41605);
            this.lblPrintRight.Text = CSingleton.Msg.GetMessage(41611);

            // ボタン初期化処理
            this.btnPrintLeft.Text = CSingleton.Msg.GetMessage(41608);
            this.btnPrintRight.Text = CSingleton.Msg.GetMessage(41608);

            this.btnColorimetryLeft.Text = CSingleton.Msg.GetMessage(41609);
            this.btnColorimetryRight.Text = CSingleton.Msg.GetMessage(41609);
            this.btnVerify.Text = CSingleton.Msg.GetMessage(41637);

            this.btnReturn.Text = CSingleton.Msg.GetMessage(20125);
            // ボタンを共用しているために、条件分岐する
            if (m_CModuleSettingInfo.IsAutoReflectEnabled)
            {
                this.lblCreate.Text = CSingleton.Msg.GetMessage(42191);
                this.btnCreate.Text = CSingleton.Msg.GetMessage(40022);
            }
            else
            {
                this.lblCreate.Text = CSingleton.Msg.GetMessage(41607);
                this.btnCreate.Text = CSingleton.Msg.GetMessage(41078);
            }

            this.btnFunction.Text = CSingleton.Msg.GetMessage(2736);
            // The function button shows only when the settings enable it and on-site mode is off.
            this.btnFunction.Visible = m_CModuleSettingInfo.IsFunctionBtnEnabled && !CSingleton.Inf.IsEnabledEZiSOnSite;

            // Designerではうまく位置、大きさを決められないのでここで
            this.cmbColorimeter.Left = this.lblColorimeter.Right + 10;
            // 開発用
            this.btnChangeStatus.Visible = CSingleton.Inf.IsTranslaterMode;
            // The EyeOne IO checkbox shows only in translater factory mode. Its state starts from
            // CSingleton.Temp, and Colorimetry copies it back there.
            this.ckEyeOneIO.Visible = CSingleton.Inf.IsTranslaterMode && CSingleton.Inf.IsFactoryMode;
            this.ckEyeOneIO.Checked = CSingleton.Temp.IsUseEyeOneIO;
        }

        /// <summary>
        /// 一覧にヘッダカラムを追加
        /// </summary>
        private void AddColumns()
        {
            // The header data has one leading field for CalibIndex, and the designer's columns
            // already sit at the end. So len is header fields minus designer columns minus one:
            // for example, 8 fields and 5 columns add 2 columns at the front.
            int len = m_CCalibStDatOL.HeaderData.Length - this.lstvData.Columns.Count - 1;
            for (int i = 0; i < len; i++)
            {
                ColumnHeader header = new ColumnHeader();
                int msgId = 0;
                int.TryParse(m_CCalibStDatOL.HeaderData[i + 1], out msgId);

                header.Text = CSingleton.Msg.GetMessage(msgId);
                this.lstvData.Columns.Insert(i, header);
            }
        }

        /// <summary>
        /// ラベルとボタンに配列をセットする
        /// </summary>
        private void CreateControlArray()
        {
            // The order must match ButtonID. Labels and buttons share an index, so ChangeEnabled
            // can mirror each button's state onto its label.
            m_lblArray = new Label[] 
            {
                this.lblPrintLeft,
                this.lblColorimetryLeft,
                this.lblCreate,
                this.lblPrintRight,
                this.lblColorimetryRight,
                this.lblVerify,
            };

            m_btnArray = new Button[] 
            {
                this.btnPrintLeft,
                this.btnColorimetryLeft,
                this.btnCreate,
                this.btnPrintRight,
                this.btnColorimetryRight,
                this.btnVerify,
            };
        }

        /// <summary>
        /// 測色器を指定する
        /// </summary>
        /// <param name="colorimeterType">指定する測色器</param>
        private void SelectCmbColorimeter(int colorimeterType)
        {
            // 引数で指定した測色器のIndexを選択する。該当するIndex無し場合は、エラーになるので一番初めのものを選択する
            for (int i = 0; i < this.cmbColorimeter.Items.Count; i++)
            {
                // Relies on combo position i matching m_CModuleSettingInfo.Colorimeter[i], since
                // InitializeControl adds them in that order. When there is no match the current
                // selection stays; position 0 is chosen only if nothing is selected yet.
                if (m_CModuleSettingInfo.Colorimeter[i].ID == colorimeterType)
                {
                    this.cmbColorimeter.SelectedIndex = i;
                }
            }

            if ((this.cmbColorimeter.SelectedIndex == -1) && (this.cmbColorimeter.Items.Count > 0))
            {
                this.cmbColorimeter.SelectedIndex = 0;  // 初期値は分光測色器
            }
        }

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The countdown timers are stopped in
            // FormTransition.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///コードエディタを使用して、このメソッドの内容を変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.lstvData = new CBMListView();
            this.clmColorimeter = new System.Windows.Forms.ColumnHeader();
            this.clmStatus = new System.Windows.Forms.ColumnHeader();
            this.clmVerifyResult = new System.Windows.Forms.ColumnHeader();
            this.clmPrintDate1 = new System.Windows.Forms.ColumnHeader();
            this.clmPrintDate2 = new System.Windows.Forms.ColumnHeader();
            this.lblColorimeter = new System.Windows.Forms.Label();
            this.lblPrintLeft = new System.Windows.Forms.Label();
            this.lblPrintRight = new System.Windows.Forms.Label();
            this.lblColorimetryLeft = new System.Windows.Forms.Label();
            this.lblColorimetryRight = new System.Windows.Forms.Label();
            this.lblCreate = new System.Windows.Forms.Label();
            this.lblVerify = new System.Windows.Forms.Label();
            this.cmbColorimeter = new System.Windows.Forms.ComboBox();
            this.grpChartLeft = new System.Windows.Forms.GroupBox();
            this.btnCreate = new System.Windows.Forms.Button();
            this.btnColorimetryLeft = new System.Windows.Forms.Button();
            this.btnPrintLeft = new System.Windows.Forms.Button();
            this.grpChartRight = new System.Windows.Forms.GroupBox();
            this.btnVerify = new System.Windows.Forms.Button();
            this.btnColorimetryRight = new System.Windows.Forms.Button();
            this.btnPrintRight = new System.Windows.Forms.Button();
            this.btnReturn = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.btnChangeStatus = new System.Windows.Forms.Button();
            this.btnFunction = new System.Windows.Forms.Button();
            this.ckEyeOneIO = new System.Windows.Forms.CheckBox();
            this.grpChartLeft.SuspendLayout();
            this.grpChartRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstvData
            // 
            this.lstvData.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clmColorimeter,
            this.clmStatus,
            this.clmVerifyResult,
            this.clmPrintDate1,
            this.clmPrintDate2});
            this.lstvData.Font = new System.Drawing.Font("MS UI Gothic", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lstvData.FullRowSelect = true;
            this.lstvData.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lstvData.HideSelection = false;
            this.lstvData.Location = new System.Drawing.Point(15, 30);
            this.lstvData.MultiSelect = false;
            this.lstvData.Name = "lstvData";
            this.lstvData.Selectable = true;
            this.lstvData.Size = new System.Drawing.Size(760, 230);
            this.lstvData.TabIndex = 0;
            this.lstvData.UseCompatibleStateImageBehavior = false;
            this.lstvData.View = System.Windows.Forms.View.Details;
            this.lstvData.SelectedIndexChanged += new System.EventHandler(this.lstvData_SelectedIndexChanged);
            // 
            // clmColorimeter
            // 
            this.clmColorimeter.Text = "clmColorimeter";
            this.clmColorimeter.Width = 120;
            // 
            // clmStatus
            // 
            this.clmStatus.Text = "clmStatus";
            this.clmStatus.Width = 120;
            // 
            // clmVerifyResult
            // 
            this.clmVerifyResult.Text = "clmVerifyResult";
            this.clmVerifyResult.Width = 120;
            // 
            // clmPrintDate1
            // 
            this.clmPrintDate1.Text = "clmPrintDate1";
            this.clmPrintDate1.Width = 120;
            // 
            // clmPrintDate2
            // 
            this.clmPrintDate2.Text = "clmPrintDate2";
            this.clmPrintDate2.Width = 120;
            // 
            // lblColorimeter
            // 
            this.lblColorimeter.AutoSize = true;
            this.lblColorimeter.Location = new System.Drawing.Point(42, 291);
            this.lblColorimeter.Name = "lblColorimeter";
            this.lblColorimeter.Size = new System.Drawing.Size(101, 16);
            this.lblColorimeter.TabIndex = 0;
            this.lblColorimeter.Text = "lblColorimeter";
            this.lblColorimeter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblPrintLeft
            // 
            this.lblPrintLeft.AutoSize = true;
            this.lblPrintLeft.Location = new System.Drawing.Point(27, 36);
            this.lblPrintLeft.Name = "lblPrintLeft";
            this.lblPrintLeft.Size = new System.Drawing.Size(83, 16);
            this.lblPrintLeft.TabIndex = 0;
            this.lblPrintLeft.Text = "lblPrintLeft";
            this.lblPrintLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblPrintRight
            // 
            this.lblPrintRight.AutoSize = true;
            this.lblPrintRight.Location = new System.Drawing.Point(27, 36);
            this.lblPrintRight.Name = "lblPrintRight";
            this.lblPrintRight.Size = new System.Drawing.Size(89, 16);
            this.lblPrintRight.TabIndex = 0;
            this.lblPrintRight.Text = "lblPrintRight";
            this.lblPrintRight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblColorimetryLeft
            // 
            this.lblColorimetryLeft.AutoSize = true;
            this.lblColorimetryLeft.Location = new System.Drawing.Point(27, 86);
            this.lblColorimetryLeft.Name = "lblColorimetryLeft";
            this.lblColorimetryLeft.Size = new System.Drawing.Size(129, 16);
            this.lblColorimetryLeft.TabIndex = 1;
            this.lblColorimetryLeft.Text = "lblColorimetryLeft";
            this.lblColorimetryLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblColorimetryRight
            // 
            this.lblColorimetryRight.AutoSize = true;
            this.lblColorimetryRight.Location = new System.Drawing.Point(27, 86);
            this.lblColorimetryRight.Name = "lblColorimetryRight";
            this.lblColorimetryRight.Size = new System.Drawing.Size(135, 16);
            this.lblColorimetryRight.TabIndex = 1;
            this.lblColorimetryRight.Text = "lblColorimetryRight";
            this.lblColorimetryRight.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblCreate
            // 
            this.lblCreate.AutoSize = true;
            this.lblCreate.Location = new System.Drawing.Point(27, 136);
            this.lblCreate.Name = "lblCreate";
            this.lblCreate.Size = new System.Drawing.Size(69, 16);
            this.lblCreate.TabIndex = 2;
            this.lblCreate.Text = "lblCreate";
            this.lblCreate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblVerify
            // 
            this.lblVerify.AutoSize = true;
            this.lblVerify.Location = new System.Drawing.Point(27, 136);
            this.lblVerify.Name = "lblVerify";
            this.lblVerify.Size = new System.Drawing.Size(62, 16);
            this.lblVerify.TabIndex = 2;
            this.lblVerify.Text = "lblVerify";
            this.lblVerify.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cmbColorimeter
            // 
            this.cmbColorimeter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbColorimeter.FormattingEnabled = true;
            this.cmbColorimeter.Location = new System.Drawing.Point(149, 288);
            this.cmbColorimeter.Name = "cmbColorimeter";
            this.cmbColorimeter.Size = new System.Drawing.Size(125, 24);
            this.cmbColorimeter.TabIndex = 4;
            this.cmbColorimeter.SelectedIndexChanged += new System.EventHandler(this.cmbColorimeter_SelectedIndexChanged);
            // 
            // grpChartLeft
            // 
            this.grpChartLeft.Controls.Add(this.lblCreate);
            this.grpChartLeft.Controls.Add(this.btnCreate);
            this.grpChartLeft.Controls.Add(this.btnColorimetryLeft);
            this.grpChartLeft.Controls.Add(this.btnPrintLeft);
            this.grpChartLeft.Controls.Add(this.lblColorimetryLeft);
            this.grpChartLeft.Controls.Add(this.lblPrintLeft);
            this.grpChartLeft.Location = new System.Drawing.Point(15, 335);
            this.grpChartLeft.Name = "grpChartLeft";
            this.grpChartLeft.Size = new System.Drawing.Size(374, 180);
            this.grpChartLeft.TabIndex = 5;
            this.grpChartLeft.TabStop = false;
            this.grpChartLeft.Text = "grpChartLeft";
            // 
            // btnCreate
            // 
            this.btnCreate.Location = new System.Drawing.Point(235, 129);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(120, 30);
            this.btnCreate.TabIndex = 5;
            this.btnCreate.Text = "btnCreate";
            this.btnCreate.UseVisualStyleBackColor = true;
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // btnColorimetryLeft
            // 
            this.btnColorimetryLeft.Location = new System.Drawing.Point(235, 79);
            this.btnColorimetryLeft.Name = "btnColorimetryLeft";
            this.btnColorimetryLeft.Size = new System.Drawing.Size(120, 30);
            this.btnColorimetryLeft.TabIndex = 4;
            this.btnColorimetryLeft.Text = "btnColorimetryLeft";
            this.btnColorimetryLeft.UseVisualStyleBackColor = true;
            this.btnColorimetryLeft.Click += new System.EventHandler(this.btnColorimetryLeft_Click);
            // 
            // btnPrintLeft
            // 
            this.btnPrintLeft.Location = new System.Drawing.Point(235, 29);
            this.btnPrintLeft.Name = "btnPrintLeft";
            this.btnPrintLeft.Size = new System.Drawing.Size(120, 30);
            this.btnPrintLeft.TabIndex = 3;
            this.btnPrintLeft.Text = "btnPrintLeft";
            this.btnPrintLeft.UseVisualStyleBackColor = true;
            this.btnPrintLeft.Click += new System.EventHandler(this.btnPrintLeft_Click);
            // 
            // grpChartRight
            // 
            this.grpChartRight.Controls.Add(this.lblVerify);
            this.grpChartRight.Controls.Add(this.btnVerify);
            this.grpChartRight.Controls.Add(this.btnColorimetryRight);
            this.grpChartRight.Controls.Add(this.btnPrintRight);
            this.grpChartRight.Controls.Add(this.lblPrintRight);
            this.grpChartRight.Controls.Add(this.lblColorimetryRight);
            this.grpChartRight.Location = new System.Drawing.Point(401, 335);
            this.grpChartRight.Name = "grpChartRight";
            this.grpChartRight.Size = new System.Drawing.Size(374, 180);
            this.grpChartRight.TabIndex = 6;
            this.grpChartRight.TabStop = false;
            this.grpChartRight.Text = "grpChartRight";
            // 
            // btnVerify
            // 
            this.btnVerify.Location = new System.Drawing.Point(235, 129);
            this.btnVerify.Name = "btnVerify";
            this.btnVerify.Size = new System.Drawing.Size(120, 30);
            this.btnVerify.TabIndex = 5;
            this.btnVerify.Text = "btnVerify";
            this.btnVerify.UseVisualStyleBackColor = true;
            this.btnVerify.Click += new System.EventHandler(this.btnVerify_Click);
            // 
            // btnColorimetryRight
            // 
            this.btnColorimetryRight.Location = new System.Drawing.Point(235, 79);
            this.btnColorimetryRight.Name = "btnColorimetryRight";
            this.btnColorimetryRight.Size = new System.Drawing.Size(120, 30);
            this.btnColorimetryRight.TabIndex = 4;
            this.btnColorimetryRight.Text = "btnColorimetryRight";
            this.btnColorimetryRight.UseVisualStyleBackColor = true;
            this.btnColorimetryRight.Click += new System.EventHandler(this.btnColorimetryRight_Click);
            // 
            // btnPrintRight
            // 
            this.btnPrintRight.Location = new System.Drawing.Point(235, 29);
            this.btnPrintRight.Name = "btnPrintRight";
            this.btnPrintRight.Size = new System.Drawing.Size(120, 30);
            this.btnPrintRight.TabIndex = 3;
            this.btnPrintRight.Text = "btnPrintRight";
            this.btnPrintRight.UseVisualStyleBackColor = true;
            this.btnPrintRight.Click += new System.EventHandler(this.btnPrintRight_Click);
            // 
            // btnReturn
            // 
            this.btnReturn.Location = new System.Drawing.Point(585, 550);
            this.btnReturn.Name = "btnReturn";
            this.btnReturn.Size = new System.Drawing.Size(150, 30);
            this.btnReturn.TabIndex = 7;
            this.btnReturn.Text = "btnReturn";
            this.btnReturn.UseVisualStyleBackColor = true;
            this.btnReturn.Click += new System.EventHandler(this.btnReturn_Click);
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Inset;
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Location = new System.Drawing.Point(15, 540);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 1;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(760, 2);
            this.tableLayoutPanel.TabIndex = 9;
            // 
            // btnChangeStatus
            // 
            this.btnChangeStatus.Location = new System.Drawing.Point(715, 284);
            this.btnChangeStatus.Name = "btnChangeStatus";
            this.btnChangeStatus.Size = new System.Drawing.Size(60, 30);
            this.btnChangeStatus.TabIndex = 10;
            this.btnChangeStatus.TabStop = false;
            this.btnChangeStatus.Text = ">>";
            this.btnChangeStatus.UseVisualStyleBackColor = true;
            this.btnChangeStatus.Visible = false;
            this.btnChangeStatus.Click += new System.EventHandler(this.btnChangeStatus_Click);
            // 
            // btnFunction
            // 
            this.btnFunction.Location = new System.Drawing.Point(15, 550);
            this.btnFunction.Name = "btnFunction";
            this.btnFunction.Size = new System.Drawing.Size(150, 30);
            this.btnFunction.TabIndex = 8;
            this.btnFunction.Text = "btnFunction";
            this.btnFunction.UseVisualStyleBackColor = true;
            this.btnFunction.Click += new System.EventHandler(this.btnFunction_Click);
            // 
            // ckEyeOneIO
            // 
            this.ckEyeOneIO.AutoSize = true;
            this.ckEyeOneIO.Location = new System.Drawing.Point(572, 290);
            this.ckEyeOneIO.Name = "ckEyeOneIO";
            this.ckEyeOneIO.Size = new System.Drawing.Size(137, 20);
            this.ckEyeOneIO.TabIndex = 11;
            this.ckEyeOneIO.Text = "Use Eye-One IO";
            this.ckEyeOneIO.UseVisualStyleBackColor = true;
            // 
            // frmM5583_Operation
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(790, 614);
            this.ControlBox = false;
            this.Controls.Add(this.ckEyeOneIO);
            this.Controls.Add(this.btnFunction);
            this.Controls.Add(this.btnChangeStatus);
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.btnReturn);
            this.Controls.Add(this.grpChartRight);
            this.Controls.Add(this.grpChartLeft);
            this.Controls.Add(this.lblColorimeter);
            this.Controls.Add(this.cmbColorimeter);
            this.Controls.Add(this.lstvData);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmM5583_Operation";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Load += new System.EventHandler(this.frmM5583_Operation_Load);
            this.Shown += new System.EventHandler(this.frmM5583_Operation_Shown);
            this.Activated += new System.EventHandler(this.frmM5583_Operation_Activated);
            this.grpChartLeft.ResumeLayout(false);
            this.grpChartLeft.PerformLayout();
            this.grpChartRight.ResumeLayout(false);
            this.grpChartRight.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// 工場モード用インスタンスのラップクラス
        /// </summary>
        private class FactoryInstance
        {
            /// <summary>
            /// Colorimeter type of the row Verify measured. It selects the file suffix in
            /// RenameFactoryBackUpMeasurementLab.
            /// </summary>
            public int ColorimeterType;
            /// <summary>
            /// Set in ShowVerifyResultDialog. Only PassVerification gives [OK] in the renamed file.
            /// </summary>
            public int VerifyResult;
            /// <summary>
            /// Stays at MaxValue until a Verify call stores the computed value.
            /// </summary>
            public double DeltaE2k = double.MaxValue;
            /// <summary>
            /// Path of the measurement Lab file Verify used. It is copied when no backup file
            /// exists to move.
            /// </summary>
            public string OriginalMeasurementLab = string.Empty;
        }
    }
}
