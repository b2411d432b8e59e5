/*
 * Dialog that collects a chart number, pre-filled from the constructor argument. It accepts the
 * text only when it is at least the maximum length and begins with the printer serial number from
 * CSingleton.Inf. OK stores the text and closes with DialogResult.OK. Cancel and the window close
 * command dispose the form without changing the stored value, which GetInputChartNo returns
 * afterwards.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;

namespace PrinterCalibration
{
    public class frmM5584_ChartNo_Input : frmChild
    {
        #region 定義
        private const int WINDOW_SIZE_WIDTH = 360;
        private const int WINDOW_SIZE_HEIGHT = 140;
        /// <summary>
        /// Also the minimum length checked in btnOK_Click, so typed input must be exactly this
        /// long.
        /// </summary>
        private const int CHARTNO_MAX_LENGTH = 12;
        #endregion

        #region メンバ変数
        /// <summary>
        /// Holds the starting chart number; it is replaced only when OK passes both checks.
        /// </summary>
        private string m_strChartNo = string.Empty;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="strChartNo">チャート番号の初期値</param>
        public frmM5584_ChartNo_Input(string strChartNo)
        {
            // Set before InitializeControl, which copies it into the text box.
            m_strChartNo = strChartNo;
            InitializeComponent();
            InitializeControl();
        }

        #region イベントハンドラ

        /// <summary>
        /// 起動メッセージ
        /// </summary>
        private void frmM5584_Load(object sender, System.EventArgs e)
        {
            String msg = "[Show]  " + this.Text;
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
        }

        /// <summary>
        /// [Cancel]ボタン
        /// </summary>
        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            String msg = "[Cancel]Click " + this.Text;
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
            this.DialogResult = DialogResult.Cancel;
            this.Dispose();
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 画面のコントロール類を有効/無効にする
        /// </summary>
        /// <param name="isEnabled">
        /// true:有効
        /// false:無効
        /// </param>
        private void ChangeEnabled(bool isEnabled)
        {
            this.btnCancel.Enabled = isEnabled;
            this.lblChartNo.Enabled = isEnabled;
        }

        /// <summary>
        /// フォームを初期化
        /// </summary>
        private void InitializeControl()
        {
            this.Size = new System.Drawing.Size(WINDOW_SIZE_WIDTH, WINDOW_SIZE_HEIGHT);
            ChangeAllFont(this,
                CSingleton.Msg.GetMessage(3000),
                CSingleton.Msg.GetMessage(3018)
                );

            this.Text = CSingleton.Msg.GetMessage(42898);
            this.lblChartNo.Text = CSingleton.Msg.GetMessage(42828);
            this.btnOK.Text = CSingleton.Msg.GetMessage(3878);
            this.btnCancel.Text = CSingleton.Msg.GetMessage(2027);

            // MaxLength limits typing only; a longer starting value assigned through Text is shown
            // whole.
            this.txtChartNo.MaxLength = CHARTNO_MAX_LENGTH;
            this.txtChartNo.Text = m_strChartNo;
            if (!String.IsNullOrEmpty(this.txtChartNo.Text))
            {
                // Selecting a pre-filled number lets the first keystroke replace it.
                this.txtChartNo.SelectAll();
            }

            // Lets OnKeyDown see the Enter key while the text box has focus.
            this.KeyPreview = true;

        }

        /// <summary>
        /// 標準メッセージ処理
        /// </summary>
        /// <param name="m">メッセージ</param>
        protected override void WndProc(ref Message m)
        {
            IntPtr intCloseCommand = new IntPtr(frmFFTitleBar.SC_CLOSE);
            // A close system command disposes the form without setting DialogResult or storing the
            // text.
            if (m.Msg == frmFFTitleBar.WM_SYSCOMMAND && m.WParam == intCloseCommand)
            {
                this.Dispose();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// キー押下イベント
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // フォーカスがあるテキストボックスでEnterが押下されたらOKボタン押下と同様に動く
                if (this.txtChartNo.Focused)
                {
                    this.btnOK.PerformClick();
                }
            }
 
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Returns the starting value unless OK was accepted, in which case it is the entered
        /// number.
        /// </summary>
        public String GetInputChartNo()
        {
            return this.m_strChartNo;
        }

        #endregion メソッド

        /// <summary>
        /// [OK]ボタン
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            String msg = "[OK]Click" + this.Text;
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

            int currSetNoLength = this.txtChartNo.Text.Length;
            // Example: with MaxLength 12, an 11-character entry is refused here and a 12-character
            // one goes on to the serial check.
            if (currSetNoLength < this.txtChartNo.MaxLength)
            {
                // チャート番号文字数不正
                CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2522_CHARTNO_INCORRECT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);

                // フォーカスをテキストボックスに戻す
                this.txtChartNo.Focus();
                return;
            }

            // 別のプリンタ用のカラーチャートか判断する
            String serialNo = CSingleton.Inf.SerialNo;
            // StartsWith(string) compares case-sensitively using the current culture.
            if (!this.txtChartNo.Text.StartsWith(serialNo))
            {
                // 別のプリンタ用カラーチャート
                CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2523_CHART_PRINTER_INCORRECT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);

                // フォーカスをテキストボックスに戻して全選択
                this.txtChartNo.SelectAll();
                this.txtChartNo.Focus();
                return;
            }

            // 入力情報を設定
            this.m_strChartNo = this.txtChartNo.Text;
                        
            // The text was stored above, so GetInputChartNo returns it after the form closes.
            this.DialogResult = DialogResult.OK;
            this.Dispose();
        }

        #region コード自動生成によるメソッド
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblChartNo = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.txtChartNo = new PrinterCalibration.CBMTextBox();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(192, 65);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(120, 30);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblChartNo
            // 
            this.lblChartNo.AutoSize = true;
            this.lblChartNo.Location = new System.Drawing.Point(33, 22);
            this.lblChartNo.Name = "lblChartNo";
            this.lblChartNo.Size = new System.Drawing.Size(79, 16);
            this.lblChartNo.TabIndex = 3;
            this.lblChartNo.Text = "lblChartNo";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(42, 65);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(120, 30);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // txtChartNo
            // 
            this.txtChartNo.Location = new System.Drawing.Point(172, 19);
            this.txtChartNo.Name = "txtChartNo";
            this.txtChartNo.ShortcutsEnabled = false;
            this.txtChartNo.Size = new System.Drawing.Size(150, 23);
            this.txtChartNo.TabIndex = 0;
            // 
            // frmM5584_ChartNo_Input
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(354, 115);
            this.ControlBox = false;
            this.Controls.Add(this.txtChartNo);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblChartNo);
            this.Controls.Add(this.btnCancel);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmM5584_ChartNo_Input";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmM5584_ChatNo_Input";
            this.Load += new System.EventHandler(this.frmM5584_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion

        #region メンバ変数
        /// <summary>必要なデザイナ変数です。</summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>Windows フォーム デザイナのメンバ変数</summary>
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblChartNo;
        private System.Windows.Forms.Button btnOK;
        /// <summary>
        /// Chart number entry box; InitializeComponent disables its shortcuts.
        /// </summary>
        private CBMTextBox txtChartNo;

        #endregion メンバ変数
    }
}
