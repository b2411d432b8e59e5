using System;
using System.Reflection;

namespace PrinterCalibration
{
	/// <summary>
	/// Base for enum-field label attributes. Each subclass is a separate lookup key, so one member
	/// can carry several different labels.
	/// </summary>
	public class LabelAttribute : Attribute
	{
		private string m_Label;

		/// <summary>
		/// Looks up the attribute of type T on the enum member. Returns empty when the value has no
		/// named member, such as an undefined number cast to the enum whose ToString matches no
		/// field, or when the member lacks that attribute.
		/// </summary>
		public static string GetLabel<T>(Enum value)
			where T: LabelAttribute
		{
			FieldInfo field = value.GetType().GetField(value.ToString());
			if (field == null)
			{
				return string.Empty;
			}
			T attr = Attribute.GetCustomAttribute(field, typeof(T)) as T;
			if (attr == null)
			{
				return string.Empty;
			}
			return attr.Label;
		}

		/// <summary>
		/// Protected, so labels come only through the derived attribute types.
		/// </summary>
		protected LabelAttribute(string label)
		{
			m_Label = label;
		}

		public string Label
		{
			get { return m_Label; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class FactoryBackupMeasurementLabAttribute : LabelAttribute
	{
		public FactoryBackupMeasurementLabAttribute(string label)
			: base(label) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class ComboColorDeviceAttribute : LabelAttribute
	{
		public ComboColorDeviceAttribute(string label)
			: base(label) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class DataFolderAttribute : LabelAttribute
	{
		public DataFolderAttribute(string label)
			: base(label) { }

	}

	/// <summary>
	/// キャリブレーションモジュールで採用している定数類を一覧化したクラス
	/// </summary>
	public class CModuleDef
	{
		public CModuleDef()
		{
		}

		/// <summary>
		/// 遠隔ユーティリティと連動するときのモード番号
		/// </summary>
		public const int MODE_EZiS = 10;

		/// <summary>
		/// データアップロードを行うためのモード番号
		/// </summary>
		public const int MODE_EZiS_UPLOAD = 100;

		/// <summary>
		/// メーカー向け起動モード（自動測色以外に機能あり）
		/// </summary>
		public enum BootMode
		{
			/// <summary>
			/// 通常起動
			/// </summary>
			TALMEVEX = 0,

			/// <summary>
			/// 自動キャリブレーション
			/// </summary>
			BERG = 1,

			/// <summary>
			/// 全自動動作試験
			/// </summary>
			FF = 2,

			/// <summary>
			/// 遠隔ユーティリティと連動する起動モード
			/// </summary>
			TALMEVEX_EZiS = MODE_EZiS,

			/// <summary>
			/// データアップロードを行うための起動モード
			/// </summary>
			TALMEVEX_EZiS_UPLOAD = MODE_EZiS_UPLOAD
		}

		/// <summary>
		/// 比色計
		/// </summary>
		public enum Colorimeter
		{
			/// <summary>
			/// Every Colorimeter member carries all three labels. If one is left out, GetLabel
			/// returns an empty string for that member.
			/// </summary>
			[DataFolder("\\DTP20")]
			[ComboColorDevice("ID_41602_DTP20")]
			[FactoryBackupMeasurementLab("[DTP20]")]
			DTP20 = 0,

			[ComboColorDevice("ID_41603_EYEONE")]
			[DataFolder("\\EyeOne")]
			[FactoryBackupMeasurementLab("[EyeOne]")]
			EyeOne = 1,

			[ComboColorDevice("ID_42689_EYEONE_UV")]
			[DataFolder("\\EyeOneUV")]
			[FactoryBackupMeasurementLab("[EyeOneUV]")]
			EyeOneUV = 2,

			[ComboColorDevice("ID_43510_I1PRO")]
			[DataFolder("\\i1Pro3")]
			[FactoryBackupMeasurementLab("[i1Pro3]")]
			i1Pro3 = 3
		}

		/// <summary>
		/// チャートKind
		/// </summary>
		public enum Chart
		{
			/// <summary>
			/// Standard
			/// </summary>
			Standard,

			/// <summary>
			/// Correct
			/// </summary>
			Correct,

			/// <summary>
			/// Verify
			/// </summary>
			Verify
		}

		/// <summary>
		/// ユーザーアクセスレベル
		/// </summary>
		public enum PasswordLevel
		{
			/// <summary>
			/// オペレーター
			/// </summary>
			OPERATER,

			/// <summary>
			/// オーナー
			/// </summary>
			OWNER,

			/// <summary>
			/// サービスマン
			/// </summary>
			SERVICEMAN,

			/// <summary>
			/// 工場
			/// </summary>
			FACTORY,

			/// <summary>
			/// 開発者
			/// </summary>
			DEVELOPER,

			/// <summary>
			/// 翻訳
			/// </summary>
			TRANSLATER_OPERATER,

			/// <summary>
			/// 翻訳
			/// </summary>
			TRANSLATER_OWNER,

			/// <summary>
			/// 翻訳
			/// </summary>
			TRANSLATER_SERVICEMAN,

			/// <summary>
			/// 翻訳
			/// </summary>
			TRANSLATER_FACTORY,

			/// <summary>
			/// 翻訳
			/// </summary>
			TRANSLATER_DEVELOPER
		}

		/// <summary>
		/// キャリブレーション進捗ステータス
		/// </summary>
		public enum Status
		{
			/// <summary>
			/// CORRECTTESTCHART印刷開始前
			/// </summary>
			WaitingPrintCorrect = 0,

			/// <summary>
			/// CORRECTTESTCHART乾燥中
			/// </summary>
			DryingCorrect = 1,

			/// <summary>
			/// CORRECTTESTCHART測色中
			/// </summary>
			WaitingColorimetryCorrect = 2,

			/// <summary>
			/// クリカート作成中
			/// </summary>
			WaitingCreateCorrect = 3,

			/// <summary>
			/// VERIFYTESTCHART印刷開始前
			/// </summary>
			WaitingPrintVerify = 4,

			/// <summary>
			/// VERIFYTESTCHART乾燥中
			/// </summary>
			DryingVerify = 5,

			/// <summary>
			/// VERIFYTESTCHART測色中
			/// </summary>
			WaitingColorimetryVerify = 6,

			/// <summary>
			/// クリカート適用確認中
			/// </summary>
			WaitingVerify = 7,

			/// <summary>
			/// 完了
			/// </summary>
			Complete = 8
		}

		/// <summary>
		/// Verify(クリカード適用確認)の結果
		/// </summary>
		public enum VerifyResult
		{
			/// <summary>
			/// NG is 0, so an unassigned VerifyResult reads as NG.
			/// </summary>
			NG,
			OK,
			WARNING
		}
	}
}
