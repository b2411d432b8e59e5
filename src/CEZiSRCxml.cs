/*
 * Gives typed, enum-keyed get and set access to the attributes of a calibration-record XML
 * document. The storage itself sits behind protected virtual methods, and this base class leaves
 * them as no-ops. Each public accessor turns its enum value into an attribute name with
 * CEnumLinkTextAttribute.GetText. It pairs that name with a fixed element name and calls GetCount,
 * GetIndex, GetValue or SetValue, which a derived class must override to do real work. Dates go
 * out through ToString as text with a '~' before the offset, and ToDateTime reads back only the
 * part before the '~'. GetObject creates the instance and picks a derived class by whether the
 * schema file is present.
 */
using System;
using System.Collections.Generic;

namespace PrinterCalibration
{
    internal class CEZiSRCxml
    {
        // メンバ(パラメータ)
        protected string m_xml_path = string.Empty;                             // xmlパス
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="xsd_path">スキーマパス</param>
        protected CEZiSRCxml(string xsd_path)
        {
        }
        /// <summary>
        /// Converts whatever GetValue returned into a DateTime. A string is cut at the first '~'
        /// and only the date-time part is parsed, so the offset that ToString writes is dropped.
        /// Null, a value of any other type, and text that DateTime.Parse rejects all give new
        /// DateTime(), which is DateTime.MinValue, so a caller cannot tell a missing value from a
        /// bad one.
        /// </summary>
        private DateTime ToDateTime(object obj)
        {
            try
            {
                if (obj == null)
                {
                    return new DateTime();
                }
                else if (obj is string)
                {
                    // For "2000-01-02T03:04:05~+0900", ss[0] is "2000-01-02T03:04:05"; a string
                    // with no '~' is parsed whole.
                    string[] ss = ((string)obj).Split('~');
                    // DateTime.Parse uses the current culture, and any exception it throws lands
                    // in the catch below.
                    return DateTime.Parse(ss[0]);
                }
                else if (obj is DateTime)
                {
                    return (DateTime)obj;
                }
                else
                {
                    return new DateTime();
                }
            }
            catch
            {
                return new DateTime();
            }
        }
        /// <summary>
        /// Formats every date that the Set methods store. Only the part before '~' comes back
        /// through ToDateTime, so the offset written here is not restored on read.
        /// </summary>
        private string ToString(DateTime dt)
        {
            // The "~" holds a fixed place at index 19; zzz always produces an offset such as
            // "+09:00" (the local one, or "+00:00" for a UTC date), so index 23 is the colon
            // inside the offset.
            string s = dt.ToString("yyyy-MM-ddTHH:mm:ss~zzz");
            // This removes the offset colon, so "2000-01-02T03:04:05~+09:00" becomes
            // "2000-01-02T03:04:05~+0900".
            return s.Remove(23, 1);
        }
        /// <summary>
        /// 校正履歴情報を扱う要素2の個数を取得する
        /// </summary>
        public int GetCountHistoryInfoArea()
        {
            // Counts calibration_history elements through the virtual GetCount; the base returns
            // 0, so without an override there are no history entries.
            return GetCount("calibration_history");
        }
        /// <summary>
        /// 校正履歴情報を扱う要素2の指定属性と値が一致する要素2のインデックスを取得する
        /// </summary>
        public int[] GetIndexHistoryInfoArea(CEZiSRCxml.HistoryInfoID id, string value)
        {
            // Returns the positions of calibration_history elements whose attribute for id equals
            // value, and those positions are the index argument the GetValueHistoryInfoArea
            // methods take. The base returns an empty array.
            return GetIndex("calibration_history", CEnumLinkTextAttribute.GetText(id), value);
        }
        /// <summary>
        /// 共通情報を扱う属性1を取得する
        /// </summary>
        public string GetValueCommonArea(CEZiSRCxml.RemoteClbInfoID id)
        {
            // Index 0 reads the first remote_calibration element. The base GetValue returns a bare
            // object, which is neither a string nor a DateTime, so without an override this gives
            // string.Empty and the date getters give new DateTime().
            object obj = GetValue("remote_calibration", CEnumLinkTextAttribute.GetText(id), 0);
            if (obj is string)
            {
                return (string)obj;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 印刷者情報を扱う属性1を取得する
        /// </summary>
        public string GetValuePrintInfoIDArea(CEZiSRCxml.PrintInfoID id)
        {
            // PrintInfoID, DataInfoID and DataRefInfoID all address attributes of the same
            // calibration_info element and share names such as calib_index and chart_num. A value
            // written or read through one enum is therefore the same value the others reach.
            object obj = GetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), 0);
            if (obj is string)
            {
                return (string)obj;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 読みとり者情報を扱う属性1を取得する
        /// </summary>
        public string GetValueDataInfoArea(CEZiSRCxml.DataInfoID id)
        {
            // Same element and index 0 as GetValuePrintInfoIDArea; only the enum type used to pick
            // the attribute differs.
            object obj = GetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), 0);
            if (obj is string)
            {
                return (string)obj;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 校正履歴情報を扱う要素2の指定インデックスの属性(string)を取得する
        /// </summary>
        public string GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID id, int index)
        {
            // The index is meant to come from GetIndexHistoryInfoArea or to be below
            // GetCountHistoryInfoArea; what an out-of-range index does is decided by the
            // overriding GetValue.
            object obj = GetValue("calibration_history", CEnumLinkTextAttribute.GetText(id), index);
            if (obj is string)
            {
                return (string)obj;
            }
            else
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 校正履歴情報を扱う要素2の指定インデックスの属性(DateTime)を取得する
        /// </summary>
        public DateTime GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID id, int index)
        {
            // A stored date string is cut at '~' and parsed by ToDateTime, so an absent or
            // unparsable value comes back as new DateTime().
            object obj = GetValue("calibration_history", CEnumLinkTextAttribute.GetText(id), index);
            return ToDateTime(obj);
        }
        /// <summary>
        /// インク交換日情報を扱う属性1を取得する
        /// </summary>
        public DateTime GetValueCartridgeInfoArea(CEZiSRCxml.CartridgeInfoID id)
        {
            // Reads the yellow, magenta, cyan or black attribute of the first
            // ink_cartridge_change_date element as a date; no setter for this element is defined
            // here.
            object obj = GetValue("ink_cartridge_change_date", CEnumLinkTextAttribute.GetText(id), 0);
            return ToDateTime(obj);
        }

        // Method(共通情報)
        //------------------------------------------------
        /// <summary>
        /// 共通情報を扱う属性の値を設定する
        /// </summary>
        public void SetValueCommonArea(CEZiSRCxml.RemoteClbInfoID id, string value)
        {
            // SetValue takes no index. The base implementation discards the value, so nothing is
            // stored without an override.
            SetValue("remote_calibration", CEnumLinkTextAttribute.GetText(id), value);
        }

        // Method(印刷情報)
        //------------------------------------------------
        /// <summary>
        /// 印刷者情報を扱う属性(string型)の値を設定する
        /// </summary>
        public void SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID id, string value)
        {
            SetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), value);
        }
        /// <summary>
        /// 印刷者情報を扱う属性(DateTime型)の値を設定する
        /// </summary>
        public void SetValuePrintInfoArea(CEZiSRCxml.PrintInfoID id, DateTime value)
        {
            // Reading this attribute back through GetValuePrintInfoIDArea gives the formatted
            // text, e.g. "2000-01-02T03:04:05~+0900", not a DateTime, because the calibration_info
            // getters return strings only.
            string val = ToString(value);
            SetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), val);
        }

        // Method(測定データ情報)
        //------------------------------------------------
        /// <summary>
        /// 読みとり者情報を扱う属性(string型)の値を設定する
        /// </summary>
        public void SetValueDataInfoArea(CEZiSRCxml.DataInfoID id, string value)
        {
            SetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), value);
        }
        /// <summary>
        /// 読みとり者情報を扱う属性(DateTime型)の値を設定する
        /// </summary>
        public void SetValueDataInfoArea(CEZiSRCxml.DataInfoID id, DateTime value)
        {
            // Same conversion as the PrintInfoID overload, and it targets the same
            // calibration_info element.
            string val = ToString(value);
            SetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), val);
        }

        // Method(リファレンスデータ情報)
        //------------------------------------------------
        /// <summary>
        /// 読み取り者情報を扱う属性(string型)の値を設定する
        /// </summary>
        public void SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID id, string value)
        {
            // Shares calib_index, calib_index_name, chart_num, chart_kind and colorimeter_kind
            // with the other two calibration_info enums, so this overwrites the attributes they
            // write.
            SetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), value);
        }
        /// <summary>
        /// 読み取り者情報を扱う属性(DateTime型)の値を設定する
        /// </summary>
        public void SetValueDataRefInfoArea(CEZiSRCxml.DataRefInfoID id, DateTime value)
        {
            // ApplicationDate is the only DataRefInfoID member naming a date attribute, though the
            // overload accepts any member.
            string val = ToString(value);
            SetValue("calibration_info", CEnumLinkTextAttribute.GetText(id), val);
        }

        // Property
        //------------------------------------------------
        /// <summary>
        /// xmlパスの取得
        /// </summary>
        public string XmlPath
        {
            // Nothing in this class assigns m_xml_path, so XmlPath stays string.Empty unless a
            // derived class sets the protected field.
            get { return m_xml_path; }
        }

        /// <summary>
        /// xml情報クリア
        /// </summary>
        public virtual void Clear() { }

        /// <summary>
        /// xml読み込み
        /// </summary>
        /// <param name="path">xmlパス</param>
        public virtual void ReadXml(string path) { }

        /// <summary>
        /// xml保存
        /// </summary>
        /// <param name="path">xmlパス</param>
        public virtual void WriteXml(string path) { }

        /// <summary>
        /// xml検証
        /// </summary>
        /// <param name="path">xmlパス</param>
        /// <returns>判定(true/false)</returns>
        virtual public bool IsValidXml(string path)
        {
            // The base accepts every path without reading it, and ValidationMsg is always empty,
            // so a caller working with the base sees no validation errors.
            return true;
        }

        /// <summary>
        /// 検証メッセージ
        /// </summary>
        virtual public List<string> ValidationMsg
        {
            // A new list on each get, so anything a caller adds to it is not kept.
            get { return new List<string>(); }
        }

        // Method(要素アクセス)
        //------------------------------------------------
        /// <summary>
        /// 指定の要素2の個数を取得する
        /// </summary>
        protected virtual int GetCount(string element)
        {
            // These four virtual accessors are the only storage path for every public getter and
            // setter above. The base returns neutral values (0, an empty array, a bare object) and
            // ignores writes.
            return 0;
        }
        /// <summary>
        /// 指定の要素2の指定属性と値が一致する要素2のインデックスを取得する
        /// </summary>
        protected virtual int[] GetIndex(string element, string attribute, string value)
        {
            return new int[0];
        }
        /// <summary>
        /// 指定の要素2の指定インデックスの属性を取得する
        /// </summary>
        protected virtual object GetValue(string element, string attribute, int index)
        {
            // Returns a bare object, not null, so the public getters' type checks fall through to
            // their empty results.
            return new object();
        }
        /// <summary>
        /// 指定の要素2の属性の値を設定する
        /// </summary>
        protected virtual void SetValue(string element, string attribute, string value)
        { }

        /// <summary>
        /// ファクトリオブジェクト取得
        /// </summary>
        public static CEZiSRCxml GetObject(string xsd_path)
        {
            // The FileName object is built only to read SchemaXsd, the file name a schema path
            // must have.
            CPathManager.FileName filename = new CPathManager.FileName(0, string.Empty);
            // Both tests must pass: the file exists, and its name matches SchemaXsd ignoring case
            // (the true argument). An existing .xsd with any other name falls to the schemaless
            // class.
            if (System.IO.File.Exists(xsd_path) && (string.Compare(System.IO.Path.GetFileName(xsd_path), filename.SchemaXsd, true) == 0))            
            {
                // The schema path is handed to the class that works with a schema.
                return new CEZiSRCxmlWithXsd(xsd_path);
            }
            else
            {
                // Otherwise the schemaless class is built with an empty path, and the given
                // xsd_path is not passed on.
                return new CEZiSRCxmlWithoutXsd(string.Empty);
            }
        }
        /// <summary>
        /// 消耗品情報が属する属性
        /// </summary>
        public enum CartridgeInfoID
        {
            /// <summary>
            /// 黄インク
            /// </summary>
            [CEnumLinkText("yellow")]
            Yellow,
            /// <summary>
            /// 赤インク
            /// </summary>
            [CEnumLinkText("magenta")]
            Magenta,
            /// <summary>
            /// 青インク
            /// </summary>
            [CEnumLinkText("cyan")]
            Cyan,
            /// <summary>
            /// 黒インク
            /// </summary>
            [CEnumLinkText("black")]
            Black,
        }

        /// <summary>
        /// 読み取り者情報を扱う属性
        /// </summary>
        public enum DataInfoID
        {
            /// <summary>
            /// 識別番号
            /// </summary>
            [CEnumLinkText("calib_index")]
            CalibIndex,
            /// <summary>
            /// 識別番号(文字表記)
            /// </summary>
            [CEnumLinkText("calib_index_name")]
            CalibIndexName,
            /// <summary>
            /// 印刷チャートの種別番号
            /// </summary>
            [CEnumLinkText("chart_num")]
            ChartNo,
            /// <summary>
            /// 印刷チャートの種別略称（A,B,Cなど）
            /// </summary>
            [CEnumLinkText("chart_kind")]
            ChartKind,
            /// <summary>
            /// 読取測色器の略称（176,500,700など）
            /// </summary>
            [CEnumLinkText("colorimeter_kind")]
            ColorimeterKind,
            /// <summary>
            /// 読取日時
            /// </summary>
            [CEnumLinkText("check_date")]
            CheckDate,
            /// <summary>
            /// 読取状態
            /// </summary>
            [CEnumLinkText("check_status")]
            CheckStatus,
            /// <summary>
            /// 手動測定チャート付属の印刷物それぞれの測定の区別
            /// </summary>
            [CEnumLinkText("colorimetry_location")]
            ColorimetryLocation,
            /// <summary>
            /// フォルダ内の読取ログファイルへの相対パス
            /// </summary>
            [CEnumLinkText("data_file_path")]
            DataFilePath,
        }

        /// <summary>
        /// リファレンスデータ情報
        /// </summary>
        public enum DataRefInfoID
        {
            /// <summary>
            /// 識別番号
            /// </summary>
            [CEnumLinkText("calib_index")]
            CalibIndex,
            /// <summary>
            /// 識別番号(文字表記)
            /// </summary>
            [CEnumLinkText("calib_index_name")]
            CalibIndexName,
            /// <summary>
            /// 印刷チャートの種別番号
            /// </summary>
            [CEnumLinkText("chart_num")]
            ChartNo,
            /// <summary>
            /// 印刷チャートの種別略称（A,B,Cなど）
            /// </summary>
            [CEnumLinkText("chart_kind")]
            ChartKind,
            /// <summary>
            /// 読取測色器の略称（176,500,700など）
            /// </summary>
            [CEnumLinkText("colorimeter_kind")]
            ColorimeterKind,
            /// <summary>
            /// 適用日時
            /// </summary>
            [CEnumLinkText("application_date")]
            ApplicationDate,
        }

        /// <summary>
        /// 校正履歴情報を扱う属性
        /// </summary>
        public enum HistoryInfoID
        {
            /// <summary>
            /// 識別番号
            /// </summary>
            [CEnumLinkText("calib_index")]
            CalibIndex,
            /// <summary>
            /// 識別番号(文字表記)
            /// </summary>
            [CEnumLinkText("calib_index_name")]
            CalibIndexName,
            /// <summary>
            /// 印刷チャートの種別番号
            /// </summary>
            [CEnumLinkText("chart_num")]
            ChartNo,
            /// <summary>
            /// 印刷チャートの種別略称（A,B,Cなど）
            /// </summary>
            [CEnumLinkText("chart_kind")]
            ChartKind,
            /// <summary>
            /// 読取測色器の略称（176,500,700など）
            /// </summary>
            [CEnumLinkText("colorimeter_kind")]
            ColorimeterKind,
            /// <summary>
            /// 印刷日時
            /// </summary>
            [CEnumLinkText("print_date")]
            PrintDate,
            /// <summary>
            /// 読取日時
            /// </summary>
            [CEnumLinkText("check_date")]
            CheckDate,
            /// <summary>
            /// 読取状態
            /// </summary>
            [CEnumLinkText("check_status")]
            CheckStatus,
            /// <summary>
            /// 手動測定チャート付属の印刷物それぞれの測定の区別
            /// </summary>
            [CEnumLinkText("colorimetry_location")]
            ColorimetryLocation,
            /// <summary>
            /// 本単体校正情報のダウンロード日時
            /// </summary>
            [CEnumLinkText("download_date")]
            DownloadDate,
            /// <summary>
            /// 適用日時
            /// </summary>
            [CEnumLinkText("application_date")]
            ApplicationDate,
        }

        /// <summary>
        /// 印刷者情報を扱う属性
        /// </summary>
        public enum PrintInfoID
        {
            /// <summary>
            /// 識別番号
            /// </summary>
            [CEnumLinkText("calib_index")]
            CalibIndex,
            /// <summary>
            /// 識別番号(文字表記)
            /// </summary>
            [CEnumLinkText("calib_index_name")]
            CalibIndexName,
            /// <summary>
            /// 印刷チャートの種別番号
            /// </summary>
            [CEnumLinkText("chart_num")]
            ChartNo,
            /// <summary>
            /// 印刷チャートの種別略称（A,B,Cなど）
            /// </summary>
            [CEnumLinkText("chart_kind")]
            ChartKind,
            /// <summary>
            /// 読取測色器の略称（176,500,700など）
            /// </summary>
            [CEnumLinkText("colorimeter_kind")]
            ColorimeterKind,
            /// <summary>
            /// 印刷日時
            /// </summary>
            [CEnumLinkText("print_date")]
            PrintDate,
            /// <summary>
            /// フォルダ内の印刷コマンドログファイルへの相対パス
            /// </summary>
            [CEnumLinkText("data_file_path")]
            DataFilePath,
            /// <summary>
            /// 使用した印刷コマンドライン
            /// </summary>
            [CEnumLinkText("command_line")]
            CmdLine,
        }

        /// <summary>
        /// 共通情報を扱う属性
        /// </summary>
        public enum RemoteClbInfoID
        {
            /// <summary>
            /// 22.アカウントID
            /// </summary>
            [CEnumLinkText("account_id")]
            AccountId,
            /// <summary>
            /// 23.登録店舗
            /// </summary>
            [CEnumLinkText("store_id")]
            StoreId,
            /// <summary>
            /// 24.シリアルNo
            /// </summary>
            [CEnumLinkText("serial_num")]
            SerialNo,
        }
    }
}
