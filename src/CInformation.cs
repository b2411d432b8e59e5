/*
 * Gathers the calibration module's run settings in two steps. Startup parameters give the mode,
 * access level, printer, serial number, chart number, XML path and the path of an INI settings
 * file. That file then supplies the data paths, date format, remote-calibration and verify flags,
 * and the window position. The constructor does both steps; SetUpEZiSInfo is a separate later call
 * that copies the schema and loads the remote-calibration values. Most properties parse the stored
 * strings on each read, and several setters only take effect in stand-alone or translator mode.
 */
using System;
using System.IO;

namespace PrinterCalibration
{
	/// <summary>
	/// キャリブレーション情報を管理するクラス
	/// </summary>
	class CInformation
	{
		/// <summary>
		/// Set once in the constructor; it controls whether the printer name and serial number can
		/// be changed later.
		/// </summary>
		private bool m_isStandAlone = false;
		private PrinterInfo m_PrinterInfo = new PrinterInfo();
		private PathInfo m_PathInfo = new PathInfo();
		private SettingInfo m_SettingInfo = new SettingInfo();
		private EZiSInfo m_EZiSInfo = new EZiSInfo();
		private string m_ModuleFullPath = String.Empty;		//モジュールの配置先のフルパス

		public CInformation()
		{
			CStartUpParameter param = new CStartUpParameter();
			m_ModuleFullPath = param.ModuleFullPath;

			// Stand-alone means the level, printer or serial number is missing, or an XML path was
			// given. For example, a launch with all three and an XML path still counts as
			// stand-alone.
			m_isStandAlone = String.IsNullOrEmpty(param[CStartUpParameter.SW.LEVEL]) 
						  || String.IsNullOrEmpty(param[CStartUpParameter.SW.PRINTER]) 
						  || String.IsNullOrEmpty(param[CStartUpParameter.SW.SERIALNO]) 
						  || !String.IsNullOrEmpty(param[CStartUpParameter.SW.XML_PATH]);
			Initialize(param);
		}

		private void Initialize(CStartUpParameter param)
		{
			//起動パラメータから読み込むもの
			m_PrinterInfo.Mode = param[CStartUpParameter.SW.MODE];
			// The mode and serial number must be stored before the settings file is read, because
			// ReadCalibInfoFile builds its path manager from BootMode and SerialNo.
			m_PrinterInfo.Level = param[CStartUpParameter.SW.LEVEL];
			m_PrinterInfo.PrinterName = param[CStartUpParameter.SW.PRINTER];
			m_PrinterInfo.PrinterShortName = param[CStartUpParameter.SW.PRINTER_SHORT];
			m_PrinterInfo.SerialNo = param[CStartUpParameter.SW.SERIALNO];
			m_EZiSInfo.RemoteChartNo = param[CStartUpParameter.SW.CHART_NO];
			m_EZiSInfo.XmlPath = param[CStartUpParameter.SW.XML_PATH];
			m_PathInfo.CalibInfo = param[CStartUpParameter.SW.INTERFACE];

			//キャリブ情報ファイルを読む
			ReadCalibInfoFile(m_PathInfo.CalibInfo);
		}

