/*
 * Hosts the program's MDI container: its constructor runs the boot sequence, then child screens
 * are shown one at a time inside it until the process exits. When not stand-alone, boot receives
 * calibration data, copies or merges the calibration status file and sends it, creates the CLB
 * file in factory mode, and checks and repairs both files; any exception logs, shows an error and
 * exits. Load gets the first child from CChildFormControl, and each child's TransitionEvent comes
 * back to ScreenTransition, which swaps children or ends the process. Every exit path, including
 * WM_CLOSE and the offline IPC message, goes through ExitProcess, which saves state, flushes the
 * log and calls Environment.Exit.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace PrinterCalibration
{
    public class frmMdiBase : frmBase
    {
        private const int	WINDOW_SIZE_WIDTH	= 800;
        private const int	WINDOW_SIZE_HEIGHT	= 650;

        /// <summary>
        /// IPC message ID that OffLineCallBack treats as an offline notice; it is also passed to
        /// ExitProcess as the exit code, so that exit ends with 0xD000 = 53248.
        /// </summary>
        private const uint	MSG_ID_OFFLINE		= 0xD000;
        
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer1;
        private frmBase				m_frmChild;
        private CChildFormControl	m_ChildCtrl;
        private frmFFTitleBar		m_frmFFTitleBar;
        #region Enum
        /// <summary>
        /// Values passed to Environment.Exit through ExitProcess.
        /// </summary>
        public enum ExitCode {
            Normal = 0,
            OffLine = 1,
            ExceptionError = 2,
            ExitProcessException = 3
        }
        
        /// <summary>
        /// Bit flags OR'd together by CheckAndRepaireCalibrationFiles; repairing both files gives 1
        /// | 2 = 3.
        /// </summary>
        private enum RepaireFileID {
            None	= 0,
            CalibStDat	= 1,
            CLBDat		= 2
        }
        #endregion Enum

        #region Win32API

        private const int WM_CLOSE			= 0x0010;
        private const int WM_DISPLAYCHANGE	= 0x007E;
        private const int WM_SYSCOMMAND		= 0x0112;
        private const int SC_MOVE			= 0xF010;
        private const int SC_MINIMIZE		= 0xF020;
        private const int SC_CLOSE			= 0xF060;

        [DllImport("user32.dll", EntryPoint = "EnumWindows")]
        private static extern int EnumWindows(EnumWindowsDelegate lpEnumFunc, int lParam);

        [DllImport("user32.dll", EntryPoint = "IsWindowVisible")]
        private static extern int IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Auto)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = false)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        #endregion

        #region Delegate
        /// <summary>
        /// Callback for EnumWindows; returning nonzero keeps the enumeration going.
        /// </summary>
        private delegate int EnumWindowsDelegate(IntPtr hWnd, int lParam);
        
        private delegate void OffLineDelegate();
        #endregion

        protected override void Dispose(bool disposing)
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// The timer gets its 500 ms interval here but is neither enabled nor given a Tick handler;
        /// both happen in Shown, in FF mode only.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMdiBase));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            // 
            // frmMdiBase
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(794, 618);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MaximizeBox = false;
            this.Name = "frmMdiBase";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmMdiBase";
            this.Shown += new System.EventHandler(this.frmMdiBase_Shown);
            this.Load += new System.EventHandler(this.frmMdiBase_Load);
            this.ResumeLayout(false);

        }
        #endregion

        #region Public
        /// <summary>
        /// Equivalent to passing false, so the startup and error dialogs are shown.
        /// </summary>
        public frmMdiBase()
            : this(false)
        {
        }
        #endregion
        /// <summary>
        /// When false, WndProc drops the system minimize command; set through MinimizeEnabled.
        /// </summary>
        private bool m_isMinimizeEnabled = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmMdiBase(bool isXmlUploadMode)
        {
            // Covers the whole boot; any exception ends in the catch below, which always exits the
            // process.
            try {
                // Runs first so the controls exist; Initialize then sets the outer Size, replacing
                // the designer's client size.
                InitializeComponent();

                // 初期化(起動失敗時に Exit する様にしているため、最初に行う)
                Initialize();

                // 起動ログ
                StartLog();

                if (CSingleton.Inf.IsBootModeNormal == false) {
                    throw new Exception("BootMode Error, /M=" + CSingleton.Inf.BootMode);
                }
                if (CSingleton.Inf.IsStandAlone == false) {
                    // スタンドアロンでない(L/D)場合は、通信を使用する

                    // L/DのPLCに対し、起動中通知を行う
                    if (isXmlUploadMode == false) {
                        // This startup dialog stays open through the file steps below and is
                        // closed by CloseDialog afterwards, or in the catch on failure.
                        CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41706_STARTINGUP, true);
                    }
                    // PLCから初期パラメータファイル(CalibData???.dat)を受信
                    ReceiveCalibrationFile();

                    // In translator mode the status file is neither copied nor sent here.
                    if (CSingleton.Inf.IsTranslaterMode == false) {
                        // マット調整キャリブデータ(CalibSt??.dat)をダウンロード用フォルダにコピー
                        CopyCalibStatusDat();

                    } else {
                        // マット調整のプリンタ翻訳は、詳細より初めて行う
                    }
                    
                    if (CSingleton.Inf.IsFactoryMode == true) {
                        // 工場入力の場合はマット調整キャリブデータ(CalibSt??.dat)をバックアップ用フォルダにもコピー
                        CopyFactoryCalibStatusDat();

                        // Calib???.dat作成
                        CreateCLBdat();
                    }

                    // The file check is skipped in XML upload mode, as are its dialogs.
                    if (isXmlUploadMode == false) {
                        // ファイルチェック実施
                        int ret = CheckAndRepaireCalibrationFiles();
                        // ret is the RepaireFileID bitmask; 3 is logged as "11(binary)", meaning
                        // both files were rebuilt.
                        if (ret != 0) {
                            // 修復してたら、Fileチェックエラーを出力して、再起動を促す
                            string strMsg = "*** File Check Error *** Repaired:[" + 
                                            Convert.ToString(ret, 2) + "(binary)]";
                            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                            CMsgDialog.CloseDialog();
                            CMsgDialog.ShowErrDialog(this,
                                                    CMsgIniDef.ErrorID.ERR_2520_FILE_REPAIRED, 
                                                    ret,
                                                    CMsgDialog.Level.Attention,
                                                    CMsgDialog.DispBtn.OK);
                        }
                    }
                    // Reached whether or not a repair happened, so the startup dialog is always
                    // closed on success.
                    CMsgDialog.CloseDialog();
                }
                
                if (CSingleton.Inf.IsEnabledEZiS == true) {
                    // メインメニューMENU(M54010)で設定した情報を格納
                    CSingleton.Inf.SetUpEZiSInfo();
                }
                
                
            } catch (Exception ex) {
                string strMsg = "*** !!! Module Boot Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                CSingleton.Log.FileOut();

                CMsgDialog.CloseDialog();
                if (isXmlUploadMode == false) {
                    CMsgDialog.ShowErrDialog(this, 
                                            CMsgIniDef.ErrorID.ERR_7402_REINSTALL,
                                            CMsgDialog.Level.Error,
                                            CMsgDialog.DispBtn.OK);
                }
                // ExitProcess ends in Environment.Exit, so the constructor never returns after a
                // boot failure.
                ExitProcess((int)ExitCode.ExceptionError);
            }
        }

        #region Private

        /// <summary>
        /// 初期化
        /// </summary>
		private void Initialize()
		{
            FormResize();

            // スタートポジションのセット
            if (CSingleton.Inf.IsStandAlone == false &&
                CSingleton.Inf.BootMode != (int)CModuleDef.BootMode.FF &&
                (CSingleton.Inf.StartPosition.IsEmpty == false)) {
                StartPosition = FormStartPosition.Manual;
                Left = CSingleton.Inf.StartPosition.X;
                Top = CSingleton.Inf.StartPosition.Y;
            } else {
                StartPosition = FormStartPosition.CenterScreen;
            }

			CPathManager pathManager = new CPathManager(CSingleton.Inf.BootMode, 
														CSingleton.Inf.SerialNo);
			// ファイル削除の権限を付与。
			CFileUtility.SetFullControl(new DirectoryInfo(pathManager.Folder.Common));

            // Runs before the language file name is read, which in stand-alone mode comes from
            // CSingleton.Module.
            CSingleton.Module.ReadStateInfo();


            // 言語ファイルを取得しメッセージクラスに設定
            string msgPath = "." + 
                            pathManager.Folder.MSG + "\\" + 
                            GetLanguageFileName();
            CSingleton.Msg.SetMsgIniFilePath(msgPath);

			// ボタンタイトル読込
			CSingleton.Ctrl.Initialize();

            if (CSingleton.Inf.IsStandAlone == false) {
                // 自班コントローラとプロセス間通信を行う
                CSingleton.Com.SetOffLineCallbackFunc(this.OffLineCallBack);
                CSingleton.Com.Start();
            }
        }

        /// <summary>
        /// 起動解像度からウィンドウサイズを行います
        /// </summary>
        private void FormResize()
        {
            // 起動時の解像度に応じた画面サイズを指定する
            this.Size = new Size(WINDOW_SIZE_WIDTH , WINDOW_SIZE_HEIGHT );
        }

        /// <summary>
        /// PLCからキャリブレーションデータを受信します
        /// </summary>
        private void ReceiveCalibrationFile()
        {
            const string FM_MSG = "Receive CalibrationData Failure";

            CCommunication.Error comRet = CSingleton.Com.ReceiveCBData(true);
            // Any result other than OK throws, and the constructor's catch exits with
            // ExceptionError.
            if (comRet != CCommunication.Error.OK) {
                throw new Exception(FM_MSG);
            }
        }

        /// <summary>
        /// CalibSt??.datをコピーして、PLCに送信します
        /// </summary>
		private void CopyCalibStatusDat()
		{ 
            const string FM_MSG = "Send CalibStatusDat Failure";

            int bootMode = CSingleton.Inf.BootMode;
            string serialNo = CSingleton.Inf.SerialNo;
            CPathManager pathManager = new CPathManager(bootMode, serialNo);
            string calibStDatDstDirPath = pathManager.CalibStDatPath;
            string calibStDatSrcFilePath = CSingleton.Inf.CalibStatusDatPath;

            // If the destination file exists with the same major and minor version, the method
            // returns before sending anything.
            if (File.Exists(calibStDatDstDirPath)) {
                // CalibStatus.datが既にある場合は、バージョンが同じならコピーを行わない
                if (IsEqualCalibStatusDatVersion(calibStDatSrcFilePath, calibStDatDstDirPath)) {
                    return;
                }
                // バージョンが違う場合は、前回の値を引き継ぐため、Mergeを行う
                string strMsg = "Merge CalibStatusDat, Base:[" +
                                calibStDatSrcFilePath + "], Src:[" +
                                calibStDatDstDirPath + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
                // Merges into the existing destination path so values already there can carry over
                // into the new version's layout.
                CCalibStatusDat.FileMerge(calibStDatDstDirPath,
                                        calibStDatSrcFilePath,
                                        calibStDatDstDirPath);
            } else {
                string strMsg = "Copy CalibStatusDat, Src:[" +
                                calibStDatSrcFilePath + "], Dst:[" +
                                calibStDatDstDirPath + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
                // Reached when the destination is missing, including after
                // CheckAndRepaireCalibrationFiles deletes a bad file.
                CFileUtility.CopyFile(calibStDatSrcFilePath, calibStDatDstDirPath, false);
            }

            // The copied or merged file is sent; a failed send throws.
            CCommunication.Error comRet = CSingleton.Com.SendFile(calibStDatDstDirPath);
            if (comRet != CCommunication.Error.OK) {
                throw new Exception(FM_MSG);
            }
		}

        /// <summary>
        /// CalibStatus.datのバージョンが等しいかをチェックします
        /// </summary>
        /// <param name="calibStDat1">CalibStatus.datへのパス</param>
        /// <param name="calibStDat2">CalibStatus.datへのパス</param>
        /// <returns>バージョンが等しい場合[true]</returns>
        private bool IsEqualCalibStatusDatVersion(string calibStDat1, string calibStDat2)
        {
            // Only the path is relevant here; each file is read just for its version, and the read
            // results are not checked.
            CCalibStatusDat clbDat1 = new CCalibStatusDat(0, string.Empty, calibStDat1);
            CCalibStatusDat clbDat2 = new CCalibStatusDat(0, string.Empty, calibStDat2);

            clbDat1.ReadCalibStatusDat();
            clbDat2.ReadCalibStatusDat();

            // Only major and minor are compared; versions 1.02 and 1.03 differ, 1.02 and 1.02
            // match.
            if (clbDat1.FileVersion.Major == clbDat2.FileVersion.Major &&
                clbDat1.FileVersion.Minor == clbDat2.FileVersion.Minor) {
                // バージョンが等しい場合
                return true;
            }

            // 以下バージョンが違う場合の処理
            string strMsg = "CalibStatusDat Version Not Equal";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
            // Minor is padded to two digits, so 1 and 2 are logged as "1.02".
            strMsg = " -> Version = " + 
                    clbDat1.FileVersion.Major + "." + clbDat1.FileVersion.Minor.ToString("00") + 
                    ", Path:[" + calibStDat1 + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
            strMsg = " -> Version = " + 
                    clbDat2.FileVersion.Major + "." + clbDat2.FileVersion.Minor.ToString("00") + 
                    ", Path:[" + calibStDat2 + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);

            return false;
        }

        /// <summary>
        /// 工場調整にてCalibSt??.datをフォーマットフォルダ内にある場合、オールクリアするためにコピー(1度だけ)
        /// </summary>
        private void CopyFactoryCalibStatusDat()
        {
            int bootMode = CSingleton.Inf.BootMode;
            string serialNo = CSingleton.Inf.SerialNo;

            CPathManager pathManager = new CPathManager(bootMode, serialNo);
            string formatCalibSt01DatPath = pathManager.FactoryCalibStatusDatPath;
            // Copies only while the target is missing, so after the first factory boot it is left
            // as is.
            if (File.Exists(formatCalibSt01DatPath) == false) {
                string strMsg = "CalibSt*.dat Not Found -> Copy:[" + formatCalibSt01DatPath + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
                CFileUtility.CopyFile(CSingleton.Inf.CalibStatusDatPath, formatCalibSt01DatPath, false);
            }
        }

        /// <summary>
        /// CLBデータ作成
        /// </summary>
        private void CreateCLBdat()
        {
            int bootMode = CSingleton.Inf.BootMode;
            string printerName = CSingleton.Inf.PrinterName;
            string serialNo = CSingleton.Inf.SerialNo;

            CCLBdat calibDat = new CCLBdat(bootMode, serialNo);
            string calibDatPath = calibDat.DatPath;
            // Nothing is done, and nothing is sent, when the CLB file already exists.
            if (File.Exists(calibDatPath) == false) {
                // 元データcalibData???.datがあれば、プリンタ情報だけ書き換えてコピーする
                string baseDatPath = CSingleton.Inf.CalibrationDatPath;
                if (File.Exists(baseDatPath)) {
                    string strMsg = "Copy CalibrationDat, Src:[" + baseDatPath + "], Dst:[" + calibDatPath + "]";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
                    CFileUtility.CopyFile(baseDatPath, calibDatPath, false);

                    // After copying the base data, the printer name and serial number are written
                    // into the copy.
                    CCLBdat.Error clbRet = calibDat.WriteDefaultPrinterInfo(printerName, serialNo);
                    if (clbRet != CCLBdat.Error.OK) {
                        throw new Exception("Write Default PrinterInfo Failure");
                    }
                } else {
                    string strMsg = "CLB*.dat Not Found -> Create:[" + calibDatPath + "]";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
                    CCLBdat.Error clbRet = calibDat.CreateCLBdat(printerName, serialNo);
                    if (clbRet != CCLBdat.Error.OK) {
                        throw new Exception("Create CLB*.dat Failure");
                    }
                }

                // 測色器編集情報 格納
                CPathManager printerPath = new CPathManager(bootMode, serialNo);
                System.Collections.Generic.List<string[]> colorimeterList = printerPath.GetCorrectDatList(0);
                // GetLatestFileIndex gives -1 when there is no usable entry, and then no
                // colorimeter is written.
                int colorimeterIndex = CFileUtility.GetLatestFileIndex(colorimeterList[1]);  // 一覧から最新のものを取得
                if (colorimeterIndex != -1) {
                    calibDat.WriteDefaultColorimeter(printerPath.Folder.GetColorimeterFolderName(colorimeterIndex));
                }

                // Sent once, whether the file was copied from the base data or newly created.
                const string FM_MSG = "Send CLB*.dat Failure";
                CCommunication.Error comRet = CSingleton.Com.SendFile(calibDatPath);
                if (comRet != CCommunication.Error.OK) {
                    throw new Exception(FM_MSG);
                }
            }
        }

		private int CheckAndRepaireCalibrationFiles()
		{
			// Starts at 0; a nonzero result means a file was rebuilt.
			int repairedFlag = 0;

			CPathManager pManager = new CPathManager(CSingleton.Inf.BootMode, 
													 CSingleton.Inf.SerialNo);
			// CalibStatus.dat をファイルチェック
			CCalibStatusDat calibStDat = new CCalibStatusDat(CSingleton.Inf.BootMode, 
															 CSingleton.Inf.SerialNo, 
															 pManager.CalibStDatPath);
			CCalibStatusDat.Error calibStRet = calibStDat.ReadCalibStatusDat();
			// A missing status file is not a repair case; only a file that exists and reports an
			// error is rebuilt.
			if (calibStRet != CCalibStatusDat.Error.FileNotFound) {
				if (calibStDat.IsError() == true) {
					// ファイルが無い以外の読み込みエラーの場合、修復を試み再通知を行う
					CFileUtility.DeleteFile(pManager.CalibStDatPath);
					// After the delete, CopyCalibStatusDat finds no destination, so it copies a
					// fresh file and sends it.
					CopyCalibStatusDat();
					repairedFlag |= (int)RepaireFileID.CalibStDat;
				}
			}

			// Calib???.dat をファイルチェック
			CCLBdat clbDat = new CCLBdat(CSingleton.Inf.BootMode, 
										 CSingleton.Inf.SerialNo);
			// A missing CLB file is not checked or rebuilt here.
			if (File.Exists(clbDat.DatPath)) {
				// ファイルが存在している場合は、ファイルを確認する
				if (clbDat.IsError() == true) {
					// 読み込みエラーの場合は、修復を試み再通知を行う
					CFileUtility.DeleteFile(clbDat.DatPath);
					// After the delete, CreateCLBdat sees the file as missing and rebuilds and
					// resends it.
					CreateCLBdat();
					repairedFlag |= (int)RepaireFileID.CLBDat;
				}
			}

			return repairedFlag;
		}

        private void frmMdiBase_Load(Object sender, EventArgs e)
        {
            // Mono raises Load again when the FF title bar sets ShowInTaskbar, which recreates
            // this window's handle.
            if (m_ChildCtrl != null) {
                return;
            }
            try {
                ChangeBackColor();

                // 初回の遷移先を取得する
                BtnEventArgs dispInfo = new BtnEventArgs();
                // Assigned before the title bar is created, so a repeated Load sees it set and
                // returns at once.
                m_ChildCtrl = new CChildFormControl();
                m_frmChild = m_ChildCtrl.GetNextChild(null, dispInfo);
                if (CSingleton.Inf.IsDirectColorimetry == true) {
                    if (m_frmChild == null) {
                        int colorimeter = (int)dispInfo.colorimeter;
                        // With no first child in direct colorimetry mode, an initialize result of
                        // 0 for that colorimeter ends the process normally.
                        if (CSingleton.Ctrl.InitializeResult[colorimeter] == 0) {
                            ExitProcess((int)ExitCode.Normal);
                        }
                    }
                }

                ShowChild();

                if (CSingleton.Inf.BootMode == (int)CModuleDef.BootMode.FF) {
                    // The title bar uses the font and character set from the current message file
                    // and is shown after the first child.
                    m_frmFFTitleBar = new frmFFTitleBar(this,
                        CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_3000_FONT),
                        CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_3018_CHARSET));

                    m_frmFFTitleBar.Show();
                }

                // Called after the title bar exists so its text is set too.
                SetWindowTitle();
            } catch (Exception ex) {
                string strMsg = "*** !!! MdiBase Load Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                CSingleton.Log.FileOut();
                CMsgDialog.ShowErrDialog(this,
                                        CMsgIniDef.ErrorID.ERR_7402_REINSTALL,
                                        CMsgDialog.Level.Error,
                                        CMsgDialog.DispBtn.OK);
                ExitProcess((int)ExitCode.ExceptionError);
            }
        }

        private void frmMdiBase_Shown(object sender, EventArgs e)
        {
            if (CSingleton.Inf.IsStandAlone == false) {
                // 自班コントローラに対し、起動完了通知を行う
                CSingleton.Com.BootCompleted();
            }

            // Setting TopMost and clearing it brings the window to the front without leaving it
            // always on top; DoEvents lets the change be processed in between.
            TopMost = true;
            Application.DoEvents();
            TopMost = false;

            if (CSingleton.Inf.BootMode == (int)CModuleDef.BootMode.FF) {
                // FFモードのみタイマーを使用する
                timer1.Tick += new EventHandler(timer1_Tick);
                timer1.Enabled = true;
            }
        }

        /// <summary>
        /// Fires every 500 ms until both this form and the FF title bar are visible. It then
        /// brings this form to the front once, activates the bar, and stops. m_frmFFTitleBar was
        /// created in Load, which runs before Shown.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (this.Visible == true) {
                if (m_frmFFTitleBar.Visible == true) {
                    TopMost = true;
                    Application.DoEvents();
                    TopMost = false;
                    // Raised last: under Mono an owned window is not kept above its owner, and
                    // Activate changes no stacking order without a window manager.
                    m_frmFFTitleBar.Activate();
                    m_frmFFTitleBar.BringToFront();
                    timer1.Enabled = false;
                }
            }
        }

        /// <summary>
        /// MDIの背景をフォーム背景色に合わせて変更する
        /// </summary>
        private void ChangeBackColor()
        {
            MdiClient mdiClient = GetMdiClient(this);
            if (mdiClient != null) {
                // Gives the MDI client area the same color as the form; Invalidate repaints it.
                mdiClient.BackColor = this.BackColor;
                mdiClient.Invalidate();
            }
        }

        /// <summary>
        /// MDIの背景を変更するためにMdiClientを取得する
        /// </summary>
        private MdiClient GetMdiClient(Form target)
        {
            // Returns the first MdiClient among the form's direct controls, or null when there is
            // none.
            foreach (Control ctrl in target.Controls) {
                if (ctrl is MdiClient) {
                    return (MdiClient)ctrl;
                }
            }
            return null;
        }

        private string GetLanguageFileName() {
            // Direct colorimetry always uses CSingleton.Inf, even when stand-alone.
            if (CSingleton.Inf.IsDirectColorimetry == true) {
                return CSingleton.Inf.LanguageFile;
            }
            if (CSingleton.Inf.IsStandAlone == true) {
                return CSingleton.Module.LanguageFile;
            }
            return CSingleton.Inf.LanguageFile;
        }

        /// <summary>
        /// 子画面の表示を行う
        /// </summary>
        private void ShowChild()
        {
            // Removing before adding keeps the handler attached once if the same form is shown
            // again.
            m_frmChild.TransitionEvent  -= new KeyButtonEventHandler(ScreenTransition);
            m_frmChild.TransitionEvent  += new KeyButtonEventHandler(ScreenTransition);

            Application.DoEvents();

            // Set before Show so the child opens inside this container.
            m_frmChild.MdiParent = this;

            // 起動モードによる子画面の調整
            ChangeChildProperties();

            m_frmChild.Show();

            string mesg = "[Show] " + m_frmChild.Name;
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);
        }

        /// <summary>
        /// 子画面を起動モードによる画面サイズに変更する
        /// </summary>
        private void ChangeChildProperties()
        {
            // The child fills the client area minus the 3D border on each side; with a client
            // width of 794 and a 2-pixel border, 794 - 4 = 790.
            m_frmChild.Width = this.ClientRectangle.Width - SystemInformation.Border3DSize.Width * 2;
            m_frmChild.Height = this.ClientRectangle.Height - SystemInformation.Border3DSize.Height * 2;

            // 起動モードによるフォント変更
            m_frmChild.ChangeAllFont(m_frmChild,
                CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_3000_FONT),
                CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_3018_CHARSET));
        }

        /// <summary>
        /// ウィンドウタイトルの設定を行う
        /// </summary>
        private void SetWindowTitle()
        {
            this.Text = m_ChildCtrl.GetWindowTitle(m_frmChild);
            if (CSingleton.Inf.BootMode == (int)CModuleDef.BootMode.FF && m_frmFFTitleBar != null) {
                m_frmFFTitleBar.SetText(this.Text);
            }

            string mesg = "[Title] " + this.Text;
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);
        }

        /// <summary>
        /// 画面遷移を行う
        /// </summary>
        /// <param name="sender">操作された画面</param>
        /// <param name="e">ボタン押下時情報</param>
        public void ScreenTransition(Object sender, BtnEventArgs e)
        {
            try {
                ScreenTransitionLog(sender, e);
                // The sender is cast to frmBase, so a sender of another type throws and ends the
                // process through the catch.
                frmBase frmNext = m_ChildCtrl.GetNextChild((frmBase)sender, e);

                if (frmNext != null) {
                    // 次の画面がある場合は、現在の画面を終了して、画面遷移を行う

                    this.m_frmChild.Close();
                    // The old child is closed and disposed before the field is replaced, so only
                    // one child is open at a time.
                    m_frmChild.Dispose();
                    m_frmChild = frmNext;
                    ShowChild();
                    SetWindowTitle();
                } else if (sender is frmM5582_Menu || 
                            (sender is frmM5583_Operation && CSingleton.Inf.IsFactoryMode == true) ||
                            (sender is frmColorimetryChild && CSingleton.Inf.IsDirectColorimetry == true)) {
                    // 次の画面がない場合は、プロセスを終了する
                    ExitProcess((int)ExitCode.Normal);
                }
            } catch (Exception ex) {
                string strMsg = "*** !!! Screen Transition Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                CSingleton.Log.FileOut();
                ExitProcess((int)ExitCode.ExceptionError);
            }
        }


        /// <summary>
        /// プロセス終了処理
        /// </summary>
        public void ExitProcess(int exitCode)
        {
            try {
                // Skips a child that is already disposed, as one closed during a transition would
                // be.
                if (m_frmChild != null && (m_frmChild.IsDisposed == false)) {
                    m_frmChild.Dispose();
                }
                CSingleton.Ctrl.Release();
                
                CSingleton.Module.SaveStateInfo(CSingleton.Inf.IsStandAlone);

                if (CSingleton.Inf.IsStandAlone == false) {
                    CSingleton.Com.SendPosition(this.Left, this.Top);
                }
                CSingleton.Com.End();

            } catch {
                // Any failure during cleanup replaces the exit code with ExitProcessException; the
                // finally block still runs.
                exitCode = (int)ExitCode.ExitProcessException;

            } finally {
                string mesg = "ExitCode = " + exitCode;
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO , mesg);
                mesg = "<<<  End  >>>";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO , mesg);
                CSingleton.Log.FileOut();

                if (CSingleton.Inf.BootMode == (int)CModuleDef.BootMode.FF && m_frmFFTitleBar != null) {
                    // The title bar is detached from this form before it is disposed, then closed
                    // on its own.
                    m_frmFFTitleBar.Owner = null;
                    base.Dispose();
                    m_frmFFTitleBar.Close();
                } else {
                    base.Dispose();
                }
                // Never returns; code after any ExitProcess call does not run.
                System.Environment.Exit(exitCode);
            }
        }

        /// <summary>
        /// 起動時ログ出力を行う
        /// </summary>
        private void StartLog()
        {
            string mesg = "<<< Start >>>";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);

            Assembly	execAssy	= Assembly.GetExecutingAssembly();
            FileVersionInfo	fvi	= FileVersionInfo.GetVersionInfo(execAssy.Location);
			mesg = "Module:[" + fvi.OriginalFilename + " Ver" + fvi.FileVersion + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);

            // Logs the full command line the process was started with.
            mesg = "Args:[" + System.Environment.CommandLine + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);

            mesg = "IsStandAlone:[" + CSingleton.Inf.IsStandAlone + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);

            mesg = "Language File:[" + GetLanguageFileName() + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);
        }

        /// <summary>
        /// 画面遷移のログ出力を行う
        /// </summary>
        /// <param name="sender">操作された画面</param>
        /// <param name="e">ボタン押下時情報</param>
        private void ScreenTransitionLog(object sender, BtnEventArgs e)
        {
            string mesg = "Screen Transition";
            // The sender's name is logged only when it is a frmBase.
            if (sender is frmBase) {
                mesg += ", sender:[" + ((frmBase)sender).Name + "]";
            }
            mesg += ", Button:[" + e.btnKey + "], Chart:[" + e.chart + 
                    "], Colorimeter:[" + e.colorimeter + "], CalibIndex:[" + e.calibIndex + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);
        }
        #endregion

        protected int OffLineCallBack(object obj)
        {
            ZENROTIX.IPC.TIpcData	ipc;
            try {
                ipc = (ZENROTIX.IPC.TIpcData)obj;
                uint msgID = ipc.messageID;
                switch (msgID) {
                    case MSG_ID_OFFLINE:
                        // Off Line 
                        this.Invoke(new OffLineDelegate(this.OffLineProcess), new object[]{});
                        break;
                    default :
                        break;
                }
            } catch {
            }
            // Returns 1 for every message, including unknown IDs and failed casts.
            return 1;
        }
             
        private void OffLineProcess()
        {
            CloseSubWindows();
            // Lets the close commands just sent be processed before the error dialog opens.
            Application.DoEvents();
            CMsgDialog.ShowErrDialog(this,
                                CMsgIniDef.ErrorID.ERR_2504_OFFLINE,
                                CMsgDialog.Level.Attention,
                                CMsgDialog.DispBtn.OK);
            ExitProcess((int)MSG_ID_OFFLINE);
        }
             
        private void CloseSubWindows()
        {
            EnumWindows((hWnd, lParam) => {
                StringBuilder cn = new StringBuilder(255);
                // Only visible windows with a non-empty title are considered; titles are read into
                // a 255-character buffer.
                if (IsWindowVisible(hWnd) != 0 && GetWindowText(hWnd, cn, cn.Capacity) != 0) {
                    int processId;
                    GetWindowThreadProcessId(hWnd, out processId);
                    if (Process.GetCurrentProcess().Id == processId) {	// プロセスIDを比較
                        // Windows of this process are closed unless their title equals this form's
                        // title, so the main window is skipped.
                        if (this.Text != cn.ToString()) {	// フォームタイトルと違う場合
                            SendMessage(hWnd, WM_SYSCOMMAND, new IntPtr(SC_CLOSE), IntPtr.Zero);
                        }
                    }
                }
                // Always continues the enumeration, so every top-level window is checked.
                return 1;
            }, 0);
        }

        #region override for messages
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg) {
            case WM_DISPLAYCHANGE:
                // Resets the fixed size after a display change, then lets default handling run.
                FormResize();
                base.WndProc(ref m);
                break;
            
            case WM_CLOSE:
                // WM_CLOSE never reaches the base handler: sub windows are closed and the process
                // exits with Normal.
                CloseSubWindows();
                ExitProcess((int)ExitCode.Normal);
                break;
            
            case WM_SYSCOMMAND:
                if (CSingleton.Inf.BootMode == (int)CModuleDef.BootMode.FF &&
                    (m.WParam.ToInt32() & 0xFFF0) == SC_MOVE) { 	// 移動メニュー
                    break;
                } else if (m_isMinimizeEnabled == false &&
                    m.WParam.ToInt32() == SC_MINIMIZE) {	// 最小化
                    break;
                } else if (m.WParam.ToInt32() == SC_CLOSE) { 	// 閉じるメニュー
                    break;
                }
                base.WndProc(ref m);
                break;

            default :
                base.WndProc(ref m);
                break;
            }
        }
        #endregion

        #region Public Member

        /// <summary>
        /// Controls whether WndProc lets the minimize command through.
        /// </summary>
        public bool MinimizeEnabled {
            get { return m_isMinimizeEnabled; }
            set { m_isMinimizeEnabled = value; }
        }
        #endregion
    }
}
