/*
 * Drives an i1Pro3 colorimeter through a native controller library, handing initialisation,
 * release, calibration, serial number and state queries straight to its exports. Continuous
 * measurement runs on a worker thread started by StartColorimetry. The thread waits for the device
 * button, scans up to PatchNum patches into a pinned float buffer, and reports through the notify
 * delegate: code 1 with the patch count, 2 on disconnection, 3 on another scan error.
 * EndColorimetry clears the running flag, joins the thread and drops the data; GetLineData turns
 * the stored floats into L, a, b values.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace PrinterCalibration
{
    /// <summary>
    /// IControl に対する i1Pro3 用成形クラス
    /// </summary>
    [ErrorMessageAttriibute("SET_CARIB_TABLE", CMsgIniDef.ErrorID.ERR_2524_SET_I1PRO3)]
    class CControl_i1Pro3 : CColorimeterControl
    {
        #region Definitions
        private const string DLL_PATH = @".\Colorimeter\i1Pro3\i1Pro3Controller.dll";
        /// <summary>測色器切断のエラーコード</summary>
        private const int ERR_DISCONNECTION = 12;

        /// <summary>測色結果</summary>
        private float[] m_ColorData;
        /// <summary>測色動作中フラグ</summary>
        private bool m_Scaning;
        /// <summary>測色スレッド</summary>
        private Thread m_ScanThread;
        /// <summary>通知先</summary>
        private NotifyDelegate m_notify;

        // ※DLLインポート以外でDLLにアクセスすると.NET Framework実行時エラーが発生する場合があるためすべてここに集約する。
        #region DLLインポート
        [DllImport(DLL_PATH, EntryPoint = "Init")]
        private static extern int _Init();
        [DllImport(DLL_PATH, EntryPoint = "Release")]
        private static extern void _Release();
        [DllImport(DLL_PATH, EntryPoint = "Calibrate")]
        private static extern int _Calibrate();
        [DllImport(DLL_PATH, EntryPoint = "GetSerialNo")]
        private static extern ulong _GetSerialNo();
        [DllImport(DLL_PATH, EntryPoint = "IsConnected")]
        private static extern int _IsConnected();
        [DllImport(DLL_PATH, EntryPoint = "IsCalibrated")]
        private static extern int _IsCalibrated();
        [DllImport(DLL_PATH, EntryPoint = "IsPressButton")]
        private static extern int _IsPressButton();
        /// <summary>
        /// Takes a buffer of maxcnt * 3 floats, as ScanMainThread allocates it. Its result is used
        /// as the number of patches read, or as a negated error code when negative.
        /// </summary>
        [DllImport(DLL_PATH, EntryPoint = "ScanColorData")]
        private static extern int _ScanColorData(int maxcnt, IntPtr value);
        #endregion
        #endregion

        #region Override
        /// <summary>
        /// 測色器を初期化する
        /// </summary>
        /// <returns>0以上であれば成功、負値であればエラーコード</returns>
        public override int InitLibrary()
        {
            return _Init();
        }
        /// <summary>
        /// 測色器を終了する
        /// </summary>
        public override void ReleaseLibrary()
        {
            _Release();
        }
        /// <summary>
        /// 白色板でキャリブレーション
        /// </summary>
        /// <returns>0:成功</returns>
        public override int Calibrate()
        {
            return _Calibrate();
        }
        /// <summary>
        /// 連続測色
        /// </summary>
        /// <param name="notify">通知先</param>
        /// <returns>0:開始 1:測色動作中</returns>
        public override int StartColorimetry(NotifyDelegate notify)
        {
            // A non-null thread blocks a new start, even one whose loop has already ended on its
            // own. Only EndColorimetry clears it, so End must come between two measurements.
            if (m_ScanThread != null) return 1;
            m_notify = notify;
            // Set before the thread starts, so an EndColorimetry that comes before the thread runs
            // is not undone by it.
            m_Scaning = true;
            m_ScanThread = new Thread(ScanMainThread);
            m_ScanThread.Start();
            return 0;
        }
        /// <summary>
        /// Worker loop that reads m_Scaning, which EndColorimetry clears from another thread, at
        /// every wait step and before each scan.
        /// </summary>
        private void ScanMainThread()
        {
            while (m_Scaning)
            {

                // ボタンが押されるのを待つ
                _IsPressButton();
                // Polls every 100 ms until the button is pressed, scanning is stopped, or the
                // device is no longer connected.
                while (_IsPressButton() == 0)
                {
                    if (!m_Scaning || !IsConnected()) { break; }
                    Thread.Sleep(100);
                }
                // EndColorimetry while waiting for the button: no scan.
                if (!m_Scaning) { break; }
                if (!IsConnected()) {
                    m_notify(2, ERR_DISCONNECTION);
                    break;
                }

                // 測色
                m_ColorData = new float[PatchNum * 3];
                // Pinned so the array cannot move while the native call writes into it; the handle
                // is freed right after the call returns.
                GCHandle gch = GCHandle.Alloc(m_ColorData, GCHandleType.Pinned);
                IntPtr array = gch.AddrOfPinnedObject();
                int scanResult = _ScanColorData(PatchNum, array);
                gch.Free();

                if (scanResult >= 0)
                {
                    // Keeps only the patches actually read. For example, PatchNum 10 with
                    // scanResult 4 leaves 12 floats.
                    Array.Resize(ref m_ColorData, 3 * scanResult);
                    m_notify(1, scanResult);
                }
                else
                {
                    m_ColorData = null;
                    // A disconnection reports code 2 with the positive error number and ends the
                    // loop. Other errors report code 3, only while scanning is still wanted, and
                    // the loop goes back to waiting for the button.
                    if (scanResult == -ERR_DISCONNECTION)
                    {
                        m_notify(2, -scanResult);
                        break;
                    }
                    else if (m_Scaning) m_notify(3, -scanResult);
                }
            }
            // Also clears the flag when the loop stopped itself on disconnection; m_ScanThread
            // stays set until EndColorimetry.
            m_Scaning = false;
        }
        /// <summary>
        /// 測色動作を終了する（動作中なら停止させる）
        /// </summary>
        public override void EndColorimetry()
        {
            m_Scaning = false;
            if (m_ScanThread != null)
            {
                // Join returns once the worker sees the cleared flag, which can take up to one 100
                // ms poll, or longer if a scan call is in progress.
                m_ScanThread.Join();
                m_ScanThread = null;
            }
            // Cleared after Join, so a scan that was running when End came leaves no data behind.
            m_ColorData = null;
        }
        /// <summary>
        /// 測色結果取得
        /// </summary>
        /// <param name="patchNum">測色結果のパッチ数（未使用）</param>
        /// <returns>測色結果の配列</returns>
        public override CLab.Lab[] GetLineData(int patchNum)
        {
            // Null before any successful scan, after a failed scan, and after EndColorimetry.
            if (m_ColorData ==null) return null;

            List<CLab.Lab> values = new List<CLab.Lab>();
            // Each patch takes three floats in L, a, b order. The count comes from the stored
            // array, so patchNum has no effect.
            for (int i = 0; i < m_ColorData.Length / 3; i++)
            {
                CLab.Lab fval = new CLab.Lab();

                fval.L = Convert.ToDouble(m_ColorData[i * 3]);
                fval.a = Convert.ToDouble(m_ColorData[(i * 3) + 1]);
                fval.b = Convert.ToDouble(m_ColorData[(i * 3) + 2]);

                values.Add(fval);
            }

            return values.ToArray();
        }
        /// <summary>
        /// シリアルNoを取得する
        /// </summary>
        /// <returns>シリアルNoもしくはエラーコード</returns>
        public override ulong GetSerialNo()
        {
            return _GetSerialNo();
        }
        /// <summary>
        /// 接続しているか判定する
        /// </summary>
        /// <returns>接続中なら true, 接続していなければ false</returns>
        public override bool IsConnected()
        {
            if (_IsConnected() == 0) return false;
            return true;
        }
        /// <summary>
        /// キャリブレーション実施済みかを判定する
        /// </summary>
        /// <returns>キャリブレーション実施済なら true, 未実施なら false</returns>
        public override bool IsCalibrated()
        {
            if (_IsCalibrated() == 0) return false;
            return true;
        }
        /// <summary>
        /// UVカットタイプのi1Pro3かどうかを判別する
        /// </summary>
        /// <returns>常に false</returns>
        public bool IsUVCutType()
        {
            return false;
        }
        #endregion
    }
}