		/// <summary>
		/// キャリブ情報ファイルの値を取得するメソッド
		/// </summary>
		private void ReadCalibInfoFile(string path)
		{
			CPathManager PathMgr = new CPathManager(BootMode, SerialNo);

			CIni iniPci = new CIni();
			iniPci.SetIniFilePath(path);

			//パス情報
			m_PathInfo.StatusDat = iniPci.GetIniString("PATH", "Dat");								// Dat
			m_PathInfo.ClbDat = iniPci.GetIniString("PATH", "CLBDat");								// CLBDat
			m_PathInfo.LogFolder = iniPci.GetIniString("PATH", "LogFolderPath");					// LogFolder
			// An empty log folder entry falls back to the path manager's default; the same applies
			// to today's log folder below.
			if (String.IsNullOrEmpty(m_PathInfo.LogFolder))
			{
				m_PathInfo.LogFolder = PathMgr.DefaultLogFolderPath;
			}
			m_PathInfo.TodaysLogFolder = iniPci.GetIniString("PATH", "TodaysLogFolderPath");		// TodaysLogFolder
			if (String.IsNullOrEmpty(m_PathInfo.TodaysLogFolder))
			{
				m_PathInfo.TodaysLogFolder = PathMgr.DefaultTodaysLogFolderPath;
			}
			string strLanguage = iniPci.GetIniString("SETTING", "Language");						// LanguageFile
			// The language name fills the * in the message-file name pattern. If that file is not
			// in the message folder below the working directory, the default message file is used
			// instead.
			m_PathInfo.LanguageFile = PathMgr.Pattern.MSGIni.Replace("*", strLanguage);
			if (!File.Exists("." + PathMgr.Folder.MSG + "\\" + m_PathInfo.LanguageFile))
			{
				m_PathInfo.LanguageFile = PathMgr.File.MSGDefaultIni;
			}

			//設定値
			switch (iniPci.GetIniString("SETTING", "Date"))							// 日付形式
			{
				// Codes 0 to 2 fix the day, month and year order; the escaped slashes print a
				// literal slash instead of the culture's date separator. Any other value uses the
				// culture's short date-and-time pattern "g".
				case "0": m_SettingInfo.DateTimeFormat = @"yyyy\/MM\/dd HH:mm"; break;
				case "1": m_SettingInfo.DateTimeFormat = @"MM\/dd\/yyyy HH:mm"; break;
				case "2": m_SettingInfo.DateTimeFormat = @"dd\/MM\/yyyy HH:mm"; break;
				default : m_SettingInfo.DateTimeFormat = "g"; break;//時刻 (短い形式)
			}
			// Remote value 0, or a missing entry, turns remote calibration off. Value 2 turns it
			// on with on-site use, and any other value turns it on without on-site use.
			m_SettingInfo.IsRemoteCalibEnabled = (iniPci.GetIniString("SETTING", "Remote", "0") != "0");
			m_SettingInfo.IsRemoteCalibOnSiteEnabled = (iniPci.GetIniString("SETTING", "Remote", "0") == "2");
			// Any Verify value other than 0 enables verify, and on-site remote calibration forces
			// it on whatever Verify holds.
			bool ret = (iniPci.GetIniString("SETTING", "Verify") != "0");
			if(ret || m_SettingInfo.IsRemoteCalibOnSiteEnabled)
			{
				m_SettingInfo.IsVerifyEnabled = true;
			}
			try		// 起動位置
			{
				System.Drawing.Point Pos = new System.Drawing.Point();
				// The "Error" default makes a missing Left or Top entry fail to parse. The point
				// is stored only when both parse, so any failure leaves the position at (0, 0).
				Pos.X = int.Parse(iniPci.GetIniString("Position", "Left", "Error"));
				Pos.Y = int.Parse(iniPci.GetIniString("Position", "Top" , "Error"));
				m_SettingInfo.Position = Pos;
			}
			catch
			{
			}
		}

