/*
 * A TextBox for digits only: CreateParams adds the Windows ES_NUMBER edit style, so the native
 * control refuses non-digit keys. When the text reaches MaxLength it is all selected, and
 * clipboard shortcuts are turned off while the control is built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrinterCalibration
{
	public class CBMTextBox : TextBox
	{
		private const int ES_NUMBER = 0x2000;

		//------------------------------------------------------------
		//  Protected
		//------------------------------------------------------------
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams pm = base.CreateParams;
				pm.Style |= ES_NUMBER;	// テキストボックスに入力可能な文字の形式を数字のみに制限する
				return pm;
			}
		}

		/// <summary>
		/// 編集した時に発生するイベント
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			// Example: with MaxLength 4, typing the fourth digit selects all four, so the next
			// digit typed replaces the whole value instead of being refused.
			if (this.TextLength == this.MaxLength)	//残り0文字でテキストボックスを文字列を選択する
			{
				this.SelectAll();
			}		
			base.OnTextChanged(e);
		}


		private System.Windows.Forms.TextBox textBox1;
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(100, 19);
			this.textBox1.TabIndex = 0;
			this.ShortcutsEnabled = false;	//テキストボックスでのコピー等ができないように設定
			this.ResumeLayout(false);

		}

		public CBMTextBox()
		{
			InitializeComponent();
		}
	}
}
