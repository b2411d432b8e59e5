/*
 * Shows a screen where the user picks the display language from the message INI files found in the
 * message folder. Load lists those files, puts the part of each name after the pattern's wildcard
 * into the combo box, and keeps the bare file names in m_strLangFiles in the same order, so a
 * combo index maps back to a file. On Return, a changed choice is written to both CSingleton.Inf
 * and CSingleton.Module and the message class is pointed at the new file. Control then always goes
 * back through ScreenTransition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace PrinterCalibration
{
    /// <summary>
    /// 言語設定画面 クラスです
	///	<para>　言語設定画面のクラスです</para>
	///	<para>　表示する言語の切り替えを行います</para>
	/// </summary>
    public class frmM5581_Setting : frmChild 
    {
        /// <summary>
        /// Built from boot mode and serial number; supplies the message folder and the file name
        /// pattern used both to list files and to build the chosen file's path.
        /// </summary>
        private CPathManager m_CPathMgr;
        /// <summary>
        /// Combo index selected at load; Return compares the current selection with it to decide
        /// whether anything must be written.
        /// </summary>
        private int m_initialIndex;
        /// <summary>
        /// File names with extension, one per combo item and in the same order; filled by
        /// GetLanguages and indexed by GetInitialIndex and GetLanguageFile.
        /// </summary>
        private string[] m_strLangFiles = null;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblSelectLang;
        private System.Windows.Forms.ComboBox cmbLanguages;
        private System.Windows.Forms.Button btnReturn;
        protected System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

        #region Constructor
        /// <summary>
        /// コンストラクタ
		///	<para>　型の初期化を行います</para>
        /// </summary>
        public frmM5581_Setting()
        {
            InitializeComponent();
            m_strWindowName = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41541_SELECT_LANGUAGE);
            m_strWindowNo = "M5581";
            m_CPathMgr = new CPathManager(CSingleton.Inf.BootMode, CSingleton.Inf.SerialNo);

            // Must follow InitializeComponent, since it sets text and positions on the controls
            // created there.
            InitializeControl();
        }
        #endregion Constructor


        #region Event

        private void frmM5581_Setting_Load(object sender, EventArgs e)
        {
            try {
                // GetLanguages has to run before GetInitialIndex because it fills m_strLangFiles,
                // which the index search walks.
                string[] languages = GetLanguages();
                cmbLanguages.Items.AddRange(languages);
                m_initialIndex = GetInitialIndex(GetLanguageFileName());
                // With no language files the list is empty, so selecting index 0 throws and the
                // catch ends the load with an empty combo box.
                cmbLanguages.SelectedIndex = m_initialIndex;
            } catch {
            }
        }

        private void btnReturn_Click(object sender, EventArgs e)
        {
            try {
                // An unchanged selection writes nothing; the method goes straight to the
                // transition.
                if (m_initialIndex != cmbLanguages.SelectedIndex) {
                    string langFile = GetLanguageFile(cmbLanguages.SelectedIndex);
                    string changeFileName = Path.GetFileName(langFile);

                    // Set in both places because GetLanguageFileName reads CSingleton.Module in
                    // stand-alone mode and CSingleton.Inf otherwise.
                    CSingleton.Inf.LanguageFile = changeFileName;

                    CSingleton.Module.LanguageFile = changeFileName;

                    // Gets the full path, while the two settings above keep only the file name.
                    CSingleton.Msg.SetMsgIniFilePath(langFile);

                    string mesg = "Change Language File -> " + changeFileName;
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, mesg);
                }
            } catch {
            }
            // Runs even when the language change threw, so the screen is always left.
            ScreenTransition(ButtonKey.Return);
        }

        #endregion


        #region PrivateMethod
        /// <summary>
        /// 言語ファイルのファイル名を取得する
        /// </summary>
        private string[] GetLanguages()
        {
            string path = System.IO.Directory.GetCurrentDirectory() +
                            m_CPathMgr.Folder.MSG;
            string pattern = m_CPathMgr.Pattern.MSGIni;
            string[] list = null;

            string[] lanFiles = CFileUtility.GetFiles(path, pattern);
            list = new string[lanFiles.Length];
            m_strLangFiles = new string[lanFiles.Length];

            string tmpFilename = string.Empty;
            for (int cnt = 0; cnt < lanFiles.Length; cnt++) {
                m_strLangFiles[cnt] = System.IO.Path.GetFileName(lanFiles[cnt]);
                tmpFilename = Path.GetFileNameWithoutExtension(lanFiles[cnt]);
                // The name is cut where '*' sits in the pattern: with a pattern like "msg*.ini",
                // '*' is at index 3 and "msgEnglish" becomes "English". A pattern with no '*'
                // gives -1 and Substring throws.
                list[cnt] = tmpFilename.Substring(pattern.IndexOf('*'));
            }

            return list;
        }

        /// <summary>
        /// 言語ファイル名を取得
        /// </summary>
        private string GetLanguageFileName() {
            if (CSingleton.Inf.IsStandAlone == true) {
                return CSingleton.Module.LanguageFile;
            }
            return CSingleton.Inf.LanguageFile;
        }


        /// <summary>
        /// コンボボックスの番号をもとに言語ファイルのパスを取得する
        /// </summary>
        /// <param name="cmbIndex">コンボボックスの番号</param>
        /// <returns>言語ファイルのパス</returns>
        private string GetLanguageFile(int cmbIndex)
        {
            return System.IO.Directory.GetCurrentDirectory() +
                        m_CPathMgr.Folder.MSG + "\\" +
						m_strLangFiles[cmbIndex];
        }

        /// <summary>
        /// 言語ファイルのリストインデックスを取得する
        /// </summary>
        private int GetInitialIndex(string langFile)
        {
            int index = 0;
            for (int cnt = 0; cnt < m_strLangFiles.Length; cnt++) {
                // Case-insensitive match; if no file matches, index stays 0 and the first file is
                // preselected.
                if (string.Compare(m_strLangFiles[cnt], langFile, true) == 0) {
                    index = cnt;
                    break;
                }
            }

            return index;
        }
        #endregion PrivateMethod

        #region init
        /// <summary>
        /// 各コントロールの初期化
        /// </summary>
        private void InitializeControl()
        {
            lblSelectLang.Text = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_41097_LANGUAGE);
            btnReturn.Text = CSingleton.Msg.GetMessage(CMsgIniDef.MsgID.ID_20125_RETURN);

            // The label is AutoSize, so its width follows the translated text set just above;
            // placing it here keeps its right edge 10 pixels left of the combo box.
            lblSelectLang.Left = cmbLanguages.Left - lblSelectLang.Width - 10;
        }
        #endregion

        #region Windows フォーム デザイナで生成されたコード
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblSelectLang = new System.Windows.Forms.Label();
            this.cmbLanguages = new System.Windows.Forms.ComboBox();
            this.btnReturn = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // lblSelectLang
            // 
            this.lblSelectLang.AutoSize = true;
            this.lblSelectLang.Location = new System.Drawing.Point(259, 129);
            this.lblSelectLang.Name = "lblSelectLang";
            this.lblSelectLang.Size = new System.Drawing.Size(97, 16);
            this.lblSelectLang.TabIndex = 0;
            this.lblSelectLang.Text = "lblSelectLang";
            this.lblSelectLang.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbLanguages
            // 
            this.cmbLanguages.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLanguages.FormattingEnabled = true;
            this.cmbLanguages.Location = new System.Drawing.Point(362, 126);
            this.cmbLanguages.Name = "cmbLanguages";
            this.cmbLanguages.Size = new System.Drawing.Size(150, 24);
            this.cmbLanguages.TabIndex = 1;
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
            // frmM5581_Setting
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(790, 614);
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.btnReturn);
            this.Controls.Add(this.cmbLanguages);
            this.Controls.Add(this.lblSelectLang);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmM5581_Setting";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Load += new System.EventHandler(this.frmM5581_Setting_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

    }
}
