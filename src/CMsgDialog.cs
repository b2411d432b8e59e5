/*
 * Shows message boxes built from numbered message texts: modal error dialogs with chosen buttons
 * and icon, and a single modeless status box. The status box can be left open or shown for a fixed
 * time and then closed. Error text uses an error table INI, opened lazily on first use, which maps
 * an error ID to a message ID looked up through CSingleton.Msg. The modeless box lives in a static
 * field, so each ShowDialog replaces the previous box and CloseDialog removes it.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace PrinterCalibration
{
    /// <summary>
    /// Dialog class
    /// </summary>
    class CMsgDialog
    {
        // CLASS parameters
        //-------------------------------

        /// <summary>
        /// error table ini
        /// </summary>
        private static CIni m_ErrTableIni = null;

        /// <summary>
        /// message box
        /// </summary>
        private static frmMessageBox m_MsgBox = null;

        // CLASS Init.
        //-------------------------------
        /// <summary>
        /// initialize
        /// </summary>
        private static void Initialize()
        {
            // Runs on the first text request only. BootMode and SerialNo are read at that moment
            // to locate the error table, and later changes to them do not reopen it.
            CPathManager pm = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

            m_ErrTableIni = new CIni();
            m_ErrTableIni.SetIniFilePath(pm.ErrTableIniPath);
        }

        // ENUM
        //-------------------------------

        /// <summary>
        /// disp level
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// attention
            /// </summary>
            Attention = 0,

            /// <summary>
            /// error
            /// </summary>
            Error,
        }

        /// <summary>
        /// disp button
        /// </summary>
        public enum DispBtn
        {
            /// <summary>
            /// nothing
            /// </summary>
            Nothing = 0,

            /// <summary>
            /// OK
            /// </summary>
            OK,

            /// <summary>
            /// OK&Cancel
            /// </summary>
            OKCancel,

            /// <summary>
            /// Yes&No
            /// </summary>
            YesNo,
        }

        // Interface
        //-------------------------------
        /// <summary>
        /// show error message
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="mainID">main ID</param>
        /// <param name="level">disp level</param>
        /// <param name="dispBtn">disp button</param>
        /// <returns>result</returns>
        public static DialogResult ShowErrDialog(Form owner,
                                                CMsgIniDef.ErrorID mainID,
                                                Level level,
                                                DispBtn dispBtn)
        {
            // These overloads all forward to the six-argument version, with subID −1 meaning no
            // sub ID and null meaning no arguments.
            return ShowErrDialog(owner, mainID, -1, level, dispBtn, null);
        }

        /// <summary>
        /// show error message
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="mainID">main ID</param>
        /// <param name="level">disp level</param>
        /// <param name="dispBtn">disp button</param>
        /// <param name="args">arguments</param>
        /// <returns>result</returns>
        public static DialogResult ShowErrDialog(Form owner,
                                                CMsgIniDef.ErrorID mainID,
                                                Level level,
                                                DispBtn dispBtn,
                                                params string[] args)
        {
            return ShowErrDialog(owner, mainID, -1, level, dispBtn, args);
        }

        /// <summary>
        /// show error message
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="mainID">main ID</param>
        /// <param name="subID">sub ID</param>
        /// <param name="level">disp level</param>
        /// <param name="dispBtn">disp button</param>
        /// <returns>result</returns>
        public static DialogResult ShowErrDialog(Form owner,
                                                CMsgIniDef.ErrorID mainID,
                                                int subID,
                                                Level level,
                                                DispBtn dispBtn)
        {
            return ShowErrDialog(owner, mainID, subID, level, dispBtn, null);
        }

        /// <summary>
        /// show error message
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="mainID">main ID</param>
        /// <param name="subID">sub ID</param>
        /// <param name="level">disp level</param>
        /// <param name="dispBtn">disp button</param>
        /// <param name="args">arguments</param>
        /// <returns>result</returns>
        public static DialogResult ShowErrDialog(Form owner,
                                                CMsgIniDef.ErrorID mainID,
                                                int subID,
                                                Level level,
                                                DispBtn dispBtn,
                                                string[] args)
        {
            // Builds the text, then shows it modally, returning the DialogResult that ShowDialog
            // reports.
            string msg = CreateErrMassageText((int)mainID, subID, args);

            return ShowMessageDialog(owner, msg, level, dispBtn);
        }

        /// <summary>
        /// show message dialog
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="msg">message</param>
        /// <param name="level">disp level</param>
        /// <param name="dispBtn">disp button</param>
        /// <returns>result</returns>
        public static DialogResult ShowMessageDialog(Form owner,
                                                    string msg,
                                                    Level level,
                                                    DispBtn dispBtn)
        {
            // The window and contact titles come from fixed message IDs, the heading and icon from
            // level, and the buttons from dispBtn.
            string windowTitle = CSingleton.Msg.GetMessage(3000);
            string contactTitle = CSingleton.Msg.GetMessage(3018);
            string title = GetTitleMessage(level);
            frmMessageBox.IconType iconType = GetIconType(level, dispBtn);
            string[] btnCaptions;
            frmMessageBox.ButtonType btnType;

            GetBtnType(dispBtn, out btnCaptions, out btnType);
            DialogResult dlgResult = DialogResult.None;

            // The explicit Close in finally runs even if ShowDialog throws, and then the using
            // block disposes the form.
            using (frmMessageBox errForm = new frmMessageBox(msg, title, btnType, iconType, windowTitle, contactTitle))
            {
                try
                {
                    errForm.Owner = owner;
                    // GetBtnType always returns three slots, so these indexes are in range; unused
                    // captions are null.
                    errForm.SetButtonCaption(btnCaptions[0], btnCaptions[1], btnCaptions[2]);

                    dlgResult = errForm.ShowDialog();

                }
                finally
                {
                    errForm.Close();
                }
            }
            // DoEvents lets pending window messages, such as repainting the owner, run before the
            // caller continues.
            System.Windows.Forms.Application.DoEvents();

            return dlgResult;
        }

        /// <summary>
        /// create error message text
        /// </summary>
        /// <param name="mainID">main ID</param>
        /// <param name="subID">sub ID</param>
        /// <param name="args">args</param>
        /// <returns>message text</returns>
        private static string CreateErrMassageText(int mainID, int subID, string[] args)
        {
            if (m_ErrTableIni == null)
            {
                Initialize();
            }

            // The section is the main ID, and Message1 holds a message ID as text. If it is
            // missing or not a number, TryParse leaves tag at 0 and message 0 is looked up.
            string key = m_ErrTableIni.GetIniString(mainID.ToString(), "Message1");
            string msg = CSingleton.Msg.GetMessage(3552);

            // create caption
            msg += mainID.ToString();
            // mainID 105 with subID 7 gives the prefix followed by "105-0007" and a newline. A
            // negative subID, as the short overloads pass, gives just "105".
            if (subID < 0)
            {
                msg += System.Environment.NewLine;
            }
            else
            {
                msg += "-" + subID.ToString("0000") + System.Environment.NewLine;
            }

            int tag;
            int.TryParse(key, out tag);
            msg += CreateMassageText(tag, args);

            return msg;
        }

        /// <summary>
        /// create massage text
        /// </summary>
        /// <param name="msgID">massage ID</param>
        /// <param name="args">args</param>
        /// <returns>message text</returns>
        private static string CreateMassageText(int msgID, string[] args)
        {
            if (m_ErrTableIni == null)
            {
                Initialize();
            }

            string msg;

            msg = CSingleton.Msg.GetMessage(msgID);

            // argument
            if (args != null)
            {
                // %d is turned into %s, so both kinds are filled from args in order of appearance,
                // each as plain text.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(msg.Replace("%d", "%s"));

                for (int i = 0; i < args.Length; i++)
                {
                    try
                    {
                        // Replacing only at the first %s, with length 2, fills one placeholder per
                        // argument; "%s of %d" with {"3","5"} becomes "3 of 5". When no %s is
                        // left, IndexOf gives −1 and Replace throws, which drops the remaining
                        // arguments. Placeholders beyond the argument count stay in the text.
                        sb.Replace("%s", args[i], sb.ToString().IndexOf("%s"), 2);
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        break;
                    }
                }

                msg = sb.ToString();
            }

            return msg;
        }

        /// <summary>
        /// get title message
        /// </summary>
        /// <param name="level">disp level</param>
        /// <returns>title</returns>
        private static string GetTitleMessage(Level level)
        {
            // Only Error has its own heading; Attention and any other value share the default.
            switch (level)
            {
                case Level.Error:
                    return CSingleton.Msg.GetMessage(25046);

                case Level.Attention:
                default:
                    return CSingleton.Msg.GetMessage(25045);
            }
        }

        /// <summary>
        /// get icon type
        /// </summary>
        /// <param name="level">disp level</param>
        /// <param name="dispBtn">disp button</param>
        /// <returns>icon type</returns>
        private static frmMessageBox.IconType GetIconType(Level level, DispBtn dispBtn)
        {
            // Error always gets the error icon. Otherwise YesNo gets the question icon and every
            // other button set gets the asterisk.
            switch (level)
            {
                case Level.Error:
                    return frmMessageBox.IconType.Error;

                case Level.Attention:
                default:
                    if (dispBtn == DispBtn.YesNo)
                    {
                        return frmMessageBox.IconType.Question;
                    }
                    else
                    {
                        return frmMessageBox.IconType.Asterisk;
                    }
            }
        }

        /// <summary>
        /// get button type
        /// </summary>
        /// <param name="dispBtn">disp button</param>
        /// <param name="caption">button caption</param>
        /// <param name="btnType">button type</param>
        private static void GetBtnType(DispBtn dispBtn, out string[] caption, out frmMessageBox.ButtonType btnType)
        {
            // Three slots are always allocated because ShowMessageDialog reads indexes 0 to 2;
            // Nothing leaves all of them null.
            caption = new string[3];
            btnType = frmMessageBox.ButtonType.OK;

            switch (dispBtn)
            { 
                case DispBtn.Nothing:
                    btnType = frmMessageBox.ButtonType.Nothing;
                    break;

                case DispBtn.OKCancel:
                    btnType = frmMessageBox.ButtonType.OKCancel;
                    caption[0] = CSingleton.Msg.GetMessage(3878);
                    caption[1] = CSingleton.Msg.GetMessage(2027);
                    break;

                case DispBtn.YesNo:
                    btnType = frmMessageBox.ButtonType.YesNo;
                    caption[0] = CSingleton.Msg.GetMessage(9156);
                    caption[1] = CSingleton.Msg.GetMessage(9157);
                    break;

                // OK and any unlisted value get one OK button, whose caption is the same one
                // OKCancel uses.
                default:
                    btnType = frmMessageBox.ButtonType.OK;
                    caption[0] = CSingleton.Msg.GetMessage(3878);
                    break;
            }
        }


        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="msgID">message ID</param>
        /// <param name="viewTime">view time[msec]</param>
        public static void ShowDialog(Form owner,
                                        CMsgIniDef.MsgID msgID,
                                        int viewTime)
        {
            // Shows the modeless box and waits while still pumping messages, so the UI keeps
            // painting, then closes it. A negative viewTime is treated as 0.
            ShowDialog(owner, msgID, false, null);

            Sleep(Math.Max(0, viewTime));

            CloseDialog();
        }

        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="msgID">message ID</param>
        public static void ShowDialog(Form owner,
                                        CMsgIniDef.MsgID msgID)
        {
            ShowDialog(owner, msgID, false, null);
        }

        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="msgID">message ID</param>
        /// <param name="isShowActive">set true if top most</param>
        public static void ShowDialog(Form owner,
                                        CMsgIniDef.MsgID msgID,
                                        bool isShowActive)
        {
            ShowDialog(owner, msgID, isShowActive, null);
        }

        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="msgID">message ID</param>
        /// <param name="args">arguments</param>
        public static void ShowDialog(Form owner,
                                        CMsgIniDef.MsgID msgID,
                                        string[] args)
        {
            ShowDialog(owner, msgID, false, args);
        }

        /// <summary>
        /// show dialog
        /// </summary>
        /// <param name="owner">owner</param>
        /// <param name="msgID">message ID</param>
        /// <param name="isShowActive">set true if top most</param>
        /// <param name="args">arguments</param>
        private static void ShowDialog(Form owner,
                                        CMsgIniDef.MsgID msgID,
                                        bool isShowActive,
                                        string[] args)
        {
            // Only one modeless box exists at a time, so a box from an earlier call is closed
            // before the new one is built.
            if (m_MsgBox != null)
            {
                m_MsgBox.Close();
                m_MsgBox = null;
            }

            string msg = CreateMassageText((int)msgID, args);
            // The modeless box has a blank heading, no buttons and no icon; CloseDialog or the
            // next ShowDialog closes it.
            string title = " ";
            frmMessageBox.ButtonType btnType = frmMessageBox.ButtonType.Nothing;
            frmMessageBox.IconType iconType = frmMessageBox.IconType.Nothing;
            string windowTitle = CSingleton.Msg.GetMessage(3000);
            string contactTitle = CSingleton.Msg.GetMessage(3018);

            try
            {
                m_MsgBox = new frmMessageBox(msg, title, btnType, iconType, windowTitle, contactTitle);
                m_MsgBox.Owner = owner;
                // Show returns at once, unlike ShowDialog, so the caller keeps running while the
                // box is displayed.
                m_MsgBox.Show();

                if (isShowActive == true)
                {
                    // TopMost is held for one DoEvents pass to bring the box to the front, then
                    // cleared so it does not stay above other windows.
                    m_MsgBox.TopMost = true;
                    System.Windows.Forms.Application.DoEvents();
                    m_MsgBox.TopMost = false;
                }
                else
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch
            {
                m_MsgBox.Close();
                m_MsgBox = null;
            }
        }

        /// <summary>
        /// close dialog
        /// </summary>
        public static void CloseDialog()
        {
            // With no box open, the field is left alone, but DoEvents still runs.
            if (m_MsgBox != null)
            {
                m_MsgBox.Close();
                m_MsgBox = null;
            }

            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// sleep
        /// </summary>
        /// <param name="msecTimeOut">time[msec]</param>
        private static void Sleep(int msecTimeOut)
        {
            //開始時刻を記憶
            DateTime dtStart = DateTime.Now;

            TimeSpan ts = TimeSpan.Zero;

            // Waits in 1 ms steps with DoEvents between them, so the window keeps responding. The
            // loop ends only when elapsed time strictly exceeds msecTimeOut. Other event handlers,
            // including ones that call ShowDialog or CloseDialog, can run during the wait.
            while (true)
            {
                //経過時間を算出
                ts = DateTime.Now - dtStart;
                if (ts.TotalMilliseconds > msecTimeOut)
                {
                    break;
                }

                System.Threading.Thread.Sleep(1);
                System.Windows.Forms.Application.DoEvents();
            }
        }

    }
}
