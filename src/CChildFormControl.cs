/*
 * Chooses the screen that follows the current one. GetNextChild takes the closing form and its
 * button event and returns a new form, or null when no next form follows. At start-up the form is
 * null, and the choice depends on direct-colorimetry, factory or normal mode; direct colorimetry
 * fills the event from the EZiS settings. GetColorimetryChild picks the colorimetry screen by
 * colorimeter type. GetWindowTitle builds the caption from the form's name and number plus mode
 * and printer details.
 */
using System;

namespace PrinterCalibration
{
    internal class CChildFormControl
    {
        public frmBase GetNextChild(frmBase frm, frmBase.BtnEventArgs e)
        {
            // start up
            if (frm == null)
            {
                if (CSingleton.Inf.IsDirectColorimetry)
                {
                    e.btnKey = frmBase.ButtonKey.Colorimetry;
                    // int.Parse and Enum.Parse throw on text that is not a number or a member
                    // name. These calls are outside GetColorimetryChild's try block, so such an
                    // exception reaches the caller.
                    e.calibIndex = int.Parse(CSingleton.Inf.EZiS.CalibIndex);

                    e.chart = (CModuleDef.Chart)Enum.Parse(typeof(CModuleDef.Chart), CSingleton.Inf.EZiS.ChartKind);
                    e.colorimeter = (CModuleDef.Colorimeter)Enum.Parse(typeof(CModuleDef.Colorimeter), CSingleton.Inf.EZiS.Colorimeter);
                    return this.GetColorimetryChild(frm, e);
                }
                else if (CSingleton.Inf.IsFactoryMode)
                {
                    return new frmM5583_Operation();
                }
                else
                {
                    return new frmM5582_Menu();
                }
            }

            // menu
            if (frm is frmM5581_Setting)
            {
                switch (e.btnKey)
                {
                    case frmBase.ButtonKey.Return:
                        return new frmM5582_Menu();
                    default:
                        return null;
                }
            }

            if (frm is frmM5582_Menu)
            {
                switch (e.btnKey)
                {
                    case frmBase.ButtonKey.Operation:
                        return new frmM5583_Operation();
                    case frmBase.ButtonKey.FileIO:
                        return new frmM5585_FileIO();
                    case frmBase.ButtonKey.History:
                        return new frmM5586_History();
                    case frmBase.ButtonKey.SelectLang:
                        return new frmM5581_Setting();
                    default:
                        return null;
                }
            }

            // operation
            if (frm is frmM5583_Operation)
            {
                switch (e.btnKey)
                {
                    case frmBase.ButtonKey.Return:
                        // In factory mode Return gives null instead of the menu.
                        if (CSingleton.Inf.IsFactoryMode)
                        {
                            return null;
                        }
                        return new frmM5582_Menu();
                    case frmBase.ButtonKey.Colorimetry:
                        return this.GetColorimetryChild(frm, e);
                    default:
                        return null;
                }
            }

            // colorimetry
            if (frm is frmColorimetryChild)
            {
                // A direct colorimetry run gets no next form after its colorimetry screen,
                // whatever button was pressed.
                if (CSingleton.Inf.IsDirectColorimetry)
                {
                    return null;
                }

                bool toColorimetry = false;
                // Only OK with EZiS on-site enabled passes true to the operation form; every other
                // case passes false.
                if (CSingleton.Inf.IsEnabledEZiSOnSite && e.btnKey == frmBase.ButtonKey.OK)
                {
                    toColorimetry = true;
                }
                return new frmM5583_Operation(toColorimetry);
            }

            // file i/o
            if (frm is frmM5585_FileIO)
            {
                switch (e.btnKey)
                {
                    case frmBase.ButtonKey.Return:
                        return new frmM5582_Menu();
                    default:
                        return null;
                }
            }

            // history
            if (frm is frmM5586_History)
            {
                switch (e.btnKey)
                {
                    case frmBase.ButtonKey.Return:
                        return new frmM5582_Menu();
                    default:
                        return null;
                }
            }
            return null;
        }

        private frmBase GetColorimetryChild(frmBase frm, frmBase.BtnEventArgs e)
        {
            try
            {
                switch (e.colorimeter)
                {
                    case CModuleDef.Colorimeter.DTP20:
                        return new frmM5584_Colorimetry_DTP20(frm, e.calibIndex, e.chart);
                    case CModuleDef.Colorimeter.EyeOne:
                    case CModuleDef.Colorimeter.EyeOneUV:
                    case CModuleDef.Colorimeter.i1Pro3:
                        // In factory mode the EyeOne library is loaded first. Translater mode
                        // picks the IO control or the plain control from a setting. Otherwise the
                        // thread blocks for 30 s and then reloads the connected library.
                        if (CSingleton.Inf.IsFactoryMode)
                        {
                            if (CSingleton.Inf.IsTranslaterMode)
                            {
                                if (CSingleton.Temp.IsUseEyeOneIO)
                                {
                                    CSingleton.Ctrl.LoadEyeOneLibrary(new CControl_EyeOneIO());
                                }
                                else
                                {
                                    CSingleton.Ctrl.LoadEyeOneLibrary(new CControl_EyeOne());
                                }
                            }
                            else
                            {
                                for (int i = 0; i < 30; ++i)
                                {
                                    // Total wait will be 30 x 1000(msec) = 30(sec).
                                    System.Threading.Thread.Sleep(1000);
                                }
                                CSingleton.Ctrl.ReloadConnectedEyeOneLibrary();
                            }
                        }

                        // The form type follows the control object loaded in ColorimeterList at
                        // the colorimeter's index, not the enum value alone.
                        if (CSingleton.Ctrl.ColorimeterList[(int)e.colorimeter] is CControl_EyeOneIO)
                        {
                            return new frmM5584_Colorimetry_EyeOneIO(frm, e.calibIndex, e.chart, e.colorimeter);
                        }
                        else
                        {
                            return new frmM5584_Colorimetry_EyeOne(frm, e.calibIndex, e.chart, e.colorimeter);
                        }
                    default:
                        return null;
                }
            }
            catch
            {
                // Any exception, including one from library loading or form construction, yields
                // null, so the caller gets no next form.
                return null;
            }
        }

        public string GetWindowTitle(frmBase frm)
        {
            string title = string.Empty;

            // Example: WindowName "Menu" with WindowNo 5582 gives "Menu [ 5582 ] ".
            title = frm.WindowName + " [ " + frm.WindowNo + " ] ";

            // "[SP]" marks serviceman, factory and developer modes.
            if (CSingleton.Inf.IsServicemanMode || CSingleton.Inf.IsFactoryMode || CSingleton.Inf.IsDeveloperMode)
            {
                title += "[SP]";
            }

            // Printer name and serial are added only when both are present, for example "   Name
            // S/N:123".
            if (!string.IsNullOrEmpty(CSingleton.Inf.PrinterName) && !string.IsNullOrEmpty(CSingleton.Inf.SerialNo))
            {
                title += "   " + CSingleton.Inf.PrinterName + " S/N:" + CSingleton.Inf.SerialNo;
            }

            #region EZiS
            if (CSingleton.Inf.IsEnabledEZiS)
            {
                // The EZiS suffix is one of two message texts, chosen by the on-site setting.
                if (CSingleton.Inf.IsEnabledEZiSOnSite)
                {
                    title += "     " + CSingleton.Msg.GetMessage(42897);
                }
                else
                {
                    title += "     " + CSingleton.Msg.GetMessage(42896);
                }
            }
            #endregion
            return title;
        }
    }
}
