/*
 * Starts the application. It parses start-up switches, makes the executable's folder the current
 * directory and checks that every installed file exists. It then either runs the EZiS upload mode
 * without running the main form and exits, or takes a named mutex and shows the main MDI form. A
 * failure during start-up ends the process with exit code -2, showing a reinstall dialog unless
 * the program is in upload mode. Error dialogs take their texts from the language message INI,
 * with built-in English fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace PrinterCalibration
{
	internal static class CMain
	{
		/// <summary>
		/// Kept in a static field so the mutex object stays referenced, and held, for the life of
		/// the process.
		/// </summary>
		private static Mutex m_stMutex;

		[STAThread]
		private static void Main()
		{
			CStartUpParameter startParam = new CStartUpParameter();
			// Upload mode is chosen only when the /M text equals the mode's number exactly as
			// ToString writes it.
			bool isNumerical = startParam[CStartUpParameter.SW.MODE] == CModuleDef.MODE_EZiS_UPLOAD.ToString();
			try
			{
				// Current directory setting
				System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]));

				#region Require file exists check
				List<string> fileList = CPathManager.GetInstalledFileList();
				for (int i = 0; i < fileList.Count; i++)
				{
					if (!System.IO.File.Exists(fileList[i]))
					{
						throw (new Exception("Module Not Found -> " + fileList[i]));
					}
				}
				#endregion

				#region 数値化
				// Upload mode returns before the mutex check, so it runs even while an interactive
				// instance is open. Exit code 0 means success and 2 means failure.
				if (isNumerical)
				{
					frmMdiBase processForm = new frmMdiBase(true);
					try
					{
						CEZiSFileIO ezisFileIO = new CEZiSFileIO();
						ezisFileIO.UploadCurrentApplicationInfoXml();
						processForm.ExitProcess(0);
					}
					catch
					{
						processForm.ExitProcess(2);
					}
					return;
				}
				#endregion

				#region 起動チェック
				m_stMutex = new Mutex(false, @"[Inkjet_Printer]_PrinterCalibration.exe");
				// WaitOne(0) does not block. If another process holds the mutex, the call returns
				// false at once and this instance exits with -1.
				if (!m_stMutex.WaitOne(0, false))
				{
					ShowAlreadyRunningDialog();
					Environment.Exit(-1);
				}
				#endregion

				// Under Mono, GDI-compatible text measuring sizes auto-sized labels a few pixels short
				// of the text they draw (the tails of g, p, y are cut), so Mono keeps GDI+ text.
				Application.SetCompatibleTextRenderingDefault(Type.GetType("Mono.Runtime") != null);
				Application.Run(new frmMdiBase());
			}
			catch
			{
				if (!isNumerical)// 数値化でなければダイアログ表示
				{
					ShowReInstallDialog();
				}
				Environment.Exit(-2);
			}
		}
		
		#region For Exception
		private static void ShowAlreadyRunningDialog()
		{
			string msgIniPath = GetMsgIniFilePath();
			string title = GetDialogMsg(25046, "<Error>", msgIniPath);
			string fontName = GetDialogMsg(3000, "Arial", msgIniPath);
			string charset = GetDialogMsg(3018, "1", msgIniPath);
			string msg = GetDialogMsg(3552, "No.", msgIniPath);
			msg += ((int)CMsgIniDef.ErrorID.ERR_7403_ALREADYRUNNING).ToString() + Environment.NewLine;
			msg += GetDialogMsg(55040, "%s is already running.", msgIniPath);
			msg = msg.Replace("%s", GetDialogMsg(40624, "Printer Calibration", msgIniPath));// Printer Calibration
			ShowMsgDialog(title, msg, fontName, charset);
		}

		private static void ShowReInstallDialog()
		{
			string msgIniPath = GetMsgIniFilePath();
			string title = GetDialogMsg(25046, "<Error>", msgIniPath);
			string fontName = GetDialogMsg(3000, "Arial", msgIniPath);
			string charset = GetDialogMsg(3018, "1", msgIniPath);
			string msg = GetDialogMsg(3552, "No.", msgIniPath);
			msg += ((int)CMsgIniDef.ErrorID.ERR_7402_REINSTALL).ToString() + Environment.NewLine;
			msg += GetDialogMsg(55081, "Could not start the application. \r\nReinstall the program. ", msgIniPath);
			ShowMsgDialog(title, msg, fontName, charset);
		}

		/// <summary>
		/// Builds .\MSG\ plus a language file name. The name comes from CInformation, or in
		/// stand-alone mode from the module state named by the /M and /SN switches. Any exception,
		/// such as a non-numeric /M, yields an empty path, so every message falls back to its
		/// default.
		/// </summary>
		private static string GetMsgIniFilePath()
		{
			string retPath = ".\\MSG\\";
			try
			{
				CInformation inf = new CInformation();
				if (!inf.IsStandAlone)
				{
					retPath += inf.LanguageFile;
				}
				else
				{
					CStartUpParameter startParam = new CStartUpParameter();
					CModuleStateInfo moduleInf = new CModuleStateInfo(int.Parse(startParam[CStartUpParameter.SW.MODE]), startParam[CStartUpParameter.SW.SERIALNO]);
					moduleInf.ReadStateInfo();
					retPath += moduleInf.LanguageFile;
				}
			}
			catch
			{
				retPath = string.Empty;
			}
			return retPath;
		}

		/// <summary>
		/// Falls back to defaultMsg when the file does not exist, when the ID has no text, or when
		/// reading throws.
		/// </summary>
		private static string GetDialogMsg(int msgId, string defaultMsg, string msgIniPath)
		{
			string msg = string.Empty;
			try
			{
				if (System.IO.File.Exists(msgIniPath))
				{
					CMsgIniFile msgInf = new CMsgIniFile();
					msgInf.SetMsgIniFilePath(msgIniPath);
					msg = msgInf.GetMessage(msgId);
					if (string.IsNullOrEmpty(msg))
					{
						throw (new Exception("Msg Is Null or Empty"));
					}
				}
				else
				{
					msg = defaultMsg;
				}
			}
			catch
			{
				msg = defaultMsg;
			}
			return msg;
		}

		private static void ShowMsgDialog(string title, string msg, string fontName, string charset)
		{
			// An empty charset falls back to "1", the same default that callers pass when the INI
			// has no value.
			if (string.IsNullOrEmpty(charset))
			{
				charset = "1";
			}
			using (frmMessageBox msgBox = new frmMessageBox(msg, title, frmMessageBox.ButtonType.OK, frmMessageBox.IconType.Error, fontName, charset))
			{
				try
				{
					msgBox.TopMost = true;
					msgBox.ShowDialog();
				}
				finally
				{
					msgBox.Close();
				}
			}
		}
		#endregion
	}
}
