/*
 * Shows a small fixed dialog that prints one to nine copies of the verification color chart and,
 * when EZiS is enabled, uploads print information after each printed copy. The owner passes the
 * calibration index, colorimeter type and paper name through SetChartPrintInfo; those values fill
 * both the print request and the upload. The print handler locks all four controls, asks for
 * confirmation, then prints copy by copy with a progress message, stopping at the first copy that
 * doesn't report PrintSuccess. The close button goes through Close, while a system close command
 * disposes the form in WndProc.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrinterCalibration
{
    /// <summary>
    /// 色域テストパッチ印刷（試し刷り）機能ウィンドウです。
    /// </summary>
    public class frmFunction : frmChild
    {        
        /// <summary>
        /// 親ウィンドウ：CalibPrintの場合
        /// 横幅を600ピクセルで親ウィンドウ位置中心に表示します。
        /// </summary>
        private const int WINDOW_SIZE_WIDTH  = 600;
        /// <summary>
        /// 親ウィンドウ：CalibPrintの場合
        /// 高さを130ピクセルで親ウィンドウ位置中心に表示します。
        /// </summary>
        private const int WINDOW_SIZE_HEIGHT = 130;

        /// <summary>
        /// 校正インデックス
        /// </summary>
        private int m_CalibIndex = 1;
        /// <summary>
        /// 色度計機種
        /// </summary>
        private int m_ColorimeterType = 1;
        /// <summary>
        /// 用紙名称
        /// </summary>
        private string m_PaperTypeName = string.Empty;

        #region 試し刷りイベント

        /// <summary>
        /// 画面ロード時処理
        /// </summary>
        private void frmFunction_Load(object sender, System.EventArgs e)
        {
            // By the time Load fires, the constructor has already run InitializeControl, so the
            // caption logged here is the localized text.
            string log = "[Show]  " + this.Text;
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
        }

        /// <summary>
        /// [バツ]ボタンクリック時の処理
        /// </summary>
        private void btnReturn_Click(object sender, EventArgs e) {
            string log = "[Close] " + this.Text;
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
            // Mono's modal loop never ends for a disposed dialog; Close ends it and the caller disposes it.
            this.Close();
        }

        /// <summary>
        /// [試し刷り]ボタンクリック時の処理
        /// </summary>
        private void btnTestPrint_Click(object sender, System.EventArgs e)
        {
            try {
                // Controls are disabled first so a second click or the close button can't act
                // while copies print; the finally block turns them back on whatever happens.
                ChangeEnabled(false);
                string log = "TestPrint Button Click, Counts = " + numCounts.Value.ToString();
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);

                // Nothing is sent unless the user answers Yes; any other answer drops straight to
                // the finally block.
                if (CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2500_PRINT_CONFIRMATION, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo) == DialogResult.Yes) {                
                    // Starts at OK, but numCounts has a minimum of 1, so the loop always runs at
                    // least once and stores a PrintColorChart result here before the check after
                    // the loop.
                    CCommunication.Error error = CCommunication.Error.OK;
                    CCommunication.PrintChartRequest request = new CCommunication.PrintChartRequest();
                    CCommunication.PrintChartReply reply = new CCommunication.PrintChartReply();

                    request.CalibIndex = m_CalibIndex;
                    // This dialog always prints the Verify chart, with RefValueType fixed at 1.
                    request.ChartType = (int)CModuleDef.Chart.Verify;
                    request.ColorimeterType = m_ColorimeterType;
                    request.RefValueType = 1;

                    /*----- EZiS -----*/
                    request.AccountId = CSingleton.Inf.EZiS.AccountId;
                    request.StoreId = CSingleton.Inf.EZiS.StoreId;
                    /*---------------*/

                    string[] replace = new string[2];
                    // replace[0] is the copy being printed and replace[1] the total; with 3
                    // copies, the second pass shows 2 and 3 in the progress message.
                    replace[0] = "0";
                    replace[1] = numCounts.Value.ToString();
                    for (int i = 0; i < numCounts.Value; i++) {
                        replace[0] = (i + 1).ToString();
                        CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_42190_NOW_PRINTING, replace);                        
                        // The flag is false only for the first copy of a run and true for every
                        // later copy.
                        bool isExec = (i == 0) ? false : true;
                        // reply is passed by ref and reused on each pass, so after the loop it
                        // holds what the last call left in it.
                        error = CSingleton.Com.PrintColorChart(request, 30, 3000, isExec, ref reply);
                        // The first copy that doesn't report PrintSuccess ends the run; later
                        // copies aren't attempted, and error keeps that code for PrintError.
                        if (error != CCommunication.Error.PrintSuccess) { break; }
                        
                        /*----- EZiS -----*/
                        if (CSingleton.Inf.IsEnabledEZiS) {                            
                            // The upload runs once per successfully printed copy and is tagged
                            // with the chart number from that copy's reply.
                            CEZiSFileIO ezisIO = new CEZiSFileIO();
                            CEZiSFileIO.Error ezisError = ezisIO.UploadPrintInfoXml(m_CalibIndex, m_PaperTypeName, (int)CModuleDef.Chart.Verify, m_ColorimeterType, reply.ChartNo);
                            // An upload failure is only logged and written to file; the remaining
                            // copies still print.
                            if (ezisError != CEZiSFileIO.Error.OK) {
                                log = "Upload PrintInfo Failure, ErrorCode = " + ezisError.ToString() + ", CalibIndex = " + m_CalibIndex.ToString() + ", Paper = " + m_PaperTypeName + ", Colorimeter = " + m_ColorimeterType.ToString();
                                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, log);
                                CSingleton.Log.FileOut();
                            }
                        }
                        /*----------------*/

                        /*--- Translator ---*/
                        if(CSingleton.Inf.IsTranslaterMode){  Sleep(3000); }
                        /*------------------*/

                    }

                    // Closes the progress message left open by the last pass before the outcome is
                    // shown.
                    CMsgDialog.CloseDialog();
                    if (error == CCommunication.Error.PrintSuccess) {
                        CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41690_PRINTEND, 3000);
                    }
                    else {
                        PrintError(error, reply, m_PaperTypeName);
                    }
                }
            }
            catch (Exception Ex) {
                // Closes any progress message still open. The exception is logged and written to
                // file but not shown to the user.
                CMsgDialog.CloseDialog();
                string message = "*** !!! TestPrint Button Click Exception !!! ***, Msg=\"" + Ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, message);                
                CSingleton.Log.FileOut();
            }
            finally {
                // Runs on every path, including a No answer and an exception, so the dialog is
                // never left locked.
                ChangeEnabled(true);
                btnTestPrint.Focus();
            }
        }

        #endregion

        #region インスタンス関数
        /// <summary>
        /// コントロールの有効、無効を切り替えます。
        /// </summary>
        /// <param name="isEnabled">false：無効 / true：有効</param>
        private void ChangeEnabled(bool isEnabled) {
            // The close button is toggled with the print controls, so the dialog can't be closed
            // in the middle of a run.
            btnReturn.Enabled = isEnabled;
            btnTestPrint.Enabled = isEnabled;
            lblCounts.Enabled = isEnabled;
            numCounts.Enabled = isEnabled;
        }

        /// <summary>
        /// 画面コントロールの配置、初期値を設定します
        /// </summary>
        private void InitializeControl()
        {
            // Replaces the designer's 594 by 98 client size with an outer size of 600 by 130.
            this.Size = new System.Drawing.Size(WINDOW_SIZE_WIDTH, WINDOW_SIZE_HEIGHT);

            ChangeAllFont(this, CSingleton.Msg.GetMessage(3000), CSingleton.Msg.GetMessage(3018));

            // 【 スタンドアロンボタン Text 】 各Controlに表示される文字列を設定
            this.Text = CSingleton.Msg.GetMessage(2736);
            lblCounts.Text = CSingleton.Msg.GetMessage(3090);
            btnTestPrint.Text = CSingleton.Msg.GetMessage(41611);
            btnReturn.Text = CSingleton.Msg.GetMessage(20125);

            // lblCounts is AutoSize, so these positions are set after its localized text; the
            // label sits 10 pixels right of the print button and the count box directly after it.
            lblCounts.Left = btnTestPrint.Right + 10;
            numCounts.Left = lblCounts.Right;
            // The close button goes to the bottom right, using btnTestPrint's left and top offsets
            // as margins: with 12, 12 and a 150 by 30 button, X = ClientWidth - 162 and Y =
            // ClientHeight - 42.
            btnReturn.Location = new Point(this.ClientSize.Width - btnReturn.Width - btnTestPrint.Left, this.ClientSize.Height - btnReturn.Height - btnTestPrint.Top);

            // In stand-alone mode only the close button stays usable.
            if (CSingleton.Inf.IsStandAlone) {
                btnTestPrint.Enabled = false;
                lblCounts.Enabled = false;
                numCounts.Enabled = false;
            }
        }

        /// <summary>
        /// フォームのメッセージウィンドウメソッド：システムコマンド(クローズ)アクセス
        /// <param name="m">Messageクラスのインスタンス</param>
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            IntPtr SC_CLOSE = new System.IntPtr(frmFFTitleBar.SC_CLOSE);
            // Only WM_SYSCOMMAND with SC_CLOSE is acted on; every message, including that one,
            // still goes to base.WndProc afterwards.
            if (m.Msg == frmFFTitleBar.WM_SYSCOMMAND) {
                if (m.WParam == SC_CLOSE) {
                    base.Dispose();
                }
            }            
            // 親クラスのメソッドを呼び出す
            base.WndProc(ref m);
        }
        #endregion

        #region パブリック メソッド
        /// <summary>
        /// 試し刷りに必要な測色器情報を設定します
        /// </summary>
        /// <param name="calibIndex">校正インデックス</param>
        /// <param name="colorimeterType">測色器機種</param>
        /// <param name="paperTypeName">用紙名称</param>
        public void SetChartPrintInfo(int calibIndex, int colorimeterType, string paperTypeName)
        {
            // Call this before the print button is used; until then the request and the upload use
            // the defaults 1, 1 and an empty paper name.
            m_CalibIndex = calibIndex;
            m_ColorimeterType = colorimeterType;
            m_PaperTypeName = paperTypeName;
        }
        #endregion

        #region 画面コントロール宣言文
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        #region 使用する破棄処理
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not on the finalizer path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        private Button btnReturn;
        private Button btnTestPrint;
        private Label lblCounts;
        /// <summary>
        /// The designer limits the count to 1 through 9 copies.
        /// </summary>
        private CBMNumericUpDown numCounts;        

        public frmFunction()
        {
            // InitializeComponent must run first, because InitializeControl reads and moves the
            // controls it creates.
            InitializeComponent();
            InitializeControl();
        }

        /// <summary>
        /// 画面を初期化します
        /// </summary>
        private void InitializeComponent()
        {
            this.btnReturn = new System.Windows.Forms.Button();
            this.btnTestPrint = new System.Windows.Forms.Button();
            this.lblCounts = new System.Windows.Forms.Label();
            this.numCounts = new CBMNumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.numCounts)).BeginInit();
            this.SuspendLayout();
            // 
            // btnReturn
            // 
            this.btnReturn.Location = new System.Drawing.Point(432, 56);
            this.btnReturn.Name = "btnReturn";
            this.btnReturn.Size = new System.Drawing.Size(150, 30);
            this.btnReturn.TabIndex = 3;
            this.btnReturn.Text = "btnReturn";
            this.btnReturn.UseVisualStyleBackColor = true;
            this.btnReturn.Click += new System.EventHandler(this.btnReturn_Click);
            // 
            // btnTestPrint
            // 
            this.btnTestPrint.Location = new System.Drawing.Point(12, 12);
            this.btnTestPrint.Name = "btnTestPrint";
            this.btnTestPrint.Size = new System.Drawing.Size(400, 30);
            this.btnTestPrint.TabIndex = 1;
            this.btnTestPrint.Text = "btnTestPrint";
            this.btnTestPrint.UseVisualStyleBackColor = true;
            this.btnTestPrint.Click += new System.EventHandler(this.btnTestPrint_Click);
            // 
            // lblCounts
            // 
            this.lblCounts.AutoSize = true;
            this.lblCounts.Location = new System.Drawing.Point(418, 19);
            this.lblCounts.Name = "lblCounts";
            this.lblCounts.Size = new System.Drawing.Size(70, 16);
            this.lblCounts.TabIndex = 2;
            this.lblCounts.Text = "lblCounts";
            // 
            // numCounts
            // 
            this.numCounts.Location = new System.Drawing.Point(494, 17);
            this.numCounts.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.numCounts.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numCounts.Name = "numCounts";
            this.numCounts.Size = new System.Drawing.Size(45, 23);
            this.numCounts.TabIndex = 2;
            // Mono draws right-aligned up-down text under the spin buttons, so the count is left-aligned.
            this.numCounts.TextAlign = System.Windows.Forms.HorizontalAlignment.Left;
            this.numCounts.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // frmFunction
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(594, 98);
            this.ControlBox = false;
            this.Controls.Add(this.numCounts);
            this.Controls.Add(this.lblCounts);
            this.Controls.Add(this.btnTestPrint);
            this.Controls.Add(this.btnReturn);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFunction";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmFunction";
            this.Load += new System.EventHandler(this.frmFunction_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numCounts)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