		/// <summary>
		/// データアップロード情報を利用可能な状態にするメソッド
		/// </summary>
		public void SetUpEZiSInfo()
		{
			CPathManager PathMgr = new CPathManager(BootMode, SerialNo);

			// The decompression runs before the schema check, so it still happens when the method
			// returns early below.
			if (IsDirectColorimetry)
			{
				CEZiSFileIO iofile = new CEZiSFileIO();
				iofile.DecompressDownloadDataFile(m_EZiSInfo.XmlPath);
			}

			//基本XSDが無ければ以降の処理を行わない
			if (!File.Exists(PathMgr.EZiS_BaseSchemaXsdPath))
			{
				// Without the base schema, IsCopiedXsd becomes false, so IsEnabledEZiS holds only
				// in direct colorimetry, and the account and store IDs are not read.
				m_EZiSInfo.IsCopiedXsd = false;
				return;
			}

			//XSD(存在チェック・有効性チェック用)をPCIのフォルダにコピーする
			string dest_xsd_base = PathMgr.EZiS_BaseSchemaXsdPath;
			string dest_xsd_tmp = PathMgr.GetEZiS_SchemaXsdPath(EZiS_UploadFolder) + ".tmp";
			string dest_xsd = PathMgr.GetEZiS_SchemaXsdPath(EZiS_UploadFolder);
			// The old copy is removed first because File.Move throws if its target already exists.
			CFileUtility.DeleteFile(dest_xsd);
			CFileUtility.CopyFile(dest_xsd_base, dest_xsd_tmp, true);		// CopyFile関数はコピー先ファイルに書込み権限？が残らないので一時ファイルをリネームする
			File.Move(dest_xsd_tmp, dest_xsd);
			// The flag records whether the rename actually left a schema file in the upload
			// folder.
			m_EZiSInfo.IsCopiedXsd = File.Exists(dest_xsd);

			//基本設定を読み込む
			CIni ine = new CIni();
			ine.SetIniFilePath(PathMgr.EZiS_ClientSettingInfPath);
			// These IDs come from the client settings file; in direct colorimetry they are
			// overwritten from the XML below.
			m_EZiSInfo.AccountId = ine.GetIniString("SETTING", "AccountNo");	//アカウントID
			m_EZiSInfo.StoreId = ine.GetIniString("SETTING", "StoreID");		//ストアID

			//遠隔ユーティリティと連動するときはXMLからデータを読む
			if (IsDirectColorimetry)
			{
				// The XML is read against the schema copy made above. Its values replace the IDs
				// from the settings file and the chart number from the startup parameters.
				CEZiSRCxml xml = CEZiSRCxml.GetObject(PathMgr.GetEZiS_SchemaXsdPath(EZiS_UploadFolder));
				xml.ReadXml(m_EZiSInfo.XmlPath);
				m_EZiSInfo.AccountId = xml.GetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.AccountId);
				m_EZiSInfo.StoreId = xml.GetValueCommonArea(CEZiSRCxml.RemoteClbInfoID.StoreId);
				m_EZiSInfo.RemoteChartNo = xml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.ChartNo);
				m_EZiSInfo.CalibIndex = xml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.CalibIndex);
				m_EZiSInfo.CalibIndexName = xml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.CalibIndexName);
				m_EZiSInfo.ChartKind = xml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.ChartKind);
				m_EZiSInfo.Colorimeter = xml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.ColorimeterKind);
				// The data file named in the XML and the XML file itself are deleted once their
				// values are taken, so a later call finds neither file.
				CFileUtility.DeleteFile(xml.GetValuePrintInfoIDArea(CEZiSRCxml.PrintInfoID.DataFilePath));
				CFileUtility.DeleteFile(m_EZiSInfo.XmlPath);
			}
		}



		//--------------------------------------------------------------------------------------------------------
		//   Public Property
		//--------------------------------------------------------------------------------------------------------

		/// <summary>キャリブレーションモジュールの起動モードが妥当かどうかを返す</summary>
		public bool IsBootModeNormal
		{
			get 
			{
				// Only mode values defined in CModuleDef.BootMode (0, 1, 2, 10, 100) count as
				// normal; a missing or non-numeric mode does not.
				int mode;
				return int.TryParse(m_PrinterInfo.Mode, out mode) && Enum.IsDefined(typeof(CModuleDef.BootMode), mode);
			}
		}

		/// <summary>キャリブレーションモジュールがスタンドアロンかどうかを返す</summary>
		public bool IsStandAlone
		{
			get
			{
				return m_isStandAlone;
			}
		}

		/// <summary>遠隔ユーティリティによる直接測色モードかどうかを返す</summary>
		public bool IsDirectColorimetry
		{
			get
			{
				// Direct colorimetry needs both boot mode 10 and an XML path from the startup
				// parameters.
				return (BootMode == (int)CModuleDef.BootMode.TALMEVEX_EZiS) && (!String.IsNullOrEmpty(m_EZiSInfo.XmlPath));
			}
		}

		/// <summary>遠隔キャリブレーション機能が利用可能かどうかを返す</summary>
		public bool IsEnabledEZiS
		{
			//「設定を自動アップロードする」で「する」をチェックしていた場合、「キャリブレーションツール」の設定に関わらず以下の機能が有効になる
			//・「Remote Calibration」ラジオボタン
			//・「Verifyを行う」チェックボタン
			get
			{
				// IsCopiedXsd starts true, so before SetUpEZiSInfo runs only the Remote setting
				// decides this. Afterwards a failed schema copy turns the feature off unless
				// direct colorimetry applies.
				return (m_SettingInfo.IsRemoteCalibEnabled && m_EZiSInfo.IsCopiedXsd)
					|| IsDirectColorimetry;
			}
		}

		/// <summary>遠隔キャリブレーション機能(On-Site利用モード)が利用されるかどうかを返す</summary>
		public bool IsEnabledEZiSOnSite
		{
			get
			{
				// On-site use needs the remote feature itself enabled as well as Remote value 2 in
				// the settings file.
				return IsEnabledEZiS && m_SettingInfo.IsRemoteCalibOnSiteEnabled;
			}
		}

		/// <summary>ユーザーアクセスレベルがオペレーターかどうかを返す</summary>
		public bool IsOperaterMode
		{
			get
			{
				// Each level check also accepts the matching translator level, so a translator
				// runs with the rights of the level it pairs with.
				return (this.Level == (int)CModuleDef.PasswordLevel.OPERATER) || (this.Level == (int)CModuleDef.PasswordLevel.TRANSLATER_OPERATER);
			}
		}

		/// <summary>ユーザーアクセスレベルがオーナーかどうかを返す</summary>
		public bool IsOwnerMode
		{
			get
			{
				return (this.Level == (int)CModuleDef.PasswordLevel.OWNER) || (this.Level == (int)CModuleDef.PasswordLevel.TRANSLATER_OWNER);
			}
		}

		/// <summary>ユーザーアクセスレベルがサービスマンかどうかを返す</summary>
		public bool IsServicemanMode
		{
			get
			{
				return (this.Level == (int)CModuleDef.PasswordLevel.SERVICEMAN) || (this.Level == (int)CModuleDef.PasswordLevel.TRANSLATER_SERVICEMAN);
			}
		}

		/// <summary>ユーザーアクセスレベルが工場かどうかを返す</summary>
		public bool IsFactoryMode
		{
			get
			{
				// Developer levels also count as factory mode.
				return (this.Level == (int)CModuleDef.PasswordLevel.FACTORY) || (this.Level == (int)CModuleDef.PasswordLevel.TRANSLATER_FACTORY) || this.IsDeveloperMode;
			}
		}

		/// <summary>ユーザーアクセスレベルが開発者かどうかを返す</summary>
		public bool IsDeveloperMode
		{
			get
			{
				return (this.Level == (int)CModuleDef.PasswordLevel.DEVELOPER) || (this.Level == (int)CModuleDef.PasswordLevel.TRANSLATER_DEVELOPER);
			}
		}

		/// <summary>ユーザーアクセスレベルが翻訳者かどうかを返す</summary>
		public bool IsTranslaterMode
		{
			get
			{
				// Translator levels are the contiguous range 5 to 9 of PasswordLevel. For example,
				// level 7 is both translator mode and serviceman mode.
				return ((int)CModuleDef.PasswordLevel.TRANSLATER_OPERATER <= this.Level
					&& this.Level <= (int)CModuleDef.PasswordLevel.TRANSLATER_DEVELOPER);
			}

		}

		/// <summary>自身のモジュールが配置されているフルパスを返す</summary>
		public string ModuleFullPath
		{
			get
			{
				return m_ModuleFullPath;
			}
		}

		/// <summary>起動モード(int)を返す</summary>
		public int BootMode
		{
			get
			{
				// A missing or non-numeric mode yields 0, which is TALMEVEX.
				int mode = 0;
				int.TryParse(m_PrinterInfo.Mode, out mode);
				return mode;
			}
		}

		/// <summary>パスワード認証レベルを返す</summary>
		public int Level
		{
			get
			{
				int level = 0;
				// A missing or non-numeric level gives 0, which is OPERATER, so operator rights
				// are the fallback.
				int.TryParse(m_PrinterInfo.Level, out level);
				return level;
			}
		}

		/// <summary>プリンター機種名を返す</summary>
		public string PrinterName
		{
			get
			{
				return m_PrinterInfo.PrinterName;
			}
			set
			{
				// Outside stand-alone mode the name from the startup parameters is fixed, and the
				// assignment is ignored without error; SerialNo below follows the same rule.
				if (IsStandAlone)
				{
					m_PrinterInfo.PrinterName = value;
				}
			}
		}

		/// <summary>プリンター短機種名を返す</summary>
		public string PrinterShortName
		{
			get
			{
				return m_PrinterInfo.PrinterShortName;
			}
		}

		/// <summary>プリンターシリアルナンバーを返す</summary>
		public string SerialNo
		{
			get
			{
				return m_PrinterInfo.SerialNo;
			}
			set
			{
				if (IsStandAlone)
				{
					m_PrinterInfo.SerialNo = value;
				}
			}
		}

		/// <summary>キャリブ情報ファイルのパスを返す</summary>
		public string CalibrationInfoPath
		{
			get
			{
				return m_PathInfo.CalibInfo;
			}
		}

		/// <summary>ステータスDATファイルのパスを返す</summary>
		public string CalibStatusDatPath
		{
			get
			{
				return m_PathInfo.StatusDat;
			}
		}

		/// <summary>キャリブデータバックアップファイルのパスを返す</summary>
		public string CalibrationDatPath
		{
			get
			{
				return m_PathInfo.ClbDat;
			}
		}

		/// <summary>キャリブログの日毎のフォルダパスを返す</summary>
		public string LogFolderPath
		{
			get
			{
				return m_PathInfo.LogFolder;
			}
		}

		/// <summary>キャリブログの本日分フォルダパスを返す</summary>
		public string TodaysLogFolderPath
		{
			get
			{
				return m_PathInfo.TodaysLogFolder;
			}
		}

		/// <summary>メッセージ通知ファイル名を返す</summary>
		public string LanguageFile
		{
			get
			{
				return m_PathInfo.LanguageFile;
			}
			set
			{
				// The language file can be replaced only in stand-alone or translator mode; in any
				// other mode the assignment is ignored.
				if (IsStandAlone  || IsTranslaterMode)
				{
					m_PathInfo.LanguageFile = value;
				}
			}
		}

		/// <summary>KON-448 Verifyが実行可能かを返す</summary>
		public bool VerifyEnabled
		{
			get
			{
				return m_SettingInfo.IsVerifyEnabled;
			}
		}

		/// <summary>起動位置を返す</summary>
		public System.Drawing.Point StartPosition
		{
			get
			{
				return m_SettingInfo.Position;
			}
		}

		public string DateFormat
		{
			get
			{
				return m_SettingInfo.DateTimeFormat;
			}
		}





		#region 遠隔キャリブレーション

		/// <summary>遠隔キャリブレーションの情報(読み取り専用)を返す</summary>
		public EZiSInfo EZiS
		{
			get
			{
				// A member-wise copy is returned, so callers who change its fields leave the
				// stored information unchanged.
				return m_EZiSInfo.Clone();
			}
		}
		
		/// <summary>XML・結果の入出力サブフォルダを返す</summary>
		public string EZiS_UploadFolder
		{
			get
			{
				try
				{
					// Gives the folder part of the XML path, for example "up" for "up\\a.xml". An
					// empty path, or one that Path.GetDirectoryName rejects, gives an empty
					// string.
					return String.IsNullOrEmpty(m_EZiSInfo.XmlPath) ? String.Empty : Path.GetDirectoryName(m_EZiSInfo.XmlPath);
				}
				catch
				{
					return String.Empty;
				}
			}
		}

		public class EZiSInfo
		{
			public EZiSInfo Clone()
			{
				return MemberwiseClone() as EZiSInfo;
			}

			/// <summary>
			/// Starts true, so the schema-copy condition is treated as met until SetUpEZiSInfo
			/// finds otherwise.
			/// </summary>
			public bool IsCopiedXsd = true;
			public string RemoteChartNo = String.Empty;
			public string XmlPath = String.Empty;
			public string AccountId = String.Empty;
			public string StoreId = String.Empty;
			public string CalibIndex = String.Empty;
			public string CalibIndexName = String.Empty;
			public string ChartKind = String.Empty;
			public string Colorimeter = String.Empty;
		}
		#endregion

		#region プロパティ

		public string IpcClientName
		{
			get
			{
				// Both IPC names combine the printer name and serial number. For example, name P
				// and serial 123 give P_123_MntUtility here and P_123_PrinterCalibration below.
				return m_PrinterInfo.PrinterName + "_" + m_PrinterInfo.SerialNo + "_MntUtility";
			}
		}

		public string IpcServerName
		{
			get
			{
				return m_PrinterInfo.PrinterName + "_" + m_PrinterInfo.SerialNo + "_PrinterCalibration";
			}
		}
		#endregion

		private class PrinterInfo
		{
			public string Mode = String.Empty;
			public string Level = String.Empty;
			public string PrinterName = String.Empty;
			public string PrinterShortName = String.Empty;
			public string SerialNo = String.Empty;
		}

		private class PathInfo
		{
			public string CalibInfo = String.Empty;
			public string StatusDat = String.Empty;
			public string ClbDat = String.Empty;
			public string LogFolder = String.Empty;
			public string TodaysLogFolder = String.Empty;
			public string LanguageFile = String.Empty;
		}

		private class SettingInfo
		{
			public bool IsVerifyEnabled = false;
			public bool IsRemoteCalibEnabled = false;
			public bool IsRemoteCalibOnSiteEnabled = false;
			public System.Drawing.Point Position = new System.Drawing.Point();
			public string DateTimeFormat = String.Empty;
		}
	}
}
