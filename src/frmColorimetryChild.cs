/*
 * Base form for one colorimetry pass: it resolves file paths for the chosen chart and colorimeter,
 * loads the standard Lab values and the patch layout, connects the colorimeter and judges each
 * measured patch against its standard value until OK writes, records and sends the results.
 * Colorimeter calls (Calibrate, StartColorimetry) run on a worker thread while the UI thread polls
 * an event for up to 30 s and keeps pumping messages. Notify moves callbacks onto the UI thread
 * through OnNotifyProc, and PatchDataUpdate stores one line's readings at the position given by
 * CurrentLineNo. StartColorimetry, EndColorimetry, OnNotifyProc and ViewUpdate are subclass hooks
 * that do nothing useful here, and ExitForm calls EndColorimetry before every screen transition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace PrinterCalibration
{
	public partial class frmColorimetryChild : frmChild
	{
		#region Const/Struct

		protected enum Error
		{
			OK = 0,
			FileReadError,
		}

		/// <summary>
		/// Selects which colorimeter call GetThreadObject wraps in a worker thread.
		/// </summary>
		protected enum ProcessType
		{
			Calibrate,
			StartColorimetry,
		}

		/// <summary>
		/// Positions of the values in the space-separated patch entry read by ReadPatchInfo;
		/// GetPatchInfo indexes the cached array with these, so the order must match the file.
		/// </summary>
		protected enum PatchInfo
		{
			Line = 0,
			LeftSkipNum,
			PatchNum,
			RightSkipNum,
		}

		/// <summary>
		/// Colour and judgement state for one drawn patch; m_PatchDispArray holds one per standard
		/// Lab value.
		/// </summary>
		protected class DisplayData
		{
			public CPatch.PatchType type;
			public CLab.RGB rgb;
		}

		#endregion

		#region Member

		/// <summary>排他制御用オブジェクト</summary>
		protected object m_LockObject = new object();
		/// <summary>パス管理クラス</summary>
		private CPathManager m_CPathMgr;
		/// <summary>カラリメトリーステータス管理クラス</summary>
		private CCalibStatusDat m_CCalibStDat;
		/// <summary>分光測色機制御クラス</summary>
		protected CColorimeterControl m_ColorimeterCtrl;
		/// <summary>分光測色機制御クラスNotifyデリゲート</summary>
		protected CColorimeterControl.NotifyDelegate m_Notify;
		/// <summary>画面表示Flag</summary>
		protected bool m_isFormShown;
		/// <summary>Offline時警告Dialog表示Flag</summary>
		protected bool m_isOffLine;

		/// <summary>キャリブレーション番号</summary>
		private int m_CalibIndex;
		/// <summary>チャート指定</summary>
		private int m_ChartTypeNo;
		/// <summary>分光測色機種指定</summary>
		private int m_ColorimeterTypeNo;

		/// <summary>StandardLabPathリスト</summary>
		private List<string[]> m_StdLabList;
		/// <summary>MeasurementLabPathリスト</summary>
		private List<string[]> m_MeasureLabList;
		/// <summary>Colorimetry.datPathリスト</summary>
		private List<string[]> m_DatFileList;
		/// <summary>UploadAppInfoPathリスト</summary>
		private List<string[]> m_UploadAppInfoList;

		/// <summary>カラリメトリーパッチ情報配列</summary>
		private int[] m_PatchInfo;
		/// <summary>StandardLabパッチ配列</summary>
		protected CLab.Lab[] m_PatchLabArray;
		/// <summary>表示用パッチデータ配列</summary>
		protected DisplayData[] m_PatchDispArray;
		/// <summary>MeasurementLabパッチ配列</summary>
		protected CLab.Lab[] m_ColorimetryLabArray;
		/// <summary>表示色差</summary>
		private double m_DispDeltaE;

		/// <summary>スレッド同期用オブジェクト</summary>
		private System.Threading.AutoResetEvent m_Event;
		/// <summary>スレッドIF処理結果</summary>
		private int m_ThreadResult;

		/// <summary>カラリメトリー読み取りライン番号</summary>
		private int m_CurrentLineNo = -1;
		/// <summary>カラリメトリー 1つ前の読み取りライン番号</summary>
		private int m_PastLineNo = -1;
		/// <summary>カラリメトリー ガイドメッセージ</summary>
		protected string m_MsgReadLine = string.Empty;

		#endregion

		#region Constructor

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public frmColorimetryChild()
		{
			InitializeComponent();

			m_strWindowName = CSingleton.Msg.GetMessage(41629);
			m_strWindowNo = "M5584";

			m_CPathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

			InitializeControl();
		}

		/// <summary>
		/// コンストラクタ2
		/// </summary>
		/// <param name="dlgOwner">親Form</param>
		/// <param name="calibIndex">キャリブレーション番号</param>
		/// <param name="chart">チャート指定</param>
		/// <param name="colorimeter">分光測色機指定</param>
		public frmColorimetryChild(Form dlgOwner, int calibIndex, CModuleDef.Chart chart, CModuleDef.Colorimeter colorimeter)
					: this()
		{
			//パスのセット
			this.SetPathList(calibIndex);

			// Chart and colorimeter numbers index the path tables, so they must be set before
			// GetStandardLab is called below.
			m_CalibIndex = calibIndex;
			m_ChartTypeNo = (int)chart;
			m_ColorimeterTypeNo = (int)colorimeter;

			// 色差取得
			m_DispDeltaE = this.GetSettingDeltaE(DeltaEType.ForDisplay, m_ColorimeterTypeNo);

			// 標準Lab取得
			CLab cLab = new CLab();
			// The length of the standard Lab array fixes the sizes of the display and measurement
			// arrays built next.
			cLab.ReadLabFile(out m_PatchLabArray, GetStandardLab());

			// 表示用パッチデータ取得
			m_PatchDispArray = GetInitialDispDataArray(m_PatchLabArray);
			// 測色値初期化
			m_ColorimetryLabArray = new CLab.Lab[m_PatchDispArray.Length];

			// 直接測色の場合は表示後に初期化する
			if (CSingleton.Inf.IsDirectColorimetry)
			{
				// In direct colorimetry the colorimeter is set up in the Shown handler with the
				// form as dialog owner; Return stays disabled until that succeeds.
				btnReturn.Enabled = false;
				return;
			}

			//初期化処理
			try
			{
				InitializeColorimeter(dlgOwner);
			}
			catch (Exception ex)
			{
				// A setup failure is logged and rethrown, so construction itself fails and the
				// caller receives the exception.
				string strLogMsg = "*** !!! InitializeColorimeter Exception !!! ***, Msg=\"" + ex.Message + "\"";
				
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
				CSingleton.Log.FileOut();

				throw;
			}
		}

		/// <summary>
		/// パスのセット
		/// </summary>
		/// <param name="calibIndex"></param>
		private void SetPathList(int calibIndex)
		{
			bool isDirectColorimetry = CSingleton.Inf.IsDirectColorimetry;
			string printerName = CSingleton.Inf.PrinterName;

			// Standard Lab paths use calibration number 1 when calibIndex is 0 or below
			// (calibIndex 0 → 1); in factory mode measurements always go under number 0.
			m_StdLabList = m_CPathMgr.GetStandardLabList(Math.Max(1, calibIndex));

			if (CSingleton.Inf.IsFactoryMode)
			{
				m_MeasureLabList = m_CPathMgr.GetMeasurementLabList(0);
			}
			else
			{
				m_MeasureLabList = m_CPathMgr.GetMeasurementLabList(calibIndex);
			}

			m_DatFileList = m_CPathMgr.GetColorimetryDatList();
			m_UploadAppInfoList = m_CPathMgr.GetUploadAppInfoList(calibIndex);
		}

		/// <summary>
		/// 分光測色機初期化処理
		/// </summary>
		private void InitializeColorimeter(Form dlgOwner)
		{
			// ライブラリ初期化
			int nResult = InitLibrary();
			// Order matters: InitLibrary selects m_ColorimeterCtrl, which
			// CheckColorimeterConnected needs for the Eye One check, and StartColorimetry runs
			// last. Each failure throws; the two connection cases show their dialog first.
			if (nResult != 0)
			{
				// ライブラリ初期化失敗
				throw new Exception("Library Initialize Failure, ErrorCode = " + nResult.ToString());
			}

			// 測色モードと分光測色機種が解析モードでない場合
			if (!CSingleton.Inf.IsTranslaterMode)
			{
				//分光測色機 接続チェック
				switch (CheckColorimeterConnected())
				{
					//指定した機種とは別の分光測色機が接続済みの場合
					case -1:
						CMsgDialog.ShowErrDialog(dlgOwner, CMsgIniDef.ErrorID.ERR_2442_COLORIMETER_MISMATCHING, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
						throw new Exception("Other Colorimeter Connected");

					//分光測色機が未接続の場合
					case -2:
						CMsgDialog.ShowErrDialog(dlgOwner, CMsgIniDef.ErrorID.ERR_2438_CONNECT_COLORIMETER, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
						throw new Exception("No Colorimeter Connected");
				}
			}

			// 分光測色機 初期化処理
			nResult = StartColorimetry(dlgOwner);
			if (nResult != 0)
			{
				// 初期化処理失敗
				throw new Exception("Colorimeter Setup Failure, ErrorCode = " + nResult.ToString());
			}
		}
	
		/// <summary>
		/// ライブラリ初期化
		/// </summary>
		private int InitLibrary()
		{
			//分光測色機種により、初期化する機種の変更
			m_ColorimeterCtrl = CSingleton.Ctrl.ColorimeterList[m_ColorimeterTypeNo];
			// Nothing is initialised here: the controller and its stored initialisation result are
			// looked up by colorimeter number in the shared lists.
			return CSingleton.Ctrl.InitializeResult[m_ColorimeterTypeNo];
		}

		/// <summary>
		/// 分光測色機接続チェック
		/// </summary>
		/// <returns></returns>
		private int CheckColorimeterConnected()
		{
			// Returns 0 when the chosen colorimeter is connected, -1 when another model or the
			// wrong Eye One variant is connected, and -2 when none is.
			bool[] isConnected = new bool[CSingleton.Ctrl.ColorimeterList.Count];				//測色機接続状態
			bool mismatchingConnected = false;	//指定した機種以外の測色機が接続済みか判定

			for (int i = 0; i < CSingleton.Ctrl.ColorimeterList.Count; i++)
			{
				//測色機接続状態
				isConnected[i] = CSingleton.Ctrl.ColorimeterList[i].IsConnected();

				// いずれかの測色機が接続しているか判定
				mismatchingConnected |= isConnected[i];
			}

			// A connected Eye One must also match the chosen variant: EyeOneUV needs a UV-cut unit
			// and any other Eye One number a unit without it; a mismatch is reported as a
			// different colorimeter.
			if (isConnected[m_ColorimeterTypeNo])
			{
				if (m_ColorimeterCtrl is CControl_EyeOne)
				{
					switch (m_ColorimeterTypeNo)
					{
						case (int)CModuleDef.Colorimeter.EyeOneUV:
							if (!((CControl_EyeOne)m_ColorimeterCtrl).IsUVCutType())
							{
								//指定したEye OneがUV無しの場合
								return -1;	//別の分光測色機が接続済み
							}
							break;

						default:
							if (((CControl_EyeOne)m_ColorimeterCtrl).IsUVCutType())
							{
								//指定したEye OneがUV有の場合
								return -1;	//別の分光測色機が接続済み
							}
							break;
					}
				}

				return 0; //測色機接続済み
			}

			// Here the chosen unit is not connected, so any connected entry means another model.
			// Example: three entries, chosen index 0, only index 2 connected → -1; nothing
			// connected → -2.
			if (mismatchingConnected && !isConnected[m_ColorimeterTypeNo])
			{
				return -1; //別の分光測色機が接続済み
			}
			else
			{
				return -2; //未接続
			}
		}

		/// <summary>
		/// 分光測色機 初期化処理
		/// </summary>
		protected virtual int StartColorimetry(Form dlgOwner)
		{
			// Subclasses override this; the base version reports success (0).
			return 0;
		}

		/// <summary>
		/// 分光測色機 終了処理
		/// </summary>
		protected virtual void EndColorimetry()
		{
		}

		#endregion

		#region ColorimeterProcessThread

		/// <summary>
		/// Colorimeter処理Thread
		/// </summary>
		/// <param name="type">処理名</param>
		/// <returns>Colorimeter処理結果</returns>
		protected int ColorimeterProcessThread(ProcessType type)
		{
			// 解析
			if (CSingleton.Inf.IsTranslaterMode)
			{
				// In translater mode no colorimeter is used: the call waits 1.5 s and reports 0
				// without starting a thread.
				Sleep(1500);
				return 0;
			}

			System.Threading.Thread thread;
			DateTime start;
			TimeSpan span;

			try
			{
				// m_Event is the same object as stopEvent; the worker thread takes it from the
				// field when it starts and signals it when its call returns.
				using (System.Threading.AutoResetEvent stopEvent = m_Event = new System.Threading.AutoResetEvent(false))
				{
					//スレッドオブジェクトの取得
					thread = GetThreadObject(type);
					// An unknown ProcessType yields null; the throw lands in the catch below and
					// the result becomes Int32.MinValue.
					if (thread == null)
					{
						throw new Exception("GetThreadObject Failure");
					}
					//スレッドの開始(IFメソッドの開始)
					thread.Start();

					//開始時間
					start = DateTime.Now;
					//システム経過時間
					span = TimeSpan.Zero;

					// Polls every 1 ms and pumps messages with DoEvents so the form keeps
					// responding while the worker runs; the loop ends when the worker signals or
					// 30 s have passed.
					while (true)
					{
						//経過時間(スレッドの処理完了まで)
						span = DateTime.Now - start;

						//経過時間30000ms(30s)を超えたら
						if (span.TotalMilliseconds > 30000)
						{
							//スレッドの終了(IFメソッドの終了)
							// Under the event's lock the field lets go of it, so a worker that
							// returns later drops its result (SetThreadResult).
							lock (stopEvent)
							{
								m_Event.Set();
								m_Event = null;
							}
							//スレッド結果に非許容値
							m_ThreadResult = Int32.MaxValue;
							break;
						}

						// A zero timeout only tests whether the worker has already signalled, so
						// the loop never blocks.
						if (stopEvent.WaitOne(0, false))
						{
							break;
						}

						//スレッド動作中
						System.Threading.Thread.Sleep(1);
						Application.DoEvents();
					}
				}
			}
			catch
			{
				//スレッド処理thread異常
				m_ThreadResult = Int32.MinValue;
			}
			finally
			{
				if (m_Event != null)
				{
					m_Event.Close();
				}
			}

			// With the field cleared after the wait, a worker that returns later finds no matching
			// event and its result is dropped.
			m_Event = null;
			Application.DoEvents();
			// The result is the worker's own return value, Int32.MaxValue after the 30 s timeout,
			// or Int32.MinValue when the thread could not be created or started.
			return m_ThreadResult;
		}

		/// <summary>
		/// スレッドオブジェクト取得
		/// </summary>
		/// <param name="type">処理名</param>
		/// <returns>スレッドオブジェクト</returns>
		private System.Threading.Thread GetThreadObject(ProcessType type)
		{
			try
			{
				switch (type)
				{
					case ProcessType.Calibrate:
						return new System.Threading.Thread(new System.Threading.ThreadStart(CalibrateThread));

					case ProcessType.StartColorimetry:
						return new System.Threading.Thread(new System.Threading.ThreadStart(StartColorimetryThread));

					default:
						return null;
				}
			}
			catch
			{
				return null;
			}

		}
		#endregion

		#region Calibrate/StartColorimetry

		/// <summary>
		/// 白色Patch測色処理
		/// </summary>
		private void CalibrateThread()
		{
			// Taken from the field as soon as the thread runs, so SetThreadResult compares against
			// the event of the call that started this thread.
			System.Threading.AutoResetEvent stopEvent = m_Event;
			SetThreadResult(stopEvent, m_ColorimeterCtrl.Calibrate());
		}

		/// <summary>
		/// カラメトリー処理
		/// </summary>
		private void StartColorimetryThread()
		{
			// Same capture as CalibrateThread; m_Notify is handed to the colorimeter call.
			System.Threading.AutoResetEvent stopEvent = m_Event;
			SetThreadResult(stopEvent, m_ColorimeterCtrl.StartColorimetry(m_Notify));
		}

		/// <summary>
		/// Stores a worker's result and releases the wait on its event. When the wait has given up
		/// after 30 s, the event is no longer m_Event: the late result is dropped, so it neither
		/// signals a closed event nor overwrites the result of a later call.
		/// </summary>
		private void SetThreadResult(System.Threading.AutoResetEvent stopEvent, int result)
		{
			// Locking on the event itself pairs with the timeout branch, which clears m_Event
			// under the same lock, so the check and Set cannot interleave with it.
			lock (stopEvent)
			{
				if (stopEvent == m_Event)
				{
					m_ThreadResult = result;
					stopEvent.Set();
				}
			}
		}

		#endregion

		#region Form Event

		/// <summary>Form起動直後の処理</summary>
		private void frmColorimetryChild_Load(object sender, EventArgs e)
		{
			// 最小化のみ選択可とする
			if (MdiParent is frmMdiBase)
			{
				((frmMdiBase)(MdiParent)).MinimizeEnabled = true;
			}
		}

		/// <summary>Form表示後の処理</summary>
		private void frmColorimetryChild_Shown(object sender, EventArgs e)
		{
			// Form表示Flag
			m_isFormShown = true;

			//分光測色機 非接続のチェック
			if (m_isOffLine)
			{
				//分光測色機 非接続Dialog表示
				ColorimeterOffLine();
			}

			if (CSingleton.Inf.IsDirectColorimetry)
			{
				// A setup failure here does not leave the event handler as an exception: it is
				// logged and the form exits through ExitForm(Return).
				try
				{
					// 分光測色機接続ダイアログが必ず最前面に出るようにする為
					this.TopMost = true;
					Application.DoEvents();
					this.TopMost = false;

					//分光測色機 初期化処理
					InitializeColorimeter(this);

					// Return becomes usable only once the colorimeter has been set up.
					btnReturn.Enabled = true;
				}
				catch (Exception ex)
				{
					string strLogMsg = "*** !!! InitializeColorimeter Exception !!! ***, Msg=\"" + ex.Message + "\"";
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
					CSingleton.Log.FileOut();

					ExitForm(ButtonKey.Return);
				}
			}
		}

		/// <summary>[OK]ボタン押下処理</summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// Stays -1 until the status file has been read, so the catch reverts only a status
			// this handler may have changed.
			int index = -1;
			try
			{
				string strLogMsg = "OK Button Click";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strLogMsg);

				//解析モードの場合は、測色を行っていないのでスルーする
				if (!CSingleton.Inf.IsTranslaterMode)
				{
					// A write failure throws, skipping the status update and upload, while the
					// finally block still sends files and exits.
					CreateMeasurementLab();
				}

				// 工程Index(1～4)を取得する
				m_CCalibStDat = new CCalibStatusDat(CSingleton.Inf.BootMode,
					CSingleton.Inf.SerialNo,
					GetCalibStDatPath());

				// When the status file cannot be read the status step is skipped and the upload
				// part still runs.
				CCalibStatusDat.Error cError = m_CCalibStDat.ReadCalibStatusDat();
				if (cError == CCalibStatusDat.Error.OK)
				{
					index = m_CCalibStDat.GetIndex(m_CalibIndex);

					// Next status is WaitingVerify by default and WaitingCreateCorrect for the
					// Correct chart, which also drops its printed time.
					int status = (int)CModuleDef.Status.WaitingVerify;

					// ColorCorrect Measurement
					if (m_ChartTypeNo == (int)CModuleDef.Chart.Correct)
					{
						status = (int)CModuleDef.Status.WaitingCreateCorrect;

						// ColorCorrect Measurementの場合は、Printed Time を削除する
						m_CCalibStDat.DeletePrintedTime(index, (int)CCalibStatusDat.UnitIndex.COLORIMETRY);
					}

					// 次のStatusに遷移
					m_CCalibStDat.SetStatus(index, status);

					// 前回のVerify結果はここで削除しておく
					m_CCalibStDat.DeleteVerifyResult(index);

					// statusファイルを保存
					m_CCalibStDat.WriteCalibStatusDat();
				}

				string stdLabPath = String.Empty;

				//直接測色、オンサイト測定
				if (CSingleton.Inf.IsDirectColorimetry || CSingleton.Inf.IsEnabledEZiSOnSite)
				{
					// Level stays "255" unless the chart is Verify, where GetEZiSVerifyLevel turns
					// it into "0", "1" or "2".
					string level = "255";
					string measureLabPath = GetMeasurementLab();
					
					stdLabPath = CSingleton.Temp.OnSiteInfo.CorrectChartNo;

					// Verify
					if (m_ChartTypeNo == (int)CModuleDef.Chart.Verify)
					{
						//EZi-S検証レベルを取得
						level = GetEZiSVerifyLevel();
						// Verify uploads refer to the verify chart number; other charts keep the
						// correct chart number.
						stdLabPath = CSingleton.Temp.OnSiteInfo.VerifyChartNo;
					}
					else if (m_ChartTypeNo == (int)CModuleDef.Chart.Correct)
					{
						// SendFiles が補正チャートの後に送る UploadAppInfo.dat を作る
						CreateUploadAppInfo(CSingleton.Inf.IsDirectColorimetry ? CSingleton.Inf.EZiS.RemoteChartNo : stdLabPath);
					}

					CEZiSFileIO ezi = new CEZiSFileIO();
					CEZiSFileIO.Error ezierror = CEZiSFileIO.Error.OK;

					// 直接測色
					if (CSingleton.Inf.IsDirectColorimetry)
					{
						// The result dialog appears before the upload; with level "255" it shows
						// the same message as level "2".
						ShowColorimetryResultDialog(level);
						ezierror = ezi.UploadDataInfoXmlForRemote(level, measureLabPath);
					}
					// あとでリモートに送る
					else
					{
						int calibIndex	= m_CalibIndex;
						string paperType = GetPaperTypeName(m_CalibIndex);
						int chart		= m_ChartTypeNo;
						int colorimeter = m_ColorimeterTypeNo;

						// String.Emptyにすることで送らない設定になる
						if (chart == (int)CModuleDef.Chart.Correct)
						{
							measureLabPath = String.Empty;
						}

						ezierror = ezi.UploadDataInfoXmlForOnSite(calibIndex,
							paperType,
							chart,
							colorimeter,
							level,
							measureLabPath,
							stdLabPath);
					}

					// 失敗してもスルーする方針
					if (ezierror != CEZiSFileIO.Error.OK)
					{
						strLogMsg = "Upload DataInfo Failure, ErrorCode = " + ezierror.ToString() + ", " +
									"Level = " + level.ToString() + ", " +
									"Path:[" + measureLabPath + "]";
						CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
						CSingleton.Log.FileOut();
					}
				}
			}
			catch (Exception ex)
			{
				// ステータスを元に戻す
				if (index >= 0)
				{
					// Revert undoes the status change and the file is written again so disk
					// matches memory.
					m_CCalibStDat.Revert(index);
					m_CCalibStDat.WriteCalibStatusDat();
				}

				string strLogMsg = "*** !!! OK Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
				CSingleton.Log.FileOut();
			}
			finally
			{
				// The finally block runs after both success and failure, so files are sent unless
				// stand-alone and the form always exits with OK.
				if (!CSingleton.Inf.IsStandAlone)
				{
					//成果物送信
					SendFiles();
				}

				ExitForm(ButtonKey.OK);
			}
		}

		private string GetCalibStDatPath()
		{
			// 開発者モードは専用のパスを使用する
			if (CSingleton.Inf.IsFactoryMode)
			{
				return m_CPathMgr.FactoryCalibStatusDatPath;
			}

			return String.Empty;
		}

		/// <summary>[Return]ボタン押下処理</summary>
		private void btnReturn_Click(object sender, System.EventArgs e)
		{
			try
			{
				string strLogMsg = "Return Button Click";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strLogMsg);

				// Starts as No, so for chart types other than Correct and Verify no dialog appears
				// and the form stays open.
				var dialogResult = System.Windows.Forms.DialogResult.No;

				switch (m_ChartTypeNo)
				{
					case (int)CModuleDef.Chart.Correct:
						//「補正用カラリメトリーを終了しますか？」
						dialogResult = CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2416_END_COLORIMETRY_CORRECT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
						break;
					case (int)CModuleDef.Chart.Verify:
						//「検証用カラリメトリーを終了しますか？」
						dialogResult = CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2437_END_COLORIMETRY_VERIFY, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
						break;
				}

				if (dialogResult == System.Windows.Forms.DialogResult.Yes)
				{
					//補正前に戻る
					ExitForm(ButtonKey.Return);
				}
			}
			catch (Exception ex)
			{
				string strLogMsg = "*** !!! Return Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
				CSingleton.Log.FileOut();
			}
		}

		#endregion

		#region Create & Send

		/// <summary>
		/// 測色値データを測色Measurement.datに書き込む
		/// </summary>
		private void CreateMeasurementLab()
		{
			// The target directory is created first so the Lab file can be written to a path that
			// does not exist yet.
			string filePath = GetMeasurementLab();
			CFileUtility.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

			CLab cLab = new CLab();
			CLab.Error err = cLab.CreateLabFile(m_ColorimetryLabArray, filePath);
			if (err != CLab.Error.OK)
			{
				throw new Exception("Create Failure [" + filePath + "]");
			}

			// Factory mode keeps an extra copy of Verify measurements, overwriting any existing
			// backup.
			if (CSingleton.Inf.IsFactoryMode)
			{
				if (m_ChartTypeNo == (int)CModuleDef.Chart.Verify)
				{
					CFileUtility.CopyFile(filePath, m_CPathMgr.FactoryBackUpMeasurementLabPath, true);
				}
			}
		}

		private void CreateUploadAppInfo(string chartNo)
		{
			CIni cIni = new CIni();
			CPathManager.FolderName folderName = new CPathManager.FolderName(0, "0");

			string filePath = GetUploadAppInfoDat();
			CFileUtility.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

			cIni.SetIniFilePath(filePath);
			// The INFO section records the colorimeter folder name for this model and the chart
			// number passed in.
			cIni.SetIniString("INFO", "Name", folderName.GetColorimeterFolderName(m_ColorimeterTypeNo));
			cIni.SetIniString("INFO", "ChartNo", chartNo);
		}
		/// <summary>
		/// ファイルを転送する
		/// </summary>
		private void SendFiles()
		{
			// Up to three files are sent independently; each failure is logged and the remaining
			// files are still attempted.
			CCommunication.Error cComError = CCommunication.Error.TransferFailure;

			// 測色Lab
			string filePath = GetMeasurementLab();
			cComError = CSingleton.Com.SendFile(filePath);
			if (cComError != CCommunication.Error.OK)
			{
				string strLogMsg = "Send Failure [" + filePath + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
				CSingleton.Log.FileOut();
			}

			// 工程Index
			// It is not read when the measurement file could not be written: there is no status
			// change to send then.
			if (!CSingleton.Inf.IsFactoryMode && m_CCalibStDat != null)
			{
				filePath = m_CCalibStDat.DatPath;
				cComError = CSingleton.Com.SendFile(filePath);
				if (cComError != CCommunication.Error.OK)
				{
					string strLogMsg = "Send Failure [" + filePath + "]";
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
					CSingleton.Log.FileOut();
				}
			}

			// ColorimetryAppInfo.dat
			// Correctの場合のみ送る
			if (m_ChartTypeNo == (int)CModuleDef.Chart.Correct)
			{
				filePath = GetUploadAppInfoDat();
				// Sent only when the file exists; CreateUploadAppInfo writes it on the direct and
				// on-site Correct path of the OK handler.
				if (System.IO.File.Exists(filePath))
				{
					cComError = CSingleton.Com.SendFile(filePath);
					if (cComError != CCommunication.Error.OK)
					{
						string strLogMsg = "Send Failure [" + filePath + "]";
						CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
						CSingleton.Log.FileOut();
					}
				}
			}
		}
		#endregion

		#region Method

		/// <summary>
		/// ライン番号取得処理
		/// </summary>
		/// <param name="currentLineNo">現在のライン番号</param>
		/// <returns>ライン番号</returns>
		/// <remarks>
		/// 全てのLabがFillの場合は、引数の現在のライン番号を返却する
		/// </remarks>
		protected int GetNextLineNo(int currentLineNo)
		{
			int patchNum = GetPatchInfo(PatchInfo.PatchNum);

			// 現在のライン以降を検索
			int start = patchNum * currentLineNo;
			int end = m_PatchDispArray.Length;
			// The first pass includes the current line itself, so a line not yet all Fill is
			// returned unchanged.
			for (int i = start; i < end; i++)
			{
				if (m_PatchDispArray[i].type != CPatch.PatchType.Fill)
				{
					return i / patchNum;
				}
			}

			// 先頭から現在のライン数-1まで検索
			start = 0;
			end = patchNum * currentLineNo;
			// This pass scans every patch of the lines before the current one, up to the last
			// patch of the line just before it. If every patch is Fill, currentLineNo is returned
			// unchanged.
			for (int i = start; i < end; i++)
			{
				if (m_PatchDispArray[i].type != CPatch.PatchType.Fill)
				{
					return i / patchNum;
				}
			}

			// 現在のライン番号を取得
			return currentLineNo;
		}

		/// <summary>通知処理</summary>
		protected int Notify(int nMsg, int nType)
		{
			// BeginInvoke queues OnNotifyProc on the form's UI thread and returns without waiting,
			// so the caller always receives 1 whatever the handler returns.
			CColorimeterControl.NotifyDelegate delegateObj = new CColorimeterControl.NotifyDelegate(OnNotifyProc);
			BeginInvoke(delegateObj, new object[] { nMsg, nType });

			return 1;
		}

		/// <summary>通知が呼び出された時に呼び出されるメソッド</summary>
		/// <param name="nMsg">通知メッセージ</param>
		/// <param name="nType">更新範囲</param>
		/// <returns></returns>
		protected virtual int OnNotifyProc(int nMsg, int nType)
		{
			return 0;
		}

		/// <summary>分光測色機OffLine時の警告表示処理</summary>
		protected void ColorimeterOffLine()
		{
			// Direct and other modes use different message IDs; both then log and leave through
			// ExitForm(Return).
			if (CSingleton.Inf.IsDirectColorimetry)
			{
				// 「分光測色機が非接続です。正常に接続してください」メッセージ出力
				CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2521_COLORIMETER_OFFLINE, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
			}
			else
			{
				// 「分光測色機が非接続です。正常に接続してください」メッセージ出力
				CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2448_COLORIMETER_OFFLINE, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
			}

			string strLogMsg = "*** !!! Colorimeter OffLine !!! ***";
			CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strLogMsg);
			CSingleton.Log.FileOut();

			ExitForm(ButtonKey.Return);
		}

		/// <summary>画面情報更新処理</summary>
		protected virtual void ViewUpdate(int nType)
		{
		}

		/// <summary>測定値更新処理</summary>
		protected virtual void PatchDataUpdate(int nType)
		{
			CLab.Lab[] labArray = m_ColorimeterCtrl.GetLineData(nType);
			int patchNum = GetPatchInfo(PatchInfo.PatchNum);
			if (labArray != null)
			{
				for (int i = 0; i < labArray.Length; i++)
				{
					int index = CurrentLineNo * patchNum + i;

					// 測色値を格納
					m_ColorimetryLabArray[index] = labArray[i];

					// ColorimetryLabとStdLabの比較
					CPatch.PatchType kind = (IsWithinLimitOfNormal(m_PatchLabArray[index], labArray[i]))
							? CPatch.PatchType.Fill : CPatch.PatchType.Failure;

					m_PatchDispArray[index] = GetDisplayData(labArray[i], kind);
				}
			}
		}

		/// <summary>測色パッチライン描画処理</summary>
		/// <param name="dispDataArray">表示用パッチデータ配列</param>
		/// <param name="left">Left座標</param>
		/// <param name="top">Top座標</param>
		/// <param name="spacing">ライン間のスペース</param>
		protected void DrawPatchLines(Graphics g, DisplayData[] dispDataArray, int left, int top, int spacing)
		{
			// dispDataArray must hold at least lines * patchNum entries, laid out line by line.
			int lines = GetPatchInfo(PatchInfo.Line);
			int patchNum = GetPatchInfo(PatchInfo.PatchNum);
			CPatch patch = new CPatch(g);

			for (int i = 0; i < lines; i++)
			{
				for (int j = 0; j < patchNum; j++)
				{
					var dispData = dispDataArray[i * patchNum + j];

					// パッチ描画開始位置を計算
					int x = j * CPatch.PATCH_WIDTH + left;
					int y = i * (CPatch.PATCH_HEIGHT + spacing) + top;

					// パッチ描画
					patch.DrawPatch(dispData.type, dispData.rgb.R, dispData.rgb.G, dispData.rgb.B, x, y);
				}
			}
		}

		/// <summary>OKボタン有効判定</summary>
		protected bool IsOKButtonEnabled(DisplayData[] dispDataArray)
		{
			// True only when every patch is Fill; an empty array also gives true.
			bool enabled = true;
			for (int i = 0; i < dispDataArray.Length; i++)
			{
				if (dispDataArray[i].type != CPatch.PatchType.Fill)
				{
					enabled = false;
				}
			}

			return enabled;
		}

		/// <summary>カラリメトリーパッチ情報取得</summary>
		/// <param name="info">Index</param>
		/// <returns>インデックステータスに指定された要素の値</returns>
		protected int GetPatchInfo(PatchInfo info)
		{
			try
			{
				// Read once and cached; a failed read returns null, which is not kept, so the next
				// call reads again. Any failure, including an index past the array, yields 0.
				if (m_PatchInfo == null)
				{
					m_PatchInfo = ReadPatchInfo();
				}
				return m_PatchInfo[(int)info];
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>カラリメトリーパッチ情報Read</summary>
		/// <returns>カラリメトリーパッチ情報(Line,LeftSkipNum,PatchNum,RightSkipNum)</returns>
		private int[] ReadPatchInfo()
		{
			int[] intArray = null;
			string instring = String.Empty;
			string key = String.Empty;

			try
			{
				CIni cIni = new CIni();

				cIni.SetIniFilePath(GetColorimetryDat());

				instring = cIni.GetIniString("PATCH_DATA", "KEY_FORMAT");
				// The %02d placeholder in KEY_FORMAT is replaced with the two-digit key from
				// GetKeyNo to name the entry holding this chart's layout.
				key = instring.Replace("%02d", GetKeyNo());

				instring = cIni.GetIniString("PATCH_DATA", key);
				// Values are split on single spaces in PatchInfo order; an entry that does not
				// parse, such as one left by a double space, stays 0. Example: "6 1 10 1" gives 6
				// lines and 10 patches per line.
				string[] list = instring.Split(' ');

				intArray = new int[list.Length];
				for (int i = 0; i < list.Length; i++)
				{
					//数値変換
					int.TryParse(list[i], out intArray[i]);
				}
			}
			catch
			{
				return null;
			}

			return (int[])intArray.Clone();
		}

		/// <summary>表示用パッチデータ初期化</summary>
		/// <param name="labArray">標準Labテーブル</param>
		protected DisplayData[] GetInitialDispDataArray(CLab.Lab[] labArray)
		{
			// Every patch starts as Dark in its standard colour; an exception during conversion
			// returns null rather than a partly filled array.
			DisplayData[] array = new DisplayData[labArray.Length];

			try
			{
				for (int i = 0; i < labArray.Length; i++)
				{
					// RGBカラーに変換
					array[i] = GetDisplayData(labArray[i], CPatch.PatchType.Dark);
				}
			}
			catch 
			{
				return null;
			}

			return (DisplayData[])array.Clone();
		}


		#region CLab系メソッド

		/// <summary>表示用パッチ配列データ取得</summary>
		/// <param name="labData">測定パッチLab値</param>
		/// <param name="type">該当判定結果</param>
		/// <returns>表示用データ</returns>
		protected DisplayData GetDisplayData(CLab.Lab labData, CPatch.PatchType type)
		{
			DisplayData data = new DisplayData();
			CLab cLab = new CLab();
			CLab.RGB rgb = new CLab.RGB();

			//　測定値をRGBに変換
			cLab.LabToRGB(labData, out rgb);
			data.type = type;
			data.rgb = rgb;

			return data;
		}

		/// <summary>標準Lab値と測定値の差が表示される色差以内かの判定</summary>
		/// <param name="baseLab">基準となるパッチLab値</param>
		/// <param name="targetLab">測定パッチLab値</param>
		/// <returns>色差判定結果</returns>
		private bool IsWithinLimitOfNormal(CLab.Lab baseLab, CLab.Lab targetLab)
		{
			CLab cLab = new CLab();
			bool result = false;
			double dbDeltaE = 0.0;

			//色差取得
			cLab.DeltaE(baseLab, targetLab, out dbDeltaE);

			// STD値との色差が表示色差以下か判定
			if (dbDeltaE <= m_DispDeltaE)
			{
				result = true;
			}

			return result;
		}

		#endregion

		#endregion

		#region Utility

		/// <summary>
		/// キーNo取得
		/// </summary>
		/// <returns>キーNo</returns>
		protected string GetKeyNo()
		{
			// Chart 0 gives key "00" and any higher chart number gives "01".
			return Math.Min(1, m_ChartTypeNo).ToString("00");
		}

		/// <summary>
		/// StandardLabのパスを取得
		/// </summary>
		protected string GetStandardLab()
		{
			// Path tables are indexed by chart first and colorimeter second.
			return m_StdLabList[m_ChartTypeNo][m_ColorimeterTypeNo];
		}

		/// <summary>
		/// MeasurementLabのパスを取得
		/// </summary>
		protected string GetMeasurementLab()
		{
			return m_MeasureLabList[m_ChartTypeNo][m_ColorimeterTypeNo];
		}

		/// <summary>
		/// パッチ数量等が定義されているColorimetry.datのパスを取得
		/// </summary>
		protected string GetColorimetryDat()
		{
			return m_DatFileList[m_ChartTypeNo][m_ColorimeterTypeNo];
		}

		/// <summary>
		/// UploadAppInfo.datのパスを取得
		/// </summary>
		protected string GetUploadAppInfoDat()
		{
			// UploadAppInfo.datファイルを送信して、
			// どの機種の分光測色機で測色しているか判別する為。

			return m_UploadAppInfoList[(int)CModuleDef.Chart.Correct][m_ColorimeterTypeNo];
		}

		/// <summary>
		/// 検証レベルの判定
		/// </summary>
		/// <returns>検証レベル(OK, WARN, NG)</returns>
		private string GetEZiSVerifyLevel()
		{
			string standardLabPath = this.GetStandardLab();
			string measurementLabPath = this.GetMeasurementLab();
			string msg = String.Empty;

			msg = "StandardLab    Path:[" + standardLabPath + "]";
			CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
			msg = "MeasurementLab Path:[" + measurementLabPath + "]";
			CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

			string level = String.Empty;
			double deltaE = Double.MaxValue;
			CLab cLab = new CLab();
			// DeltaE2000 compares the two Lab files; an error skips grading and gives level "2".
			CLab.Error err = cLab.DeltaE2000(standardLabPath, measurementLabPath, out deltaE);
			if (err == CLab.Error.OK)
			{
				// The grade is returned as "0" for OK, "1" for WARNING and "2" for anything else.
				switch (GetVerifyResult(deltaE, m_ColorimeterTypeNo))
				{
					case (int)CModuleDef.VerifyResult.OK:
						return "0";

					case (int)CModuleDef.VerifyResult.WARNING:
						return "1";

					default:                            // JudgeSystem.GrayBalance.NG
						return "2";
				}
			}

			msg = "Verify Failure, ErrorCode = " + err.ToString();
			CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
			CSingleton.Log.FileOut();

			return "2";
		}

		/// <summary>
		/// カラリメトリー結果表示
		/// </summary>
		/// <param name="level">検証結果</param>
		private void ShowColorimetryResultDialog(string level)
		{
			string message = String.Empty;
			// Unrecognised levels such as "255" share the level "2" message.
			switch (level)
			{
				case "0":
					message = CSingleton.Msg.GetMessage(41664);
					break;

				case "1":
					message = CSingleton.Msg.GetMessage(8592);
					break;

				case "2":
				default:
					message = CSingleton.Msg.GetMessage(41665);
					break;
			}

			CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2516_CONFIRM_RESULT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK, message);
		}

		/// <summary>測色モードチャート指定変数取得</summary>
		protected int ChartTypeNo
		{
			get 
			{
				return m_ChartTypeNo;
			}
		}

		/// <summary>カラリメトリー現在ラインN番号</summary>
		protected int CurrentLineNo
		{
			get
			{
				return m_CurrentLineNo;
			}
			set
			{
				// The old value becomes PastLineNo on every set, even an unchanged one. Example:
				// set 0, then 1 → current 1, past 0; setting 1 again makes past 1.
				m_PastLineNo = m_CurrentLineNo;
				m_CurrentLineNo = value;
			}
		}

		/// <summary>カラリメトリー 1つ前の読み取りラインN番号</summary>
		protected int PastLineNo
		{
			get
			{
				return m_PastLineNo;
			}
		}

		/// <summary>分光測色機終了処理と各画面へ遷移</summary>
		/// <param name="btnKey">ボタン押下情報</param>
		protected void ExitForm(ButtonKey btnKey)
		{
			// 分光測色機の終了処理
			EndColorimetry();

			// 画面遷移処理
			ScreenTransition(btnKey);
		}

		#endregion

		#region Initialize

		/// <summary>Viewの初期化</summary>
		private void InitializeControl()
		{
			// 多言語対応
			m_MsgReadLine = CSingleton.Msg.GetMessage(41632);
			// OK starts enabled only in translater mode, where nothing is measured.
			btnOK.Text = CSingleton.Msg.GetMessage(3878);
			btnReturn.Text = CSingleton.Msg.GetMessage(20125);

			// 解析モード時のみOKボタンを有効にする
			btnOK.Enabled = CSingleton.Inf.IsTranslaterMode;
		}

		#endregion
	}
}
