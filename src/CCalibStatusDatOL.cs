/*
 * Wraps a CCalibStatusDat and, when an overlay display CSV is loaded and enabled, gives callers a
 * reshaped view of it. In that view each row is a CSV row's cells followed by the status cells
 * from the colorimeter column through the verify print-date column. ReadCalibStatusDat must run
 * first: it loads the status file, then the CSV, and adds empty status rows for calib indices that
 * the CSV lists but the status data lacks. Display indices passed to the getters and setters go
 * through GetDataIndex, which parses the displayed row's first cell as a calib index and looks it
 * up, so the CSV's order and row set decide what callers see. If the CSV is missing or unreadable,
 * m_OverlayDispData is null and every member falls back to the plain status data.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace PrinterCalibration
{
    /// <summary>
    /// 表示画面設定を追加したことによる変更を除いたキャリブステータスを表すクラス。
    /// </summary>
    class CCalibStatusDatOL
    {
        /// <summary>
        /// Underlying status data; every read, write and index lookup ends up here.
        /// </summary>
        private CCalibStatusDat m_CCalibStDat;
        /// <summary>
        /// Overlay CSV rows: row 0 is the header, and each later row starts with a calib index
        /// written as an integer. Null means the overlay view is off because the CSV was not read
        /// or failed to read.
        /// </summary>
        private List<string[]> m_OverlayDispData;

        /// <summary>
        /// Set once in the constructor from CPathManager and read again on every ReadCalibStatusDat
        /// call.
        /// </summary>
        private string m_OverlayDispDatPath = string.Empty;
        /// <summary>
        /// ANDed with a non-null m_OverlayDispData in IsEnabledOverlayData, so setting it false
        /// shows the raw status view without discarding the loaded CSV.
        /// </summary>
        private bool m_isEnabledOverlayData = true;             // 出力条件設定を使用するかどうか


        /// <summary>
        /// CCalibStatusDatOLクラスのコンストラクタ。
        /// </summary>
        public CCalibStatusDatOL(int bootMode, string serialNo, string calibStDatPath)
        {
            // Nothing is read here; the status data and the CSV stay unloaded until
            // ReadCalibStatusDat is called.
            m_CCalibStDat = new CCalibStatusDat(bootMode, serialNo, calibStDatPath);

            // パスを入手
            CPathManager pathManage = new CPathManager(bootMode, serialNo);
            m_OverlayDispDatPath = pathManage.OverlayDisplayDatPath;
        }

        #region パブリックメソッド

        /// <summary>
        /// キャリブステータスファイルを読み込みます。
        /// </summary>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error ReadCalibStatusDat()
        {
            // キャリブステータスファイルを読み込む
            CCalibStatusDat.Error error = m_CCalibStDat.ReadCalibStatusDat();
            // The CSV is read only after the status file loads OK; on any other result
            // m_OverlayDispData keeps whatever value it already had, which is null before the
            // first successful read.
            if (error == CCalibStatusDat.Error.OK)
            {
                CCsv csv = new CCsv();

                // 画面表示条件ファイルを読み込む
                if (csv.ReadCsvFile(out m_OverlayDispData, m_OverlayDispDatPath) == CCsv.Error.OK)
                {
                    // キャリブステータスファイルに含まれていない行を追加しておく(補正前読込ボタンを押したとき用)
                    for (int i = 1; i < m_OverlayDispData.Count; i++)
                    {
                        // Starts from row 1 to skip the header. int.Parse throws on a non-numeric
                        // cell and nothing here catches it, so a malformed CSV row makes
                        // ReadCalibStatusDat throw. Example: the CSV lists calib 5 and 7 and the
                        // status file holds only 5, so a row for 7 is added.
                        int calibIndex = int.Parse(m_OverlayDispData[i][0]);
                        if (m_CCalibStDat.GetIndex(calibIndex) == -1)
                        {
                            // This keeps one status row per CSV row, so the calib-index lookups in
                            // GetData(int) and GetDataIndex find a row for every displayed line.
                            m_CCalibStDat.AddData(calibIndex, null);
                        }
                    }
                }
                else
                {
                    // Nulling turns off the overlay view for every member until a later read
                    // succeeds.
                    m_OverlayDispData = null;   // 画面表示条件ファイルが読めなければ機能は停止
                }
            }

            // Only the status-file result is returned; a CSV read failure is not reported to the
            // caller.
            return error;
        }
        #endregion


        #region パブリックプロパティ
        /// <summary>
        /// 画面表示条件ファイルを使用してテーブルを編集するかどうか。
        /// </summary>
        public bool OverlayDispDataEnabled { get { return m_isEnabledOverlayData; } set { m_isEnabledOverlayData = value; } }

        /// <summary>
        /// キャリブステータスファイルへの絶対パスを表す文字列を取得します。
        /// </summary>
        public string DatPath { get { return m_CCalibStDat.DatPath; } }

        /// <summary>
        /// コロリメータ接続列を表すインデックスを取得します(1から)。
        /// </summary>
        public int ColumnNoColorimeter { get { return m_CCalibStDat.ColumnNoColorimeter - DiffColumnNo; } }

        /// <summary>
        /// 進捗状態列を表すインデックスを取得します(1から)。
        /// </summary>
        public int ColumnNoStatus { get { return m_CCalibStDat.ColumnNoStatus - DiffColumnNo; } }

        /// <summary>
        /// 評価結果列を表すインデックスを取得します(1から)。
        /// </summary>
        public int ColumnNoVerifyResult { get { return m_CCalibStDat.ColumnNoVerifyResult - DiffColumnNo; } }


        /// <summary>
        /// 補正時印刷日時列を表すインデックスを取得します(1から)。
        /// </summary>
        public int ColumnNoDateTimeCorrect { get { return m_CCalibStDat.ColumnNoDateTimeCorrect - DiffColumnNo; } }

        /// <summary>
        /// 評価時印刷日時列を表すインデックスを取得します(1から)。
        /// </summary>
        public int ColumnNoDateTimeVerify { get { return m_CCalibStDat.ColumnNoDateTimeVerify - DiffColumnNo; } }


        /// <summary>
        /// キャリブステータスとこのクラスが扱うデータの列数の差を取得します。
        /// </summary>
        /// <remarks>
        /// キャリブステータスからこのクラスが扱うデータに変換する場合は、
        /// キャリブステータスの列数からこのプロパティの値を引く。
        /// </remarks>
        private int DiffColumnNo
        {
            get
            {
                int diffColumnNo = 0;
                if (IsEnabledOverlayData())
                {
                    // Example: the status colorimeter column is 3 and the CSV header has 4 cells,
                    // so diff = -1 and the colorimeter column maps to 3 - (-1) = 4. That is the
                    // slot right after the four CSV cells (0-3) in a UniteData row. A verify
                    // column of 7 maps to 8.
                    diffColumnNo = m_CCalibStDat.ColumnNoColorimeter - m_OverlayDispData[0].Length;
                }

                // Zero when the overlay is off, so the ColumnNo properties then return the status
                // file's own column numbers.
                return diffColumnNo;
            }
        }

        /// <summary>
        /// ヘッダ行に含まれる文字列を取得します。
        /// </summary>
        public string[] HeaderData 
        {
            get
            { 
                // The CSV header row is joined with the status header's colorimeter-through-verify
                // cells, using the same layout as the data rows.
                if (IsEnabledOverlayData()) return UniteData(m_OverlayDispData[0], m_CCalibStDat.HeaderData);
                else                        return m_CCalibStDat.HeaderData;
            }
        }
        #endregion

        #region パブリックメソッド
        /// <summary>
        /// キャリブステータスファイルのデータをすべて取得します。
        /// </summary>
        /// <returns>取得したデータを含むバッファへの参照</returns>
        public List<string[]> GetData()
        {
            // Rows are built in CSV order, one for each CSV data row, so the count is the CSV row
            // count minus the header whatever the status row count is.
            if (IsEnabledOverlayData())
            {
                List<string[]> dataBuf = new List<string[]>();

                for (int i = 1; i < m_OverlayDispData.Count; i++)
                {
                    // Passes i - 1 because GetData(int) adds 1 to skip the header. A row whose
                    // lookup throws comes back as a null entry in the list.
                    dataBuf.Add(GetData(i - 1));
                }

                return dataBuf;
            }

            return m_CCalibStDat.GetData();
        }

        /// <summary>
        /// 指定した行のデータを取得します。
        /// </summary>
        /// <param name="line">行を表す数値(0から)</param>
        /// <returns>取得したデータを含むバッファへの参照</returns>
        public string[] GetData(int line)
        {
            // Any exception raised while building the row, such as an out-of-range line, a
            // non-numeric calib index or a failed Array.Copy in UniteData, makes this return null.
            try
            {
                if (IsEnabledOverlayData())
                {
                    // line counts data rows from 0; the +1 skips the CSV header.
                    string[] overlayDispData = m_OverlayDispData[line + 1];
                    int calibIndex = int.Parse(overlayDispData[0]);

                    // A display row is matched to a status row by calib index, not by position.
                    int indexBuf = m_CCalibStDat.GetIndex(calibIndex);

                    return UniteData(overlayDispData, m_CCalibStDat.GetData(indexBuf));
                }

                // Without the overlay, line is used directly as a status row number.
                return m_CCalibStDat.GetData(line);
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// 出力条件を使用するかどうかを取得します。
        /// </summary>
        /// <returns>出力条件を使用するなら<see langword="true"/>、使用しないなら<see langword="false"/></returns>
        private bool IsEnabledOverlayData()
        {
            // falseになる要因
            // ・プロパティによる指定
            // ・ファイルが無い 
            return m_isEnabledOverlayData && m_OverlayDispData != null;
        }

        /// <summary>
        /// 画面表示条件ファイルから取得したデータとキャリブステータスファイルから取得したデータをひとつにまとめます。
        /// </summary>
        /// <param name="overlayDispData">画面表示条件ファイルから取得したデータ</param>
        /// <param name="calibStData">補正ステータスファイルから取得したデータ</param>
        /// <returns>
        /// ひとつにまとめた文字列配列。
        /// 配列の要素数は、画面表示条件ファイルから取得したデータの要素数 + [csvの最終列] - [csvの先頭列] + 1。
        /// 配列にコピーされるときに、[csvの次列]から[csvの先頭列]までは使われない。
        /// </returns>
        private string[] UniteData(string[] overlayDispData, string[] calibStData)
        {
            // コロリメータ列から評価時印刷日時列までの数
            int copyNum = m_CCalibStDat.ColumnNoDateTimeVerify - m_CCalibStDat.ColumnNoColorimeter + 1;


            // Example: colorimeter column 3 and verify column 7 give copyNum 5, so a 4-cell CSV
            // row produces 9 cells: CSV cells 0-3, then status cells 3-7.
            string[] temp = new string[overlayDispData.Length + copyNum];

            // overlayDispDataが2行の場合、tempは overlayDispDataの2行目で初期化された状態になる
            System.Array.Copy(overlayDispData, temp, overlayDispData.Length);
            // Throws if calibStData is null or shorter than ColumnNoColorimeter + copyNum. When
            // called from GetData(int), that exception becomes a null row; HeaderData does not
            // catch it.
            System.Array.Copy(calibStData, m_CCalibStDat.ColumnNoColorimeter, temp, overlayDispData.Length, copyNum);

            return (string[])temp.Clone();
        }
        #endregion


        #region 委譲メソッド
        /// <summary>
        /// キャリブステータスファイルを書き出します。
        /// </summary>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error WriteCalibStatusDat()
        {
            // Only the status data is written; the overlay CSV is only ever read.
            return m_CCalibStDat.WriteCalibStatusDat();
        }

        /// <summary>
        /// キャリブステータスファイルを書き出します。
        /// </summary>
        /// <param name="calibStDatPath">キャリブステータスファイルへの絶対パスを表す文字列</param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error WriteCalibStatusDat(string calibStDatPath)
        {
            return m_CCalibStDat.WriteCalibStatusDat(calibStDatPath);
        }

        /// <summary>
        /// 補正テーブル名を指定して対応しているキャリブステータスファイルの行を探します。
        /// </summary>
        /// <param name="calibIndex">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <returns>行を表す値(0から)。見つからないときは -1。</returns>
        public int GetIndex(int calibIndex)
        {
            // Takes a calib index, not a display index, and returns the status row found by the
            // underlying data without any overlay mapping.
            return m_CCalibStDat.GetIndex(calibIndex);
        }

        /// <summary>
        /// 補正テーブルを指定して、その行の補正ステータスを「未実行」にします。
        /// </summary>
        /// <param name="index">現在表示している行を表す値(0から)</param>
        public void Revert(int index)
        {
            // index is a display row. GetDataIndex converts it to a status row, and a failed
            // lookup (-1) is passed on to the status data as is; the same mapping is used by every
            // per-row method below.
            int line = GetDataIndex(index);
            m_CCalibStDat.Revert(line);
        }

        /// <summary>
        /// 補正テーブルを指定して、そのテーブルに対するカラーメータ機種を取得します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="colorimeterType">カラーメータ機種を表す値</param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error GetColorimeter(int index, out int colorimeterType)
        {
            // Same display-to-status mapping as Revert, so index counts rows in the overlay order
            // when the overlay is on.
            int line = GetDataIndex(index);
            return m_CCalibStDat.GetColorimeter(line, out colorimeterType);
        }

        /// <summary>
        /// 補正テーブルを指定して、そのテーブルに対するカラーメータ機種を設定します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="colorimeterType">カラーメータ機種を表す値</param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error SetColorimeter(int index, int colorimeterType)
        {
            int line = GetDataIndex(index);
            return m_CCalibStDat.SetColorimeter(line, colorimeterType);
        }


        /// <summary>
        /// 補正テーブルを指定して、そのテーブルに対する補正ステータスを取得します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="statusNo">補正ステータスを表す値</param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error GetStatus(int index, out int statusNo)
        {
            // Display index mapped first; statusNo comes from the status row found by calib index.
            int line = GetDataIndex(index);
            return m_CCalibStDat.GetStatus(line, out statusNo);
        }

        /// <summary>
        /// 補正テーブルを指定して、そのテーブルに対する補正ステータスを設定します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="statusNo">補正ステータスを表す値</param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error SetStatus(int index, int statusNo)
        {
            int line = GetDataIndex(index);
            return m_CCalibStDat.SetStatus(line, statusNo);
        }


        /// <summary>
        /// 補正テーブルを指定して、そのテーブルに対する評価結果を取得します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="verifyResult">評価結果を表す値</param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error GetVerifyResult(int index, out int verifyResult)
        {
            // Display index mapped first; verifyResult comes from the status row found by calib
            // index.
            int line = GetDataIndex(index);
            return m_CCalibStDat.GetVerifyResult(line, out verifyResult);
        }

        /// <summary>
        /// 補正テーブルを指定して、そのテーブルに対する評価結果を設定します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="verifyResult">評価結果を表す値</param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error SetVerifyResult(int index, int verifyResult)
        {
            int line = GetDataIndex(index);
            return m_CCalibStDat.SetVerifyResult(line, verifyResult);
        }


        /// <summary>
        /// 補正テーブルとチャンネル種別を指定して、そのテーブルに対するプリント日時を取得します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="chartTypeNo">チャート種別No</param>
        /// <param name="time"></param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error GetPrintedTime(int index, int chartTypeNo, out DateTime time)
        {
            // Display index mapped first; chartTypeNo is passed through unchanged.
            int line = GetDataIndex(index);
            return m_CCalibStDat.GetPrintedTime(line, chartTypeNo, out time);
        }

        /// <summary>
        /// 補正テーブルとチャンネル種別を指定して、そのテーブルに対するプリント日時を設定します。
        /// </summary>
        /// <param name="index">補正テーブル名(Ex. TONER_CIE_MATIX.txt)</param>
        /// <param name="chartTypeNo">チャート種別No</param>
        /// <param name="time"></param>
        /// <returns>エラー情報</returns>
        public CCalibStatusDat.Error SetPrintedTime(int index, int chartTypeNo, DateTime time)
        {
            int line = GetDataIndex(index);
            return m_CCalibStDat.SetPrintedTime(line, chartTypeNo, time);
        }



        /// <summary>
        /// Deletes on the status row that matches the displayed row's calib index.
        /// </summary>
        public CCalibStatusDat.Error DeleteVerifyResult(int index)
        {
            int line = GetDataIndex(index);
            return m_CCalibStDat.DeleteVerifyResult(line);
        }

        /// <summary>
        /// Same mapping; chartTypeNo selects which print date the status data removes.
        /// </summary>
        public CCalibStatusDat.Error DeletePrintedTime(int index, int chartTypeNo)
        {
            int line = GetDataIndex(index);
            return m_CCalibStDat.DeletePrintedTime(line, chartTypeNo);
        }
        #endregion

        /// <summary>
        /// 表示上のインデックスからCCalibStatusDatの持つ行に対応するインデックスを取得します。
        /// </summary>
        /// <param name="dispIndex">表示順を表す番号</param>
        /// <returns>-1ならなんらかのエラー。</returns>
        private int GetDataIndex(int dispIndex)
        {
            try
            {
                // With the overlay on, GetData returns a united row whose cell 0 is the CSV calib
                // index; with it off, cell 0 is the status row's first cell. A null row throws
                // here and is caught.
                int calibIndex = int.Parse(GetData(dispIndex)[0]);
                return GetIndex(calibIndex);
            }
            catch (Exception)
            {
                // -1 covers a null row, a non-numeric cell and an index that the status data does
                // not find.
                return -1;
            }
        }

    }
}
