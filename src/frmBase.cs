/*
 * Provides the shared base form for the application's screens: the constructor turns on
 * double-buffered user painting, and protected name and number fields are exposed read-only for
 * derived forms. ChangeAllFont flattens a control tree through the recursive GetAllControls and
 * hands each control to ChangeFont, which starts from this form's own Font, copied through
 * LOGFONT, and overrides the face and character set. ScreenTransition packs a button key and
 * calibration context into BtnEventArgs and raises TransitionEvent so a subscriber can move to the
 * next screen. Sleep waits by polling the clock while still pumping window messages.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PrinterCalibration
{
    public class frmBase : Form
    {
        /// <summary>
        /// Field order, sizes and the 32-character face name must match the native LOGFONT layout,
        /// because Font.ToLogFont copies it field by field.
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
        /// Carried in BtnEventArgs.btnKey so the TransitionEvent handler can tell which button
        /// asked for the transition.
        /// </summary>
        public enum ButtonKey
        {
            OK,
            Return,
            Exit,
            Operation,
            Colorimetry,
            FileIO,
            History,
            SelectLang,
        }
        /// <summary>
        /// Context passed with each transition; the one-argument ScreenTransition fills chart,
        /// colorimeter and calibIndex with fixed values.
        /// </summary>
        public class BtnEventArgs : EventArgs
        {
            public ButtonKey btnKey;
            public CModuleDef.Chart chart;
            public CModuleDef.Colorimeter colorimeter;
            public int calibIndex;
        }
        public delegate void KeyButtonEventHandler(object sender, BtnEventArgs e);
        public event KeyButtonEventHandler TransitionEvent;
        private const int SETTING_APP_DEF_FONT_SIZE = 16;
        protected string m_strWindowName = String.Empty;
        protected string m_strWindowNo = String.Empty;
        private const int FW_NORMAL= 400;

        /// <summary>
        /// Together these styles make the form paint only on WM_PAINT into an off-screen buffer,
        /// which reduces flicker on redraw.
        /// </summary>
        public frmBase()
        {
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }

        public string WindowName
        {
            get
            {
                return m_strWindowName;
            }
        }

        public string WindowNo
        {
            get
            {
                return m_strWindowNo;
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cParams = base.CreateParams;
                // Keeps every class style from the base and only adds the 0x200 bit.
                cParams.ClassStyle = cParams.ClassStyle | 0x200;

                return cParams;
            }
        }
        /// <summary>
        /// Only the descendants of top are restyled, not top itself; a null or empty fontName or
        /// charset keeps that part of this form's font.
        /// </summary>
        public void ChangeAllFont(Control top, string fontName, string charset)
        {
            Control[] controls = GetAllControls(top);
            foreach (Control c in controls)
            {
                ChangeFont(c, fontName, charset);
            }
        }

        public void ChangeFont(Control target, string fontName, string charset)
        {
            LOGFONT lg = new LOGFONT();
            // The base values come from this form's Font, not from the target's, so every restyled
            // control ends up with the form's height.
            this.Font.ToLogFont(lg);

            if (!string.IsNullOrEmpty(fontName))
            {
                lg.lfFaceName = fontName;
            }
            if (!string.IsNullOrEmpty(charset))
            {
                // The text is read as a decimal integer, so "128" gives 128; non-numeric text
                // throws FormatException and a value above 255 throws OverflowException.
                lg.lfCharSet = Convert.ToByte(int.Parse(charset));
            }

            if (target is CBMListView || target is CBMDataGridView)
            {
                // With lfHeight at -16, adding one gives -15, so the Math.Abs below yields a
                // 15-pixel font for list and grid controls.
                lg.lfHeight += 1;
            }
            lg.lfWeight = FW_NORMAL;
            // Math.Abs turns the signed LOGFONT height into a pixel size; with the weight just set
            // to 400, the style passed is Regular.
            target.Font = new Font(lg.lfFaceName, Math.Abs(lg.lfHeight), lg.lfWeight >= 700 ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel, lg.lfCharSet);
        }

        /// <summary>
        /// Builds a depth-first list in which each child is followed by all of its own descendants;
        /// a control with no children yields an empty array.
        /// </summary>
        protected Control[] GetAllControls(Control top)
        {
            ArrayList controlList = new ArrayList();

            foreach (Control c in top.Controls)
            {
                controlList.Add(c);
                controlList.AddRange(GetAllControls(c));
            }

            return (Control[])controlList.ToArray(typeof(Control));
        }

        protected void ScreenTransition(ButtonKey btnKey)
        {
            // Uses Correct, EyeOne and index 0 as the context for transitions that carry no chart
            // or calibration.
            ScreenTransition(btnKey, CModuleDef.Chart.Correct, CModuleDef.Colorimeter.EyeOne, 0);
        }

        protected void ScreenTransition(ButtonKey btnKey, CModuleDef.Chart chart, CModuleDef.Colorimeter colorimeter, int calibIndex)
        {
            // 登録されている方法で次画面へ推移する。
            BtnEventArgs args = new BtnEventArgs();
            args.btnKey = btnKey;
            args.chart = chart;
            args.colorimeter = colorimeter;
            args.calibIndex = calibIndex;
            // Subscribed handlers run synchronously here, so the next screen is set up before this
            // method returns.
            TransitionEvent(this, args);
        }

        /// <summary>
        /// Blocks the caller for the given time while letting other event handlers on this thread
        /// run in between.
        /// </summary>
        protected void Sleep(int msecTimeOut)
        {
            //指定された秒数が経過するまで繰り返す
            DateTime dtStart = DateTime.Now;
            TimeSpan ts = TimeSpan.Zero;
            while (true)
            {
                //指定された秒数が経過したか調べる
                ts = DateTime.Now - dtStart;
                // The loop ends only once the elapsed time strictly exceeds msecTimeOut.
                if (ts.TotalMilliseconds > msecTimeOut)
                {
                    break;
                }
                //CPU使用率を100%にしない
                System.Threading.Thread.Sleep(1);
                //ほかに処理をさせる
                Application.DoEvents();
            }
        }
    }
}
