/*
 * A message-box form that shows a message, an optional system icon and up to three buttons, with
 * sizes and positions computed at load time. The constructor maps the button type to a count and
 * dialog results, picks the icon and applies a font to every child control. The label auto-sizes,
 * so the font must be set before Load, where ChangeLayout sizes the form from the label, icon and
 * button count and RePositioning centers it. The icon is drawn in Paint rather than held by a
 * control, and a close command disposes the form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PrinterCalibration
{
    /// <summary>
    /// 標準メッセージボックス相当のフォームクラス。
    /// </summary>
    public class frmMessageBox : System.Windows.Forms.Form
    {
        /// <summary>Windowsアプリケーションのデフォルトフォントサイズ</summary>
        private const int SETTING_APP_DEF_FONT_SIZE = 16;

        /// <summary>太さの指定</summary>
        private const int FW_NORMAL = 400;

        /// <summary>余白</summary>
        private const int MARGIN = 10;

        /// <summary>ボタンの間隔</summary>
        private const int BTN_SPACING = 10;

        /// <summary>
        /// Managed copy of the Win32 LOGFONT, filled by Font.ToLogFont. Field order and the
        /// 32-character face name must keep the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class LOGFONT
        {
            public int lfHeight = 0;
            public int lfWidth = 0;
            public int lfEscapement = 0;
            public int lfOrientation = 0;
            public int lfWeight = 0;
            public byte lfItalic = 0;
            public byte lfUnderline = 0;
            public byte lfStrikeOut = 0;
            public byte lfCharSet = 0;
            public byte lfOutPrecision = 0;
            public byte lfClipPrecision = 0;
            public byte lfQuality = 0;
            public byte lfPitchAndFamily = 0;
            [MarshalAs (UnmanagedType.ByValTStr,SizeConst=32)]
            public string lfFaceName = String.Empty;
        }

        #region 列挙メソッド

        /// <summary>
        /// メッセージボックスで表示するボタン種類の列挙型。
        ///  OK : OKボタンのみ表示する。
        ///  OKCancel : OKとCancelボタンを表示する。
        ///  AbortRetryIgnore : Abort, Retry, Ignoreボタンを表示する。
        ///  YesNoCancel : Yes, No, Cancelボタンを表示する。
        ///  YesNo : Yes, Noボタンを表示する。
        ///  RetryCancel : Retry, Cancelボタンを表示する。
        /// </summary>
        public enum ButtonType
        {
            /// <summary>
            /// Nothing hides every button. LayoutButton treats OK, and any value outside this list,
            /// as a single OK button.
            /// </summary>
            Nothing = 0,
            OK,
            OKCancel,
            AbortRetryIgnore,
            YesNoCancel,
            YesNo,
            RetryCancel
        };
        
        /// <summary>
        /// メッセージボックスで表示するアイコンの列挙型。
        ///  Nothing : アイコンを表示しない。
        ///  Asterisk : アスタリスクのアイコンを表示する。
        ///  Error : エラーのアイコンを表示する。
        ///  Exclamation : エクスクラメーションマークを表示する。
        ///  Hand : 手形のアイコンを表示する。
        ///  Information : インフォメーションメーションアイコンを表示する。
        ///  Question : クエスチョン(疑問符)アイコンを表示する。
        ///  Warning : 警告アイコンを表示する。
        /// </summary>
        public enum IconType
        {
            /// <summary>
            /// Nothing means no icon. GetSystemIcon gives the Application icon for any value
            /// outside this list.
            /// </summary>
            Nothing = 0,
            Asterisk,
            Error,
            Exclamation,
            Hand,
            Information,
            Question,
            Warning
        };

	    #endregion
                
        #region デザイナで生成されるコード

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// AutoSize is on, so the label's size follows its text and font. ChangeLayout reads that
        /// size.
        /// </summary>
        private Label lblMsg;
        private Button btnLeft;
        private Button btnCenter;
        private Button btnRight;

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
            this.lblMsg = new System.Windows.Forms.Label();
            this.btnLeft = new System.Windows.Forms.Button();
            this.btnCenter = new System.Windows.Forms.Button();
            this.btnRight = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMsg
            // 
            this.lblMsg.AutoSize = true;
            this.lblMsg.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblMsg.Location = new System.Drawing.Point(70, 10);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(41, 13);
            this.lblMsg.TabIndex = 0;
            this.lblMsg.Text = "lblMsg";
            // 
            // btnLeft
            // 
            this.btnLeft.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnLeft.Location = new System.Drawing.Point(12, 35);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(90, 24);
            this.btnLeft.TabIndex = 1;
            this.btnLeft.Text = "btnLeft";
            this.btnLeft.UseVisualStyleBackColor = true;
            // 
            // btnCenter
            // 
            this.btnCenter.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnCenter.Location = new System.Drawing.Point(108, 35);
            this.btnCenter.Name = "btnCenter";
            this.btnCenter.Size = new System.Drawing.Size(90, 24);
            this.btnCenter.TabIndex = 2;
            this.btnCenter.Text = "btnCenter";
            this.btnCenter.UseVisualStyleBackColor = true;
            // 
            // btnRight
            // 
            this.btnRight.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnRight.Location = new System.Drawing.Point(204, 35);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(90, 24);
            this.btnRight.TabIndex = 3;
            this.btnRight.Text = "btnRight";
            this.btnRight.UseVisualStyleBackColor = true;
            // 
            // frmMessageBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(296, 66);
            this.ControlBox = false;
            this.Controls.Add(this.btnRight);
            this.Controls.Add(this.btnCenter);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.lblMsg);
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmMessageBox";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmMessageBox_Paint);
            this.Shown += new System.EventHandler(this.frmMessageBox_Shown);
            this.Load += new System.EventHandler(this.frmMessageBox_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        
        /// <summary>
        /// Null means no icon. ChangeLayout and Paint both check for it.
        /// </summary>
        private Icon m_MsgIcon = null;

        /// <summary>
        /// Visible button count, from 0 to 3. LayoutButton sets it, and ChangeLayout reads it to
        /// place the buttons and size the form.
        /// </summary>
        private int m_BtnNum = 0;

        /// <summary>
        /// frmMessageBoxのコンストラクタ
        /// 各ボタンの表示・非表示と処理に割り当てるDialogResultを設定
        /// </summary>
        /// <param name="text">メッセージに表示する情報</param>
        /// <param name="caption">ウィンドウキャプション名</param>
        /// <param name="buttons">表示するボタンの種類</param>
        /// <param name="icon">表示するアイコンのの種類</param>
        public frmMessageBox(string text, string caption, frmMessageBox.ButtonType buttons, 
            frmMessageBox.IconType icon, string fontName, string charset)
        {
            // The steps below turn the literal two-character sequence backslash-n into a real line
            // break and fix the button count before Load needs it. They also set fonts before the
            // auto-sized label is measured.
            InitializeComponent();
            
            // 改行コード\nを置換した文字列で、メッセージラベルを作成
            lblMsg.Text = text.Replace(@"\n", Environment.NewLine);

            // キャプションはそのまま設定
            this.Text = caption;

            // パターンに従い、ボタンの生成とメッセージ表示エリアの設定をする。
            LayoutButton(buttons);

            // アイコンの設定
            m_MsgIcon = GetSystemIcon(icon);

            // フォント設定
            SetLogFont(this, fontName, charset);
        }
        
        /// <summary>
        /// ChangeLayout must run before RePositioning, because centering uses the final Width and
        /// Height.
        /// </summary>
        private void frmMessageBox_Load(object sender, EventArgs e)
        {
            // レイアウトを変更
            ChangeLayout();
            // 表示位置の調整
            RePositioning();
        }
        
        /// <summary>
        /// モーダル表示になったときの処理
        /// </summary>
        private void frmMessageBox_Shown(object sender, EventArgs e)
        {
            // Only a box without an owner gets the TopMost toggle. DoEvents lets the change take
            // effect before it is cleared.
            if (this.Owner == null)
            {
                // オーナーを持たないとき、最小化を解除する為に一度TopMostにする
                this.TopMost = true;
                System.Windows.Forms.Application.DoEvents();
                this.TopMost = false;
            }
        }
        
        /// <summary>
        /// アイコンの描画
        /// </summary>
        private void frmMessageBox_Paint(object sender, PaintEventArgs e)
        {
            if (m_MsgIcon != null)
            {
                // Drawn at (10, 10). The label's design position at X 70 leaves room for it, and
                // the icon branch of ChangeLayout keeps that X.
                e.Graphics.DrawIcon(m_MsgIcon, frmMessageBox.MARGIN, frmMessageBox.MARGIN);
            }
        }

        /// <summary>
        /// 各コントロールの配置位置とメッセージボックスサイズの変更
        /// </summary>
        private void ChangeLayout()
        {
            Point p = new Point();
            int msgWidth = 0;

            // メッセージ表示位置算出
            if (m_MsgIcon == null)
            {
                // アイコンがないとき

                // メッセージボックス横幅とメッセージ表示位置算出
                msgWidth = Math.Max(150, 4 * frmMessageBox.MARGIN + lblMsg.Width);
                // Centers the label. A 200-wide label gives a width of 240 and X 20, while a
                // 60-wide one is held to 150 with X 45.
                p.X = (msgWidth - lblMsg.Width) / 2;                
                // In this no-icon branch, the designer Y of 10 is kept when there are buttons.
                // Without buttons, the label moves down to 20.
                if (m_BtnNum == 0)
                {
                    // ボタンがない場合は、メッセージ縦位置調整
                    p.Y = 2 * frmMessageBox.MARGIN;
                }
                else
                {
                    p.Y = lblMsg.Location.Y;
                }
                lblMsg.Location = new Point(p.X, p.Y);
            }
            else
            {
                // アイコンはメッセージの左に常に固定位置に配置
                msgWidth = lblMsg.Location.X + lblMsg.Size.Width + BTN_SPACING;
            }
                        
            // ボタンの配置位置とメッセージボックスサイズ算出
            int btnAreaWidth = btnLeft.Width * m_BtnNum + 4 * frmMessageBox.MARGIN + frmMessageBox.BTN_SPACING * Math.Max(0, (m_BtnNum - 1));
            // The button area is 90 per button, plus 40 of margin, plus 10 between buttons. Three
            // buttons need 270 + 40 + 20 = 330, and none need 40. The form takes the wider of this
            // and the message width, which is label X + width + 10 when an icon is shown. Width is
            // the outer size, while the buttons below are placed within ClientSize.
            this.Width = Math.Max(btnAreaWidth, msgWidth);

            // The gap between label and buttons equals the label's top offset. A label at Y 10
            // that is 13 high puts the buttons at Y 33. With an icon they go no higher than the
            // same gap below the icon, so a 32-high icon at Y 10 puts them at Y 52 at least.
            p.Y = lblMsg.Location.Y * 2 + lblMsg.Size.Height;
            if (m_MsgIcon != null)
            {
                p.Y = Math.Max(p.Y, frmMessageBox.MARGIN * 2 + m_MsgIcon.Height);
            }
            switch (m_BtnNum)
            {
                // All buttons are 90 wide, so btnRight's width also centers btnLeft. A 300-wide
                // client area gives X 105.
                case 1:
                    // ボタンが1個の場合はメッセージボックスの中央の位置から(btnRight.Width / 2)だけ
                    // 左を起点にすれば、結果的にボタンが横中央に配置される。
                    p.X = (ClientSize.Width - btnRight.Width) / 2;
                    btnLeft.Location = new Point(p.X, p.Y);
                    break;
                // For a 300-wide client area, the left button sits at 150 - 90 - 5 = 55 and the
                // center one at 155, leaving a 10-pixel gap.
                case 2:
                    // ボタンが2個の場合はメッセージボックスの中央から左のボタンはボタン幅＋マージン
                    // を右のボタンはマージン分左に移動するだけ
                    p.X = ClientSize.Width / 2 - btnCenter.Width - frmMessageBox.MARGIN / 2;
                    btnLeft.Location = new Point(p.X, p.Y);
                    p.X = ClientSize.Width / 2 + frmMessageBox.MARGIN / 2;
                    btnCenter.Location = new Point(p.X, p.Y);
                    break;
                // For a 300-wide client area, the center button sits at 105, the left at 105 - 90
                // - 10 = 5 and the right at 195 + 10 = 205.
                case 3:
                    // ボタンが3個ある場合は、
                    // 中央のボタンは横方向中央からボタン幅の半分だけ左に移動させればよく、
                    // Left、Rightのボタンは、Centerボタン位置から
                    // Left: Centerボタン位置から左ボタン自身のボタン分およびマージン分を加えて左に移動
                    // Right: Centerボタン位置から右ボタン自身のボタン分およびマージン分を加えて右に移動
                    p.X = (ClientSize.Width - btnCenter.Width) / 2;
                    btnCenter.Location = new Point(p.X, p.Y);
                    p.X = btnCenter.Location.X - btnLeft.Width - frmMessageBox.BTN_SPACING;
                    btnLeft.Location = new Point(p.X, p.Y);
                    p.X = btnCenter.Right + frmMessageBox.BTN_SPACING;
                    btnRight.Location = new Point(p.X, p.Y);                    
                    break;
                // With no buttons, all three sit at the origin. They are hidden, and the height
                // below does not use their position.
                default:
                    btnLeft.Location = new Point(0, 0);
                    btnCenter.Location = new Point(0, 0);
                    btnRight.Location = new Point(0, 0);
                    break;
            }

            // メッセージボックスの縦幅計算

            // タイトルバーの高さ + ボタンの縦位置 + ボタン高さ + 余白 + 枠線
            int msgBoxHeight = SystemInformation.CaptionHeight + btnLeft.Location.Y + btnLeft.Size.Height + frmMessageBox.MARGIN + 5;
            // Without buttons, the height comes from the label's bottom, two margins and the 3D
            // border, since btnLeft sits at the origin.
            if (m_BtnNum == 0)
            {
                // ボタンが無い場合
                msgBoxHeight = SystemInformation.CaptionHeight + lblMsg.Top + lblMsg.Height + frmMessageBox.MARGIN * 2 + SystemInformation.Border3DSize.Height + 5;
            }

            this.Height = msgBoxHeight;
        }

        private void RePositioning()
        {
            Point p = new Point();

            // Centers over the owner's top-level control. An owner at X 100 that is 800 wide, with
            // a 300-wide box, gives X 350.
            if (this.Owner != null)
            {
                p.X = this.Owner.TopLevelControl.Location.X 
                    + (this.Owner.TopLevelControl.Width - this.Width) / 2;
                p.Y = this.Owner.TopLevelControl.Location.Y 
                    + (this.Owner.TopLevelControl.Height - this.Height) / 2;
            }
            else
            {                
                // Uses only the width and height of the primary working area. A 1920 x 1040 area
                // with a 300 x 120 box gives (810, 460).
                p.X = (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2;
                p.Y = (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2;
            }

            this.Location = new Point(p.X, p.Y);
        }

        /// <summary>
        ///  各ボタンにキャプション名称を設定する。
        /// </summary>
        /// <param name="leftBtnCaption">左側のボタンのキャプション名称</param>
        /// <param name="centerBtnCaption">中央のボタンのキャプション名称</param>
        /// <param name="rightBtnCaption">右側のボタンのキャプション名称</param>
        public void SetButtonCaption(string leftBtnCaption, string centerBtnCaption, string rightBtnCaption)
        {
            // Replaces the DialogResult names set by LayoutButton. Button widths stay at 90 and
            // the layout does not depend on this text, so the call can come before or after Load.
            btnLeft.Text = leftBtnCaption;
            btnCenter.Text = centerBtnCaption;
            btnRight.Text = rightBtnCaption;
        }
        
        /// <summary>
        /// ボタンの表示・非表示とDialogResultの値の割り当て
        /// </summary>
        /// <param name="buttons">表示するボタンの種類</param>
        private void LayoutButton(frmMessageBox.ButtonType buttons)
        {
            // Each case sets the count, hides unused buttons starting from the right, and labels
            // buttons with their DialogResult name, such as OK or Cancel. Under ShowDialog,
            // clicking a button that has a DialogResult closes the box and returns that value.
            switch (buttons)
            {
                case frmMessageBox.ButtonType.Nothing:
                    {
                        m_BtnNum = 0;
                        btnLeft.Visible = false;
                        btnCenter.Visible = false;
                        btnRight.Visible = false;
                        break;
                    }
                case frmMessageBox.ButtonType.OKCancel:
                    {
                        m_BtnNum = 2;
                        btnRight.Visible = false;
                        btnLeft.DialogResult = DialogResult.OK;
                        btnCenter.DialogResult = DialogResult.Cancel;
                        btnLeft.Text = btnLeft.DialogResult.ToString();
                        btnCenter.Text = btnCenter.DialogResult.ToString();
                        break;
                    }
                case frmMessageBox.ButtonType.AbortRetryIgnore:
                    {
                        m_BtnNum = 3;
                        btnLeft.DialogResult = DialogResult.Abort;
                        btnCenter.DialogResult = DialogResult.Retry;
                        btnRight.DialogResult = DialogResult.Ignore;
                        btnLeft.Text = btnLeft.DialogResult.ToString();
                        btnCenter.Text = btnCenter.DialogResult.ToString();
                        btnRight.Text = btnRight.DialogResult.ToString();
                        break;
                    }
                case frmMessageBox.ButtonType.YesNoCancel:
                    {
                        m_BtnNum = 3;
                        btnLeft.DialogResult = DialogResult.Yes;
                        btnCenter.DialogResult = DialogResult.No;
                        btnRight.DialogResult = DialogResult.Cancel;
                        btnLeft.Text = btnLeft.DialogResult.ToString();
                        btnCenter.Text = btnCenter.DialogResult.ToString();
                        btnRight.Text = btnRight.DialogResult.ToString();
                        break;
                    }
                case frmMessageBox.ButtonType.YesNo:
                    {
                        m_BtnNum = 2;
                        btnRight.Visible = false;
                        btnLeft.DialogResult = DialogResult.Yes;
                        btnCenter.DialogResult = DialogResult.No;
                        btnLeft.Text = btnLeft.DialogResult.ToString();
                        btnCenter.Text = btnCenter.DialogResult.ToString();
                        break;
                    }
                case frmMessageBox.ButtonType.RetryCancel:
                    {
                        m_BtnNum = 2;
                        btnRight.Visible = false;
                        btnLeft.DialogResult = DialogResult.Retry;
                        btnCenter.DialogResult = DialogResult.Cancel;
                        btnLeft.Text = btnLeft.DialogResult.ToString();
                        btnCenter.Text = btnCenter.DialogResult.ToString();
                        break;
                    }

                case frmMessageBox.ButtonType.OK:
                default:
                    {
                        // OKボタンのみ表示(OK以外では、イレギュラーな使い方と判断)
                        m_BtnNum = 1;
                        btnCenter.Visible = false;
                        btnRight.Visible = false;
                        btnLeft.DialogResult = DialogResult.OK;
                        btnLeft.Text = btnLeft.DialogResult.ToString();
                        break;
                    }
            }

        }

        /// <summary>
        /// 表示するアイコンの設定
        /// </summary>
        /// <param name="icon">表示するアイコン</param>
        private Icon GetSystemIcon(frmMessageBox.IconType icon)
        {
            switch (icon)
            {
                case frmMessageBox.IconType.Nothing:
                    // Null here makes ChangeLayout center the label and makes Paint skip the icon.
                    return null;
                case frmMessageBox.IconType.Asterisk:
                    return SystemIcons.Asterisk;
                case frmMessageBox.IconType.Error:
                    return SystemIcons.Error;
                case frmMessageBox.IconType.Exclamation:
                    return SystemIcons.Exclamation;
                case frmMessageBox.IconType.Hand:
                    return SystemIcons.Hand;
                case frmMessageBox.IconType.Information:
                    return SystemIcons.Information;
                case frmMessageBox.IconType.Question:
                    return SystemIcons.Question;
                case frmMessageBox.IconType.Warning:
                    return SystemIcons.Warning;
                default:
                    // Dummy.frmMessageBoxで実装されていないアイコンを指定したときは
                    // Applicationアイコンを貼り付ける。
                    return SystemIcons.Application;
            }
        }

        /// <summary>
        /// フォントサイズ変更
        /// </summary>
        private void SetLogFont(System.Windows.Forms.Control top, string fontName, string charset)
        {
            // GetAllControls leaves out top itself, so the form's own font stays as it is and only
            // the child controls change.
            Control[] controls = GetAllControls(top);

            foreach (Control ctrl in controls)
            {
                LOGFONT logfont = new LOGFONT();
                // Every control starts from the form's font, not its own, so all children get the
                // same face, charset and size.
                Font.ToLogFont(logfont);
                logfont.lfFaceName = fontName;
                // charset must parse as an integer from 0 to 255, or int.Parse or Convert.ToByte
                // throws.
                logfont.lfCharSet = Convert.ToByte(int.Parse(charset));
                // Adding 3 to a negative height shrinks the font: -16 becomes -13, which is a
                // 13-pixel font after Math.Abs.
                logfont.lfHeight += 3;
                logfont.lfWeight = FW_NORMAL;

                // The weight is FW_NORMAL, so the style is always Regular.
                ctrl.Font = new Font(logfont.lfFaceName, Math.Abs(logfont.lfHeight), logfont.lfWeight >= 700 ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel, logfont.lfCharSet);
            }
        }

        /// <summary>
        /// コントロール要素の取得
        /// </summary>
        private Control[] GetAllControls(System.Windows.Forms.Control top)
        {
            ArrayList controls = new ArrayList();

            // Depth-first: each control comes before its own descendants.
            foreach (Control c in top.Controls)
            {
                controls.Add(c);
                controls.AddRange(GetAllControls(c));
            }

            return (Control[])controls.ToArray(typeof(Control));
        }

        /// <summary>
        /// ウィンドウメッセージ処理
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Reuses the constants from frmFFTitleBar. IntPtr equality compares the whole WParam
            // value.
            IntPtr SC_CLOSE = new IntPtr(frmFFTitleBar.SC_CLOSE);

            // 閉じるボタン押下後のメッセージ
            if (m.Msg == frmFFTitleBar.WM_SYSCOMMAND && m.WParam == SC_CLOSE)
            {
                // After the form is disposed, the message is still passed to the base below.
                this.Dispose();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// 作成パラメータ
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams cp = base.CreateParams;
                // Windows標準■ボタン有効化(Windowsより手動でDisableable)
                cp.ClassStyle = cp.ClassStyle | 0x200;
                return cp;
            }
        }
    }
}
