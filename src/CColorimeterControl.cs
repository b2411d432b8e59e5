/*
 * Base class for colorimeter drivers in which every virtual method returns a neutral default (0,
 * null or false) or does nothing, so a subclass overrides only what its device supports. The skip
 * counts and patch count are plain stored values exposed as properties with no range checks.
 */
using System;

namespace PrinterCalibration
{
    public class CColorimeterControl
    {

        #region 構造体 / Struct

        /// <summary>
        /// Holds L, a and b values. GetLineData returns CLab.Lab, not this struct.
        /// </summary>
        protected struct Lab
        {
            public double L;
            public double a;
            public double b;
        }

        #endregion

        //---------------------------------------------------------------------
        // 委譲定義 / Delegate
        //---------------------------------------------------------------------
        #region 委譲定義 / Delegate

        /// <summary>
        /// 測色終了後に行う処理用の委譲
        /// </summary>
        /// <param name="nMsg">メッセージ</param>
        /// <param name="nType">
        /// <list type="bullet">
        /// <item><term>-1</term><description>ライブラリ内部でエラー発生</description></item>
        /// <item><term>0</term><description>カラーメータ初期化失敗</description></item>
        /// <item><term>1</term><description>終了</description></item>
        /// <item><term>2</term><description>終了(ユーザー操作による停止ショートカット)</description></item> 
        /// </list>
        /// </param>
        /// <returns>
        /// <list type="bullet">
        /// <item><term>0</term><description>測色処理を続ける</description></item>
        /// <item><term>1</term><description>測色処理を止める(Stopshortcutを押したときの判定。ストップショートカット時の挙動確認処理依存)</description></item>
        /// </list>
        /// </returns>
        public delegate int NotifyDelegate(int nMsg, int nType);

        #endregion

        /// <summary>
        /// Stored exactly as callers set them; nothing in this class checks or uses them.
        /// </summary>
        protected int m_LeftSkipNum;
        protected int m_RightSkipNum;
        protected int m_PatchNum;

        public virtual int InitLibrary()
        {
            return 0;
        }

        public virtual void ReleaseLibrary() { }

        public virtual int Calibrate()
        {
            return 0;
        }

        /// <summary>
        /// The base ignores the callback and returns 0 without ever calling it.
        /// </summary>
        public virtual int StartColorimetry(NotifyDelegate notify)
        {
            return 0;
        }
        public virtual void EndColorimetry() { }

        /// <summary>
        /// The base returns null, so a caller holding a plain instance must handle a null line.
        /// </summary>
        public virtual CLab.Lab[] GetLineData(int n)
        {
            return null;
        }


        public virtual ulong GetSerialNo()
        {
            return 0;
        }

        /// <summary>
        /// Both checks default to false, so a base instance reports no connected or calibrated
        /// device.
        /// </summary>
        public virtual bool IsConnected() { return false; }
        public virtual bool IsCalibrated() { return false; }
        
        
        public int LeftSkipNum
        {
            get { return m_LeftSkipNum; }
            set { m_LeftSkipNum = value; }
        }
        public int RightSkipNum
        {
            get { return m_RightSkipNum; }
            set { m_RightSkipNum = value; }
        }
        public int PatchNum
        {
            get { return m_PatchNum; }
            set { m_PatchNum = value; }
        }
    }
}
