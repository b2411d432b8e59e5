/*
 * Keeps the module's persisted state in the module INI file: the reading and writing paths, the
 * last calibration time for each colorimeter, the language file and the last upload time.
 * ReadStateInfo loads these values, callers change them through the properties, and SaveStateInfo
 * writes them back. Times are stored as yyyyMMddHHmmss text, and the upload time goes in a section
 * named after the printer serial number.
 */
using System;
using System.IO;
using PrinterCalibration;
using System.Globalization;

namespace PrinterCalibration
{
	class CModuleStateInfo
	{
		public const string DateFormat = @"yyyyMMddHHmmss";

		private CPathManager m_CPathMgr;

		private string m_SerialNo = String.Empty;

		private readonly string IniPath = String.Empty;

		private DateTime m_CalibDTP20;

		private DateTime m_CalibEyeOne;

		private DateTime m_Calibi1Pro3;

		private DateTime m_LastUpload;

		private string m_ReadingPath = String.Empty;	//前回キャリブレーション時の計測値取得先			EzCsからの受取専用->ModuleIni # cipSTATE
		private string m_WritingPath = String.Empty;	//前回キャリブレーション時の計測値適用先			EzCsからの受取専用->ModuleIni # cipSTATE
		private string m_LangFile;		//キャリブレーションモジュールの起動言語			EzCsからの受取専用->ModuleIni # cipSTATE->EzCsでModuleIni.iniが作られたタイミングで作られる（空の場合もあり）

		public CModuleStateInfo(int bootMode, string serialNo)
		{
			m_SerialNo = serialNo;
			// The path manager is given an empty serial; here the serial number only names the INI
			// section that holds the upload time.
			m_CPathMgr = new CPathManager(bootMode, String.Empty);
			IniPath = m_CPathMgr.ModuleIniPath;
		}

		public void ReadStateInfo()
		{
			CIni ini = new CIni();
			ini.SetIniFilePath(IniPath);

			//読み込み
			m_ReadingPath = ini.GetIniString("STATE", "ReadingPath");
			m_WritingPath = ini.GetIniString("STATE", "WritingPath");

			// A missing or malformed time leaves DateTime.MinValue, which SaveStateInfo later
			// writes back as 00010101000000.
			DateTime.TryParseExact(ini.GetIniString("STATE", "CalibDateTime_DTP20"),
				DateFormat, null, DateTimeStyles.None, out m_CalibDTP20);

			DateTime.TryParseExact(ini.GetIniString("STATE", "CalibDateTime_EyeOne"),
				DateFormat, null, DateTimeStyles.None, out m_CalibEyeOne);

			DateTime.TryParseExact(ini.GetIniString("STATE", "CalibDateTime_i1Pro3"),
				DateFormat, null, DateTimeStyles.None, out m_Calibi1Pro3);

			m_LangFile = ini.GetIniString("STATE", "MsgIni");

			DateTime.TryParseExact(ini.GetIniString(m_SerialNo, "LastUploadDateTime"),
				DateFormat, null, DateTimeStyles.None, out m_LastUpload);

			//キャリブレーションモジュールの起動言語が取得できなかった場合の処理
			if (String.IsNullOrEmpty(m_LangFile))
			{
				//日本のとき
				if (RegionInfo.CurrentRegion.Name == "JP")
				{
					// With no saved language, region JP selects the JAPANESE file through the name
					// pattern and any other region selects the default file. The existence check
					// below still applies to either choice.
					m_LangFile = m_CPathMgr.Pattern.MSGIni.Replace("*", "JAPANESE");
				}
				//日本以外のとき
				else
				{
					m_LangFile = m_CPathMgr.File.MSGDefaultIni;
				}
			}

			// The file is looked up in the message folder below the working directory; if it is
			// absent, the default message file is used.
			if (!File.Exists("."+ m_CPathMgr.Folder.MSG + "\\" + m_LangFile))
			{
				m_LangFile = m_CPathMgr.File.MSGDefaultIni;
			}
		}

		public void SaveStateInfo(bool isWriteMsgIni)
		{
			CIni ini = new CIni();
			ini.SetIniFilePath(IniPath);
			
			//保存先フォルダ作成
			CFileUtility.CreateDirectory(Path.GetDirectoryName(IniPath));


			//書込み
			ini.SetIniString("STATE", "ReadingPath", m_ReadingPath);
			ini.SetIniString("STATE", "WritingPath", m_WritingPath);
			ini.SetIniString("STATE", "CalibDateTime_DTP20", m_CalibDTP20.ToString(DateFormat));
			ini.SetIniString("STATE", "CalibDateTime_EyeOne", m_CalibEyeOne.ToString(DateFormat));
			ini.SetIniString("STATE", "CalibDateTime_i1Pro3", m_Calibi1Pro3.ToString(DateFormat));
			// The language entry is written only on request, so a fallback language chosen in
			// ReadStateInfo does not have to be stored.
			if (isWriteMsgIni)
			{
				ini.SetIniString("STATE", "MsgIni", m_LangFile);
			}
			ini.SetIniString(m_SerialNo, "LastUploadDateTime", m_LastUpload.ToString(DateFormat));

			// The saved file is given full-control permissions after writing.
			CFileUtility.SetFullControl(new FileInfo(IniPath));
		}

		public string ReadingPath
		{
			get
			{
				return m_ReadingPath;
			}
			set
			{
				m_ReadingPath = value;
			}
		}

		public string WritingPath
		{
			get
			{
				return m_WritingPath;
			}
			set
			{
				m_WritingPath = value;
			}
		}

		public DateTime CalibDateTimeDTP20
		{
			get
			{
				return m_CalibDTP20;
			}
			set
			{
				m_CalibDTP20 = value;
			}
		}

		public DateTime CalibDateTimeEyeOne
		{
			get
			{
				return m_CalibEyeOne;
			}
			set
			{
				m_CalibEyeOne = value;
			}
		}

		public DateTime CalibDateTimei1Pro3
		{
			get
			{
				return m_Calibi1Pro3;
			}
			set
			{
				m_Calibi1Pro3 = value;
			}
		}

		public DateTime LastUploadDateTime
		{
			get
			{
				return m_LastUpload;
			}
			set
			{
				m_LastUpload = value;
			}
		}

		public string LanguageFile
		{
			get
			{
				return m_LangFile;
			}
			set
			{
				m_LangFile = value;
			}
		}
	}
}
