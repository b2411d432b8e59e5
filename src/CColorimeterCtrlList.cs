/*
 * Keeps one control object per supported colorimeter in a fixed-order list, initializes their
 * libraries and stores each init return code in a parallel array with the same indexing. Slots 1
 * and 2 both start as EyeOne controls. Slot 1 can be swapped at run time between the EyeOne and
 * EyeOneIO drivers, while slot 2 keeps its original instance. The finalizer also calls Release.
 */
using System;
using System.Collections.Generic;

namespace PrinterCalibration
{
    class CColorimeterCtrlList
    {
        private List<CColorimeterControl> m_ColorimeterList;
        private int[] m_InitializeResult;

        /// <summary>
        /// コンストラクタ（共通の実装にするためにこのクラスで実装）
        /// </summary>
        public CColorimeterCtrlList()
        {
            m_ColorimeterList = new List<CColorimeterControl>();
            m_ColorimeterList.Add(new CControl_DTP20());
            m_ColorimeterList.Add(new CControl_EyeOne());
            m_ColorimeterList.Add(new CControl_EyeOne());
            m_ColorimeterList.Add(new CControl_i1Pro3());
            // Sized from the list, so result index i always matches control index i.
            m_InitializeResult = new int[m_ColorimeterList.Count];
        }

        /// <summary>
        /// デストラクタ（共通の実装にするためにこのクラスで実装）
        /// </summary>
        ~CColorimeterCtrlList()
        {
            Release();
        }

        public void Initialize()
        {
            for (int index = 0; index < m_ColorimeterList.Count; index++)
            {
                // Slot 2 reuses slot 1's result instead of calling InitLibrary on its own
                // instance, which relies on the loop reaching index 1 first.
                if (index == 2)
                {
                    m_InitializeResult[index] = m_InitializeResult[1];
                }
                else
                {
                    m_InitializeResult[index] = m_ColorimeterList[index].InitLibrary();
                }
            }
        }

        public void Release()
        {
            for (int index = 0; index < m_ColorimeterList.Count; index++)
            {
                // Null entries are skipped, so Release can run more than once or after a partial
                // swap.
                if (m_ColorimeterList[index] != null)
                {
                    m_ColorimeterList[index].EndColorimetry();
                    m_ColorimeterList[index].ReleaseLibrary();
                }
            }
        }

        public void ReloadConnectedEyeOneLibrary()
        {
            LoadEyeOneLibrary(new CControl_EyeOneIO());
            // Tries the EyeOneIO driver first and falls back to the plain EyeOne driver when slot
            // 1 reports no connected device.
            if (!m_ColorimeterList[1].IsConnected()) LoadEyeOneLibrary(new CControl_EyeOne());
        }

        #region "EyeOne Driver Select"
        public void LoadEyeOneLibrary(CColorimeterControl ctrl)
        {
            // Any other type, including null, is replaced with a plain EyeOne control, so slot 1
            // always ends up holding one of the two EyeOne drivers.
            if (!(ctrl is CControl_EyeOne) && !(ctrl is CControl_EyeOneIO))
            {
                ctrl = new CControl_EyeOne();
            }

            if (m_ColorimeterList[1] != null)
            {
                m_ColorimeterList[1].EndColorimetry();
                m_ColorimeterList[1].ReleaseLibrary();
                m_ColorimeterList[1] = null;
            }

            GC.Collect();

            m_ColorimeterList[1] = ctrl;
            // Only slot 1's result is refreshed; m_InitializeResult[2] keeps the value copied
            // during Initialize.
            m_InitializeResult[1] = m_ColorimeterList[1].InitLibrary();
        }
        #endregion

        /// <summary>
        /// Returns the internal list itself rather than a copy, so changes made by callers affect
        /// this object.
        /// </summary>
        public List<CColorimeterControl> ColorimeterList
        {
            get { return m_ColorimeterList; }
        }

        public int[] InitializeResult
        {
            get { return m_InitializeResult; }
        }
    }
}
