/*
 * Loads a calibration status CSV into memory and keeps two parallel row lists: the working rows
 * and a backup that setters fill with each cell's previous value. The first CSV row is split off
 * as the header, and its first cell gives a major.minor version. The five status fields sit in the
 * last five columns of every row, located by subtracting fixed margins from the width of the first
 * data row. ReadCalibStatusDat must succeed before the accessors have rows to work on, and nothing
 * reaches disk until WriteCalibStatusDat writes the header followed by the rows. FileMerge
 * combines two files by row position.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace PrinterCalibration
{
    /// <summary>
    /// An instance holds one file's rows in memory. Edits stay in memory until a write, and Revert
    /// can undo them one row at a time.
    /// </summary>
    class CCalibStatusDat
    {
        //データ挿入のための余白
        private const int MARGIN_COLORIMETER = 5;
        /// <summary>
        /// These margins count back from the row width. With 12 columns, the colorimeter margin of
        /// 5 gives column 7, then status 8, verify result 9, correction time 10 and verify time 11,
        /// so the five fields fill the last five columns.
        /// </summary>
        private const int MARGIN_STATUS = 4;
        private const int MARGIN_VERIFY_RESULT = 3;
        private const int MARGIN_TIME_CORRECT = 2;
        private const int MARGIN_TIME_VERIFY = 1;

        /// <summary>
        /// A 14-digit timestamp with a 24-hour clock and no separators. GetPrintedTime parses it
        /// exactly, so a cell in any other layout gives DataFormatError.
        /// </summary>
        private const string DateFormat = @"yyyyMMddHHmmss";		// 日時フォーマット

        /// <summary>
        /// Methods return these codes instead of throwing, with OK meaning success.
        /// </summary>
        public enum Error
        {
            OK,
            /// <summary>
            /// Returned only by ReadCalibStatusDat, when the path does not exist; in that case the
            /// rows and header are left as they were.
            /// </summary>
            FileNotFound,
            ReadFailure,
            WriteFailure,
            /// <summary>
            /// Reported when a row index is outside the list or a chartTypeNo is neither 1 nor 2,
            /// since both raise ArgumentOutOfRangeException.
            /// </summary>
            IndexOutOfRange,
            /// <summary>
            /// Returned only by the getters, when a cell does not parse (an empty cell included) or
            /// when any other exception occurs.
            /// </summary>
            DataFormatError,
            DataExists,
        }

        /// <summary>
        /// Chart type numbers of the print-time columns (GetColumnDateTime).
        /// </summary>
        public enum UnitIndex
        {
            /// <summary>
            /// The verify chart's print time, cleared when a correction chart has been measured.
            /// </summary>
            COLORIMETRY = 2,
        }
        /// <summary>
        /// Filled from the header's first cell during a read. FileVersion hands out a Clone, so
        /// callers cannot change the stored values.
        /// </summary>
        public class Version
        {
            /// <summary>
            /// Stays 0 until a read parses it; a part that is not numeric also sets it to 0,
            /// because TryParse writes 0 on failure.
            /// </summary>
            public int Major;
            public int Minor;

            public Version Clone()
            {
                Version ver = new Version();
                ver.Major = Major;
                ver.Minor = Minor;
                return ver;
            }
        }

        /// <summary>
        /// Reads and writes the CSV file, and reports results as CCsv.Error codes that the read and
        /// write methods map to Error.
        /// </summary>
        private CCsv m_Csv;
        private string m_CalibStDatPath = string.Empty;

        /// <summary>
        /// Stays null until a read returns at least one row; IsError treats null as an error.
        /// </summary>
        private string[] m_CsvHeaderData;       // ヘッダデータ
        /// <summary>
        /// Data rows with the header removed. Cell 0 of each row is the six-digit calibration index
        /// that GetIndex matches.
        /// </summary>
        private List<string[]> m_CsvData;       // データ
        /// <summary>
        /// Kept row-for-row with m_CsvData. Each setter stores a cell's old value here before
        /// overwriting it, and Revert copies the row back; after two sets on one cell, only the
        /// second can be undone.
        /// </summary>
        private List<string[]> m_BackUpData;    // データバックアップ

        private Version m_Version;				// バージョン情報

        //コンストラクタ
        public CCalibStatusDat(int bootMode, string serialNo)
        {
            m_Csv = new CCsv();
            m_CsvData = new List<string[]>();
            m_BackUpData = new List<string[]>();

            m_Version = new Version();

            // The default file path comes from CPathManager, built from the boot mode and serial
            // number.
            CPathManager pathManager = new CPathManager(bootMode, serialNo);
            m_CalibStDatPath = pathManager.CalibStDatPath;
        }

        /// <summary>
        /// The base constructor still computes the default path; a null or empty calibStDatPath
        /// keeps it, and any other value replaces it. FileMerge uses this overload with boot mode 0
        /// and an empty serial.
        /// </summary>
        public CCalibStatusDat(int bootMode, string serialNo, string calibStDatPath)
            : this(bootMode, serialNo)
        {
            if (!string.IsNullOrEmpty(calibStDatPath))
            {
                //パスを任意に変更
                m_CalibStDatPath = calibStDatPath;
            }
        }

        //加工前のパス
        public string DatPath
        {
            get { return m_CalibStDatPath; }
        }

        //バージョン情報
        public Version FileVersion
        {
            get { return m_Version.Clone(); }
        }

        //ColorimeterType の データカラム
        public int ColumnNoColorimeter
        {
            get
            {
                // Every column property uses the width of row 0 for all rows, which is why IsError
                // requires equal widths. With no rows the result is 0, and Math.Max clamps short
                // rows, so a 3-column row gives 0 here instead of -2.
                if (m_CsvData.Count > 0)
                    return Math.Max(0, m_CsvData[0].Length - MARGIN_COLORIMETER);
                else
                    return 0;
            }
        }

        //Status の データカラム
        public int ColumnNoStatus
        {
            get
            {
                if (m_CsvData.Count > 0)
                    return Math.Max(0, m_CsvData[0].Length - MARGIN_STATUS);
                else
                    return 0;
            }
        }

        //VerifyResult の データカラム
        public int ColumnNoVerifyResult
        {
            get
            {
                if (m_CsvData.Count > 0)
                    return Math.Max(0, m_CsvData[0].Length - MARGIN_VERIFY_RESULT);
                else
                    return 0;
            }
        }

        //印刷日時（補正用） の データカラム
        public int ColumnNoDateTimeCorrect
        {
            get
            {
                // For a 12-column row this gives 10.
                if (m_CsvData.Count > 0)
                    return Math.Max(0, m_CsvData[0].Length - MARGIN_TIME_CORRECT);
                else
                    return 0;
            }
        }

        //印刷日時（検証用）　の データカラム
        public int ColumnNoDateTimeVerify
        {
            get
            {
                if (m_CsvData.Count > 0)
                    return Math.Max(0, m_CsvData[0].Length - MARGIN_TIME_VERIFY);
                else
                    return 0;
            }
        }

        //ヘッダ
        public string[] HeaderData
        {
            // Returns a copy of the array, so callers cannot alter the stored header.
            get { return (string[])m_CsvHeaderData.Clone(); }
        }

        //ファイル内情報
        public List<string[]> GetData()
        {
            // Each row array is cloned, so callers can edit the result without touching the stored
            // rows. Every call copies all rows again.
            return m_CsvData.ConvertAll(delegate(string[] data)
            {
                return (string[])data.Clone();
            });
        }

        //特定行の情報
        public string[] GetData(int line)
        {
            try
            {
                // An out-of-range line returns null instead of throwing, because every exception
                // is caught.
                return (string[])m_CsvData[line].Clone();
            }
            catch
            {
                return null;
            }
        }

        //ファイル参照
        public Error ReadCalibStatusDat()
        {
            Error error = Error.OK;

            // ファイルを読む
            if (File.Exists(m_CalibStDatPath))
            {
                // ReadCsvFile assigns m_CsvData through the out parameter, so any rows loaded
                // before are replaced.
                switch (m_Csv.ReadCsvFile(out m_CsvData, m_CalibStDatPath))
                {
                    case CCsv.Error.OK: error = Error.OK; break;
                    case CCsv.Error.CsvReadFailure: error = Error.ReadFailure; break;
                }
            }
            else
            {
                error = Error.FileNotFound;
            }

            //正常に読み込めていれば
            if (error == Error.OK)
            {
                //ヘッダ 取得
                if (m_CsvData.Count != 0)
                {
                    //ヘッダ保存
                    m_CsvHeaderData = new string[m_CsvData[0].Length];
                    // The header is copied before RemoveAt(0), so data row indexes start at 0. An
                    // empty file leaves the previous header in place, or null if there was none.
                    Array.Copy(m_CsvData[0], m_CsvHeaderData, m_CsvData[0].Length);
                    //ヘッダ削除
                    m_CsvData.RemoveAt(0);
                }

                //情報のバックアップ
                // The backup list is refilled on every read, so it stays in line with m_CsvData.
                m_BackUpData.Clear();
                for (int index = 0; index < m_CsvData.Count; index++)
                {
                    // Rows are cloned, so later edits to m_CsvData do not change the backup.
                    m_BackUpData.Add((string[])m_CsvData[index].Clone());
                }

                //Status.dat のバージョン
                if (m_CsvHeaderData != null)
                {
                    // For example "2.1" gives Major 2 and Minor 1. "3" gives Major 3 and leaves
                    // Minor as it was, because Split returns one element.
                    string[] buf = m_CsvHeaderData[0].Split('.');

                    if (1 <= buf.Length)
                    {
                        int.TryParse(buf[0], out m_Version.Major);
                    }
                    if (2 <= buf.Length)
                    {
                        int.TryParse(buf[1], out m_Version.Minor);
                    }
                }
            }

            return error;
        }

        //ファイル追加
        public Error WriteCalibStatusDat()
        {
            return WriteCalibStatusDat(m_CalibStDatPath);
        }

        /// <summary>
        /// Writes the header first, then every row. The list holds the stored arrays themselves,
        /// not copies, and the folder is created before writing.
        /// </summary>
        public Error WriteCalibStatusDat( string calibStDatPath )
        {
            Error error = Error.OK;

            List<string[]> csvData = new List<string[]>();

            // ヘッダ
            csvData.Add(m_CsvHeaderData);
            // ボディ
            csvData.AddRange(m_CsvData);

            // 格納フォルダの作成
            CFileUtility.CreateDirectory(Path.GetDirectoryName(calibStDatPath));

            // ファイルへの出力
            switch (m_Csv.WriteCsvFile(csvData, calibStDatPath))
            {
                case CCsv.Error.OK: error = Error.OK; break;
                case CCsv.Error.CsvWriteFailure: error = Error.WriteFailure; break;
            }

            return error;
        }

        //indexの取得
        public int GetIndex(int calibIndex)
        {
            // A linear search that compares text, not numbers. For 42 it looks for "000042", so a
            // cell holding "42" never matches. It returns the first matching row, or -1.
            for (int index = 0; index < m_CsvData.Count; index++)
            {
                //補正項番と一致するIndexを検索
                if (calibIndex.ToString("000000") == m_CsvData[index][0])
                    return index;
            }

            return -1;
        }

        //情報の復元
        public void Revert(int index)
        {
            try
            {
                // Copies the backup row into the stored row in place. A bad index or a backup
                // longer than the row throws, and that exception is ignored without any report.
                Array.Copy(m_BackUpData[index], m_CsvData[index], m_BackUpData[index].Length);
            }
            catch
            {
            }
        }

        //補正項番の追加
        public Error AddData(int calibIndex, string[] dispData)
        {
            // A new row is added only when the index is not already present; otherwise DataExists
            // is returned and nothing changes.
            if (GetIndex(calibIndex) == -1)
            {
                // The new row takes the width of the first existing row, so at least one row must
                // already be loaded.
                string[] data = new string[m_CsvData[0].Length];

                int dispMax = 0;

                if (dispData != null)
                {
                    //補正項番 + FileName,Profile.iip,InkSet,PaperType,impressionCount = 6 
                    dispMax = Math.Min(dispData.Length, ColumnNoColorimeter - 1);
                    // Display values fill columns from 1 up to just before the colorimeter column.
                    // With width 12, the colorimeter column is 7, so at most 6 values fit; if
                    // dispData has 4, columns 1 to 4 are filled and the loop empties columns 5 to
                    // 11.
                    Array.Copy(dispData, 0, data, 1, dispMax);
                }

                //補正項番 + FileName,Profile.iip,InkSet,PaperType,impressionCount + 空 = (dispMax + 1) 
                for (int col = dispMax + 1; col < data.Length; col++)
                {
                    // When dispData is null, dispMax stays 0 and every column from 1 on is set to
                    // empty.
                    data[col] = string.Empty;
                }

                data[0] = calibIndex.ToString("000000");

                //リストに追加
                m_CsvData.Add((string[])data.Clone());
                // Each list gets its own clone, so later edits to the working row leave the backup
                // unchanged.
                m_BackUpData.Add((string[])data.Clone());

                return Error.OK;
            }

            return Error.DataExists;
        }

        //ColorimeterType
        public Error GetColorimeter(int index, out int colorimeterType)
        {
            // On failure the caller receives 1, while the other getters fall back to 0.
            colorimeterType = 1;

            Error error = Error.OK;

            try
            {
                // A row index outside the list gives IndexOutOfRange. An empty or non-numeric
                // cell, such as one left by AddData, gives DataFormatError.
                colorimeterType = int.Parse(m_CsvData[index][ColumnNoColorimeter]);
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }
            catch (Exception e)
            {
                error = Error.DataFormatError;
            }

            return error;
        }
        public Error SetColorimeter(int index, int colorimeterType)
        {
            Error error = Error.OK;

            int column = 0;

            try
            {
                column = ColumnNoColorimeter;
                // The old value is saved before the overwrite so that Revert can restore it. The
                // setters catch only ArgumentOutOfRangeException.
                m_BackUpData[index][column] = (string)m_CsvData[index][column].Clone();
                m_CsvData[index][column] = colorimeterType.ToString();
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }

            return error;
        }

        //Status
        public Error GetStatus(int index, out int statusNo)
        {
            // On failure statusNo stays 0.
            statusNo = 0;

            Error error = Error.OK;

            try
            {
                statusNo = int.Parse(m_CsvData[index][ColumnNoStatus]);
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }
            catch (Exception e)
            {
                error = Error.DataFormatError;
            }

            return error;
        }
        public Error SetStatus(int index, int statusNo)
        {
            Error error = Error.OK;

            int column = 0;

            try
            {
                column = ColumnNoStatus;
                m_BackUpData[index][column] = (string)m_CsvData[index][column].Clone();
                m_CsvData[index][column] = statusNo.ToString();
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }

            return error;
        }

        //VerifyResult
        public Error GetVerifyResult(int index, out int verifyResult)
        {
            // On failure verifyResult stays 0.
            verifyResult = 0;

            Error error = Error.OK;

            try
            {
                verifyResult = int.Parse(m_CsvData[index][ColumnNoVerifyResult]);
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }
            catch (Exception e)
            {
                error = Error.DataFormatError;
            }

            return error;
        }
        public Error SetVerifyResult(int index, int verifyResult)
        {
            Error error = Error.OK;

            int column = 0;

            try
            {
                column = ColumnNoVerifyResult;
                m_BackUpData[index][column] = (string)m_CsvData[index][column].Clone();
                m_CsvData[index][column] = verifyResult.ToString();
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }

            return error;
        }

        //印刷日時
        public Error GetPrintedTime(int index, int chartTypeNo, out DateTime time)
        {
            // On failure the caller receives default(DateTime).
            time = new DateTime();

            Error error = Error.OK;

            int column = 0;

            try
            {
                // chartTypeNo 1 selects the correction print-time column and 2 selects the verify
                // column; any other value throws and is reported as IndexOutOfRange.
                column = GetColumnDateTime(chartTypeNo);
                // A cell emptied by DeletePrintedTime or AddData does not parse, so the result is
                // DataFormatError.
                time = DateTime.ParseExact(m_CsvData[index][column], DateFormat, null);
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }
            catch (Exception e)
            {
                error = Error.DataFormatError;
            }

            return error;
        }
        public Error SetPrintedTime(int index, int chartTypeNo, DateTime time)
        {
            Error error = Error.OK;

            int column = 0;

            try
            {
                column = GetColumnDateTime(chartTypeNo);
                m_BackUpData[index][column] = (string)m_CsvData[index][column].Clone();
                m_CsvData[index][column] = time.ToString(DateFormat);
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }

            return error;
        }

        //VerifyResult の データを空白に設定
        public Error DeleteVerifyResult(int index)
        {
            // Afterwards GetVerifyResult reports DataFormatError until a value is set again.
            return DataClear(index, ColumnNoVerifyResult);
        }

        //印刷日時の データを空白に設定
        public Error DeletePrintedTime(int index, int chartTypeNo)
        {
            // Here GetColumnDateTime runs outside any try, so a chartTypeNo other than 1 or 2
            // raises ArgumentOutOfRangeException to the caller.
            int column = GetColumnDateTime(chartTypeNo);
            return DataClear(index, column);
        }

        //読み込み異常を検出する
        public bool IsError()
        {
            // The result is true when the header or the rows are missing, the header is empty,
            // there are no data rows, or any row's width differs from the header's width.
            if (m_CsvHeaderData == null || m_CsvData == null)
                return true;

            bool result = false;

            //ヘッダーには最低1つのデータが存在する。
            result |= (HeaderData.Length == 0) ? true : false;
            //数が合わなかったら、異常
            result |= (GetData().Count == 0) ? true : false;
            for (int i = 0; i < GetData().Count; i++)
            {
                //数が合わなかったら、異常
                result |= (HeaderData.Length != GetData()[i].Length) ? true : false;
            }

            return result;
        }

        //指定した行列のデータを空白に設定
        private Error DataClear(int row, int column)
        {
            Error error = Error.OK;

            try
            {
                // As in the setters, the old value goes to the backup before the cell is emptied,
                // so Revert can restore it.
                m_BackUpData[row][column] = (string)m_CsvData[row][column].Clone();
                m_CsvData[row][column] = string.Empty;
            }
            catch (ArgumentOutOfRangeException e)
            {
                error = Error.IndexOutOfRange;
            }

            return error;
        }

        //印刷日付カラムの取得
        private int GetColumnDateTime(int chartTypeNo)
        {
            int columnNumber;
            //検証・補正
            switch (chartTypeNo)
            {
                case 1: columnNumber = ColumnNoDateTimeCorrect; break;
                case 2: columnNumber = ColumnNoDateTimeVerify; break;
                // DeletePrintedTime calls this outside any try, so there the throw reaches the
                // caller; in the get and set methods it is caught as IndexOutOfRange.
                default: throw (new ArgumentOutOfRangeException("ChartTypeNo OutOfRange"));
            }
            return columnNumber;
        }

        //ファイル結合
        public static int FileMerge( string newFile, string baseFile, string srcFile )
        {
            CCalibStatusDat statusBase = null;
            CCalibStatusDat statusSrc = null;
            int count = 0;

            try
            {
                statusBase = new CCalibStatusDat( 0, string.Empty, baseFile );
                statusSrc = new CCalibStatusDat( 0, string.Empty, srcFile );

                // Read results are not checked. A failed read surfaces later as an exception,
                // which the catch below turns into 0.
                statusBase.ReadCalibStatusDat();
                statusSrc.ReadCalibStatusDat();

                // The loop runs over the base file's rows, and the count returned on success is
                // this number.
                count = statusBase.GetData().Count;

                // 追加ファイルから、 ヘッダを覗いて、必要項目をコピー
                for ( int index = 0; index < count; index++ )
                {
                    // ColorimeterType
                    statusBase.m_CsvData[index][statusBase.ColumnNoColorimeter] = statusSrc.GetData( index )[statusSrc.ColumnNoColorimeter];
                    // Status
                    statusBase.m_CsvData[index][statusBase.ColumnNoStatus] = statusSrc.GetData( index )[statusSrc.ColumnNoStatus];
                    // VerifyResult
                    statusBase.m_CsvData[index][statusBase.ColumnNoVerifyResult] = statusSrc.GetData( index )[statusSrc.ColumnNoVerifyResult];
                    // 印刷日時（補正用）
                    statusBase.m_CsvData[index][statusBase.ColumnNoDateTimeCorrect] = statusSrc.GetData( index )[statusSrc.ColumnNoDateTimeCorrect];
                    // 印刷日時（検証用）
                    statusBase.m_CsvData[index][statusBase.ColumnNoDateTimeVerify] = statusSrc.GetData( index )[statusSrc.ColumnNoDateTimeVerify];
                }

                // The five status fields now come from the source, while the display columns keep
                // the base values. A failed write reports 0, as a failed merge does.
                if ( statusBase.WriteCalibStatusDat( newFile ) != Error.OK )
                {
                    return 0;
                }
            }
            catch
            {
                // ファイル結合ができないのであれば、 件数を0にして返す。
                return 0;
            }

            // A base file with no data rows also returns 0, the same value as a failure.
            return count;
        }
    }
}
