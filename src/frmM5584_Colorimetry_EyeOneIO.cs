/*
 * Runs an automated Eye-One IO scan as a form built on the Eye-One measuring screen.
 * StartColorimetry reads the IO settings and runs the device setup on a worker thread. The Shown
 * handler then scans line by line on another worker, retrying lines whose patches are not all
 * filled, and asks the user whether to measure again. Each worker reports through m_ThreadResult
 * and signals m_Event, while ThreadProcessing keeps the UI thread pumping messages. The cancel
 * button and offline notifications set m_isCancel, which the scan loop and the Shown handler check
 * between steps.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace PrinterCalibration
{
	public class frmM5584_Colorimetry_EyeOneIO : frmM5584_Colorimetry_EyeOne
	{
		#region const

		/// <summary>
		/// Passed to WaitForObject as the timeout to mean "wait until signalled"; any other value
		/// is a limit in milliseconds.
		/// </summary>
		private const int INFINITE = -1;

		#endregion

		#region フォームデザイナ設定の変数

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnDummy;

		#endregion

		#region private

		private CControl_EyeOneIO m_I1iOctrl;
		private CEyeOneIOSettingInfo m_I1iOinfo;

		/// <summary>
		/// Created anew by each ThreadProcessing call and null between calls; the worker method
		/// signals it from its finally block.
		/// </summary>
		private AutoResetEvent m_Event = null;
		/// <summary>
		/// Written by the worker just before it signals m_Event, and returned by ThreadProcessing
		/// once the wait ends.
		/// </summary>
		private int m_ThreadResult = CErrorInfo.OK;
		/// <summary>
		/// Set by the cancel confirmation or by an offline notification. Read between scan lines
		/// and after each scan pass.
		/// </summary>
		private bool m_isCancel = false;

		#endregion

		/// <summary>
		/// Used with Invoke so the worker thread can update controls on the UI thread.
		/// </summary>
		private delegate void ChangeCurrentLineDelegate(int nextLineNo);
		private delegate void ViewUpdateDelegate(int nReadPatchNum);

		/// <summary>
		/// フォームで使用しているリソースを破棄します。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnDummy = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnReturn ※フォームデザイナ設定
			// 
			this.btnReturn.Visible = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(585, 550);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(150, 30);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnDummy
			// 
			this.btnDummy.Location = new System.Drawing.Point(385, 550);
			this.btnDummy.Name = "btnDummy";
			this.btnDummy.Size = new System.Drawing.Size(150, 30);
			this.btnDummy.TabIndex = 4;
			this.btnDummy.UseVisualStyleBackColor = true;
			// 
			// frmM5584_Colorimetry_EyeOneIO
			// 
			// AutoScaleDimensions/AutoScaleMode come from the EyeOne screen; set again here, Mono rescales the patch-line buttons off their rows
			this.ClientSize = new System.Drawing.Size(790, 614);
			this.Controls.Add(this.btnDummy);
			this.Controls.Add(this.btnCancel);
			this.Name = "frmM5584_Colorimetry_EyeOneIO";
			this.Text = "frmM5584_Colorimetry_EyeOneIO";
			this.Shown += new System.EventHandler(this.frmM5584_Colorimetry_EyeOneIO_Shown);
			this.Controls.SetChildIndex(this.btnOK, 0);
			this.Controls.SetChildIndex(this.btnReturn, 0);
			this.Controls.SetChildIndex(this.lblGuideMsg, 0);
			this.Controls.SetChildIndex(this.btnCancel, 0);
			this.Controls.SetChildIndex(this.btnDummy, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		#region コンストラクタ・デストラクタ

		/// <summary>
		/// InitializeComponent must run first because InitializeControl sets the text of the
		/// buttons it creates.
		/// </summary>
		public frmM5584_Colorimetry_EyeOneIO(Form dlgOwner, Int32 calibIndex, CModuleDef.Chart chart, CModuleDef.Colorimeter colorimeter)
			: base(dlgOwner, calibIndex, chart, colorimeter)
		{
			InitializeComponent();

			InitializeControl();
		}

		#endregion

		#region 測色 起動時初期化 -> StartColorimetry

		/// <summary>
		/// 測色スタート処理を行います。
		/// </summary>
		/// <param name="dlgOwner">親ダイアログ</param>
		/// <returns>成否</returns>
		protected override Int32 StartColorimetry(Form dlgOwner)
		{
			Int32 ret = CErrorInfo.OK;

			// The shared colorimeter control must be an Eye-One IO instance here; any other type
			// makes this cast throw.
			m_I1iOctrl = (CControl_EyeOneIO)m_ColorimeterCtrl;
			m_I1iOctrl.PatchNum = GetPatchInfo(frmColorimetryChild.PatchInfo.PatchNum);

			try
			{
				CMsgDialog.ShowDialog(dlgOwner, CMsgIniDef.MsgID.ID_41718_COLORIMETER_INITIALIZING);

				//EyeOneIOをEyeOneから変更したので、新規でEyeOneIO用設定情報を読み込む
				m_I1iOinfo = new CEyeOneIOSettingInfo();
				m_I1iOinfo.ReadEyeOneIOSetting(CSingleton.Inf.BootMode, ChartTypeNo);

				//----------------------------------------
				//測色設定
				ret = ThreadProcessing(new ThreadStart(ColorimetrySetting));
				// Any non-OK code from the setup worker becomes an exception carrying the code in
				// hex, so callers see setup failure only as a throw.
				if (ret != CErrorInfo.OK)
				{
					throw new Exception("<Eye-One IO> ColorimetrySetting Failure = 0x" + ret.ToString("X"));
				}
				//----------------------------------------

				//測色日時を記録する(Offset測色の日時はCalibrationModel.FinishCalibrationで記録する)
				CSingleton.Module.CalibDateTimeEyeOne = DateTime.Now;
				String dispText = "<Eye-One IO> Calibrate DateTime:[" + DateTime.Now.ToString() + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, dispText);

				CMsgDialog.CloseDialog();
			}
			catch
			{
				// Closes the initializing dialog before rethrowing so it does not stay open after
				// a failure.
				CMsgDialog.CloseDialog();
				throw;
			}

			return ret;
		}

		/// <summary>
		/// Runs on the worker thread started by ThreadProcessing. The steps run in this order:
		/// connection check, reset, preset with the notify callback, move home, calibrate with
		/// retries, then speed and position options. Each failing step throws with its code left in
		/// ret.
		/// </summary>
		private void ColorimetrySetting()
		{
			int ret = CErrorInfo.OK;
			string logText = String.Empty;

			try
			{
				// 測色機の有無
				if (!m_I1iOctrl.IsConnected())
				{
					throw new Exception("Colorimeter Not Connected");
				}

				//リセット
				ret = m_I1iOctrl.Reset();
				if (ret != CErrorInfo.OK)
				{
					throw new Exception("Reset Failure = 0x" + ret.ToString("X"));
				}

				// Kept in a field so the delegate handed to the device stays referenced;
				// notifications then reach OnNotifyProc.
				m_Notify = new CColorimeterControl.NotifyDelegate(Notify);
				ret = m_I1iOctrl.PresetSetting(m_Notify);
				if (ret != CErrorInfo.OK)
				{
					throw new Exception("Preset Setting Failure = 0x" + ret.ToString("X"));
				}

				//一旦原点位置に戻す。
				ret = m_I1iOctrl.GoToHomePosition();
				if (ret != CErrorInfo.OK)
				{
					throw new Exception("GoToHomePosition Failure = 0x" + ret.ToString("X"));
				}


				//ログ出力
				logText = string.Empty;
				// Writing to file right away keeps the log on disk even if the device call that
				// follows hangs or fails.
				logText = "*** DEBUG LOG *** <Eye-One IO> Calibrate..., CalibrationRetryMax[" + m_I1iOinfo.CalibrationRetryMax + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logText);
				CSingleton.Log.FileOut();

				//校正
				for (int i = 0; i < m_I1iOinfo.CalibrationRetryMax; i++)
				{
					// Tries up to CalibrationRetryMax times with a short pause between attempts.
					// With a maximum of zero, no calibration runs and ret keeps the home-move
					// result.
					ret = m_I1iOctrl.Calibrate();
					if (ret == CErrorInfo.OK)
					{
						break;
					}

					Sleep(100);
				}

				// After the loop, ret holds the last attempt's code, so a final failure is
				// reported even if earlier attempts produced other codes.
				if (ret != CErrorInfo.OK)
				{
					throw new Exception("Calibrate Failure = 0x" + ret.ToString("X"));
				}

				//オプション情報を設定
				m_I1iOctrl.SetOptionValue(CControl_EyeOneIO.OptionType.MoveSpeed, m_I1iOinfo.MoveSpeed);
				m_I1iOctrl.SetOptionValue(CControl_EyeOneIO.OptionType.ScanSpeed, m_I1iOinfo.ScanSpeed);
				m_I1iOctrl.SetOptionValue(CControl_EyeOneIO.OptionType.ScanDelay, m_I1iOinfo.ScanDelay);

				//ログ出力
				logText = "*** DEBUG LOG *** <Eye-One IO> GetOptionValue, MoveSpeed[" + m_I1iOctrl.GetOptionValue(CControl_EyeOneIO.OptionType.MoveSpeed) +
					"] ScanSpeed[" + m_I1iOctrl.GetOptionValue(CControl_EyeOneIO.OptionType.ScanSpeed) +
					"] ScanDelay[" + m_I1iOctrl.GetOptionValue(CControl_EyeOneIO.OptionType.ScanDelay) + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logText);
				CSingleton.Log.FileOut();

				//オプション情報を設定
				m_I1iOctrl.SetOptionProperty(CControl_EyeOneIO.OptionType.UseVisorCoordinate, m_I1iOinfo.IsUseVisorCoordinate);
				m_I1iOctrl.SetOptionProperty(CControl_EyeOneIO.OptionType.HoldPosition, m_I1iOinfo.IsHoldPosition);

				//ログ出力
				logText = "*** DEBUG LOG *** <Eye-One IO> GetOptionProperty, IsUseVisorCoordinate[" + m_I1iOctrl.GetOptionProperty(CControl_EyeOneIO.OptionType.UseVisorCoordinate) +
					"] IsHoldPosition[" + m_I1iOctrl.GetOptionProperty(CControl_EyeOneIO.OptionType.HoldPosition) +
					"]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logText);
				CSingleton.Log.FileOut();
			}
			catch (Exception ex)
			{
				// A throw that was not a device code, such as the connection check, leaves ret OK.
				// It is replaced with Int32.MinValue so the caller still sees a failure.
				if (ret == CErrorInfo.OK)
				{
					ret = Int32.MinValue;
				}

				logText = "*** !!! <Eye-One IO> ColorimetrySetting Exception !!! ***, Msg=\"" + ex.Message + "\"";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logText);
				CSingleton.Log.FileOut();
			}
			finally
			{
				// Must always run; ThreadProcessing waits with no timeout and would not return
				// without this signal.
				m_ThreadResult = ret;
				m_Event.Set();
			}
		}

		#endregion

		#region Notifyスレッド

		/// <summary>
		/// 測色機からNotifyされたとき
		/// </summary>
		/// <param name="nMsg">CCommonDef.EyeOneMsg NotifyMsgの#定義</param>
		/// <param name="nType">CCommonDef.EyeOneMsg NotifyMsgの#定義</param>
		/// <returns>OK：Success、その他：Fail</returns>
		protected override Int32 OnNotifyProc(int nMsg, int nType)
		{
			string LogText;

			// Serialises notification handling on the lock object shared with the base form.
			lock (m_LockObject)
			{
				LogText = String.Empty;
				try
				{
					switch (nMsg)
					{
						case (int)CControl_EyeOneIO.NotifyMsg.Offline:
							LogText = "<Eye-One IO> Colorimeter OffLine. Shown[" + m_isFormShown + "]";
							// Before the form is shown, an offline event only sets the flag. The
							// Shown handler then shows the offline message.
							if (!m_isFormShown)
							{
								//Shown中にOffLineになった場合は、Return時に判定するようにする
								m_isCancel = true;
								break;
							}

							CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, LogText);
							CSingleton.Log.FileOut();
							OffLineCancel();
							break;

						case (int)CControl_EyeOneIO.NotifyMsg.Error:
							LogText = "<Eye-One IO> Error : 0x" + nType.ToString("X");
							break;

						default:
							LogText = "<Eye-One IO> Unknown Msg : 0x" + nMsg.ToString("X");
							break;
					}
				}
				catch (Exception ex)
				{
					LogText = "<Eye-One IO> *** !!! NotifyThread Exception !!! ***, Msg=\"" + ex.Message + "\"";
				}

				// The text set in each branch, including the pre-shown offline case, is written
				// out here.
				if (!String.IsNullOrEmpty(LogText))
				{
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, LogText);
					CSingleton.Log.FileOut();
				}
			}

			// Always reports OK to the device layer, whatever the message was.
			return CErrorInfo.OK;
		}

		/// <summary>
		/// Shows the offline error, then sets the cancel flag so the running scan stops at the next
		/// line.
		/// </summary>
		private void OffLineCancel()
		{
			CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2448_COLORIMETER_OFFLINE, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
			string LogText = "*** !!! <Eye-One IO> Colorimeter OffLine -> Cancel !!! ***";
			CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, LogText);
			CSingleton.Log.FileOut();

			m_isCancel = true;
		}

		#endregion

		#region GUIイベント

		/// <summary>
		/// Cancel ボタン [クリックイベント]
		/// </summary>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベント引数</param>
		private void btnCancel_Click(object sender, EventArgs e)
		{
			try
			{
				string LogText = "Cancel Button Click";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, LogText);

				//調整・補正値を適用する時はOffsetキャンセル時警告メッセージ＋Offsetキャンセルボタン
				DialogResult result = DialogResult.No;
				// Only the Correct and Verify charts ask for confirmation. For any other chart,
				// result stays No and the click does not cancel.
				switch (ChartTypeNo)
				{
					case (int)CModuleDef.Chart.Correct:
						result = CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2416_END_COLORIMETRY_CORRECT, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
						break;

					case (int)CModuleDef.Chart.Verify:
						result = CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2437_END_COLORIMETRY_VERIFY, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
						break;
				}

				if (result == DialogResult.Yes)
				{
					m_isCancel = true;
				}
			}
			catch (Exception ex)
			{
				string LogText = "*** !!! Cancel Button Click Exception !!! ***, Msg=\"" + ex.Message + "\"";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, LogText);
				CSingleton.Log.FileOut();
			}
		}

		/// <summary>
		/// フォーム表示完了時に呼ばれる処理
		/// (表示が完了した時に発生します。)
		/// </summary>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベント引数</param>
		private void frmM5584_Colorimetry_EyeOneIO_Shown(object sender, EventArgs e)
		{
			// Drives the whole measurement once the form is visible. On success it clicks OK; on
			// cancel or declined retry it exits through Return.
			Int32 result = CErrorInfo.OK;

			try
			{
				string logText = String.Empty;
				logText = "*** DEBUG LOG *** <Eye-One IO> Auto Colorimetry Start";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logText);
				CSingleton.Log.FileOut();

				//一度Eye-One OfflineでOnShown()されていないのに、スレッドが動いてしまう事象が発生したので、その対応
				if (m_isCancel)
				{
					OffLineCancel();
				}

				DialogResult dlgResult = DialogResult.Yes;
				Boolean isRetry = true;
				do
				{
					// Reset each pass so the loop repeats only when the user chooses to measure
					// again.
					dlgResult = DialogResult.Yes;
					isRetry = false;

					//測色開始
					result = ThreadProcessing(new ThreadStart(AutoColorimetry));

					// A cancel wins over any failure, so no retry prompt appears after the user or
					// an offline event cancelled.
					if (m_isCancel)
					{
						dlgResult = DialogResult.No;
					}
					else if (result != CErrorInfo.OK ||
							 !IsAllDataInRange())
					{
						logText = "*** DEBUG LOG *** <Eye-One IO> Auto Colorimetry NG, result != 0 [" + result + "] or AllDataInRange = false";
						CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logText);
						CSingleton.Log.FileOut();

						// A retry runs AutoColorimetry again, which skips lines already fully
						// filled, so only failed lines are rescanned.
						dlgResult = CMsgDialog.ShowMessageDialog(this, "測色に失敗している箇所があります。\n再測色しますか？", CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo);
						if (dlgResult == DialogResult.Yes)
						{
							isRetry = true;
						}
					}

				} while (isRetry);

				logText = "*** DEBUG LOG *** <Eye-One IO> Auto Colorimetry End, CancelBtnClick = " + m_isCancel + ", DialogResult = " + dlgResult;
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logText);
				CSingleton.Log.FileOut();

				if (dlgResult == DialogResult.No)
				{
					ExitForm(ButtonKey.Return);
				}
				else
				{
					btnOK.PerformClick();
				}
			}
			catch (Exception ex)
			{
				string logText = "*** !!! <Eye-One IO> Shown Exception !!! ***, Msg=\"" + ex.Message + "\"";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logText);
				CSingleton.Log.FileOut();
			}
		}

		#endregion

		#region オートスキャン起動

		/// <summary>
		/// パッチを測色を行います。
		/// </summary>
		private void AutoColorimetry()
		{
			// Runs on the worker thread. It moves along each patch line from StartX to EndX at a
			// computed Y, and always returns the head home in finally.
			Int32 ret = CErrorInfo.OK;
			float StartX, StartY, EndX, EndY, height;
			ViewUpdateDelegate viewUpdate = new ViewUpdateDelegate(ViewUpdate);
			ChangeCurrentLineDelegate changeCurrentLine = new ChangeCurrentLineDelegate(ChangeCurrentLine);
			string LogText = String.Empty;

			try
			{
				//スキャン範囲
				StartX = m_I1iOinfo.StartPosition.X;
				StartY = m_I1iOinfo.StartPosition.Y;
				EndX = m_I1iOinfo.EndPosition.X;
				EndY = m_I1iOinfo.EndPosition.Y;

				//1ライン移動量算出
				height = (EndY - StartY) / (GetPatchInfo(frmColorimetryChild.PatchInfo.Line) - 1);

				//ログ
				LogText = string.Empty;
				LogText = "*** DEBUG LOG *** <Eye-One IO> AutoColorimetry, " +
					"Start[" + StartX + ", " + StartY + "] " +
					"End[" + EndX + ", " + EndY + "] " +
					"height = " + height + ", " +
					"Line[" + GetPatchInfo(frmColorimetryChild.PatchInfo.Line) +
					"] LineColorimetryRetryMax[" + m_I1iOinfo.LineColorimetryRetryMax + "]";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, LogText);
				CSingleton.Log.FileOut();

				//オートスキャン
				int retryCnt = 0;
				// l advances only when a line is done or out of retries, so a line can be scanned
				// several times in a row.
				for (int l = 0; l < GetPatchInfo(frmColorimetryChild.PatchInfo.Line); )
				{
					// A cancel ends the loop with OK, because the Shown handler treats the cancel
					// flag, not the result, as the outcome.
					if (m_isCancel)
					{
						ret = CErrorInfo.OK;
						break;
					}

					// Lines whose patches are all filled are skipped, which makes a repeated run
					// rescan only incomplete lines.
					if (IsLineDataInRange(l))
					{
						l++;
						continue;
					}

					//ログ出力
					LogText = "*** DEBUG LOG *** <Eye-One IO> AutoColorimetry ScanLine = " + l + ", Y = " + (StartY + l * height);
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, LogText);
					CSingleton.Log.FileOut();

					// Invoke blocks until the UI thread runs the delegate; WaitForObject's message
					// pumping is what lets that happen.
					this.Invoke(changeCurrentLine, l);

					float y = StartY + l * height;
					// Start and end share the same Y, so each scan is a horizontal pass along one
					// line.
					ret = m_I1iOctrl.AutoScan(StartX, y, EndX, y);
					if (ret != CErrorInfo.OK)
					{
						throw new Exception("AutoScan Failure = 0x" + ret.ToString("X") + ", Line:[" + (l + 1) + "]");
					}

					this.Invoke(viewUpdate, GetPatchInfo(frmColorimetryChild.PatchInfo.PatchNum));

					// A line moves on when it fills or when retryCnt exceeds
					// LineColorimetryRetryMax - 1. With a maximum of 3, that is up to four scans
					// of one line; with 0, it is a single scan.
					if (IsLineDataInRange(l) || retryCnt > (m_I1iOinfo.LineColorimetryRetryMax - 1))
					{
						l++;
						retryCnt = 0;
					}
					else
					{
						retryCnt++;
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions that were not scan codes get Int32.MinValue so the caller sees a
				// failure.
				if (ret == CErrorInfo.OK)
				{
					ret = Int32.MinValue;
				}

				LogText = "*** !!! <Eye-One IO> AutoColorimetry Exception !!! ***, Msg=\"" + ex.Message + "\"";
				CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, LogText);
				CSingleton.Log.FileOut();
			}
			finally
			{
				//最後にホームポジションに戻す
				// A failed scan keeps its code; the move's code is kept only when the scan succeeded.
				Int32 homeRet = m_I1iOctrl.GoToHomePosition();
				if (homeRet != CErrorInfo.OK)
				{
					LogText = "*** !!! <Eye-One IO> AutoColorimetry Exception !!! ***, GoToHomePosition Failure = 0x" + homeRet.ToString("X");
					CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, LogText);
					CSingleton.Log.FileOut();
				}
				if (ret == CErrorInfo.OK)
				{
					ret = homeRet;
				}

				// Signalled last so the waiting UI thread reads the final combined result.
				m_ThreadResult = ret;
				m_Event.Set();
			}
		}

		/// <summary>
		/// Ignores line numbers at or past the line count. Otherwise it records the current line,
		/// checks the radio button GetNextLineNo picks and repaints at once.
		/// </summary>
		private void ChangeCurrentLine(Int32 nextLineNo)
		{
			//最後のラインの時はViewされない
			if (nextLineNo < GetPatchInfo(frmColorimetryChild.PatchInfo.Line))
			{
				CurrentLineNo = nextLineNo;
				m_radBtnPatchLineNo[GetNextLineNo(CurrentLineNo)].Checked = true;
				this.Refresh();
			}
		}

		/// <summary>
		/// A line counts as measured only when every patch in it has type Fill. With zero patches
		/// per line it returns true.
		/// </summary>
		private bool IsLineDataInRange(int lineNo)
		{
			bool isInRange = true;

			int patchNum = GetPatchInfo(frmColorimetryChild.PatchInfo.PatchNum);
			for (int p = 0; p < patchNum; p++)
			{
				int patchNo = lineNo * patchNum + p;
				isInRange &= (m_PatchDispArray[patchNo].type == CPatch.PatchType.Fill);
			}

			return isInRange;
		}

		/// <summary>
		/// True only when every line passes IsLineDataInRange. The Shown handler uses it to decide
		/// whether to offer a retry.
		/// </summary>
		private bool IsAllDataInRange()
		{
			bool isInRange = true;

			for (int l = 0; l < GetPatchInfo(frmColorimetryChild.PatchInfo.Line); l++)
			{
				isInRange &= IsLineDataInRange(l);
			}

			return isInRange;
		}

		#endregion

		#region マルチスレッド処理

		/// <summary>
		/// 指定した処理をマルチスレッドで実行する。
		/// </summary>
		/// <param name="start">マルチスレッドでさせたい処理の始まりポイント</param>
		/// <returns>CErrorInfo.OK:正常 その他：異常出力タイムアウト 直接戻り値としてErrorInfoで帰ってくるスレッドもある</returns>
		private int ThreadProcessing(ThreadStart start)
		{
			// In translator mode no thread or device call runs; the method just pauses and reports
			// OK.
			if (CSingleton.Inf.IsTranslaterMode)
			{
				Sleep(1500);
				return CErrorInfo.OK;
			}

			System.Threading.Thread thread;

			// The worker sets this same field, so only one ThreadProcessing call can run at a
			// time.
			using (m_Event = new AutoResetEvent(false))
			{
				try
				{
					thread = new System.Threading.Thread(start);
					if (thread == null)
					{
						throw new Exception("Create Thread Failure.");
					}

					// The UI thread does not block here. WaitForObject keeps processing messages
					// so Invoke calls and button clicks from the worker's run are handled.
					thread.Start();

					// スレッドに設定した処理が終了するまで制御を戻さない
					WaitForObject(m_Event, INFINITE);
				}
				catch
				{
					// A failure to start or wait reports Int32.MinValue instead of a stale result
					// from an earlier run.
					m_ThreadResult = Int32.MinValue;
				}
				finally
				{
					m_Event.Close();
				}
			}

			// Cleared so no later code uses the disposed event.
			m_Event = null;

			// メッセージループを回す
			Application.DoEvents();

			// スレッドの結果を返却
			return m_ThreadResult;
		}

		/// <summary>
		/// 指定したオブジェクトがシグナル状態になるか指定されたタイムアウト時間を経過するまで、呼び出し側のスレッドを待機させます
		/// </summary>
		/// <param name="obj">シグナル状態になるのを待機するオブジェクト システムによってアクセスされるすべてのオブジェクト インスタンスは、WaitForObject メソッドのパラメータとして使用できます。</param>
		/// <param name="timeOutmsec">待機時間(ミリ秒)</param>
		private void WaitForObject(AutoResetEvent obj, int timeOutmsec)
		{
			// Polls the event every millisecond and calls Application.DoEvents between polls. With
			// a timeout, the event is set before returning once the limit passes.
			DateTime start = DateTime.Now;
			TimeSpan now = TimeSpan.Zero;

			// シグナル状態になるか、タイムアウト時間を経過するまでループ
			while (true)
			{
				now = DateTime.Now - start;

				// タイムアウト時間を指定している場合で、経過時間が超えたか？
				if (timeOutmsec != INFINITE)
				{
					if (now.TotalMilliseconds > timeOutmsec)
					{
						// タイムアウトしたので、待機スレッドを開放して リターン
						obj.Set();
						return;
					}
				}

				// シグナル状態になったかチェック
				if (obj.WaitOne(0, false))
				{
					// シグナル状態になったので、リターン
					return;
				}

				// メインスレッドを１ms待機させる
				System.Threading.Thread.Sleep(1);

				// メッセージループを回す
				Application.DoEvents();
			}
		}

		#endregion

		/// <summary>
		/// Switches the shared colorimeter control back to the plain Eye-One library when leaving
		/// the form; the result is only logged.
		/// </summary>
		protected override void EndColorimetry()
		{
			//DLL読み込み（測色フォームから戻る際にEye-OneからIOへの切り替えをしちゃうと何もインストールしていないPCでは落ちるので戻りの時にする）
			CSingleton.Ctrl.LoadEyeOneLibrary(new CControl_EyeOne());
			string logText = "*** DEBUG LOG *** <Eye-One IO> LoadEyeOneLibrary[Eye-One]";
			CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logText);
			CSingleton.Log.FileOut();
			return;
		}

		/// <summary>
		/// ボタンの設定
		/// </summary>
		private void InitializeControl()
		{
			// Starts with OK, Return, Cancel, the extra button and every patch-line radio button
			// disabled. The current line is then changed only through ChangeCurrentLine during the
			// scan.
			btnOK.Enabled = false;

			btnCancel.Text = CSingleton.Msg.GetMessage(20125);
			btnDummy.Text = CSingleton.Msg.GetMessage(3878);
			btnDummy.Enabled = false;
			btnReturn.Enabled = false;
			btnCancel.Enabled = false;

			for(int i = 0; i < m_radBtnPatchLineNo.Length; i++)
			{
				m_radBtnPatchLineNo[i].Enabled = false;
			}

			return;
		}
	}
}
