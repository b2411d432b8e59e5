/*
 * Main menu form with five buttons. The constructor builds the controls, sets the window name and
 * number, and then relabels each button from message-table entries. Each Click handler only hands
 * its ButtonKey to the inherited ScreenTransition, which decides the next screen. Exit is routed
 * the same way as the other buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrinterCalibration
{
    /// <summary>
    /// メインメニュー画面 クラスです
	///	<para>　メインメニュー画面のクラスです</para>
	///	<para>　各機能の画面へ遷移します</para>
	/// </summary>
    public class frmM5582_Menu : frmChild
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOperation;
        private System.Windows.Forms.Button btnFileIO;
        private System.Windows.Forms.Button btnHistory;
        private System.Windows.Forms.Button btnSelectLang;
        private System.Windows.Forms.Button btnExit;
        protected System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

        #region Constructor
        /// <summary>
        /// コンストラクタ
		///	<para>　型の初期化を行います</para>
        /// </summary>
        public frmM5582_Menu()
        {
            // Must run first: it creates the buttons and wires the Click handlers that
            // InitializeControl and later clicks depend on.
            InitializeComponent();
            m_strWindowName = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41591_CB_MENU);
            m_strWindowNo = "M5582";

            InitializeControl();
        }
        #endregion Constructor


        #region Event

        private void btnOperation_Click(object sender, EventArgs e)
        {
            ScreenTransition(ButtonKey.Operation);
        }

        private void btnFileIO_Click(object sender, EventArgs e)
        {
            ScreenTransition(ButtonKey.FileIO);
        }

        private void btnHistory_Click(object sender, EventArgs e)
        {
            ScreenTransition(ButtonKey.History);
        }

        private void btnSelectLang_Click(object sender, EventArgs e)
        {
            ScreenTransition(ButtonKey.SelectLang);
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // 次画面がないため、プロセスを終了する
            ScreenTransition(ButtonKey.Exit);
        }

        #endregion


        #region init
        /// <summary>
        /// 各コントロールの初期化
        /// </summary>
        private void InitializeControl()
        {
            // Designer texts such as "btnOperation" are only placeholders, and each button label
            // is replaced here by its message entry. To change a label, change the message, not
            // the designer.
            btnOperation.Text = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41594_CB_MAIN);
            btnFileIO.Text = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_2125_WRITING_READING);
            btnHistory.Text = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_42823_HISTORY);
            btnSelectLang.Text = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41541_SELECT_LANGUAGE);
            btnExit.Text = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_3943_EXIT);
        }
        #endregion

        #region Windows フォーム デザイナで生成されたコード
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The buttons and panel are in Controls, so the base Form disposal releases them.
            // components needs disposing only when it has been assigned.
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnOperation = new System.Windows.Forms.Button();
            this.btnFileIO = new System.Windows.Forms.Button();
            this.btnHistory = new System.Windows.Forms.Button();
            this.btnSelectLang = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // btnOperation
            // 
            this.btnOperation.Location = new System.Drawing.Point(245, 110);
            this.btnOperation.Name = "btnOperation";
            this.btnOperation.Size = new System.Drawing.Size(300, 50);
            this.btnOperation.TabIndex = 0;
            this.btnOperation.Text = "btnOperation";
            this.btnOperation.UseVisualStyleBackColor = true;
            this.btnOperation.Click += new System.EventHandler(this.btnOperation_Click);
            // 
            // btnFileIO
            // 
            this.btnFileIO.Location = new System.Drawing.Point(245, 190);
            this.btnFileIO.Name = "btnFileIO";
            this.btnFileIO.Size = new System.Drawing.Size(300, 50);
            this.btnFileIO.TabIndex = 1;
            this.btnFileIO.Text = "btnFileIO";
            this.btnFileIO.UseVisualStyleBackColor = true;
            this.btnFileIO.Click += new System.EventHandler(this.btnFileIO_Click);
            // 
            // btnHistory
            // 
            this.btnHistory.Location = new System.Drawing.Point(245, 270);
            this.btnHistory.Name = "btnHistory";
            this.btnHistory.Size = new System.Drawing.Size(300, 50);
            this.btnHistory.TabIndex = 2;
            this.btnHistory.Text = "btnHistory";
            this.btnHistory.UseVisualStyleBackColor = true;
            this.btnHistory.Click += new System.EventHandler(this.btnHistory_Click);
            // 
            // btnSelectLang
            // 
            this.btnSelectLang.Location = new System.Drawing.Point(245, 350);
            this.btnSelectLang.Name = "btnSelectLang";
            this.btnSelectLang.Size = new System.Drawing.Size(300, 50);
            this.btnSelectLang.TabIndex = 3;
            this.btnSelectLang.Text = "btnSelectLang";
            this.btnSelectLang.UseVisualStyleBackColor = true;
            this.btnSelectLang.Click += new System.EventHandler(this.btnSelectLang_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(585, 550);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(150, 30);
            this.btnExit.TabIndex = 4;
            this.btnExit.Text = "btnExit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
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
            this.tableLayoutPanel.Size = new System.Drawing.Size(760, 2);
            this.tableLayoutPanel.TabIndex = 9;
            // 
            // frmM5582_Menu
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(790, 614);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnSelectLang);
            this.Controls.Add(this.btnHistory);
            this.Controls.Add(this.btnFileIO);
            this.Controls.Add(this.btnOperation);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmM5582_Menu";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.ResumeLayout(false);

        }
        #endregion

    }
}
