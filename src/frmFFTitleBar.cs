/*
 * A borderless, disabled form that paints a bitmap title bar, with bold title text, over the top
 * edge of an owner form. The constructor strips the owner's control box and taskbar entry, builds
 * the title font and loads the bitmap resource. Load then copies the owner's position and width,
 * and the paint handler draws the bitmap and the text. SetText updates the drawn title, and
 * WndProc realigns on message 126, drops message 132 and ignores the close command. Activation
 * briefly sets TopMost to bring the bar forward.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace PrinterCalibration
{
    /// <summary>
    /// frmFFTitleBar.cs
    /// 共通のタイトルバーホームの実装実験用
    /// </summary>
    public class frmFFTitleBar : Form
    {
        /// <summary>システムコマンドメッセージ</summary>
        public const int WM_SYSCOMMAND = 0x0112;
        /// <summary>閉じるボタン</summary>
        public const int SC_CLOSE = 0xf060;

        /// <summary>
        /// Sequential layout lets Font.ToLogFont fill these fields in the native LOGFONT order, so
        /// the field order and the 32-character face name must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class LOGFONT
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
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName = string.Empty;
        }

        /// <summary>
        /// Height in pixels given to the bar at Load. GetPointF centers the text vertically within
        /// it.
        /// </summary>
        private const int TITLE_HEIGHT = 38;

        /// <summary>Windowsアプリケーションのデフォルトフォントサイズ</summary>
        private const int SETTING_APP_DEF_FONT_SIZE = 16;

        /// <summary>フォントの太さ指定</summary>
        private const int FW_NORMAL = 400;   // 標準
        private const int FW_BOLD = 700;     // 太字

        #region メンバ宣言

        private string m_Text = String.Empty;

        /// <summary>
        /// Built once in the constructor and disposed with the form, like m_Bitmap.
        /// </summary>
        private System.Drawing.Font m_Font;

        private Bitmap m_Bitmap;

        #endregion

        #region デザイナで生成されるコード

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // Both objects are created in the constructor, so they exist whenever the form was
                // constructed.
                m_Font.Dispose();
                m_Bitmap.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmFFTitleBar
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(290, 30);
            this.ControlBox = false;
            this.DoubleBuffered = true;
            this.Enabled = false;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFFTitleBar";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.frmFFTitleBar_Paint);
            this.Activated += new System.EventHandler(this.frmFFTitleBar_Activated);
            this.Load += new System.EventHandler(this.frmFFTitleBar_Load);
            this.ResumeLayout(false);
        }

        #endregion

        public frmFFTitleBar(Form owner, string fontName, string charset)
        {
            InitializeComponent();

            // ちらつき防止
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // Ownerに配置
            Owner = owner;
            // With a null owner this block is skipped, though Load still reads Owner and needs it
            // to be set.
            if (Owner != null)
            {
                // ORの タイトルバーを非表示とする。
                Owner.ControlBox = false;
                Owner.MinimizeBox = false;
                Owner.ShowInTaskbar = false;
            }

            // フォントは実行時に動的に生成する
            m_Font = GetFont(fontName, Convert.ToByte(int.Parse(charset)));

            // Loads the bitmap from an embedded resource whose name is resolved relative to this
            // type's namespace.
            m_Bitmap = new Bitmap(this.GetType(), "FFTitleBar.FFTitleBarImage.bmp");
        }

        private void frmFFTitleBar_Load(object sender, EventArgs e)
        {
            // Position and width come from the owner only at Load. In FF mode the owner blocks
            // SC_MOVE, so it is not moved; a display change (message 126) realigns the bar.
            Alignment();

            // タイトルバー本体
            this.Size = new Size(Owner.Width, TITLE_HEIGHT);
        }

        /// <summary>
        /// Stretches the bitmap over the whole form and then draws the title on top, so the text
        /// must be drawn second.
        /// </summary>
        private void frmFFTitleBar_Paint(object sender, PaintEventArgs e)
        {
            // 画像の表示
            e.Graphics.DrawImage(m_Bitmap
                , new Rectangle(0, 0, this.Width, this.Height));

            // タイトルの表示
            e.Graphics.DrawString(m_Text, m_Font, Brushes.White, GetPointF());
        }

        /// <summary>
        /// Ownerとの位置合わせ
        /// </summary>
        private void Alignment()
        {
            // Only the location is copied. The width is set once, in Load.
            Location = Owner.Location;
        }

        /// <summary>
        /// タイトルバーに表示する文字列を設定
        /// </summary>
        /// <param name="text"></param>
        public void SetText(string text)
        {
            // タイトル
            m_Text = text;

            // Sets the window caption as well as the drawn text. Refresh then repaints at once
            // rather than waiting for the next paint.
            this.Text = text;

            // 再描画
            this.Refresh();
        }

        /// <summary>
        /// フォントの取得
        /// </summary>
        /// <returns>タイトルバーに使用するフォント</returns>
        private Font GetFont(string fontName, byte charset)
        {
            LOGFONT lfg = new LOGFONT();

            this.Font.ToLogFont(lfg);               // フォント情報の取得
            // A negative height grows in magnitude when 3 is subtracted: -16 becomes -19, which is
            // a 19-pixel font after Math.Abs.
            lfg.lfHeight -= 3;                      // フォントサイズアップ
            lfg.lfWeight = FW_BOLD;                 // ボールドオン
            lfg.lfCharSet = charset;                // キャラクタセット指定
            lfg.lfFaceName = fontName;              // フォント名

            // The weight was just set to FW_BOLD, so the style is always Bold. The size is in
            // pixels, and the charset comes from the caller.
            return new Font(lfg.lfFaceName, Math.Abs(lfg.lfHeight), lfg.lfWeight >= FW_BOLD ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel, lfg.lfCharSet);
        }

        private PointF GetPointF()
        {
            // With the 38-pixel height set at Load, (38 - 16) / 2 gives 11, so the text starts at
            // (11, 11).
            var gap = (ClientSize.Height - SETTING_APP_DEF_FONT_SIZE) / 2;
            return new PointF(gap, gap);
        }

        /// <summary>
        /// ウィンドウメッセージ処理
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Message 126 realigns before base handling, and 132 never reaches the base. Of the
            // WM_SYSCOMMANDs only SC_CLOSE ends without calling the base.
            switch (m.Msg)
            {
                case 126:
                    //Ownerが移動する前に
                    Alignment();
                    base.WndProc(ref m);
                    break;

                case 132:
                    // 子フォームが、親フォームよりも前に移動するのを防ぐ                    
                    break;

                case WM_SYSCOMMAND: // システムコマンド
                    // 閉じる
                    if (m.WParam.ToInt32() == SC_CLOSE)
                    {
                        // Returning here skips the base, so the close command does nothing.
                        return;
                    }
                    base.WndProc(ref m);
                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// 作成パラメータ
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;         // 基底クラスの作成パラメータ取得
                // The bit is added to the base class style, and all other bits are kept.
                cp.ClassStyle = cp.ClassStyle | 0x200;  // Windows標準■ボタン有効化(Windowsより手動でDisableable)
                return cp;
            }
        }

        private void frmFFTitleBar_Activated(object sender, EventArgs e)
        {
            // 最小化を解除する為に一度TopMostにする
            TopMost = true;
            // DoEvents lets the TopMost change take effect before it is cleared.
            System.Windows.Forms.Application.DoEvents();
            TopMost = false;
        }



    }
}
