/*
 * Runs the screen that imports calibration data from a .CBD archive or a CLB .dat file, and
 * exports the current work data to a .CBD archive. Reading checks the typed path and asks for
 * confirmation. An archive is then unpacked into a temporary folder and its CLB file is picked;
 * the serial number is checked, along with completeness for non-Ver1 data, before m_CCalibFileIO
 * copies the data into the work folder. When not stand-alone, the data is then sent to the device
 * and received back. Writing first receives the device data when not stand-alone, checks
 * completeness, copies the work data into the temporary folder and compresses it to the
 * destination. State is shared through CSingleton: Module keeps the last paths, Temp keeps the
 * printer info, index count and read flag, and Inf supplies the mode, serial and stand-alone
 * status; failed reads and writes become a CCalibrationFileIO.Error mapped to a sub number on one
 * failure dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace PrinterCalibration
{
    /// <summary>
    /// ファイル入出力画面クラス
    /// </summary>
    public class frmM5585_FileIO : frmChild
    {
        #region 定数

        /// <summary>LHA拡張子</summary>
        private const string LHA_EXTENSION = ".CBD";

        /// <summary>DAT拡張子</summary>
        private const string DAT_EXTENSION = ".dat";

        #endregion

        #region 列挙型

        /// <summary>
        /// 転送タイプ
        /// </summary>
        private enum TransferType
        {
            /// <summary>送信</summary>
            Send,

            /// <summary>受信</summary>
            Receive,
        }

        #endregion

        #region メンバー変数

        /// <summary>必要なデザイナー変数です。</summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Each path text box drives the enabled state of its data button through TextChanged, and
        /// its Leave handler completes a partial path into a file name.
        /// </summary>
        private System.Windows.Forms.TextBox txtReadingPath;
        private System.Windows.Forms.TextBox txtWritingPath;
        private System.Windows.Forms.Label lblReading;
        private System.Windows.Forms.Label lblWriting;
        private System.Windows.Forms.GroupBox grpDataReading;
        private System.Windows.Forms.GroupBox grpDataWriting;
        private System.Windows.Forms.Button btnRefReading;
        private System.Windows.Forms.Button btnRefWriting;
        private System.Windows.Forms.Button btnDataReading;
        private System.Windows.Forms.Button btnDataWriting;
        private System.Windows.Forms.Button btnReturn;
        protected System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

        /// <summary>キャリブレーションファイル入出力</summary>
        private CCalibrationFileIO m_CCalibFileIO;

        #region Dispose用

        /// <summary>
        /// 使用しているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; the dialogs created by the click
            // handlers are disposed by their own using blocks.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region 初期化

        /// <summary>
        /// InitializeComponent
        /// デザイナーでサポートされたメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.grpDataReading = new System.Windows.Forms.GroupBox();
            this.lblReading = new System.Windows.Forms.Label();
            this.btnDataReading = new System.Windows.Forms.Button();
            this.btnRefReading = new System.Windows.Forms.Button();
            this.txtReadingPath = new System.Windows.Forms.TextBox();
            this.grpDataWriting = new System.Windows.Forms.GroupBox();
            this.lblWriting = new System.Windows.Forms.Label();
            this.btnDataWriting = new System.Windows.Forms.Button();
            this.btnRefWriting = new System.Windows.Forms.Button();
            this.txtWritingPath = new System.Windows.Forms.TextBox();
            this.btnReturn = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.grpDataReading.SuspendLayout();
            this.grpDataWriting.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpDataReading
            // 
            this.grpDataReading.Controls.Add(this.lblReading);
            this.grpDataReading.Controls.Add(this.btnDataReading);
            this.grpDataReading.Controls.Add(this.btnRefReading);
            this.grpDataReading.Controls.Add(this.txtReadingPath);
            this.grpDataReading.Location = new System.Drawing.Point(45, 280);
            this.grpDataReading.Name = "grpDataReading";
            this.grpDataReading.Size = new System.Drawing.Size(700, 220);
            this.grpDataReading.TabIndex = 1;
            this.grpDataReading.TabStop = false;
            this.grpDataReading.Text = "grpDataReading";
            // 
            // lblReading
            // 
            this.lblReading.AutoSize = true;
            this.lblReading.Location = new System.Drawing.Point(27, 61);
            this.lblReading.Name = "lblReading";
            this.lblReading.Size = new System.Drawing.Size(74, 16);
            this.lblReading.TabIndex = 3;
            this.lblReading.Text = "lblReading";
            // 
            // btnDataReading
            // 
            this.btnDataReading.Location = new System.Drawing.Point(470, 160);
            this.btnDataReading.Name = "btnDataReading";
            this.btnDataReading.Size = new System.Drawing.Size(200, 30);
            this.btnDataReading.TabIndex = 2;
            this.btnDataReading.Text = "btnDataReading";
            this.btnDataReading.UseVisualStyleBackColor = true;
            this.btnDataReading.Click += new System.EventHandler(this.btnDataReading_Click);
            // 
            // btnRefReading
            // 
            this.btnRefReading.Location = new System.Drawing.Point(520, 76);
            this.btnRefReading.Name = "btnRefReading";
            this.btnRefReading.Size = new System.Drawing.Size(150, 30);
            this.btnRefReading.TabIndex = 1;
            this.btnRefReading.Text = "btnRefReading";
            this.btnRefReading.UseVisualStyleBackColor = true;
            this.btnRefReading.Click += new System.EventHandler(this.btnRefReading_Click);
            // 
            // txtReadingPath
            // 
            this.txtReadingPath.Location = new System.Drawing.Point(30, 80);
            this.txtReadingPath.Name = "txtReadingPath";
            this.txtReadingPath.Size = new System.Drawing.Size(470, 23);
            this.txtReadingPath.TabIndex = 0;
            this.txtReadingPath.Leave += new System.EventHandler(this.txtReadingPath_Leave);
            this.txtReadingPath.TextChanged += new System.EventHandler(this.txtReadingPath_TextChanged);
            // 
            // grpDataWriting
            // 
            this.grpDataWriting.Controls.Add(this.lblWriting);
            this.grpDataWriting.Controls.Add(this.btnDataWriting);
            this.grpDataWriting.Controls.Add(this.btnRefWriting);
            this.grpDataWriting.Controls.Add(this.txtWritingPath);
            this.grpDataWriting.Location = new System.Drawing.Point(45, 45);
            this.grpDataWriting.Name = "grpDataWriting";
            this.grpDataWriting.Size = new System.Drawing.Size(700, 220);
            this.grpDataWriting.TabIndex = 0;
            this.grpDataWriting.TabStop = false;
            this.grpDataWriting.Text = "grpDataWriting";
            // 
            // lblWriting
            // 
            this.lblWriting.AutoSize = true;
            this.lblWriting.Location = new System.Drawing.Point(27, 61);
            this.lblWriting.Name = "lblWriting";
            this.lblWriting.Size = new System.Drawing.Size(67, 16);
            this.lblWriting.TabIndex = 3;
            this.lblWriting.Text = "lblWriting";
            // 
            // btnDataWriting
            // 
            this.btnDataWriting.Location = new System.Drawing.Point(470, 160);
            this.btnDataWriting.Name = "btnDataWriting";
            this.btnDataWriting.Size = new System.Drawing.Size(200, 30);
            this.btnDataWriting.TabIndex = 2;
            this.btnDataWriting.Text = "btnDataWriting";
            this.btnDataWriting.UseVisualStyleBackColor = true;
            this.btnDataWriting.Click += new System.EventHandler(this.btnDataWriting_Click);
            // 
            // btnRefWriting
            // 
            this.btnRefWriting.Location = new System.Drawing.Point(520, 76);
            this.btnRefWriting.Name = "btnRefWriting";
            this.btnRefWriting.Size = new System.Drawing.Size(150, 30);
            this.btnRefWriting.TabIndex = 1;
            this.btnRefWriting.Text = "btnRefWriting";
            this.btnRefWriting.UseVisualStyleBackColor = true;
            this.btnRefWriting.Click += new System.EventHandler(this.btnRefWriting_Click);
            // 
            // txtWritingPath
            // 
            this.txtWritingPath.Location = new System.Drawing.Point(30, 80);
            this.txtWritingPath.Name = "txtWritingPath";
            this.txtWritingPath.Size = new System.Drawing.Size(470, 23);
            this.txtWritingPath.TabIndex = 0;
            this.txtWritingPath.Leave += new System.EventHandler(this.txtWritingPath_Leave);
            this.txtWritingPath.TextChanged += new System.EventHandler(this.txtWritingPath_TextChanged);
            // 
            // btnReturn
            // 
            this.btnReturn.Location = new System.Drawing.Point(585, 550);
            this.btnReturn.Name = "btnReturn";
            this.btnReturn.Size = new System.Drawing.Size(150, 30);
            this.btnReturn.TabIndex = 2;
            this.btnReturn.Text = "btnReturn";
            this.btnReturn.UseVisualStyleBackColor = true;
            this.btnReturn.Click += new System.EventHandler(this.btnReturn_Click);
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
            this.tableLayoutPanel.TabIndex = 9;
            // 
            // frmM5585_FileIO
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(790, 614);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.btnReturn);
            this.Controls.Add(this.grpDataWriting);
            this.Controls.Add(this.grpDataReading);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmM5585_FileIO";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.grpDataReading.ResumeLayout(false);
            this.grpDataReading.PerformLayout();
            this.grpDataWriting.ResumeLayout(false);
            this.grpDataWriting.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmM5585_FileIO()
        {
            // Controls must exist before InitializeControl writes their texts and enabled states,
            // so this call comes first.
            InitializeComponent();

            m_strWindowName = CSingleton.Msg.GetMessage(2125);
            m_strWindowNo = "M5585";                        // 画面番号にリプレース

            // The file IO helper is built from the current boot mode and serial number before
            // InitializeControl, which needs it to decide whether the writing group starts
            // enabled; a stand-alone read later replaces it with one keyed to the file's serial.
            m_CCalibFileIO = new CCalibrationFileIO(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

            InitializeControl();
        }

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// 戻るボタンクリック
        /// </summary>
        /// <param name="sender">(i)object</param>
        /// <param name="e">(i)EventArgs</param>
        /// <returns>-</returns>
        private void btnReturn_Click(object sender, EventArgs e)
        {
            ScreenTransition(frmBase.ButtonKey.Return);
        }

        /// <summary>
        /// 読込パスのテキスト変更時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtReadingPath_TextChanged(object sender, EventArgs e)
        {
            // Only emptiness is checked here; whether the path is rooted, names a file and exists
            // is checked when the read button is clicked.
            btnDataReading.Enabled = !string.IsNullOrEmpty(txtReadingPath.Text);
        }

        /// <summary>
        /// 書込パスのテキスト変更時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtWritingPath_TextChanged(object sender, EventArgs e)
        {
            // As with reading, a non-empty path is enough to enable the button; rooted-path,
            // file-name and read-only checks run on click.
            btnDataWriting.Enabled = !string.IsNullOrEmpty(txtWritingPath.Text);
        }

        /// <summary>
        /// 読込パス終了処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void txtReadingPath_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtReadingPath.Text))
            {
                // An empty box is left empty, so TextChanged keeps the read button disabled
                // instead of filling in a default name.
                return;
            }

            // 読込の場合、拡張子が.CBDか.datで無ければファイル名を補完する
            if (Path.GetExtension(txtReadingPath.Text).ToLower() != LHA_EXTENSION && Path.GetExtension(txtReadingPath.Text).ToLower() != DAT_EXTENSION)
            {
                // SupplementFileName returns unchanged any path whose file name already has an
                // extension, so only a bare folder or an extension-less name is rewritten; for
                // example C:\work\calib becomes C:\work\calib.CBD, and C:\work\ gets the default
                // file name appended. Setting Text here fires TextChanged again.
                txtReadingPath.Text = SupplementFileName(txtReadingPath.Text);
            }
        }

        /// <summary>
        /// 書込パス終了処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void txtWritingPath_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtWritingPath.Text))
            {
                // Same early exit as reading, keeping an empty writing box empty.
                return;
            }

            // 書込の場合、拡張子が.CBDでなければファイル名を補完する
            if (Path.GetExtension(txtWritingPath.Text).ToLower() != LHA_EXTENSION)
            {
                // Same completion as for reading; a folder such as D:\out\ becomes D:\out\ plus
                // the default name, so a folder path is not left in the box.
                txtWritingPath.Text = SupplementFileName(txtWritingPath.Text);
            }
        }

        /// <summary>
        /// ファイルリファレンスボタン（読込）クリック
        /// </summary>
        /// <param name="sender">(i)object</param>
        /// <param name="e">(i)EventArgs</param>
        /// <returns>-</returns>
        private void btnRefReading_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog even when the catch below swallows an exception.
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                try
                {
                    string strMsg = "Reference Reading Path Button Click";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);

                    // The typed text is completed first so that the file-name and folder helpers
                    // always receive something path-like, even when the box is empty.
                    string path = SupplementFileName(txtReadingPath.Text);

                    // 設定項目
                    fileDialog.FileName = GetOfdFileName(path);
                    // GetOfdDirectoryName falls back to the desktop when the folder is missing or
                    // does not exist, so the dialog never opens on an invalid start folder.
                    fileDialog.InitialDirectory = GetOfdDirectoryName(path);
                    // Two filter entries: index 1 for archives and index 2 for CLB .dat files.
                    fileDialog.Filter = "*.CBD|*.CBD|CLB*.dat|CLB*.dat";
                    fileDialog.AddExtension = true;
                    fileDialog.RestoreDirectory = true;
                    // Existence checks are turned off so a name can be typed freely;
                    // btnDataReading_Click checks that the file exists before reading.
                    fileDialog.CheckFileExists = false;
                    fileDialog.CheckPathExists = false;

                    // データに該当する内容をフィルタに設定する
                    if (Path.GetExtension(txtReadingPath.Text).ToLower() == DAT_EXTENSION)
                    {
                        // FilterIndex is 1-based, so 2 selects the CLB*.dat entry when the current
                        // path already ends in .dat (compared in lower case).
                        fileDialog.FilterIndex = 2;
                    }

                    // 実行結果
                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // 取得したファイル名を入力
                        txtReadingPath.Text = fileDialog.FileName;
                        // The chosen path is stored right away so that InitializeControl restores
                        // it the next time this screen is built.
                        CSingleton.Module.ReadingPath = txtReadingPath.Text;

                        strMsg = "Set ReadingPath:[" + txtReadingPath.Text + "]";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
                    }
                }
                catch (Exception e_e)
                {
                    // Failures are only logged and flushed to file; no message is shown and the
                    // text box keeps its previous value.
                    string strMsg = "*** !!! Reference Reading Path Button Click Exception !!! ***, Msg=\"" + e_e.Message + "\"";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                    CSingleton.Log.FileOut();
                }
            }
        }

        /// <summary>
        /// ファイルリファレンスボタン（書込）クリック
        /// </summary>
        /// <param name="sender">(i)object</param>
        /// <param name="e">(i)EventArgs</param>
        /// <returns>-</returns>
        private void btnRefWriting_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                try
                {
                    string strMsg = "Reference Writing Path Button Click";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);

                    // Same preparation as for the reading path, but the filter below offers only
                    // archives because export always produces a .CBD file.
                    string path = SupplementFileName(txtWritingPath.Text);

                    // 設定項目
                    fileDialog.FileName = GetOfdFileName(path);
                    fileDialog.InitialDirectory = GetOfdDirectoryName(path);
                    fileDialog.Filter = "*.CBD|*.CBD";
                    fileDialog.AddExtension = true;
                    fileDialog.RestoreDirectory = true;
                    fileDialog.CheckFileExists = false;
                    fileDialog.CheckPathExists = false;

                    // 実行結果
                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // 取得したファイル名を入力
                        txtWritingPath.Text = fileDialog.FileName;
                        // Storing the path here means a later InitializeControl derives the
                        // default writing path from this folder.
                        CSingleton.Module.WritingPath = txtWritingPath.Text;

                        strMsg = "Set WritingPath:[" + txtWritingPath.Text + "]";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, strMsg);
                    }
                }
                catch (Exception err)
                {
                    // Like the reading variant, the exception is logged and flushed and the screen
                    // carries on unchanged.
                    string strMsg = "*** !!! Reference Writing Path Button Click Exception !!! ***, Msg=\"" + err.Message + "\"";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                    CSingleton.Log.FileOut();
                }
            }
        }

        #endregion

        #region 処理

        /// <summary>
        /// ファイル名の補完
        /// </summary>
        /// <param name="path">フルパス</param>
        /// <returns>補完したフルパス</returns>
        private string SupplementFileName(string path)
        {
            // An empty or null input yields an empty string, which keeps a cleared text box
            // cleared.
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            string dir = string.Empty;
            string name = string.Empty;

            try
            {
                // Path.GetDirectoryName returns null for a root such as C:\, and Path.GetFileName
                // returns an empty string for a path ending in a separator; the two checks below
                // handle these cases.
                dir = Path.GetDirectoryName(path);
                name = Path.GetFileName(path);

                // ディレクトリパスがとれなかったらパスはディレクトリ
                if (string.IsNullOrEmpty(dir))
                {
                    // When no parent folder can be found (a root or a bare name), the whole input
                    // is treated as the folder.
                    dir = path;
                }

                // ファイル名がとれなかったら、デフォルトファイル名を足して正常パス
                if (string.IsNullOrEmpty(name))
                {
                    // A separator is added only when missing, so C:\work gives C:\work\ + default
                    // name and C:\ gives C:\ + default name, never two backslashes. dir is never
                    // empty here because it was replaced by the non-empty path above.
                    if (dir.Substring(dir.Length - 1) != "\\")
                    {
                        dir = dir + "\\";
                    }

                    return dir + GetDefaultFileName();
                }

                // 拡張子がなければ、取れた部分を維持して、拡張子を足す
                if (string.IsNullOrEmpty(Path.GetExtension(name)))
                {
                    // The extension is appended to the full original path, not to name, so the
                    // folder part is kept: D:\x\calib gives D:\x\calib.CBD.
                    return path + LHA_EXTENSION;
                }
            }
            catch
            {
                // 処理なし
            }

            // Paths that already carry an extension, and paths that made a Path call throw, come
            // back unchanged.
            return path;
        }

        /// <summary>
        /// 標準ファイル名を取得する
        /// </summary>
        /// <returns>標準ファイル名</returns>
        private string GetDefaultFileName()
        {
            // In stand-alone mode no printer is known, so a wildcard is returned; in the file
            // dialog this works as a filter pattern rather than a real name.
            if (CSingleton.Inf.IsStandAlone)
            {
                return "*.CBD";
            }
            else
            {
                // The name combines the printer short name, an underscore and the serial number;
                // short name ABC with serial 123 gives ABC_123.CBD.
                return CSingleton.Inf.PrinterShortName + "_" + CSingleton.Inf.SerialNo + LHA_EXTENSION;
            }
        }

        /// <summary>
        /// OpenFileDialogに設定する初期選択ファイル名を取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetOfdFileName(string path)
        {
            try
            {
                string name = Path.GetFileName(path);

                // nullあるいは空白なら強制的に未取得状態に戻す
                if (string.IsNullOrEmpty(name))
                {
                    // The throw sends an empty name into the same fallback as a path that
                    // Path.GetFileName rejects.
                    throw new Exception("FileName is Null or Empty");
                }

                return name;
            }
            catch
            {
                // 取得できない場合は標準ファイル名を返す
                return GetDefaultFileName();
            }
        }

        /// <summary>
        /// OpenFileDialogに設定する初期親フォルダを取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string GetOfdDirectoryName(string path)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);

                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                {
                    // A folder that cannot be parsed, is empty or does not exist on disk all fall
                    // through to the desktop fallback below.
                    throw new Exception("Directory is Invalid");
                }

                return dir;
            }
            catch
            {
                // 取得できない場合はデスクトップフォルダを返す
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
        }

        /// <summary>
        /// データ読込ボタンのクリック処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btnDataReading_Click(object sender, EventArgs e)
        {
            // These three are declared outside the try so the catch can pass them to
            // GetReadErrorSubNumber; ret is set before each deliberate throw to select the sub
            // number.
            CCalibrationFileIO.Error ret = CCalibrationFileIO.Error.OK;
            bool isVer1Data = false;
            bool isStandAlone = CSingleton.Inf.IsStandAlone;

            try
            {
                // All inputs are locked while the read runs; the finally block unlocks them on
                // every exit, including cancel and failure.
                ChangeEnabled(false);

                string msg = "Data Reading Button Click, ReadingPath:[" + txtReadingPath.Text + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

                if (CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2501_READ_CONFIRMATION, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo) == DialogResult.No)
                {
                    msg = "User Cancel";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                    // Returning here skips the failure dialog; the finally block still re-enables
                    // the controls.
                    return;
                }

                // 読込ファイルパスが相対パス
                if (!Path.IsPathRooted(txtReadingPath.Text))
                {
                    // Error.Exception falls to the default case of GetReadErrorSubNumber, so a
                    // relative path shows sub number 0 (isVer1Data is still false at this point).
                    ret = CCalibrationFileIO.Error.Exception;
                    throw new Exception("ReadingPath is Relative, Path:[" + txtReadingPath.Text + "]");
                }

                // 読込ファイルパスがディレクトリ
                if (string.IsNullOrEmpty(Path.GetFileName(txtReadingPath.Text)))
                {
                    ret = CCalibrationFileIO.Error.Exception;
                    // A path ending in a separator, such as C:\work\, has no file name and is
                    // rejected here with sub number 0.
                    throw new Exception("ReadingPath is Directory, Path:[" + txtReadingPath.Text + "]");
                }

                // 読込ファイルが存在しない
                if (!File.Exists(txtReadingPath.Text))
                {
                    msg = "Reference File Not Found";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                    CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2439_FILE_NOT_FOUND, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
                    // A missing file gets its own not-found dialog and returns without going
                    // through the failure path.
                    return;
                }

                // 読込ファイルがVer1Dataか
                isVer1Data = m_CCalibFileIO.IsVer1Data(txtReadingPath.Text);

                // スタンドアロンでVer1Dataの場合エラー
                if (isStandAlone)
                {
                    if (isVer1Data)
                    {
                        ret = CCalibrationFileIO.Error.Exception;
                        // Ver1 data cannot be read in stand-alone mode; with both flags true
                        // GetReadErrorSubNumber returns 4 whatever ret holds.
                        throw new Exception("(StandAlone) Read M300Ver1CD");
                    }
                }

                // Stays true unless the user refuses to overwrite existing work data.
                bool isEnableOverwrite = true;

                // 作業ディレクトリ配下がからでなく
                if (!m_CCalibFileIO.IsEmptyWorkFolder() && !isVer1Data)
                {
                    // ユーザーキャンセル
                    if (CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2440_DATA_EXISTS, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo) == DialogResult.No)
                    {
                        // Answering No here ends the click with no read and no message, because
                        // the block below is skipped.
                        isEnableOverwrite = false;
                    }

                    msg = "Data Overwrite = " + isEnableOverwrite.ToString();
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                }

                // Ver1 data always proceeds, since its prompt was skipped above.
                if (isEnableOverwrite || isVer1Data)
                {
                    // The progress dialog is closed either below after the read or in the catch
                    // block.
                    CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41633_READING);
                    // For non-stand-alone mode ReadCalibrationData already sends the data to the
                    // device, and the receive below then fetches it back from the device.
                    ret = ReadCalibrationData(txtReadingPath.Text, isVer1Data);
                    if (ret == CCalibrationFileIO.Error.OK && !CSingleton.Inf.IsStandAlone)
                    {
                        // Uses the live IsStandAlone value rather than the copy taken at the
                        // start; ReadCalibrationData does not change it.
                        ret = FileTransfer(TransferType.Receive);
                        if (ret == CCalibrationFileIO.Error.OK)
                        {
                            // EZiSが有効の場合
                            if (CSingleton.Inf.IsEnabledEZiS)
                            {
                                CEZiSFileIO ezisFileIO = new CEZiSFileIO();
                                // Runs only after a successful send and receive, and only when the
                                // EZiS flag is on.
                                ezisFileIO.UploadCurrentApplicationInfoXml();
                            }
                        }
                    }

                    CMsgDialog.CloseDialog();
                    if (ret != CCalibrationFileIO.Error.OK)
                    {
                        // Turning a non-OK code into an exception moves the failure to the catch
                        // block, which maps ret to a sub number for the failure dialog.
                        throw new Exception("Calibration Data Read Failure, ErrorCode = " + ret.ToString());
                    }

                    // The path is stored only after a successful read, so a failed attempt does
                    // not replace the remembered path.
                    CSingleton.Module.ReadingPath = txtReadingPath.Text;

                    msg = "Read Complete";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                    CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41634_READING_COMPLETE, 3000);

                    // A successful read unlocks export straight away; IsDataRead is what
                    // InitializeControl uses in stand-alone mode to unlock it the next time the
                    // screen opens.
                    grpDataWriting.Enabled = true;
                    CSingleton.Temp.IsDataRead = true;

                    if (isStandAlone)
                    {
                        // ReadCalibrationData filled Temp.PrinterInfo from the file, and the
                        // values are now made the current printer identity.
                        CSingleton.Inf.PrinterName = CSingleton.Temp.PrinterInfo.PrinterName;
                        CSingleton.Inf.SerialNo = CSingleton.Temp.PrinterInfo.SerialNo;

                        msg = "(StandAlone) Set Information, PrinterName = " + CSingleton.Temp.PrinterInfo.PrinterName + ", SerialNo = " + CSingleton.Temp.PrinterInfo.SerialNo;
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                    }
                }
            }
            catch (Exception err)
            {
                string strMsg = "*** !!! Data Reading Button Click Exception !!! ***, Msg=\"" + err.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                CSingleton.Log.FileOut();

                // Closes the progress dialog if the exception happened while it was open.
                CMsgDialog.CloseDialog();

                // For example, a non-stand-alone Ver2 read failing with DifferentSerialNo gives
                // sub number 3.
                int subNum = GetReadErrorSubNumber(ret, isVer1Data, isStandAlone);
                CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2505_READ_FAILURE, subNum, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
            }
            finally
            {
                ChangeEnabled(true);
            }
        }

        /// <summary>
        /// キャリブレーションデータ読込
        /// </summary>
        /// <param name="src">ソース</param>
        /// <param name="isVer1Data">Ver1Dataか</param>
        /// <returns>CCalibrationFileIO.Error</returns>
        private CCalibrationFileIO.Error ReadCalibrationData(string src, bool isVer1Data)
        {
            int mode = CSingleton.Inf.BootMode;
            string serialNo = CSingleton.Inf.SerialNo;
            // The temporary folder comes from the identity at call time; the finally block deletes
            // that folder on every return path, including early error returns and exceptions.
            CPathManager path = new CPathManager(mode, serialNo);
            string tmpFolder = path.TemporaryFolderPath;

            try
            {
                string msg = "Read Calibration Data, ReadingPath:[" + src + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                CCalibrationFileIO.Error ret = CCalibrationFileIO.Error.OK;

                string srcFile = src;
                // By default the work folder is the grandparent of the source; D:\a\b\file.dat
                // gives D:\a, while Ver1 data uses the parent D:\a\b.
                string copyWorkFolder = Path.GetDirectoryName(Path.GetDirectoryName(src));
                if (isVer1Data)
                {
                    copyWorkFolder = Path.GetDirectoryName(src);
                }

                // Ver2Data: LHA or Dir
                // Ver1Data: DAT
                if (Path.GetExtension(src).ToLower() != DAT_EXTENSION)
                {
                    // 解凍して選択ダイアログ
                    copyWorkFolder = tmpFolder;
                    // Any extension other than .dat, archives included, takes this branch: the
                    // archive is unpacked into the temporary folder, which then becomes the work
                    // folder.
                    CFileUtility.CreateDirectory(copyWorkFolder);

                    CUnlha32Utility.Error decompress = CUnlha32Utility.Decompress(src, copyWorkFolder);
                    // 解凍エラー
                    if (decompress != CUnlha32Utility.Error.OK)
                    {
                        msg = "Read Calibration Data, Decompress Failure";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                        CSingleton.Log.FileOut();
                        // A failed unpack is reported as CopyFailure, which GetReadErrorSubNumber
                        // maps to sub number 0.
                        return CCalibrationFileIO.Error.CopyFailure;
                    }

                    // 解凍したファイルからコピー元CLBdatファイルを特定する
                    ret = m_CCalibFileIO.SearchCorrectCLBdat(copyWorkFolder, out srcFile);
                    // キャンセル、コピー元CLB特定失敗
                    if (ret != CCalibrationFileIO.Error.OK)
                    {
                        msg = "Read Calibration Data, SearchCorrectCLBdat Failure = " + ret.ToString();
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                        CSingleton.Log.FileOut();
                        // SearchCorrectCLBdat sets srcFile to the CLB file found in the unpacked
                        // tree; its error codes, such as CLBdatNonUnique or CLBdatNotFound, are
                        // passed up unchanged.
                        return ret;
                    }
                }

                // シリアル番号CHK
                ret = m_CCalibFileIO.CheckSerialNo(srcFile, CSingleton.Inf.IsStandAlone);
                // シリアル番号CHKエラーあり
                if (ret != CCalibrationFileIO.Error.OK)
                {
                    msg = "Read Calibration Data, CheckSerialNo Error = " + ret.ToString();
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    CSingleton.Log.FileOut();
                    // Serial errors are returned as they are; DifferentSerialNo becomes sub number
                    // 3, or 5 for non-stand-alone Ver1 data.
                    return ret;
                }

                if (CSingleton.Inf.IsStandAlone)
                {
                    // スタンドアロンの場合は型番、シリアル番号、CalibIndexNumを取得しておく
                    CCLBdat clbDat = new CCLBdat(srcFile);
                    // In stand-alone mode the printer identity is taken from the CLB file rather
                    // than from a connected device.
                    CSingleton.Temp.PrinterInfo.PrinterName = clbDat.GetPrinterName();
                    CSingleton.Temp.PrinterInfo.SerialNo = clbDat.GetSerialNo();

                    string statusIni = Path.GetDirectoryName(srcFile) + "\\" + path.Pattern.CalibStDat;
                    // The status file sits next to the CLB file, and every * in the name pattern
                    // is replaced with the file's serial; pattern X_*.dat and serial 123 give
                    // X_123.dat.
                    string calibStDat = statusIni.Replace("*", clbDat.GetSerialNo());
                    CCalibStatusDat statusDat = new CCalibStatusDat(0, string.Empty, calibStDat);
                    statusDat.ReadCalibStatusDat();

                    // The number of status entries becomes the calibration index count that
                    // CalibDataExists later checks against.
                    CSingleton.Temp.CalibIndexNum = statusDat.GetData().Count;

                    // The helper is rebuilt for the file's serial so that the copy below, and any
                    // later export from this screen, work on that serial's data.
                    m_CCalibFileIO = new CCalibrationFileIO(CSingleton.Inf.BootMode, CSingleton.Temp.PrinterInfo.SerialNo);

                    msg = "(StandAlone) Get Information, PrinterName = " + CSingleton.Temp.PrinterInfo.PrinterName + ", SerialNo = " + CSingleton.Temp.PrinterInfo.SerialNo + ", CalibIndexNum = " + CSingleton.Temp.CalibIndexNum;
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                }

                // Ver1Data以外
                if (!isVer1Data)
                {
                    // モジュール設定ファイルから比色計IDを特定する
                    CModuleSettingInfo info = new CModuleSettingInfo();
                    // The module settings file is read from the work folder being imported, so the
                    // colorimeter IDs match the incoming data and not the current settings.
                    info.ReadModuleSettingInfo(copyWorkFolder + "\\" + path.File.ModuleSettingIni);
                    List<int> ids = info.GetColorimeterIDList();

                    // 全データ存在CHK
                    string fileLacking = string.Empty;
                    if (!m_CCalibFileIO.CalibDataExists(copyWorkFolder, CSingleton.Temp.CalibIndexNum, ids, out fileLacking))
                    {
                        msg = "Read Calibration Data, FileLacking:[" + fileLacking + "]";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                        CSingleton.Log.FileOut();
                        // Incomplete data is refused before anything is copied; FileLacking maps
                        // to sub number 2.
                        return CCalibrationFileIO.Error.FileLacking;
                    }
                }
                // データをコピー
                ret = m_CCalibFileIO.ReadCalibrationData(copyWorkFolder, isVer1Data, !isVer1Data);
                if (ret != CCalibrationFileIO.Error.OK)
                {
                    msg = "Read Calibration Data, Copy Failure = " + ret.ToString();
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    CSingleton.Log.FileOut();
                    return ret;
                }

                // 送信
                if (!CSingleton.Inf.IsStandAlone)
                {
                    // Non-stand-alone reads push the imported data to the device right after
                    // copying; a failed transfer comes back as CopyFailure.
                    ret = FileTransfer(TransferType.Send);
                    if (ret != CCalibrationFileIO.Error.OK)
                    {
                        msg = "Read Calibration Data, FileTransfer Failure = " + ret.ToString();
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                        CSingleton.Log.FileOut();
                        return ret;
                    }
                }
            }
            catch (Exception err)
            {
                string strMsg = "*** !!! Read Calibration Data Exception !!! ***, Msg=\"" + err.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                CSingleton.Log.FileOut();
                // Unexpected exceptions collapse to Error.Exception, shown as sub number 0 unless
                // the stand-alone Ver1 rule applies.
                return CCalibrationFileIO.Error.Exception;
            }
            finally
            {
                CFileUtility.DeleteDirectory(tmpFolder, true);
            }

            return CCalibrationFileIO.Error.OK;
        }

        /// <summary>
        /// データ書込ボタンのクリック処理
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void btnDataWriting_Click(object sender, EventArgs e)
        {
            // Declared outside the try so the catch can map it with GetWriteErrorSubNumber; it
            // stays OK or Exception unless WriteCalibrationData sets it.
            CCalibrationFileIO.Error ret = CCalibrationFileIO.Error.OK;

            try
            {
                ChangeEnabled(false);

                string msg = "Data Writing Button Click, WritingPath:[" + txtWritingPath.Text + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

                if (CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2502_WRITE_CONFIRMATION, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo) == DialogResult.No)
                {
                    msg = "User Cancel";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                    return;
                }

                // 書込ファイルパスが相対パス
                if (!Path.IsPathRooted(txtWritingPath.Text))
                {
                    // Relative and folder-only paths both end as sub number 0 on the write failure
                    // dialog.
                    ret = CCalibrationFileIO.Error.Exception;
                    throw new Exception("WritingPath is Relative, Path:[" + txtWritingPath.Text + "]");
                }

                // 書込ファイルパスがディレクトリ
                if (string.IsNullOrEmpty(Path.GetFileName(txtWritingPath.Text)))
                {
                    ret = CCalibrationFileIO.Error.Exception;
                    throw new Exception("WritingPath is Directory, Path:[" + txtWritingPath.Text + "]");
                }

                bool isEnableOverwrite = true;

                // 書込ファイルがすでに存在する
                if (File.Exists(txtWritingPath.Text))
                {
                    // ユーザーキャンセル
                    if (CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2441_FILE_EXISTS, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.YesNo) == DialogResult.No)
                    {
                        // Declining the overwrite ends the click silently, with no write and no
                        // message.
                        isEnableOverwrite = false;
                    }

                    msg = "Data Overwrite = " + isEnableOverwrite.ToString();
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                }

                if (isEnableOverwrite)
                {
                    CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41635_WRITING);
                    // The text box value is passed as dst, and WriteCalibrationData also reads the
                    // same text box for its read-only check.
                    ret = WriteCalibrationData(txtWritingPath.Text);

                    CMsgDialog.CloseDialog();
                    if (ret != CCalibrationFileIO.Error.OK)
                    {
                        throw new Exception("Calibration Data Write Failure, ErrorCode = " + ret.ToString());
                    }

                    // Stored only on success; InitializeControl later uses it to build the default
                    // writing path.
                    CSingleton.Module.WritingPath = txtWritingPath.Text;

                    msg = "Write Complete";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                    CMsgDialog.ShowDialog(this, CMsgIniDef.MsgID.ID_41636_WRITING_COMPLETE, 3000);
                }
            }
            catch (Exception err)
            {
                string strMsg = "*** !!! Data Writing Button Click Exception !!! ***, Msg=\"" + err.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                CSingleton.Log.FileOut();

                CMsgDialog.CloseDialog();

                // Only DestinationReadOnly maps to 1; every other code, including Exception, shows
                // 0.
                int subNum = GetWriteErrorSubNumber(ret);
                CMsgDialog.ShowErrDialog(this, CMsgIniDef.ErrorID.ERR_2506_WRITE_FAILURE, subNum, CMsgDialog.Level.Attention, CMsgDialog.DispBtn.OK);
            }
            finally
            {
                ChangeEnabled(true);
            }
        }

        /// <summary>
        /// キャリブレーションデータ書込
        /// </summary>
        /// <param name="dst">コピー先パス</param>
        /// <returns>CCalibrationFileIO.Error</returns>
        private CCalibrationFileIO.Error WriteCalibrationData(string dst)
        {
            int mode = CSingleton.Inf.BootMode;
            string serialNo = CSingleton.Inf.SerialNo;
            CPathManager path = new CPathManager(mode, serialNo);
            // The temporary folder is the staging area for the archive and is deleted in finally
            // whether or not the write succeeds.
            string tmpFolder = path.TemporaryFolderPath;

            try
            {
                string msg = "Write Calibration Data, StandAlone = " + CSingleton.Inf.IsStandAlone.ToString() + ", WritingPath:[" + txtWritingPath.Text + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);
                CCalibrationFileIO.Error ret = CCalibrationFileIO.Error.OK;

                // 書込先ファイルパスが読み取り専用であればエラー
                if (CFileUtility.IsReadOnly(Path.GetDirectoryName(txtWritingPath.Text)))
                {
                    msg = "Destination is ReadOnly, Path:[" + txtWritingPath.Text + "]";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    CSingleton.Log.FileOut();
                    // The read-only check is made on the destination's parent folder, before any
                    // device transfer or copying.
                    return CCalibrationFileIO.Error.DestinationReadOnly;
                }

                if (!CSingleton.Inf.IsStandAlone)
                {
                    // 受信
                    ret = FileTransfer(TransferType.Receive);
                    if (ret != CCalibrationFileIO.Error.OK)
                    {
                        msg = "Write Calibration Data, FileTransfer Failure = " + ret.ToString();
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                        CSingleton.Log.FileOut();
                        return ret;
                    }
                }

                // モジュール設定ファイルから比色計IDを特定する
                CModuleSettingInfo info = new CModuleSettingInfo();
                // Here the module settings are read by boot mode, not from a folder, because
                // export uses the existing work data.
                info.ReadModuleSettingInfo(mode);
                List<int> ids = info.GetColorimeterIDList();

                // 補正係数不足CHK
                string fileLacking = string.Empty;
                // The same completeness check as on import, now against the work folder and the
                // stored CalibIndexNum.
                if (!m_CCalibFileIO.CalibDataExists(path.WorkFolderPath, CSingleton.Temp.CalibIndexNum, ids, out fileLacking))
                {
                    msg = "Write Calibration Data, FileLacking:[" + fileLacking + "]";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    CSingleton.Log.FileOut();
                    return CCalibrationFileIO.Error.FileLacking;
                }

                // コピー先を作成する
                CFileUtility.CreateDirectory(tmpFolder);

                // The work data is copied into the staging folder first, and the next step
                // compresses that folder to dst.
                ret = m_CCalibFileIO.WriteCalibrationData(tmpFolder, false);
                if (ret != CCalibrationFileIO.Error.OK)
                {
                    msg = "Write Calibration Data, Copy Failure = " + ret.ToString();
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    CSingleton.Log.FileOut();
                    return ret;
                }

                // コピー先パスを圧縮する
                CUnlha32Utility.Error compress = CUnlha32Utility.Compress(tmpFolder, dst);
                if (compress != CUnlha32Utility.Error.OK)
                {
                    msg = "Write Calibration Data, Compress Failure";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, msg);
                    CSingleton.Log.FileOut();
                    // Compression failure is reported as CopyFailure, which gives sub number 0 on
                    // the dialog.
                    return CCalibrationFileIO.Error.CopyFailure;
                }
            }
            catch (Exception err)
            {
                string strMsg = "*** !!! Write Calibration Data Exception !!! ***, Msg=\"" + err.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, strMsg);
                CSingleton.Log.FileOut();
                return CCalibrationFileIO.Error.Exception;
            }
            finally
            {
                CFileUtility.DeleteDirectory(tmpFolder, true);
            }

            return CCalibrationFileIO.Error.OK;
        }

        /// <summary>
        /// ファイル転送
        /// </summary>
        /// <param name="type">送信か受信か</param>
        /// <returns>CCalibrationFileIO.Error</returns>
        private CCalibrationFileIO.Error FileTransfer(TransferType type)
        {
            string msg = "File Transfer, Send = " + type.ToString();
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

            // The starting value is always overwritten, because exactly one of the two branches
            // runs.
            CCommunication.Error ret = CCommunication.Error.TransferFailure;
            if (type == TransferType.Send)
            {
                ret = CSingleton.Com.SendCBData();
            }
            else
            {
                ret = CSingleton.Com.ReceiveCBData(true);
            }

            msg = "File Transfer, Result = " + ret.ToString();
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, msg);

            if (ret != CCommunication.Error.OK)
            {
                // Every non-OK communication result becomes CopyFailure, so callers cannot tell
                // transfer errors apart.
                return CCalibrationFileIO.Error.CopyFailure;
            }

            return CCalibrationFileIO.Error.OK;
        }

        /// <summary>
        /// 読込エラーのサブナンバーを取得する
        /// </summary>
        /// <param name="error">エラー</param>
        /// <param name="isVer1Data">Ver1Dataならtrue</param>
        /// <param name="isStandAlone">スタンドアロンならtrue</param>
        /// <returns>サブナンバー</returns>
        private int GetReadErrorSubNumber(CCalibrationFileIO.Error error, bool isVer1Data, bool isStandAlone)
        {
            // The stand-alone and Ver1 checks come before the switch and take priority over it:
            // stand-alone with Ver1 always gives 4, and non-stand-alone Ver1 with a serial
            // mismatch gives 5 instead of 3.
            if (isStandAlone)
            {
                if (isVer1Data)
                {
                    return 4;
                }
            }
            else
            {
                if (isVer1Data && error == CCalibrationFileIO.Error.DifferentSerialNo)
                {
                    return 5;
                }
            }

            // Otherwise: 1 for a non-unique CLB file, 2 for a missing CLB file, serial or data
            // file, 3 for a serial mismatch, and 0 for anything else, including Exception and
            // CopyFailure.
            switch (error)
            {
                case CCalibrationFileIO.Error.CLBdatNonUnique:
                    return 1;
                case CCalibrationFileIO.Error.CLBdatNotFound:
                case CCalibrationFileIO.Error.SerialNoNotFound:
                case CCalibrationFileIO.Error.FileLacking:
                    return 2;
                case CCalibrationFileIO.Error.DifferentSerialNo:
                    return 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 書込エラーのサブナンバーを取得する
        /// </summary>
        /// <param name="error">エラー</param>
        /// <returns>サブナンバー</returns>
        private int GetWriteErrorSubNumber(CCalibrationFileIO.Error error)
        {
            // Only a read-only destination has its own sub number; every other write error shows
            // the generic 0.
            switch (error)
            {
                case CCalibrationFileIO.Error.DestinationReadOnly:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 画面を初期化する
        /// </summary>
        private void InitializeControl()
        {
            // Captions are looked up by numeric message ID; both reference buttons share the same
            // ID.
            grpDataWriting.Text = CSingleton.Msg.GetMessage(40019);
            grpDataReading.Text = CSingleton.Msg.GetMessage(40020);
            lblWriting.Text = CSingleton.Msg.GetMessage(25037);
            lblReading.Text = CSingleton.Msg.GetMessage(25068);
            btnRefWriting.Text = CSingleton.Msg.GetMessage(7283);
            btnRefReading.Text = CSingleton.Msg.GetMessage(7283);
            btnDataWriting.Text = CSingleton.Msg.GetMessage(9170);
            btnDataReading.Text = CSingleton.Msg.GetMessage(5060);
            btnReturn.Text = CSingleton.Msg.GetMessage(20125);

            txtReadingPath.Text = CSingleton.Module.ReadingPath;
            // The writing path is built by passing the stored writing path and the default file
            // name to CFileUtility.ChangeFileName.
            txtWritingPath.Text = CFileUtility.ChangeFileName(CSingleton.Module.WritingPath, GetDefaultFileName());

            // Enabled states are set directly because assigning Text in the constructor only fires
            // TextChanged when the value actually changes.
            btnDataReading.Enabled = !string.IsNullOrEmpty(txtReadingPath.Text);
            btnDataWriting.Enabled = !string.IsNullOrEmpty(txtWritingPath.Text);

            if (CSingleton.Inf.IsStandAlone)
            {
                // In stand-alone mode export is allowed only after a successful read; otherwise it
                // depends on whether the work folder already holds a valid CLB file.
                grpDataWriting.Enabled = CSingleton.Temp.IsDataRead;
            }
            else
            {
                grpDataWriting.Enabled = m_CCalibFileIO.WorkCorrectCLBExists();
            }
        }

        /// <summary>
        /// コントロール有効無効切替
        /// </summary>
        /// <param name="isEnabled">true:有効、false:無効</param>
        private void ChangeEnabled(bool isEnabled)
        {
            // Only buttons and text boxes are toggled; the group boxes keep whatever enabled state
            // the read flow or InitializeControl gave them.
            btnRefWriting.Enabled = isEnabled;
            btnRefReading.Enabled = isEnabled;
            btnDataWriting.Enabled = isEnabled;
            btnDataReading.Enabled = isEnabled;
            btnReturn.Enabled = isEnabled;
            txtReadingPath.Enabled = isEnabled;
            txtWritingPath.Enabled = isEnabled;
        }

        #endregion
    }
}
