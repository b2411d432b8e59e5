/*
 * Holds the scanner-head and colorimetry settings for one chart type, read from the INI file whose
 * path CPathManager gives for the boot mode. ReadEyeOneIOSetting fills every field in one pass,
 * and the properties then return the stored values. Before that call, only the two retry counts
 * have non-zero defaults.
 */
using System;
using System.Drawing;

namespace PrinterCalibration
{
    class CEyeOneIOSettingInfo
    {
        // メンバ変数(設定ファイル情報)
        private int m_MoveSpeed;                // スキャナーヘッド移動速度           ※1~30 の範囲
        private int m_ScanSpeed;                // 読取り速度                         ※1~20 の範囲
        private int m_ScanDelay;                // 移動完了～読取りまでの待機時間     ※1～30000 の範囲
        private int m_UseVisorCoordinate;       // 目視座標を使用するか
        private int m_HoldPosition;             // 最終位置への移動終了後にヘッドを停止するか
        private int m_CalibrationRetry;         // 補正再試行数
        private int m_LineColorimetryRetry;     // 線測色時の再試行数
        private PointF m_StartPosition;              // 測色開始位置
        private PointF m_EndPosition;                // 測色終了位置

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CEyeOneIOSettingInfo()
        {
            // These defaults hold only until ReadEyeOneIOSetting overwrites them; the other int
            // fields start at 0.
            m_CalibrationRetry = 3;
            m_LineColorimetryRetry = 1;
            m_StartPosition = new PointF();
            m_EndPosition = new PointF();
        }

        /// <summary>
        /// Int32.Parse and float.Parse throw on a missing or non-numeric entry, and nothing here
        /// catches. A bad file stops the read partway, leaving the earlier fields already updated.
        /// The ranges in the field comments are not checked.
        /// </summary>
        public void ReadEyeOneIOSetting(int bootMode, int chartType)
        {
            CPathManager pm = new CPathManager(bootMode, string.Empty);

            CIni fileIni = new CIni();
            fileIni.SetIniFilePath(pm.EyeOneIOSettingIniPath);

            m_MoveSpeed = Int32.Parse(fileIni.GetIniString("SETTING", "MoveSpeed"));
            m_ScanSpeed = Int32.Parse(fileIni.GetIniString("SETTING", "ScanSpeed"));
            m_ScanDelay = Int32.Parse(fileIni.GetIniString("SETTING", "ScanDelay"));
            m_UseVisorCoordinate = Int32.Parse(fileIni.GetIniString("SETTING", "UseVisorCoordinate"));
            m_HoldPosition = Int32.Parse(fileIni.GetIniString("SETTING", "HoldPosition"));
            m_CalibrationRetry = Int32.Parse(fileIni.GetIniString("SETTING", "CalibrationRetry"));
            m_LineColorimetryRetry = Int32.Parse(fileIni.GetIniString("SETTING", "LineColorimetryRetry"));

            // Positions come from a section per chart type, with chartType formatted to two digits
            // (3 becomes "CHART_03"). Each value is divided by 10, so a stored 1234 becomes 123.4.
            m_StartPosition.X = (float.Parse(fileIni.GetIniString("CHART_" + chartType.ToString("00") , "StartPosX"))/10);
            m_StartPosition.Y = (float.Parse(fileIni.GetIniString("CHART_" + chartType.ToString("00") , "StartPosY"))/10);
            m_EndPosition.X = (float.Parse(fileIni.GetIniString("CHART_" + chartType.ToString("00") , "EndPosX"))/10);
            m_EndPosition.Y = (float.Parse(fileIni.GetIniString("CHART_" + chartType.ToString("00") , "EndPosY"))/10);
        }

        /// <summary>
        /// スキャナヘッド移動速度
        /// </summary>
        public int MoveSpeed
        {
            get { return m_MoveSpeed; }
        }

        /// <summary>
        /// 読取り速度
        /// </summary>
        public int ScanSpeed
        {
            get { return m_ScanSpeed; }
        }

        /// <summary>
        /// 移動完了から読取り開始までの待機時間
        /// </summary>
        public int ScanDelay
        {
            get { return m_ScanDelay; }
        }

        /// <summary>
        /// 目視座標を利用するか
        /// </summary>
        public bool IsUseVisorCoordinate
        {
            // Only the value 1 counts as true; 0, 2 or any other number gives false.
            get { return m_UseVisorCoordinate == 1; }
        }

        /// <summary>
        /// 移動終了後にヘッドを停止状態にするか
        /// </summary>
        public bool IsHoldPosition
        {
            // Same rule as IsUseVisorCoordinate: only 1 means true.
            get { return m_HoldPosition == 1; }
        }

        /// <summary>
        /// 測色器の反射率補正時の試行回数
        /// </summary>
        public int CalibrationRetryMax
        {
            get { return m_CalibrationRetry; }
        }

        /// <summary>
        /// 線測色時の読み取り再試行回数
        /// </summary>
        public int LineColorimetryRetryMax
        {
            get { return m_LineColorimetryRetry; }
        }

        /// <summary>
        /// 測色開始位置
        /// </summary>
        public PointF StartPosition
        {
            // PointF is a struct, so callers get a copy, and changing it does not alter the stored
            // position.
            get { return m_StartPosition; }
        }

        /// <summary>
        /// 測色終了位置
        /// </summary>
        public PointF EndPosition
        {
            get { return m_EndPosition; }
        }
    }
}
