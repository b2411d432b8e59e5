/*
 * Shows, for the calibration index chosen in the combo box, a history list and a four-row
 * cartridge table read from the newest history XML and data-info XML in the download folder, and
 * runs Revert and Read through CSingleton.Com. On Shown, and on each Created, Changed or Renamed
 * event for an .xml file in that folder, UpdateForm sorts the given paths by file-name pattern,
 * reloads the two shared CEZiSRCxml objects, rebuilds m_ClbIndexInfoList and the combo, and may
 * set the Read button. Selecting a combo entry rebuilds the history list on a worker thread that
 * runs its work on the UI thread through Invoke. m_LockObject makes those rebuilds and the two
 * button handlers take turns, and ChangeEnabled turns the controls off during each one and back on
 * afterwards, subject to the revert and read checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using System.Threading;

namespace PrinterCalibration
{
	/// <summary>
	/// History画面(Service Drive専用)
	/// </summary>
	public class frmM5586_History : frmChild
	{
		#region ■定数,列挙型,構造体
		/// <summary>
		/// XML ID
		/// </summary>
		public enum XmlID
		{
			/// <summary>校正データ履歴フォーマットファイル</summary>
			History =0,
			/// <summary>校正データ配信フォーマットファイル</summary>
			DataInfo =1,
		}
		/// <summary>
		/// History画面詳細リスト カラム
		/// </summary>
		private enum Column
		{
			/// <summary>
			/// Positions of the seven history list columns. The same values index the Items array
			/// in UpdateHistoryList and the column inserts in InitializeControl, so their order
			/// must match in both places.
			/// </summary>
			ChartNo		=0,
			DateTime	=1,
			ChartKind	=2,
			Result		=3,
			CorrectData	=4,
			Reflected	=5,
			Location	=6,
		}
		/// <summary>
		/// History画面カートリッジ情報リスト カラム
		/// </summary>
		private enum Cartridge
		{
			/// <summary>
			/// Row order of the cartridge table. UpdateCartridgeList walks the values 0 to 3 and
			/// maps each one to a CEZiSRCxml.CartridgeInfoID through ConvertToInfoID.
			/// </summary>
			Yellow		=0,
			Magenta		=1,
			Cyan		=2,
			Black		=3,
		}
		/// <summary>
		/// 処理ステータス
		/// </summary>
		private enum State
		{
			/// <summary>
			/// Three-way value shown in list cells. GetText(State) turns it into message text, and
			/// None is the text used for a missing value.
			/// </summary>
			None	=0,
			True	=1,
			False	=2,
		}
		/// <summary>
		/// 処理ステータス
		/// </summary>
		private enum Error
		{
			/// <summary>
			/// Records which step of Read or Revert failed. The handlers set it just before they
			/// throw, and GetReadErrorSubNumber or GetRevertErrorSubNumber turn it into the sub
			/// number of the failure dialog. It stays UnknownError when the exception comes from
			/// any other line.
			/// </summary>
			OK				=0,
			RevertFailure	=1,
			SendFailure		=2,
			CreateFailure	=3,
			ReflectFailure	=4,
			UnknownError	=5,
		}
		#endregion

		#region ■プロトタイプ宣言
		/// <summary>
		/// Windows shell wildcard match of a file name against a pattern. UpdateForm uses it to
		/// tell which of the two XML kinds a path belongs to.
		/// </summary>
		[DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
		private static extern bool PathMatchSpec([In] string pszFileParam, [In] string pszSpec);
		#endregion

		#region ■フィールド
		/// <summary>
		/// Taken by the two list-rebuilding worker threads and by the Read and Revert handlers, so
		/// only one of them works on the shared XML objects and controls at a time.
		/// </summary>
		private readonly object m_LockObject = new object();

		// Calibrationファイル
		private CPathManager m_CPathMgr;
		/// <summary>
		/// Parsed history XML. UpdateForm reloads it in place, and the combo, both lists and both
		/// enable checks read from it.
		/// </summary>
		private CEZiSRCxml m_HistoryXml;
		/// <summary>
		/// Parsed data-info XML that Read copies and applies. After a successful Read its file is
		/// deleted and the object is cleared.
		/// </summary>
		private CEZiSRCxml m_DataInfoXml;
		/// <summary>
		/// One entry per distinct integer calibration index in the history XML, in the order first
		/// seen. Its positions match the combo items, so cmbClbIndex.SelectedIndex indexes it
		/// directly.
		/// </summary>
		private List<CalibIndexInfo> m_ClbIndexInfoList;
		/// <summary>
		/// Cached revert state for one index. GetRevertEnableInfo fills it when the list is built,
		/// and UpdateRevertEnabled refreshes the selected entry after a Read or Revert.
		/// </summary>
		public class CalibIndexInfo
		{
			public int		CalibIndex			=0;
			public string	CalibIndexName		=string.Empty;
			public bool		RevertEnabled		=false;
			public string	RevertChartNo		=string.Empty;
		}
		/// <summary>
		/// Last combo index that started a list rebuild. UpdateCalibIndexList resets it to -1 when
		/// the combo is refilled, so the selection that follows the refill always starts a rebuild.
		/// </summary>
		private int m_PrevSelectedIndex = -1;

		/// <summary>UpdateDelegateメソッドを実装する変数を文字列配列にしたDelegate</summary>
		/// <param name="xmlPath">履歴XML, 配信XML のファイルパス</param>
		private delegate void UpdateDelegate(string[] xmlPath);

		// コントロール
		private IContainer components;
		protected TableLayoutPanel tableLayoutPanel;
		private Button btnReturn;
		private Button btnRead;
		private Button btnRevert;
		private Label lblSummary;
		private CBMDataGridView dgvCartridge;
		private ComboBox cmbClbIndex;
		private Button btnChangeEnabled;
		private FileSystemWatcher fswEZiSxml;
		private Label lblLastUpdate;
		private Label lblState;
		private CBMListView lstvHistory;
		#endregion

		#region ■プロパティ
		/// <summary>選択中のコンボボックスのインデックス(int)</summary>
		private int SelectedCalibIndexInt
		{
			// Looks up the list entry at the combo's index. An index outside the list, such as -1
			// when nothing is selected, throws, and the catch turns that into -1.
			get
			{
				try
				{
					// コンボボックスのインデックスから対応する校正インデックスを返す
					return m_ClbIndexInfoList[cmbClbIndex.SelectedIndex].CalibIndex;
				}
				catch{ return -1; }
			}
		}
		/// <summary>校正インデックスのストリング(6桁) </summary>
		private string SelectedCalibIndexString
		{
			// Zero-padded to six digits so it can be compared with index text read from the XMLs.
			// For example, 12 gives "000012" and -1 gives "-000001".
			get { return SelectedCalibIndexInt.ToString("000000"); }
		}
		#endregion

		#region ■コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public frmM5586_History()
		{
			// Runs first because InitializeControl below sets up the controls it creates.
			InitializeComponent();

			m_strWindowName = CSingleton.Msg.GetMessage(42823);
			m_strWindowNo = "M5586";

			// Built from the boot mode and the serial number. It supplies the download folder, the
			// file patterns and the lab-list paths used throughout the form.
			m_CPathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);
			// Both objects are created from the same schema path. They differ only in which file
			// UpdateForm later reads into each of them.
			m_HistoryXml = CEZiSRCxml.GetObject(m_CPathMgr.GetEZiS_SchemaXsdPath(CSingleton.Inf.EZiS_UploadFolder));
			m_DataInfoXml = CEZiSRCxml.GetObject(m_CPathMgr.GetEZiS_SchemaXsdPath(CSingleton.Inf.EZiS_UploadFolder));
			m_ClbIndexInfoList = new List<CalibIndexInfo>();

			// Runs last because it needs m_CPathMgr to create the download folder and point the
			// watcher at it.
			InitializeControl();
		}
		#endregion

		#region ■メソッド
		#region 〇イベントハンドラ
		/// <summary>
		/// 本画面のイベントハンドラメソッド(Shown)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void frmM5586_History_Shown(object sender, EventArgs e)
		{
			try
			{
				// Turns watching back on; btnReturn_Click turns it off. From here on, each file
				// event goes through fswEventHandler on its own thread.
				fswEZiSxml.EnableRaisingEvents = true;

				// 最新の「校正データ履歴フォーマットファイル」XML と「校正データ配信フォーマットファイル」XML を取得する
				string historyXml = GetLatestDataXmlPath(XmlID.History);
				string dataInfoXml= GetLatestDataXmlPath(XmlID.DataInfo);

				// Nothing is loaded when there is no history XML, even if a data-info XML exists.
				// The form then keeps its disabled buttons and empty lists. Here UpdateForm runs
				// directly on the UI thread, without the lock.
				if (!string.IsNullOrEmpty(historyXml))
				{
					UpdateForm(new string[]{ historyXml, dataInfoXml });
				}
			   
			}
			catch (Exception exception)
			{
				// Exceptions are only logged and flushed to the log file; no dialog is shown.
				string MSG = "*** !!! Shown Exception !!! ***, Msg=\"" + exception.Message + "\"";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, MSG);
				CSingleton.Log.FileOut();
			}
		}

		/// <summary>
		/// 本画面のイベントハンドラメソッド(SelectedIndexChanged)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void cmbClbIndex_SelectedIndexChanged(object sender, EventArgs e)
		{
			// イベントの多重実行を抑止する
			if (m_PrevSelectedIndex != cmbClbIndex.SelectedIndex)
			{
				string MSG = "ClbIndex ComboBox SelectedIndexChanged " +
							"[" + m_PrevSelectedIndex.ToString() + "->" +
							cmbClbIndex.SelectedIndex.ToString() + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);
				// The handler compares against the last index it handled, not the last value set.
				// Because a refill resets m_PrevSelectedIndex to -1, selecting index 0 after a
				// refill still counts as a change.
				m_PrevSelectedIndex = cmbClbIndex.SelectedIndex;
				cmbSelectedIndexChanged();
			}
		}

		/// <summary>
		/// 本画面のイベントハンドラメソッド(Changed)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void fswEZiSxml_Changed(object sender, System.IO.FileSystemEventArgs e)
		{
			// SynchronizingObject is this form, so the event arrives on the UI thread.
			// fswEventHandler still hands the work to a new thread, which waits for the lock
			// there.
			fswEventHandler(e);
		}

		/// <summary>
		/// 本画面のイベントハンドラメソッド(Created)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void fswEZiSxml_Created(object sender, System.IO.FileSystemEventArgs e)
		{
			fswEventHandler(e);
		}

		/// <summary>
		/// 本画面のイベントハンドラメソッド(Renamed)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void fswEZiSxml_Renamed(object sender, System.IO.RenamedEventArgs e)
		{
			// For a rename, FullPath is the new name, so a file renamed so that it matches one of
			// the patterns is picked up.
			fswEventHandler(e);
		}

		/// <summary>
		/// 本画面のイベントハンドラメソッド(Return)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void btnReturn_Click(object sender, EventArgs e)
		{
			// FileSystemWatcher 停止
			fswEZiSxml.EnableRaisingEvents = false;

			ScreenTransition(frmBase.ButtonKey.Return);
		}

		/// <summary>
		/// 本画面のイベントハンドラメソッド(Revert)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void btnRevert_Click(object sender, EventArgs e)
		{
			// The lock orders this click against the worker threads that rebuild the lists in
			// UpdateFormThread and cmbSelectedIndexChangedThread. Those hold it while they Invoke
			// onto this thread, so it is waited for with the messages still handled.
			object obj = m_LockObject;
			while (!Monitor.TryEnter(obj, 10))
			{
				// Each failed 10 ms attempt pumps the message queue. This lets a worker's pending
				// Invoke run on this thread, finish, and release the lock.
				Application.DoEvents();
			}
			{
				// Stays UnknownError unless a step below records its failure, which gives sub
				// number 0 in the failure dialog.
				Error Err = Error.UnknownError;

				try
				{
					// Buttonを押下不可に変更
					ChangeEnabled(false);

					// Revert対象ChartNoをm_ClbIndexInfoListから取得
					int Index = SelectedCalibIndexInt;
					// Chart number cached by GetRevertEnableInfo. When revert was judged not
					// allowed, it holds twelve zeros.
					string Rev= m_ClbIndexInfoList[cmbClbIndex.SelectedIndex].RevertChartNo;

					// 日時取得
					int[] Posits = m_HistoryXml.GetIndexHistoryInfoArea(CEZiSRCxml.HistoryInfoID.ChartNo, Rev);
					// Uses the first history entry with that chart number, whose check date the
					// confirmation dialog shows. If there is no such entry, Posits[0] throws and
					// the failure dialog shows sub number 0.
					DateTime Time = m_HistoryXml.GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID.CheckDate,Posits[0]);
					string	DateStr = Time.ToString(CSingleton.Inf.DateFormat);

					// ログ出力
					string MSG = new StringBuilder()
					.Append("Revert Button Click")
					.Append(", CalibIndex = " +SelectedCalibIndexString)
					.Append(", ChartNo = "    +Rev)
					.Append(", DateTime = "   +DateStr)
					.ToString();
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);

					// 確認メッセージ
					if (CMsgDialog.ShowErrDialog(this,
												CMsgIniDef.ErrorID.ERR_2517_CONFIRM_REVERT, 
												CMsgDialog.Level.Attention,
												CMsgDialog.DispBtn.YesNo,
												new string[]{DateStr})
												== DialogResult.No)
					{
						// ログ出力(ユーザキャンセル)
						MSG = "User Cancel";
						CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);
						// A return inside try still runs finally, which closes dialogs, re-enables
						// controls and releases the lock.
						return;
					}

					// 初期化
					CCommunication.Error retVal = CCommunication.Error.RevertFailure;
					string ChartNo = string.Empty;

					// 処理中メッセージ表示
					CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41616_PROCESSING);

					// Revert実施
					retVal = CSingleton.Com.RevertCorrectValue(SelectedCalibIndexInt, out ChartNo);

					// 正常終了
					if (retVal == CCommunication.Error.RevertSuccess)
					{
						// ログ出力
						MSG = "Revert Succeeded, ChartNo = " + ChartNo;
						CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);

						// EZiS連携設定が有効の場合
						if (CSingleton.Inf.IsEnabledEZiS)
						{
							// 引数を取得
							int sPos = m_HistoryXml.GetIndexHistoryInfoArea(CEZiSRCxml.HistoryInfoID.ChartNo,ChartNo)[0];
							int clbIndex = Index;
							string name	 = m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.CalibIndexName, sPos);
							// If the kind text is not numeric, int.Parse throws, and the catch
							// runs with Err still UnknownError.
							int type	 = int.Parse(m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.ChartKind,      sPos));
							int colorim	 = int.Parse(m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.ColorimeterKind, sPos));

							// Applicationアップロード
							CEZiSFileIO eziSfileIO = new CEZiSFileIO();
							CEZiSFileIO.Error err = eziSfileIO.UploadApplicationInfoXml(clbIndex, name, ChartNo, type, colorim);
							if (err != CEZiSFileIO.Error.OK)
							{
								// ログ出力
								MSG = "Upload ApplicationInfo Failure, ErrorCode = " + err.ToString() +
														", CalibIndex = " + clbIndex.ToString() +
														", Name = " + name +
														", ChartNo = " + ChartNo +
														", Type = " + type +
														", Colorimeter = " + colorim;
								CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, MSG);
								CSingleton.Log.FileOut();
							}
						}

						// 正常終了メッセージ
						CMsgDialog.CloseDialog();
						CMsgDialog.ShowDialog(this, 
							CMsgIniDef.MsgID.ID_42822_REVERT_COMPLETED,
							3000);
					}
					// 異常終了
					else
					{
						// Gives sub number 1 through GetRevertErrorSubNumber.
						Err = Error.RevertFailure;
						throw new Exception("Calibration Data Revert Failure, ErrorCode = " + retVal.ToString());
					}

					// 最後に実施して、次の操作を受付可能にする
					UpdateRevertEnabled();

					// 最終更新日の更新
					ChangeLastUpdate(m_HistoryXml.XmlPath);

					Err = Error.OK;
				}

				catch (Exception ex)
				{
					string MSG = "*** !!! Revert Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, MSG);
					CSingleton.Log.FileOut();

					CMsgDialog.CloseDialog();
					// RevertFailure gives 1; every other value, including UnknownError, gives 0.
					int SubNo = GetRevertErrorSubNumber(Err);
					CMsgDialog.ShowErrDialog(this,
											CMsgIniDef.ErrorID.ERR_2518_REVERT_FAILURE,
											SubNo,
											CMsgDialog.Level.Attention,
											CMsgDialog.DispBtn.OK);
				}
				finally
				{
					CMsgDialog.CloseDialog();
					// ChangeEnabled(true) re-applies the revert and read checks, so an action
					// button comes back only if its check passes. Releasing the lock is the last
					// step, after the controls are restored.
					ChangeEnabled(true);
					Monitor.Exit(obj);
				}
			}
		}

		/// <summary>
		/// 本画面のイベントハンドラメソッド(Read)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void btnRead_Click(object sender, EventArgs e)
		{
			// As in btnRevert_Click, the lock is waited for with the messages still handled.
			object obj = m_LockObject;
			while (!Monitor.TryEnter(obj, 10))
			{
				Application.DoEvents();
			}
			{
				// Set just before each failing step throws, so the sub number names the first step
				// that failed.
				Error Err = Error.UnknownError;

				try
				{
					// Buttonを押下不可に変更
					ChangeEnabled(false);

					// 初期化
					int			Index	=0;
					int			Colorim	=0;
					string		ChartNo	=string.Empty;
					string		Src		=string.Empty;
					string		Dst		=string.Empty;

					// 校正データファイルの取得元(src)と退避先(dst)のパスを取得する
					Index	= SelectedCalibIndexInt;
					// The colorimeter kind picks the destination through
					// GetMeasurementLabList(Index)[1][Colorim]. A non-numeric kind, or an index
					// outside that inner list, throws before the confirmation dialog appears.
					Colorim	= int.Parse(m_DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.ColorimeterKind));
					ChartNo	= m_DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.ChartNo);
					Src		= m_DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.DataFilePath);
					Dst		= m_CPathMgr.GetMeasurementLabList(Index)[1][Colorim];

					// ログ出力
					string MSG = new StringBuilder()
					.Append("Read Button Click")
					.Append(", CalibIndex = " +SelectedCalibIndexString)
					.Append(", Colorimeter = "+Colorim.ToString())
					.Append(", ChartNo = "    +ChartNo)
					.Append(", Path:["+Src+"]")
					.ToString();
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);
					
					// 確認メッセージ
					if (CMsgDialog.ShowErrDialog(this,
												CMsgIniDef.ErrorID.ERR_2501_READ_CONFIRMATION, 
												CMsgDialog.Level.Attention,
												CMsgDialog.DispBtn.YesNo)
												== DialogResult.No)
					{
						// ログ出力(ユーザキャンセル)
						MSG = "User Cancel";
						CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);
						return;
					}

					// 処理中メッセージ表示
					CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41616_PROCESSING);

					// COPY
					if (File.Exists(Src))
					{
						// Any old destination file is deleted first, then the source is copied
						// over it with overwrite set.
						CFileUtility.DeleteFile(Dst);
						CFileUtility.CopyFile(Src, Dst, true);
					}
					else
					{
						Err = Error.SendFailure;
						throw new Exception("File Not Found -> src:[" + Src + "]");
					}

					// SendFile
					CCommunication.Error retVal = CCommunication.Error.OK;
					retVal = CSingleton.Com.SendFile(Dst);

					if (retVal != CCommunication.Error.OK)
					{
						Err = Error.SendFailure;
						throw new Exception("SendFile Failure, ErrorCode = " + retVal.ToString() + ", Path:[" + Dst + "]");
					}

					// Create
					retVal = CSingleton.Com.CreateCorrectValue(Index, Colorim, ChartNo);
					if (retVal != CCommunication.Error.CreateSuccess)
					{
						Err = Error.CreateFailure;
						throw new Exception("CreateCorrectValue Failure, Index = " + SelectedCalibIndexString +
																", Colorimeter = " + Colorim.ToString() +
																", Colorimeter = " + ChartNo.ToString());
					}

					// Reflect
					retVal = CSingleton.Com.ReflectCorrectValue(Index, Colorim, (int)CCorrectValueCreation.ReflectType.OfflineReflect);
					if(retVal != CCommunication.Error.ReflectSuccess)
					{
						Err = Error.ReflectFailure;
						throw new Exception("ReflectCorrectValue Failure, Index = " + SelectedCalibIndexString +
																", Colorimeter = " + Colorim.ToString());
					}

					// EZiS連携設定が有効の場合
					if (CSingleton.Inf.IsEnabledEZiS)
					{
						// 引数を取得
						string name = m_DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.CalibIndexName);
						// Here the chart kind is fixed to CModuleDef.Chart.Correct, whereas Revert
						// takes it from the history entry.
						int type = (int)CModuleDef.Chart.Correct;

						// Applicationアップロード
						CEZiSFileIO eziSfileIO = new CEZiSFileIO();
						CEZiSFileIO.Error err = eziSfileIO.UploadApplicationInfoXml(Index, name, ChartNo, type, Colorim);
						if (err != CEZiSFileIO.Error.OK)
						{
							// ログ出力
							MSG = "Upload ApplicationInfo Failure, ErrorCode = " + err.ToString() +
													", CalibIndex = " + Index.ToString() +
													", Name = " + name +
													", ChartNo = " + ChartNo +
													", Type = " + type +
													", Colorimeter = " + Colorim;
							CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, MSG);
							CSingleton.Log.FileOut();
						}
					}

					// 正常終了メッセージ
					CMsgDialog.CloseDialog();
					CMsgDialog.ShowDialog(this, 
						CMsgIniDef.MsgID.ID_41634_READING_COMPLETE,
						3000);

					// 有効期限が有効な校正データ配信フォーマットファイルを削除する
					DeleteDataInfoFile(m_DataInfoXml.XmlPath);
					m_DataInfoXml.Clear();

					// リストの読み込み可否を変更する
					UpdateRevertEnabled();

					// 最終更新日の更新
					ChangeLastUpdate(m_HistoryXml.XmlPath);

					Err = Error.OK;
				}

				catch (Exception ex)
				{
					string MSG = "*** !!! Read Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, MSG);
					CSingleton.Log.FileOut();

					CMsgDialog.CloseDialog();
					// SendFailure gives 1, CreateFailure 2 and ReflectFailure 3; anything else
					// gives 0.
					int SubNo = GetReadErrorSubNumber(Err);
					CMsgDialog.ShowErrDialog(this,
											CMsgIniDef.ErrorID.ERR_2519_READ_FAILURE,
											SubNo,
											CMsgDialog.Level.Attention,
											CMsgDialog.DispBtn.OK);
				}
				finally
				{
					CMsgDialog.CloseDialog();
					ChangeEnabled(true);
					Monitor.Exit(obj);
				}
			}
		}

		/// <summary>
		/// 本画面の隠しボタン(連係テスト用)
		/// </summary>
		/// <param name="sender">イベントのソース</param>
		/// <param name="e">イベント引数</param>
		private void btnChangeEnabled_Click(object sender, EventArgs e)
		{
			// Flips Revert, then XORs Read with Revert's new state. From both off, both turn on.
			// From both on, Revert turns off and Read stays on. From Revert on and Read off, both
			// end up off.
			btnRevert.Enabled = !btnRevert.Enabled;
			btnRead.Enabled ^= btnRevert.Enabled;
		}
		#endregion

		#region 〇メソッド
		#region ・起動時
		/// <summary>
		/// 最新のXMLファイルのフルパスを取得する
		/// </summary>
		/// <param name="xmlID">フルパスを取得するXml</param>
		/// <returns>フルパス</returns>
		private string GetLatestDataXmlPath(XmlID xmlID)
		{
			string[] Paths = null;

			switch(xmlID)
			{
				case XmlID.History:	  Paths = CFileUtility.GetFiles(m_CPathMgr.Folder.EZiS_Download, m_CPathMgr.Pattern.CalibrationHistory);	 break;
				case XmlID.DataInfo:  Paths = CFileUtility.GetFiles(m_CPathMgr.Folder.EZiS_Download, m_CPathMgr.Pattern.DownloadCorrectionData); break;
			}

			// Returns an empty string when no file matches; callers test the result with
			// IsNullOrEmpty.
			if(Paths.Length == 0)
			{
				return string.Empty;
			}

			// Keeps the newest file by UTC last-write time. Because the test is <=, a tie goes to
			// the later array entry. For example, times 10:00, 11:00, 11:00 leave Max at 2.
			int Max = 0;
			for (int Count = 0; Count < Paths.Length; ++Count)
			{
				if (File.GetLastWriteTimeUtc(Paths[Max]) <= File.GetLastWriteTimeUtc(Paths[Count]))
				{
					Max = Count;
				}
			}

			return Paths[Max];
		}
		#endregion

		#region ・ファイル変更時
		/// <summary>
		/// 選択中の校正インデックスで詳細リストを更新する
		/// </summary>
		private void cmbSelectedIndexChanged()
		{
			// Starts a new thread for each selection. Each one waits on m_LockObject, so rapid
			// selections rebuild one at a time.
			Thread T = new Thread(new ThreadStart(cmbSelectedIndexChangedThread));
			T.Start();
		}

		/// <summary>
		/// 選択中の校正インデックスで詳細リストを更新する(別スレッド)
		/// </summary>
		private void cmbSelectedIndexChangedThread()
		{
			// The lock is held across both Invoke calls. Read and Revert, which wait for it while
			// pumping messages, therefore cannot start between the wait dialog opening and
			// closing.
			lock(m_LockObject)
			{
				try
				{
					// Invoke runs the body on the UI thread and blocks this worker until it
					// finishes. An exception thrown inside comes back here and is logged.
					Invoke(new MethodInvoker(delegate ()
					{
						ChangeEnabled(false);
						CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_40605_ONE_MOMENT_PLEASE);

						// 画面”詳細”更新
						UpdateHistoryList();

						return;
					}));
				}
				catch (Exception exception)
				{
					string MSG = "*** !!! cmbSelectedIndexChangedThread Exception !!! ***, Msg=\"" + exception.Message + "\"";
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, MSG);
					CSingleton.Log.FileOut();
				}
				finally
				{
					Sleep(300);
					// Runs even when the rebuild threw, so the wait dialog always closes and the
					// controls come back.
					Invoke(new MethodInvoker(delegate ()
					{
						CMsgDialog.CloseDialog();
						ChangeEnabled(true);
						return;
					}));
				}
			}
		}

		/// <summary>
		/// ファイル更新イベント用のハンドラメソッド
		/// </summary>
		/// <param name="e">ファイル情報</param>
		private void fswEventHandler(System.IO.FileSystemEventArgs e)
		{
			// Passes only the one path from the event. UpdateForm then reloads just the XML kind
			// that path matches and leaves the other object as it is.
			Thread T = new Thread(new ParameterizedThreadStart(UpdateFormThread));
			T.Start(new string[] { e.FullPath });
		}

		/// <summary>
		/// 画面表示の更新(別スレッド)
		/// </summary>
		/// <param name="obj">フルパス</param>
		private void UpdateFormThread(object obj)
		{
			lock (m_LockObject)
			{
				try
				{
					// UpdateForm runs on the UI thread while this worker holds the lock. The combo
					// refill inside it starts a rebuild thread, which waits here until UpdateForm
					// returns, so the rebuild sees both reloaded XMLs.
					Invoke(new UpdateDelegate(UpdateForm), new object[] { (string[])obj });
				}
				catch (Exception exception)
				{
					string MSG = "*** !!! UpdateFormThread Exception !!! ***, Msg=\"" + exception.Message + "\"";
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, MSG);
					CSingleton.Log.FileOut();
				}
			}
		}

		/// <summary>
		/// 画面表示の更新
		/// </summary>
		/// <param name="xmlPath">履歴XML, 配信XML のファイルパス</param>
		private void UpdateForm(string[] xmlPath)
		{
			// One slot per XmlID. Each slot ends up holding the last given path whose file name
			// matches that kind's pattern, or null if none does.
			string[] FullPath = new string[Enum.GetNames(typeof(XmlID)).Length];
			string[] PathPtn  = new string[Enum.GetNames(typeof(XmlID)).Length];

			// ファイル名パターンの設定
			PathPtn[(int)XmlID.History]
				= m_CPathMgr.Pattern.CalibrationHistory;
			PathPtn[(int)XmlID.DataInfo]
				= m_CPathMgr.Pattern.DownloadCorrectionData;

			// ファイルの格納
			for (int I = 0; I < xmlPath.Length; I++)
			{
				string FilePath = xmlPath[I];
				string FileName = Path.GetFileName(FilePath);

				for (int J = 0; J < PathPtn.Length; J++)
				{
					// A path matching neither pattern fills no slot, so an unrelated .xml file in
					// the folder causes no reload.
					if (PathMatchSpec(FileName, PathPtn[J]))
					{
						FullPath[J] = FilePath;
					}
				}
			}

			// XMLの更新チェック
			bool XmlRead = false;

			// 校正データ履歴フォーマットファイル
			if (!string.IsNullOrEmpty(FullPath[(int)XmlID.History]))
			{
				// ログ出力
				string MSG = "Read XML:[" + FullPath[(int)XmlID.History] + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);

				// 読み込み
				m_HistoryXml.Clear();
				m_HistoryXml.ReadXml(FullPath[(int)XmlID.History]);

				// 画面更新
				UpdateCalibIndexList();		// Historyは「校正インデックス」ごとに管理されているため、GUIに反映前に先にこちらと同期を取る
				XmlRead = true;

				// The cartridge table and the last-update label are rebuilt only when the history
				// XML was reloaded.
				UpdateCartridgeList();
				ChangeLastUpdate(FullPath[(int)XmlID.History]);
			}

			// 校正データ配信フォーマットファイル
			if (!string.IsNullOrEmpty(FullPath[(int)XmlID.DataInfo]))
			{
				// ログ出力
				string MSG = "Read XML:[" + FullPath[(int)XmlID.DataInfo] + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, MSG);

				// 読み込み
				// m_DataInfoXmlの計測箇所情報は、工程ログにて使用しているので、上書き処理してはならない
				m_DataInfoXml.Clear();
				m_DataInfoXml.ReadXml(FullPath[(int)XmlID.DataInfo]);

				// 上記がfalseの場合、Read可否を取得するため、
				// 次の処理が実行される前に、m_HistoryXmlの読み込む必要がある(次の処理では、m_HistoryXmlを参照しているため)
				if (!XmlRead)
				{
					// When the history was reloaded as well, Read's state is set instead by
					// ChangeEnabled(true) at the end of the rebuild that the combo refill starts.
					// This line covers only a data-info reload on its own.
					btnRead.Enabled = IsReadEnabled();
				}
			}
		}
		#endregion

		#region ・共通
		/// <summary>
		/// コンボボックス(calibIndexとcalibIndexNameのペア)を更新するメソッド
		/// </summary>
		private void UpdateCalibIndexList()
		{
			GetCalibIndexInfo();

			// コンボクリア
			cmbClbIndex.Items.Clear();
			// Reset before the items are added, so that the SelectedIndex = 0 below differs from
			// it and the change handler starts a rebuild.
			m_PrevSelectedIndex = -1;

			// コンボに追加
			for (int I = 0; I < m_ClbIndexInfoList.Count; I++)
			{
				cmbClbIndex.Items.Add(m_ClbIndexInfoList[I].CalibIndexName);
			}

			// コンボの表示
			cmbClbIndex.Visible = (1 < cmbClbIndex.Items.Count);

			// コンボボックスの初期値設定
			if (1 <= cmbClbIndex.Items.Count)
			{
				// With an empty history nothing is selected here, so no rebuild is started.
				cmbClbIndex.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// 画面”詳細”更新
		/// </summary>
		private void UpdateHistoryList()
		{
			// 選択された「校正インデックス」を取得する
			int[] Postis = m_HistoryXml.GetIndexHistoryInfoArea(CEZiSRCxml.HistoryInfoID.CalibIndex, SelectedCalibIndexString);

			// 初期化
			lstvHistory.BeginUpdate();
			lstvHistory.Items.Clear();
			// The sorter is removed while rows are added. The list's own Sort at the end orders
			// them by the date column, newest first.
			lstvHistory.ListViewItemSorter = null;
			List<ListViewItem> ViewList = new List<ListViewItem>();

			// 最新の校正データを表すインデックスを格納する
			int MaxIndex = -1;

			// 校正値一覧を作成する
			string[] Items = new string[Enum.GetNames(typeof(Column)).Length];
			// Count is both the position in Postis and the row's position in ViewList. MaxIndex
			// can therefore index the items right after AddRange, before Sort reorders them.
			for (int Count = 0; Count < Postis.Length; Count++)
			{
				// 要素取得
				int Pos = Postis[Count];

				string Status  = m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.CheckStatus, Pos);
				string Location= m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.ColorimetryLocation, Pos);

				// Items is reused for every row. The ListViewItem made from it at the end of the
				// loop takes the current strings, so the next row starts from a cleared array.
				Array.Clear(Items, 0, Items.Length);
				Items[(int)Column.ChartNo	] = m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.ChartNo, Pos);
				Items[(int)Column.DateTime	] = m_HistoryXml.GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID.PrintDate, Pos).ToString(CSingleton.Inf.DateFormat);
				Items[(int)Column.ChartKind	] = GetTextChart (m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.ChartKind, Pos));
				Items[(int)Column.Result	] = GetTextResult(Status);
				Items[(int)Column.Location	] = GetTextLocation(Location);

				DateTime CheckDate = m_HistoryXml.GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID.CheckDate, Pos);
				DateTime DwonDate  = m_HistoryXml.GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID.DownloadDate, Pos);
				DateTime ReflDate  = DateTime.MinValue;

				// ColorCalibrationjの校正の場合、分析日が存在しない
				if (CheckDate == DateTime.MinValue)
				{
					// An entry with no check date shows the None text as its location, replacing
					// the value set above.
					Items[(int)Column.Location	] = GetText(State.None);
				}

				// プリンタキャリブレーション校正の場合、位置情報が"プリンタ本体"且つ「校正結果」が"未確認以外"の場合
				// もしくはDLＸＭＬに存在しないなければ校正データは未取得
				// 何らかの理由で配信フォーマットを外部から削除された場合に、Valueに'-'を表示させるため
				if ((Location != "1" && DwonDate == DateTime.MinValue) ||
					(Location == "1" && Status   != "255"))
				{
					Items[(int)Column.CorrectData] = GetText(State.None);
				}
				else
				{
					Items[(int)Column.CorrectData] = GetText(State.True);

					// 適用日を表示させる
					ReflDate = m_HistoryXml.GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID.ApplicationDate, Pos);
				}

				// 適用日の値が初期値の場合は、反映されていない
				if (ReflDate == DateTime.MinValue)
				{
					// Without an application date the row shows None. Rows with one are first
					// marked False.
					Items[(int)Column.Reflected] = GetText(State.None);
				}
				else
				{
					// 先頭
					Items[(int)Column.Reflected] = GetText(State.False);

					// 最新の箇所を取得する
					if (MaxIndex == -1)
					{
						// MaxIndex tracks the row with the latest application date, and a tie
						// keeps the earlier row. For example, dates 3, 5, 5 in that order leave
						// MaxIndex on the second row.
						MaxIndex = Count;
					}

					DateTime ReflDateMax = m_HistoryXml.GetValueHistoryInfoAreaDateTime(CEZiSRCxml.HistoryInfoID.ApplicationDate, Postis[MaxIndex]);
					if (ReflDateMax < ReflDate)
					{
						MaxIndex = Count;
					}
				}

				ViewList.Add(new ListViewItem(Items));
			}

			lstvHistory.Items.AddRange(ViewList.ToArray());
			
			// 一番、最新の校正データを反映済みにする
			if (MaxIndex != -1)
			{
				// Only that single latest-applied row is shown as True; every other applied row
				// keeps False.
				lstvHistory.Items[MaxIndex].SubItems[(int)Column.Reflected].Text
				 = GetText(State.True);
			}

			// 校正日時でソートする
			lstvHistory.Sort((int)Column.DateTime, SortOrder.Descending, CSingleton.Inf.DateFormat);
			lstvHistory.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
			lstvHistory.EndUpdate();
		}

		/// <summary>
		/// //カートリッジ情報一覧リストの更新
		/// </summary>
		private void UpdateCartridgeList()
		{
			// 選択された「校正インデックス」を取得する
			int[] Postis = m_HistoryXml.GetIndexHistoryInfoArea(CEZiSRCxml.HistoryInfoID.CalibIndex, SelectedCalibIndexString);

			//初期化
			dgvCartridge.Rows.Clear();

			//要素取得
			for (int Count = 0; Count < Enum.GetNames(typeof(Cartridge)).Length; Count++)
			{
				// Builds four rows in Cartridge order. Each row holds the colour name and that
				// cartridge's date, or "-" when the date is DateTime.MinValue.
				DataGridViewRow Row = new DataGridViewRow();
				// Enum.Parse of the number text turns Count back into a Cartridge value; for
				// example, "2" gives Cyan.
				Cartridge Index = (Cartridge)(Enum.Parse(typeof(Cartridge), Count.ToString()));
				CEZiSRCxml.CartridgeInfoID CartridgeIndex = ConvertToInfoID(Index);
				Row.CreateCells(dgvCartridge);

				// ItemNo.
				Row.Cells[0].Value = GetText(Index);

				// Value
				if(m_HistoryXml.GetValueCartridgeInfoArea(CartridgeIndex) == DateTime.MinValue)
				{
					Row.Cells[1].Value = "-";
				}
				else
				{
					Row.Cells[1].Value = m_HistoryXml.GetValueCartridgeInfoArea(CartridgeIndex).ToString(CSingleton.Inf.DateFormat);
				}

				dgvCartridge.Rows.Add(Row);
			}
		}

		/// <summary>
		/// リバート可否判定
		/// </summary>
		/// <param name="clbIndex">校正インデックス</param>
		/// <param name="isEnabled">リバート可否(true:リバート可能, false:リバート不可能)</param>
		/// <param name="chartNo">複数GCの場合は合算分チャートNo(リバート不可能の場合、未接続チャートNo)</param>
		private void GetRevertEnableInfo(int clbIndex, out bool isEnabled, out string chartNo)
		{
			// 初期化
			isEnabled = false;
			// Revert is allowed only when the command allows it and the chart number it returns
			// appears in the history. Otherwise chartNo becomes twelve zeros; for example, a true
			// result for a chart missing from the history gives false and "000000000000".
			chartNo = string.Empty;
			string drChartNo = string.Empty;

			// Revert対象チャートNoをコマンドから取得する
			bool retVal = CSingleton.Com.IsRevertEnabled(clbIndex, out drChartNo);

			// 該当するチャートNoが履歴ファイルに存在しない場合は、リバート不可とする
			int[] Postis = m_HistoryXml.GetIndexHistoryInfoArea(CEZiSRCxml.HistoryInfoID.ChartNo, drChartNo);
			isEnabled = retVal && (0 != Postis.Length);
			chartNo = !isEnabled ? "000000000000" : drChartNo;
		}

		/// <summary>
		/// リバート可否の更新
		/// </summary>
		private void UpdateRevertEnabled()
		{
			// Writes the refreshed state into the selected list entry in place, so IsRevertEnabled
			// sees it on the next ChangeEnabled call.
			CalibIndexInfo Info = m_ClbIndexInfoList[cmbClbIndex.SelectedIndex];
			GetRevertEnableInfo(Info.CalibIndex, out Info.RevertEnabled, out Info.RevertChartNo);
		}

		/// <summary>
		/// リバート可否判定
		/// </summary>
		/// <returns>true:使用可、false:使用不可</returns>
		private bool IsRevertEnabled()
		{
			// The range check makes an empty or unselected combo give false instead of throwing.
			if (0 <= cmbClbIndex.SelectedIndex &&
				cmbClbIndex.SelectedIndex < m_ClbIndexInfoList.Count)
			{
				return m_ClbIndexInfoList[cmbClbIndex.SelectedIndex].RevertEnabled;
			}

			return false;
		}

		/// <summary>
		/// リード可否判定
		/// </summary>
		/// <returns>true:使用可、false:使用不可</returns>
		private bool IsReadEnabled()
		{
			// 現在のコンボボックスと一致し、校正データ履歴リストに存在する　かつ　校正データファイルが存在する
			string Index	= m_DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.CalibIndex);
			string Path		= m_DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.DataFilePath);
			string ChartNo	= m_DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.ChartNo);

			int[] Postis = m_HistoryXml.GetIndexHistoryInfoArea(CEZiSRCxml.HistoryInfoID.ChartNo, ChartNo);
			
			// Read is allowed only when the data-info index equals the selected six-digit index,
			// its data file exists, and its chart number is in the history. For example, data-info
			// index "000003" passes the first test only with index 3 selected.
			return (SelectedCalibIndexString == Index) && File.Exists(Path) && (0 != Postis.Length);
		}

		/// <summary>
		/// 履歴XMLから校正インデックス情報の一覧を作成する
		/// </summary>
		private void GetCalibIndexInfo()
		{
			m_ClbIndexInfoList.Clear();

			// Walks every history entry and skips any entry whose index text does not parse as an
			// integer.
			int Num = m_HistoryXml.GetCountHistoryInfoArea();
			for (int Pos = 0; Pos < Num; Pos++)
			{
				string IndexStr	= m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.CalibIndex, Pos);
				string Name		= m_HistoryXml.GetValueHistoryInfoAreaString(CEZiSRCxml.HistoryInfoID.CalibIndexName, Pos);

				int Index = 0;
				if (!int.TryParse(IndexStr, out Index))
				{
					continue;
				}

				// 未登録の校正インデックスのみ追加する
				bool IsNew = true;
				// Checks against the entries collected so far, so the first entry for an index
				// supplies its name and later duplicates are ignored. For example, indexes 2, 5, 2
				// give two entries, 2 then 5.
				for (int I = 0; I < m_ClbIndexInfoList.Count; I++)
				{
					IsNew &= (m_ClbIndexInfoList[I].CalibIndex != Index);
				}

				if (IsNew)
				{
					CalibIndexInfo Info = new CalibIndexInfo();
					Info.CalibIndex		= Index;
					Info.CalibIndexName	= Name;
					// Queries the revert command once for each distinct index.
					GetRevertEnableInfo(Info.CalibIndex, out Info.RevertEnabled, out Info.RevertChartNo);
					m_ClbIndexInfoList.Add(Info);
				}
			}
		}

		/// <summary>
		/// リストとモジュールの時刻ずれを表示
		/// </summary>
		/// <param name="historyXml">履歴XML のフルパス</param>
		private void ChangeLastUpdate(string historyXml)
		{
			// An empty path clears both labels; InitializeControl relies on this for the initial
			// state.
			if (string.IsNullOrEmpty(historyXml))
			{
				// 初期化
				lblState.Text = string.Empty;
				lblLastUpdate.Text = string.Empty;
				return;
			}

			// 校正データ履歴フォーマットファイルの"最終更新日"を表示させる
			string msgFMT = CSingleton.Msg.GetMessage(42827);
			// Replaces "%s" in the message text with the file's local last-write time, in the
			// configured date format.
			lblLastUpdate.Text = msgFMT.Replace("%s", File.GetLastWriteTime(historyXml).ToString(CSingleton.Inf.DateFormat));

			// モジュールDBの最終アップロード日が、校正データ履歴フォーマットファイルの最終更新日よりも未来の場合、ワーニング
			// もしくはUploadModeの情報から最終アップロードが校正データ履歴フォーマットファイルの最終更新日よりも未来の場合、ワーニング
			if (File.GetLastWriteTime(historyXml)  < CSingleton.Module.LastUploadDateTime ||
				File.GetLastWriteTime(historyXml)  < GetLastUploadDateTimeInUploadMode())
			{
				lblState.Text = CSingleton.Msg.GetMessage(42838);
			}
			else
			{
				lblState.Text = string.Empty;
			}
		}
		#endregion

		#region ・Read
		/// <summary>
		/// 校正データ読込の有効期限が有効な校正データ配信フォーマットファイルを削除するメソッド
		/// </summary>
		/// <param name="latestXml">処理中の校正データ配信フォーマットファイル</param>
		private void DeleteDataInfoFile(string latestXml)
		{
			// 1) 処理中の校正データ配信フォーマットファイルよりも、最終更新日が前の校正データ配信フォーマットファイルを検索して
			//    関連ファイルごと削除する
			DateTime LatestXmlTime = File.GetLastWriteTimeUtc(latestXml);

			// ※調べるフォルダは、「校正データ配信フォルダ」
			string[] DownXmlPath = CFileUtility.GetFiles(m_CPathMgr.Folder.EZiS_Download, m_CPathMgr.Pattern.DownloadCorrectionData);

			// A separate object reads each file in turn, leaving m_DataInfoXml untouched until the
			// caller clears it.
			CEZiSRCxml DataInfoXml = CEZiSRCxml.GetObject(m_CPathMgr.GetEZiS_SchemaXsdPath(CSingleton.Inf.EZiS_UploadFolder));
			for (int Count = 0; Count < DownXmlPath.Length; Count++)
			{
				// 対象の校正データ配信フォーマットファイルのデータを保存
				if (File.GetLastWriteTimeUtc(DownXmlPath[Count]) <= LatestXmlTime)
				{
					// Each file is read before it is deleted because its DataFilePath names the
					// data file to delete with it.
					DataInfoXml.ReadXml(DownXmlPath[Count]);

					// 関連ファイルごと(XML(校正用紙CGATS-Tファイル)、校正データファイル)削除
					CFileUtility.DeleteFile(DownXmlPath[Count]);
					CFileUtility.DeleteFile(DataInfoXml.GetValueDataInfoArea(CEZiSRCxml.DataInfoID.DataFilePath));
					DataInfoXml.Clear();
				}
			}
		}
		#endregion

		#region ・初期化
		/// <summary>
		/// 画面初期化処理
		/// </summary>
		private void InitializeControl()
		{
			// ラベル、ボタン初期化
			ChangeLastUpdate(string.Empty);
			lblSummary.Text = CSingleton.Msg.GetMessage(42799);
			btnRevert.Text = CSingleton.Msg.GetMessage(42798);
			btnRead.Text = CSingleton.Msg.GetMessage(5060);
			btnReturn.Text = CSingleton.Msg.GetMessage(20125);
			// Both action buttons start disabled; UpdateForm or a list rebuild later sets them.
			btnRevert.Enabled = false;
			btnRead.Enabled = false;

			// グリッドビュー初期化
			lstvHistory.Columns.Insert((int)Column.ChartNo, CSingleton.Msg.GetMessage(42828));
			lstvHistory.Columns.Insert((int)Column.DateTime, CSingleton.Msg.GetMessage(3533));
			lstvHistory.Columns.Insert((int)Column.ChartKind, CSingleton.Msg.GetMessage(2255));
			lstvHistory.Columns.Insert((int)Column.Result, CSingleton.Msg.GetMessage(42821));
			lstvHistory.Columns.Insert((int)Column.CorrectData, CSingleton.Msg.GetMessage(4292));
			lstvHistory.Columns.Insert((int)Column.Reflected, CSingleton.Msg.GetMessage(40838));
			lstvHistory.Columns.Insert((int)Column.Location, CSingleton.Msg.GetMessage(42895));
			lstvHistory.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

			// The two columns hold the colour name and the date.
			dgvCartridge.ColumnCount = 2;
			// Mono throws for row headers that are hidden (RowHeadersVisible is false), where
			// Windows resizes nothing.
			if (dgvCartridge.RowHeadersVisible)
			{
				dgvCartridge.AutoResizeRowHeadersWidth(DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders);
			}
			for (int Count = 0; Count < dgvCartridge.ColumnCount; Count++)
			{
				dgvCartridge.Columns[Count].SortMode = DataGridViewColumnSortMode.NotSortable;
			}

			// コンボボックス初期化
			cmbClbIndex.Visible = false;

			// ファイル更新イベント初期化
			CFileUtility.CreateDirectory(m_CPathMgr.Folder.EZiS_Download);
			// The download folder is created first if needed, so the watcher is given a folder
			// that exists.
			fswEZiSxml.Path = m_CPathMgr.Folder.EZiS_Download;

			// 連携テスト用隠し機能
			btnChangeEnabled.Visible = CSingleton.Inf.IsTranslaterMode;
		}

		/// <summary>
		/// UploadModeの情報から最終アップロード日時を取得する
		/// </summary>
		/// <returns>最終アップロード日時</returns>
		private DateTime GetLastUploadDateTimeInUploadMode()
		{
			// A second path manager for the upload mode, with the same serial number, locates that
			// mode's module ini. The LastUploadDateTime key is read from the section named by the
			// serial number.
			CPathManager PathMgr = new CPathManager(CModuleDef.MODE_EZiS_UPLOAD, CSingleton.Inf.SerialNo);
			CIni Ini = new CIni();
			Ini.SetIniFilePath(PathMgr.ModuleIniPath);

			DateTime LastTime;
			// The parse result is not checked. On failure, LastTime is DateTime.MinValue.
			DateTime.TryParseExact(
					Ini.GetIniString(CSingleton.Inf.SerialNo, "LastUploadDateTime"),
					CModuleStateInfo.DateFormat,
					null,
					DateTimeStyles.None,
					out LastTime);

			return LastTime;
		}
		#endregion

		#region ・その他
		/// <summary>
		/// Button起動可否可判定
		/// </summary>
		/// <param name="isEnabled">Revert,Read起動可否(true:起動可, false:起動不可)</param>
		private void ChangeEnabled(bool isEnabled)
		{
			// With false, all four controls are disabled. With true, Return and the combo are
			// enabled, and each action button only if its check passes; for example, true with a
			// non-matching data-info leaves Read off.
			btnRevert.Enabled = IsRevertEnabled() ? isEnabled : false;
			btnRead.Enabled   = IsReadEnabled()   ? isEnabled : false;
			btnReturn.Enabled = isEnabled;
			cmbClbIndex.Enabled = isEnabled;
		}

		/// <summary>
		/// 実施したRead系コマンドから、ErrorIDへ変更
		/// </summary>
		/// <param name="error">実施Error</param>
		/// <returns>それぞれのResult値</returns>
		private int GetReadErrorSubNumber(Error error)
		{
			switch(error)
			{
				case Error.SendFailure		: return 1;
				case Error.CreateFailure	: return 2;
				case Error.ReflectFailure	: return 3;
				default						: return 0;
			}
		}

		/// <summary>
		/// 実施したRevert系コマンドから、ErrorIDへ変更
		/// </summary>
		/// <param name="error">実施Error</param>
		/// <returns>それぞれのResult値</returns>
		private int GetRevertErrorSubNumber(Error error)
		{
			switch(error)
			{
				case Error.RevertFailure	: return 1;
				default						: return 0;
			}
		}

		/// <summary>
		/// チャート種類名称
		/// </summary>
		/// <param name="chartKind">チャート種類文字列</param>
		/// <returns>チャート種類名称</returns>
		private string GetTextChart(string chartKind)
		{
			// "0" and any value not listed give empty text; only "1" and "2" have names.
			switch (chartKind)
			{
				case "0": return string.Empty;
				case "1": return CSingleton.Msg.GetMessage(41604);
				case "2": return CSingleton.Msg.GetMessage(41610);
			}

			return string.Empty;
		}

		/// <summary>
		/// 校正結果
		/// </summary>
		/// <param name="checkStatus">チェック結果文字列</param>
		/// <returns>チェック結果文字列</returns>
		private string GetTextResult(string checkStatus)
		{
			//二次元化や測定位置が変わったらStatus情報は非活性なるので、None
			switch (checkStatus)
			{
				// Any status other than "0", "1" or "2", such as "255", shows the same text as
				// State.None.
				case "0":	return CSingleton.Msg.GetMessage(41664);
				case "1":	return CSingleton.Msg.GetMessage(8592);
				case "2":	return CSingleton.Msg.GetMessage(41665);
				default:	return CSingleton.Msg.GetMessage(4296);
			}
		}

		/// <summary>
		/// 測定位置
		/// </summary>
		/// <param name="location">測定位置文字列</param>
		/// <returns>測定位置文字列</returns>
		private string GetTextLocation(string location)
		{
			// Any value not listed falls back to the text used for "0".
			switch (location)
			{
				case "0": return CSingleton.Msg.GetMessage(42896);
				case "1": return CSingleton.Msg.GetMessage(42897);
			}

			return CSingleton.Msg.GetMessage(42896);
		}

		/// <summary>
		/// 条件項目
		/// </summary>
		/// <param name="type">条件項目列挙型</param>
		/// <returns>条件項目名称</returns>
		private string GetText(State type)
		{
			switch (type)
			{
				case State.None:		return CSingleton.Msg.GetMessage(4296);
				case State.True:		return CSingleton.Msg.GetMessage(40535);
				case State.False:		return CSingleton.Msg.GetMessage(40536);
				default:				return CSingleton.Msg.GetMessage(4296);
			}
		}

		/// <summary>
		/// カートリッジ項目名称の取得
		/// </summary>
		/// <param name="type">カートリッジ項目名</param>
		/// <returns>カートリッジ項目名称</returns>
		private string GetText(Cartridge type)
		{
			switch (type)
			{
				case Cartridge.Yellow:		return CSingleton.Msg.GetMessage(42800);
				case Cartridge.Magenta:		return CSingleton.Msg.GetMessage(42801);
				case Cartridge.Cyan:		return CSingleton.Msg.GetMessage(7308);
				case Cartridge.Black:		return CSingleton.Msg.GetMessage(42802);
				default:					return CSingleton.Msg.GetMessage(4296);
			}
		}

		/// <summary>
		/// Maps each cartridge row to the matching cartridge field, falling back to Yellow for any
		/// other value.
		/// </summary>
		private CEZiSRCxml.CartridgeInfoID ConvertToInfoID(Cartridge type)
		{
			switch (type)
			{
				case Cartridge.Yellow:		return CEZiSRCxml.CartridgeInfoID.Yellow;
				case Cartridge.Magenta:		return CEZiSRCxml.CartridgeInfoID.Magenta;
				case Cartridge.Cyan:		return CEZiSRCxml.CartridgeInfoID.Cyan;
				case Cartridge.Black:		return CEZiSRCxml.CartridgeInfoID.Black;
				default:					return CEZiSRCxml.CartridgeInfoID.Yellow;
			}
		}
		#endregion
		#endregion
		#endregion

		#region ■デザイナ
		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースを破棄する場合は true</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッド
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.btnReturn = new System.Windows.Forms.Button();
			this.btnRead = new System.Windows.Forms.Button();
			this.btnRevert = new System.Windows.Forms.Button();
			this.lblSummary = new System.Windows.Forms.Label();
			this.dgvCartridge = new CBMDataGridView();
			this.cmbClbIndex = new System.Windows.Forms.ComboBox();
			this.btnChangeEnabled = new System.Windows.Forms.Button();
			this.fswEZiSxml = new System.IO.FileSystemWatcher();
			this.lblLastUpdate = new System.Windows.Forms.Label();
			this.lblState = new System.Windows.Forms.Label();
			this.lstvHistory = new CBMListView();
			((System.ComponentModel.ISupportInitialize)(this.dgvCartridge)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fswEZiSxml)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Inset;
			this.tableLayoutPanel.ColumnCount = 1;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Location = new System.Drawing.Point(15, 540);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 1;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel.Size = new System.Drawing.Size(760, 2);
			this.tableLayoutPanel.TabIndex = 10;
			// 
			// btnReturn
			// 
			this.btnReturn.Location = new System.Drawing.Point(585, 550);
			this.btnReturn.Name = "btnReturn";
			this.btnReturn.Size = new System.Drawing.Size(150, 30);
			this.btnReturn.TabIndex = 3;
			this.btnReturn.Text = "btnReturn";
			this.btnReturn.UseVisualStyleBackColor = true;
			this.btnReturn.Click += new System.EventHandler(this.btnReturn_Click);
			// 
			// btnRead
			// 
			this.btnRead.Location = new System.Drawing.Point(171, 381);
			this.btnRead.Name = "btnRead";
			this.btnRead.Size = new System.Drawing.Size(150, 30);
			this.btnRead.TabIndex = 2;
			this.btnRead.Text = "btnRead";
			this.btnRead.UseVisualStyleBackColor = true;
			this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
			// 
			// btnRevert
			// 
			this.btnRevert.Location = new System.Drawing.Point(15, 381);
			this.btnRevert.Name = "btnRevert";
			this.btnRevert.Size = new System.Drawing.Size(150, 30);
			this.btnRevert.TabIndex = 1;
			this.btnRevert.Text = "btnRevert";
			this.btnRevert.UseVisualStyleBackColor = true;
			this.btnRevert.Click += new System.EventHandler(this.btnRevert_Click);
			// 
			// lblSummary
			// 
			this.lblSummary.AutoSize = true;
			this.lblSummary.Location = new System.Drawing.Point(392, 396);
			this.lblSummary.Name = "lblSummary";
			this.lblSummary.Size = new System.Drawing.Size(86, 16);
			this.lblSummary.TabIndex = 14;
			this.lblSummary.Text = "lblSummary";
			this.lblSummary.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// dgvCartridge
			// 
			this.dgvCartridge.AllowUserToAddRows = false;
			this.dgvCartridge.AllowUserToDeleteRows = false;
			this.dgvCartridge.AllowUserToResizeRows = false;
			this.dgvCartridge.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dgvCartridge.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
			this.dgvCartridge.BackgroundColor = System.Drawing.Color.White;
			this.dgvCartridge.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.dgvCartridge.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dgvCartridge.ColumnHeadersVisible = false;
			this.dgvCartridge.GridColor = System.Drawing.SystemColors.Control;
			this.dgvCartridge.Location = new System.Drawing.Point(395, 415);
			this.dgvCartridge.MultiSelect = false;
			this.dgvCartridge.Name = "dgvCartridge";
			this.dgvCartridge.ReadOnly = true;
			this.dgvCartridge.RowHeadersVisible = false;
			this.dgvCartridge.RowTemplate.Height = 21;
			this.dgvCartridge.Selectable = false;
			this.dgvCartridge.Size = new System.Drawing.Size(380, 100);
			this.dgvCartridge.TabIndex = 5;
			this.dgvCartridge.TabStop = false;
			// 
			// cmbClbIndex
			// 
			this.cmbClbIndex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbClbIndex.FormattingEnabled = true;
			this.cmbClbIndex.Location = new System.Drawing.Point(15, 35);
			this.cmbClbIndex.Name = "cmbClbIndex";
			this.cmbClbIndex.Size = new System.Drawing.Size(270, 24);
			this.cmbClbIndex.TabIndex = 0;
			this.cmbClbIndex.SelectedIndexChanged += new System.EventHandler(this.cmbClbIndex_SelectedIndexChanged);
			// 
			// btnChangeEnabled
			// 
			this.btnChangeEnabled.Location = new System.Drawing.Point(15, 417);
			this.btnChangeEnabled.Name = "btnChangeEnabled";
			this.btnChangeEnabled.Size = new System.Drawing.Size(60, 30);
			this.btnChangeEnabled.TabIndex = 15;
			this.btnChangeEnabled.TabStop = false;
			this.btnChangeEnabled.Text = ">>";
			this.btnChangeEnabled.UseVisualStyleBackColor = true;
			this.btnChangeEnabled.Visible = false;
			this.btnChangeEnabled.Click += new System.EventHandler(this.btnChangeEnabled_Click);
			// 
			// fswEZiSxml
			// 
			this.fswEZiSxml.EnableRaisingEvents = true;
			this.fswEZiSxml.Filter = "*.xml";
			this.fswEZiSxml.NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.LastWrite;
			this.fswEZiSxml.SynchronizingObject = this;
			this.fswEZiSxml.Created += new System.IO.FileSystemEventHandler(this.fswEZiSxml_Created);
			this.fswEZiSxml.Renamed += new System.IO.RenamedEventHandler(this.fswEZiSxml_Renamed);
			this.fswEZiSxml.Changed += new System.IO.FileSystemEventHandler(this.fswEZiSxml_Changed);
			// 
			// lblLastUpdate
			// 
			this.lblLastUpdate.Location = new System.Drawing.Point(395, 35);
			this.lblLastUpdate.Name = "lblLastUpdate";
			this.lblLastUpdate.Size = new System.Drawing.Size(380, 24);
			this.lblLastUpdate.TabIndex = 16;
			this.lblLastUpdate.Text = "lblLastUpdate";
			this.lblLastUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblState
			// 
			this.lblState.Location = new System.Drawing.Point(395, 15);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(380, 24);
			this.lblState.TabIndex = 17;
			this.lblState.Text = "lblState";
			this.lblState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lstvHistory
			// 
			this.lstvHistory.GridLines = true;
			this.lstvHistory.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstvHistory.Location = new System.Drawing.Point(15, 65);
			this.lstvHistory.MultiSelect = false;
			this.lstvHistory.Name = "lstvHistory";
			this.lstvHistory.Selectable = false;
			this.lstvHistory.Size = new System.Drawing.Size(760, 310);
			this.lstvHistory.TabIndex = 18;
			this.lstvHistory.UseCompatibleStateImageBehavior = false;
			this.lstvHistory.View = System.Windows.Forms.View.Details;
			// 
			// frmM5586_History
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(790, 614);
			this.ControlBox = false;
			this.Controls.Add(this.lstvHistory);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.lblLastUpdate);
			this.Controls.Add(this.btnChangeEnabled);
			this.Controls.Add(this.cmbClbIndex);
			this.Controls.Add(this.dgvCartridge);
			this.Controls.Add(this.lblSummary);
			this.Controls.Add(this.btnRevert);
			this.Controls.Add(this.btnRead);
			this.Controls.Add(this.btnReturn);
			this.Controls.Add(this.tableLayoutPanel);
			this.DoubleBuffered = true;
			this.Font = new System.Drawing.Font("MS UI Gothic", 12F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmM5586_History";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Shown += new System.EventHandler(this.frmM5586_History_Shown);
			((System.ComponentModel.ISupportInitialize)(this.dgvCartridge)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fswEZiSxml)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
