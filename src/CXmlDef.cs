/*
 * Holds the constants for reading and writing the remote-calibration XML: an attribute length
 * limit, occurrence bounds, a date-time format, and element and attribute names. These constants
 * have no behavior of their own. Element and attribute lookups compare the text exactly and
 * case-sensitively, so these values must match the XML's tags and attributes character for
 * character.
 */
using System;

namespace PrinterCalibration
{
	/// <summary>
	/// 遠隔キャリブレーション用XMLを操作するための定数等を定義する
	/// </summary>
	internal class CXmlDef
	{
		public CXmlDef()
		{
		}

		/// <summary>XMLの属性の最大長</summary>
		public const ushort MAX_ATT_DATA_LENGTH = 256;

		/// <summary>
		/// XML内の出現個数(最大-最小の数値か無制限)や存在有無を定義する
		/// </summary>
		public class Occurs
		{
			/// <summary>最小出現個数</summary>
			public const string MIN = "0";

			/// <summary>出現個数に上限値がない</summary>
			public const string INFINITE = "unbounded";

			/// <summary>その属性自体が存在しない(なくても良い)</summary>
			public const string NONE = null;
		}

		/// <summary>
		/// 日付時刻の書式を定義する
		/// </summary>
		/// <remarks>「~K」の「~」は「固定書式リテラル文字列」分岐の職権記号(値は126)が設定されているため、そのままフォーマット文字列に入れられないので、
		/// 処理時は「+」に変換する</remarks>
		public const string DATE_TIME_FORMAT = @"yyyy-MM-ddTHH:mm:ss~K";

		/// <summary>
		/// XMLの要素の名称を定義する
		/// </summary>
		public class Element
		{
			/// <summary>
			/// The root tag and the section tags; a changed value changes which elements
			/// GetElementsByTagName finds.
			/// </summary>
			public const string EZiS = "ezisupport";
			public const string CLB_INFO = "calibration_info";
			public const string CLB_HISTORY = "calibration_history";
			public const string CARTRIDGE_DATE = "ink_cartridge_change_date";
			public const string REMOTE_CLB = "remote_calibration";
		}

		/// <summary>
		/// XMLの属性の名称を定義する
		/// </summary>
		public class Attribute
		{
			/// <summary>
			/// The attribute names read through GetAttribute. An attribute that is not present
			/// reads as an empty string rather than failing.
			/// </summary>
			public const string ACCOUNT_ID = "account_id";
			public const string STORE_ID = "store_id";
			public const string SERIAL_NO = "serial_num";
			public const string CALIB_INDEX = "calib_index";
			public const string CALIB_INDEX_NAME = "calib_index_name";
			public const string CHART_NO = "chart_num";
			public const string CHART_KIND = "chart_kind";
			public const string COLORIMETER_KIND = "colorimeter_kind";
			public const string PRINT_DATE = "print_date";
			public const string CHECK_DATE = "check_date";
			public const string CHECK_STATUS = "check_status";
			public const string COLORIMETRY_LOCATION = "colorimetry_location";
			public const string APPLICATION_DATE = "application_date";
			public const string DOWNLOAD_DATE = "download_date";
			public const string DATA_FILE_PATH = "data_file_path";
			public const string COMMAND_LINE = "command_line";
			public const string CARTRIDGE_YELLOW = "yellow";
			public const string CARTRIDGE_MAGENTA = "magenta";
			public const string CARTRIDGE_CYAN = "cyan";
			public const string CARTRIDGE_BLACK = "black";
		}
	}
}
