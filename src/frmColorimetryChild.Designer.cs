namespace PrinterCalibration
{
	partial class frmColorimetryChild
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnReturn = new System.Windows.Forms.Button();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.lblGuideMsg = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(385, 550);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(150, 30);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "btnOK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnReturn
			// 
			this.btnReturn.Location = new System.Drawing.Point(585, 550);
			this.btnReturn.Name = "btnReturn";
			this.btnReturn.Size = new System.Drawing.Size(150, 30);
			this.btnReturn.TabIndex = 2;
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
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// lblGuideMsg
			// 
			this.lblGuideMsg.AutoSize = true;
			this.lblGuideMsg.Location = new System.Drawing.Point(30, 30);
			this.lblGuideMsg.Name = "lblGuideMsg";
			this.lblGuideMsg.Size = new System.Drawing.Size(86, 16);
			this.lblGuideMsg.TabIndex = 0;
			this.lblGuideMsg.Text = "lblGuideMsg";
			// 
			// frmColorimetryChild
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(790, 614);
			this.ControlBox = false;
			this.Controls.Add(this.lblGuideMsg);
			this.Controls.Add(this.tableLayoutPanel);
			this.Controls.Add(this.btnReturn);
			this.Controls.Add(this.btnOK);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("MS UI Gothic", 12F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmColorimetryChild";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Shown += new System.EventHandler(this.frmColorimetryChild_Shown);
			this.Load += new System.EventHandler(this.frmColorimetryChild_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		protected System.Windows.Forms.Button btnOK;
		protected System.Windows.Forms.Button btnReturn;
		protected System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		protected System.Windows.Forms.Label lblGuideMsg;
	}
}
