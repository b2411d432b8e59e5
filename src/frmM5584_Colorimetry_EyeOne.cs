/*
 * Runs the line-by-line colorimetry screen: one radio button per patch line beside the drawn patch
 * rows, and a frame around the line being read. The full constructor fits the rows between the
 * guide label and the table layout panel, setting PATCH_Y and SPACING. InitializeControl, Paint
 * and DrawRectangle then all use those values. StartColorimetry guides the user through instrument
 * calibration, retrying after each failure, and then starts measuring. Controller notifications
 * arrive through OnNotifyProc, and each GetData updates patch data and moves the selection to the
 * next line, whose radio button drives CurrentLineNo, the guide text and the frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrinterCalibration
{
    public class frmM5584_Colorimetry_EyeOne : frmColorimetryChild
    {
        /// <summary>
        /// Holds one button per patch line, indexed by line number; DrawRectangle takes each line
        /// frame's left edge from these buttons.
        /// </summary>
        protected RadioButton[] m_radBtnPatchLineNo;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// フォーム描画位置X座標
        /// </summary>
        private readonly int    PATCH_X = 180;
        /// <summary>
        /// フォーム描画位置Y座標
        /// </summary>
        private readonly int    PATCH_Y = 200; 
        /// <summary>
        /// パッチ描画間隔
        /// </summary>
        private readonly int SPACING = 30;

        /// <summary>
        /// Builds only the designer layout; this constructor computes no patch layout and creates
        /// no line buttons.
        /// </summary>
        public frmM5584_Colorimetry_EyeOne()
        {
            InitializeComponent();
        }

        public frmM5584_Colorimetry_EyeOne(Form dlgOwner, int calibIndex, CModuleDef.Chart chart, CModuleDef.Colorimeter colorimeter)
            : base(dlgOwner, calibIndex, chart, colorimeter)
        {
            InitializeComponent();

            int marginSpace = 5;
            // パッチ描画エリアの計算
            int regionTop = lblGuideMsg.Location.Y + lblGuideMsg.Size.Height + marginSpace; // パッチ描画エリアTOP位置
            // regionBottom leaves twice the margin above the panel, so regionHeight is the gap
            // between label and panel minus 15 pixels.
            int regionBottom = tableLayoutPanel.Location.Y - marginSpace * 2; // パッチ描画エリアBOTTOM位置
            int regionHeight = regionBottom - regionTop; // パッチ描画エリア高さ

            // パッチ描画エリアの計算
            int patchLine = GetPatchInfo(PatchInfo.Line);
            // This is the space left after giving each line a patch height plus SPACING; with a
            // 300-pixel region, 4 lines and a 40-pixel patch, 300 - 4 * (40 + 30) = 20.
            int patchHeight = regionHeight - patchLine * (CPatch.PATCH_HEIGHT + SPACING); // パッチ描画エリアの残り空間

            // PATCH_Y and SPACING are readonly but may still be set here in the constructor. With
            // room to spare, the 30-pixel spacing stays and the rows start half the leftover (10
            // above) below the label's bottom. Otherwise SPACING shrinks to fit: a 240-pixel
            // region with 4 lines and a 40-pixel patch gives 240 / 4 - 40 = 20, and the rows start
            // 10 pixels below regionTop.
            if (patchHeight > 0) // パッチ描画間隔に余裕がある場合：パッチ上下に表示
            {
                // パッチY位置を中央へ変更
                PATCH_Y = lblGuideMsg.Location.Y + lblGuideMsg.Size.Height + patchHeight / 2;
            }
            else // パッチ描画エリアからはみ出す場合
            {
                // パッチ間隔を再計算
                SPACING = (regionHeight / patchLine) - CPatch.PATCH_HEIGHT;

                // パッチY位置を上部へ変更
                PATCH_Y = regionTop + SPACING / 2;
            }
            // Must run after the layout above, because the line buttons are positioned from
            // PATCH_Y and SPACING.
            InitializeControl();
        }

        private void frmM5584_Colorimetry_EyeOne_Load(object sender, EventArgs e)
        {
        }

        private void frmM5584_Colorimetry_EyeOne_Paint(object sender, PaintEventArgs e) {
            // The order matters. The previous line's frame is erased by redrawing it in the
            // background color, then the patches are drawn, then the black frame for the current
            // line, so when both are the same line the black frame remains.
            try {
                // 1行前のパッチ線枠を消す
                using (Pen pen = new Pen(this.BackColor, 2)) DrawRectangle(e.Graphics, pen, PastLineNo);

                DrawMainPatchLines(e.Graphics);

                // カレントパッチ線の描画
                using (Pen pen = new Pen(Color.Black, 2)) DrawRectangle(e.Graphics, pen, CurrentLineNo);
            }
            catch {
                // 描画例外処理なし
            }
        }

        private void DrawMainPatchLines(Graphics g)
        {
            // メインパッチ描画               
            DrawPatchLines(g, m_PatchDispArray, PATCH_X, PATCH_Y, SPACING);
        }

        /// <summary>
        /// Uses the same row pitch as InitializeControl. The box starts SPACING/2 left of the
        /// line's radio button and SPACING/2 above the row, and is one patch height plus SPACING
        /// tall, so it reaches half a gap into the neighbouring rows.
        /// </summary>
        private void DrawRectangle(Graphics g, Pen pen, int line) {
            //------------------
            // 引数Lineの範囲外が来た時は、１０色パッチで上下入れ替えが起こると上下逆さの線を引いてしまうので、ここで範囲をチェックして黒線を引いてあげるとよい
            //------------------
            if (line < 0) {
                line = 0;
            }
            if (line >= GetPatchInfo(PatchInfo.Line)) {
                line = GetPatchInfo(PatchInfo.Line) - 1;
            }
            //------------------

            // パッチ線枠の四角
            Rectangle rect = new Rectangle();

            // パッチ線枠左上の位置座標
            rect.X = m_radBtnPatchLineNo[line].Location.X - SPACING / 2;
            rect.Y = PATCH_Y + line * (CPatch.PATCH_HEIGHT + SPACING) - SPACING / 2;

            // パッチ線枠の横幅
            rect.Width = PATCH_X - m_radBtnPatchLineNo[line].Location.X + CPatch.PATCH_WIDTH * GetPatchInfo(PatchInfo.PatchNum) + SPACING;

            // パッチ線枠の縦幅
            rect.Height = CPatch.PATCH_HEIGHT + SPACING;

            // パッチ線枠を四角く描画する
            g.DrawRectangle(pen, rect);
        }

        protected override int StartColorimetry(Form dlgOwner) {
            int retValue = 0;

            string log = string.Empty;

            // The controller gets the number of patches per line before calibration or measurement
            // starts.
            m_ColorimeterCtrl.PatchNum = GetPatchInfo(PatchInfo.PatchNum);

            // Only Correct and Verify charts show a preparation notice; any other chart type goes
            // straight to the loop.
            switch (ChartTypeNo) {
                case (int)CModuleDef.Chart.Correct:
                    CMsgDialog.ShowErrDialog(dlgOwner, CMsgIniDef.ErrorID.ERR_2446_PREPARATION_CORRECT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                    break;
                case (int)CModuleDef.Chart.Verify:
                    CMsgDialog.ShowErrDialog(dlgOwner, CMsgIniDef.ErrorID.ERR_2447_PREPARATION_VERIFY, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                    break;
            }

            // EyeOne測色開始
            try {
                // The loop repeats until calibration succeeds or the user cancels; each failed
                // calibration shows an error and returns to the setup prompt.
                while (true) {
                    // 設定画面へ行くかどうか
                    bool isUVCut = false;
                    if (m_ColorimeterCtrl is CControl_EyeOne) {
                        isUVCut = ((CControl_EyeOne)m_ColorimeterCtrl).IsUVCutType();
                    }

                    // 翻訳機
                    if (CSingleton.Inf.IsTranslaterMode) {
                        // In translator mode, the stored setting replaces the instrument's own
                        // UV-cut answer.
                        isUVCut = CSingleton.Temp.IsUseEyeOneUV;
                    }

                    // [基準値校正]画面に進む
                    CMsgIniDef.ErrorID message = CMsgIniDef.ErrorID.ERR_2443_SET_EYEONE;
                    try {
                        // The controller-specific message for the SET_CARIB_TABLE key is used when
                        // one is registered; a missing key leaves the ERR_2443 default.
                        message = ErrorMessageAttriibute.GetID(m_ColorimeterCtrl, "SET_CARIB_TABLE");
                    } catch (KeyNotFoundException) {
                    }

                    // A UV-cut instrument overrides either choice with its own setup message.
                    if (isUVCut) {
                        message = CMsgIniDef.ErrorID.ERR_2515_SET_EYEONE_UV;
                    }
                    
                    if (CMsgDialog.ShowErrDialog(dlgOwner, message, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OKCancel) != DialogResult.OK) {
                        // The -1 result tells the caller that the user cancelled.
                        retValue = -1;
                        log = "<" + DeviceTypeName + "> User Cancel";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
                        break;
                    }

                    CMsgDialog.ShowDialog(dlgOwner, CMsgIniDef.MsgID.ID_41718_COLORIMETER_INITIALIZING);

                    // Colorimeter 初期化
                    // リトライ処理ありの為、Threadで次機能へ進む
                    retValue = ColorimeterProcessThread(ProcessType.Calibrate);

                    // 0 means calibration succeeded; any other value is logged and shown as a
                    // failure, and the loop then asks again.
                    if (retValue == 0) {
                        // 測色回路Calibrate無事完了

                        if (m_ColorimeterCtrl is CControl_EyeOne) {
                            // The calibration time is stored for these three controller types;
                            // other types are only logged.
                            CSingleton.Module.CalibDateTimeEyeOne = DateTime.Now;
                        }
                        else if (m_ColorimeterCtrl is CControl_i1Pro3) {
                            CSingleton.Module.CalibDateTimei1Pro3 = DateTime.Now;
                        }
                        else if (m_ColorimeterCtrl is CControl_DTP20) {
                            CSingleton.Module.CalibDateTimeDTP20 = DateTime.Now;
                        }
                        // This entry is logged for every controller type, including those whose
                        // time isn't stored.
                        log = "<" + DeviceTypeName + "> Calibrate DateTime:[" + DateTime.Now.ToString() + "]";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);

                        // The Notify callback is assigned only after a successful calibration,
                        // just before measuring starts.
                        m_Notify = new CColorimeterControl.NotifyDelegate(this.Notify);
                        retValue = ColorimeterProcessThread(ProcessType.StartColorimetry);

                        log = "<" + DeviceTypeName + "> StartColorimetry = " + retValue.ToString();
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
                        // The loop ends whatever StartColorimetry returns, and that code becomes
                        // the method's result.
                        break;
                    }
                    else {
                        log = "<" + DeviceTypeName + "> Calibrate Failure, ErrorCode = " + retValue.ToString();
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
                        // The initializing message is closed before the error dialog, so the two
                        // aren't on screen together.
                        CMsgDialog.CloseDialog();
                        // 測色回路Calibrateエラー
                        CMsgDialog.ShowErrDialog(dlgOwner, CMsgIniDef.ErrorID.ERR_2444_CALIBRATION_FAILURE, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                    }
                }

                // Runs on both loop exits; after a successful start it closes the initializing
                // message.
                CMsgDialog.CloseDialog();
            }
            catch {
                // Any open message is closed before the exception is rethrown to the caller
                // unchanged.
                CMsgDialog.CloseDialog();
                throw;
            }

            return retValue;
        }

        protected override void EndColorimetry() {
            // Does nothing when no controller is set.
            if (m_ColorimeterCtrl != null) m_ColorimeterCtrl.EndColorimetry();   
        }

        protected override int OnNotifyProc(int nMsg, int nType)
        {
            // Notifications handled here are serialized on m_LockObject.
            lock (m_LockObject) {
                string log = string.Empty;
                try {
                    switch (nMsg) {
                        // For GetData, nType carries the patch number passed to ViewUpdate.
                        case (int)CControl_EyeOne.NotifyMsg.GetData:
                            ViewUpdate(nType);
                            break;
                        case (int)CControl_EyeOne.NotifyMsg.Offline:
                            log = "<" + DeviceTypeName + "> Colorimeter OffLine. Shown[" + m_isFormShown.ToString() + "]";
                            // Before the form is shown, the offline state is only recorded in
                            // m_isOffLine; the message built above is still logged after the
                            // switch.
                            if (!m_isFormShown) {
                                m_isOffLine = true;
                            }
                            else  {
                                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, log);
                                CSingleton.Log.FileOut();
                                // Written above, before the dialog: not again after the switch.
                                log = string.Empty;
                                ColorimeterOffLine();
                            }
                            break;
                        case (int)CControl_EyeOne.NotifyMsg.Error:
                            // Error codes and unknown message numbers are logged in hexadecimal;
                            // nType 255 is written as 0xFF.
                            log = "<" + DeviceTypeName + "> Error : 0x" + nType.ToString("X");
                            break;
                        default:                                                        //unknown msg
                            log = "<" + DeviceTypeName + "> Unknown Msg : 0x" + nMsg.ToString("X");
                            break;
                    }
                }
                catch (Exception Ex) {
                    // An exception during handling becomes a log entry instead of propagating to
                    // the caller.
                    log = "<" + DeviceTypeName + "> *** !!! NotifyThread Exception !!! ***, Msg=\"" + Ex.Message + "\"";
                }

                // Any message left in log is written as a warning and flushed to file; GetData
                // leaves it empty.
                if (!string.IsNullOrEmpty(log)) {
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, log);
                    CSingleton.Log.FileOut();
                }
            }  
            // Always returns 0, whatever the message or its outcome.
            return 0;
        }

        protected override void ViewUpdate(int patchNum) {
            // Checking the next line's button, when it isn't already checked, raises
            // OnRadioButtonCheckedChanged, which moves CurrentLineNo and the guide text before the
            // repaint below.
            PatchDataUpdate(patchNum);
                        
            // 次のラインを選択状態にします。
            m_radBtnPatchLineNo[GetNextLineNo(CurrentLineNo)].Checked = true;
            btnOK.Enabled = IsOKButtonEnabled(m_PatchDispArray);
            btnOK.Focus();
            // Refresh repaints right away, so the frame moves to the new current line before this
            // method returns.
            this.Refresh();
        }

        protected void OnRadioButtonCheckedChanged(object sender, EventArgs e) {
            RadioButton radButton = sender as RadioButton;
            if (radButton != null) {                
                string radBtnName = radButton.Name;
                int index = 0;
                // The index comes from the last two characters of the name, which
                // GetRadioBtnPatchLineNo formats with two digits; radBtnPatchLineNo03 gives 3. If
                // parsing fails, index stays 0.
                int.TryParse(radBtnName.Substring(radBtnName.Length - 2), out index);
                if (index != CurrentLineNo) {
                    CurrentLineNo = index;
                    lblGuideMsg.Text = m_MsgReadLine.Replace("%d", (CurrentLineNo + 1).ToString());                    
                    this.Refresh();
                }
            }
        }

        #region インスタンス関数
        /// <summary>
        /// Creates a line button whose two-digit name OnRadioButtonCheckedChanged parses back,
        /// labelled one-based and padded to two characters, so index 0 shows " 1".
        /// </summary>
        protected RadioButton GetRadioBtnPatchLineNo(int index, int x, int y) {
            RadioButton radBtn = new RadioButton();
            radBtn.Appearance = System.Windows.Forms.Appearance.Normal;
            radBtn.Location = new System.Drawing.Point(x, y);
            radBtn.Name = "radBtnPatchLineNo" + index.ToString("00");
            radBtn.Size = new System.Drawing.Size(75, 26);
            radBtn.TabStop = true;
            radBtn.Text = (index + 1).ToString().PadLeft(2);
            radBtn.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            radBtn.UseVisualStyleBackColor = true;
            radBtn.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);

            ChangeFont(radBtn, CSingleton.Msg.GetMessage(3000), CSingleton.Msg.GetMessage(3018));
            return radBtn;
        }
        

        /// <summary>
        /// 画面コントロールの配置、初期値を設定します
        /// </summary>
        private void InitializeControl()
        {
            lblGuideMsg.Text = m_MsgReadLine.Replace("%d", "1");
            
            int patchLine = GetPatchInfo(PatchInfo.Line);
            m_radBtnPatchLineNo = new RadioButton[patchLine];
            for (int index = 0; index < patchLine; index++) {
                m_radBtnPatchLineNo[index] = GetRadioBtnPatchLineNo(index, 0, 0);
                // Buttons sit 45 pixels left of the patches: with PATCH_X 180 and a 75-pixel
                // width, x = 180 - 75 - 45 = 60.
                int x = PATCH_X - m_radBtnPatchLineNo[index].Size.Width - 45;
                // y uses the same row pitch as DrawRectangle and centers the 26-pixel button on
                // its row; a 40-pixel patch adds (40 - 26) / 2 = 7.
                int y = PATCH_Y + index * (CPatch.PATCH_HEIGHT + SPACING) + ((CPatch.PATCH_HEIGHT - m_radBtnPatchLineNo[index].Size.Height) / 2);
                m_radBtnPatchLineNo[index].Location = new Point(x, y);
            }
            this.Controls.AddRange(m_radBtnPatchLineNo);
            // Checking the first button can raise OnRadioButtonCheckedChanged, which acts only if
            // CurrentLineNo isn't already 0.
            m_radBtnPatchLineNo[0].Checked = true;
        }
        #endregion

        private string DeviceTypeName {
            get {
                // The controller's runtime class name is the prefix of this form's log entries.
                return m_ColorimeterCtrl.GetType().Name;
            }
        }

        #region 使用する破棄処理
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region 画面を初期化します
        /// <summary>
        /// Sets the 790 by 614 client size and hooks the Paint handler that draws the patches and
        /// line frames.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();

            // 【 スタンドアロンボタン Text 】 各Controlに表示される文字列を設定
            this.btnOK.Text = btnOK.Text;
            this.btnReturn.Text = btnReturn.Text;

            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(790, 614);
            this.Name = "frmM5584_Colorimetry_EyeOne";
            this.Text = "";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmM5584_Colorimetry_EyeOne_Paint);
            this.Load += new System.EventHandler(this.frmM5584_Colorimetry_EyeOne_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
