/*
 * Builds every file and folder path the calibration program uses, starting from a boot mode and a
 * serial number. FolderName holds the folder segments. It reads the common data root and the
 * upload, download and setting directories from the registry once, at construction. It also
 * derives one folder per colorimeter from the DataFolderAttribute labels on
 * CModuleDef.Colorimeter. FileName and FilePattern hold file names and wildcard masks, some of
 * which include the serial. CPathManager builds all three in its constructor and joins their parts
 * by plain concatenation into relative lists, lists rooted at the work folder, and single paths in
 * the exchange directories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PrinterCalibration
{
    // ---------------------------------------------------------------
    // 各パス定義を管理するクラス ver.1.3.0
    // ---------------------------------------------------------------
    class CPathManager
    {
        /// <summary>
        /// ファイル/フォルダ名 情報
        /// </summary>
        public class FolderName
        {
            /// <summary>
            /// ファイル/フォルダ名 ver.1.3.0
            ///   * 基本的にフルパスだが、ディレクトリパスは末尾の\を省略している
            ///   * デフォルトの定義は文言上の問題（具体的には"\"が入る）で列挙型で管理しない
            ///   * ファイル名、フォルダ名の区別を行わない
            /// </summary>
            public readonly string MSG = @"\MSG";
            public readonly string Standard = @"\Standard";
            public readonly string Correct = @"\Correct";
            public readonly string Verify = @"\Verify";
            public readonly string Backup = @"\Backup";
            public readonly string Resources = @"\Resources";
            public readonly string Default = @"\Default";
            public readonly string Data = @"\Data";
            public readonly string CBDATA = @"\CBDATA";
            public readonly string Temporary = @"\Temporary";
            public readonly string Log = @"\Log";
            /// <summary>
            /// This is a folder segment, distinct from FileName.MeasurementLab, which is a file
            /// name. FactoryBackUpMeasurementLabPath joins the two.
            /// </summary>
            public readonly string MeasurementLab = @"\MeasurementLab";

            /// <summary>
            /// These five are assigned only in the constructor. The three EZiS_ directories stay
            /// string.Empty when their registry key cannot be opened, so any path built from them
            /// then begins with a bare backslash.
            /// </summary>
            public readonly string Serial = string.Empty;
            public readonly string Common = string.Empty;
            public readonly string EZiS_Setting = string.Empty;
            public readonly string EZiS_Upload = string.Empty;
            public readonly string EZiS_Download = string.Empty;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="serialNo">シリアル番号</param>
            public FolderName(int bootMode, string serialNo)
            {
                // The serial gets a leading backslash so it can be appended like the other
                // segments. For example, "A1" becomes "\A1". A null serial yields "\" alone,
                // because string concatenation treats null as empty.
                Serial = @"\" + serialNo;

                // One CRegistry instance serves both keys. It is opened, read and closed for the
                // first key before being reopened for the second, and Close is only reached on the
                // branches where Open succeeded.
                CRegistry oRegistry = new CRegistry();

                // root直下のCommonDataとレジストリのCommonPathは共通データのフォルダを丸ごとコピーする為、同値のはず
                // レジストリが存在しないと成立しないが、最優先でCommonPathを使用する
                if (oRegistry.Open("SOFTWARE\\Talnovex\\Printer\\PrinterCalibration\\" + bootMode.ToString()) == CRegistry.Error.OK)
                {
                    // When the boot-mode key opens, the registry value takes priority. The
                    // relative .\CommonData passed here is not run through Path.GetFullPath,
                    // unlike the else branch.
                    Common = (string)oRegistry.GetValue("CommonPath", @".\CommonData");
                    oRegistry.Close();
                }
                else
                {
                    // Path.GetFullPath resolves the relative folder against the process's current
                    // directory at the moment this object is built. The root is fixed for the
                    // object's lifetime even if the current directory changes later.
                    Common = Path.GetFullPath(@".\CommonData");
                }

                // This key is independent of the boot mode. The three directories read from it
                // feed only the EZiS_ path methods and EZiS_ClientSettingInfPath.
                if (oRegistry.Open("SOFTWARE\\Talnovex\\Zenrotix-eNet\\") == CRegistry.Error.OK)
                {
                    EZiS_Setting = (string)oRegistry.GetValue("SettingDir", string.Empty);
                    EZiS_Upload = (string)oRegistry.GetValue("UploadDataDir", string.Empty);
                    EZiS_Download = (string)oRegistry.GetValue("DownloadFilesDir", string.Empty);
                    oRegistry.Close();
                }
            }

            // ---------------------------------------------------------
            // ver.1.8.0：測色器データのフォルダを管理する以下を追加
            // ---------------------------------------------------------
            /// <summary>
            /// 測色器のフォルダ名を取得する
            /// </summary>
            public string GetColorimeterFolderName(int id)
            {
                // The cast accepts any int, including one with no named member. Substring(1) drops
                // the label's first character, and callers such as DTP20 and GetCheckFileList put
                // a backslash back in front. An empty label makes Substring throw
                // ArgumentOutOfRangeException.
                CModuleDef.Colorimeter colorimeter = (CModuleDef.Colorimeter)id;
                return LabelAttribute.GetLabel<DataFolderAttribute>(colorimeter).Substring(1);
            }
            /// <summary>
            /// Each of these three properties casts a fixed index (0, 1 or 2) and rebuilds the
            /// segment with a leading backslash. The lookup runs again through
            /// GetColorimeterFolderName on every read.
            /// </summary>
            public string DTP20 { get { return @"\" + GetColorimeterFolderName(0); } }
            public string EyeOne { get { return @"\" + GetColorimeterFolderName(1); } }
            public string EyeOneUV { get { return @"\" + GetColorimeterFolderName(2); } }

            public string[] DeviceFolders
            {
                get
                {
                    // The array is rebuilt by reflection on every read, so callers looping several
                    // times over DeviceFolders repeat this work each time.
                    List<string> list = new List<string>();
                    Type type = typeof(CModuleDef.Colorimeter);
                    // For an enum, GetFields also returns the public instance field that stores
                    // the value. That field carries no DataFolderAttribute, so the check below
                    // skips it.
                    foreach (FieldInfo field in type.GetFields())
                    {
                        DataFolderAttribute[] attrs =
                              (DataFolderAttribute[])field.GetCustomAttributes(
                              typeof(DataFolderAttribute), false);
                        // Only members carrying exactly one DataFolderAttribute contribute a
                        // folder. Members with none are skipped.
                        if (attrs != null && attrs.Length == 1)
                        {
                            // スカラ型ではうまく動かないかも？
                            // Colorimeterはint型なのでトライアンドエラー実験後に採用
                            object id = field.GetRawConstantValue();
                            // GetRawConstantValue returns the boxed underlying integer of the enum
                            // member, and it becomes the array index. A negative value leaves the
                            // while loop below idle and makes the indexer throw
                            // ArgumentOutOfRangeException.
                            int convInt = Convert.ToInt32(id);
                            // Fields are visited in declaration order, which need not match
                            // numeric order. Padding up to the index lets each label land at its
                            // own value. For example, if values 0 and 2 are labelled and 1 is not,
                            // the result is {label0, "", label2}. The empty entry then yields
                            // segments such as "\Correct\Resources".
                            while (list.Count <= convInt)
                            {
                                // 起こり得ないはずだけど、
                                // 相当の順序でなかったときに、余計な箇所にディレクトリ名が入る事態を回避
                                // きれいにするより、先にインデックスアウトオブレンジを回避するアプローチ
                                list.Add(string.Empty);
                            }
                            // If two labelled members share a value, the later one in declaration
                            // order overwrites the earlier. The final array length is the highest
                            // labelled value plus one, which can differ from COLORIMETER_NUM.
                            list[convInt] = attrs[0].Label;
                        }
                    }
                    return list.ToArray();
                }
            }
        }

        /// <summary>
        /// ファイル名 情報
        /// </summary>
        public class FileName
        {
            /// <summary>
            /// File names carry no leading backslash, unlike the folder segments. Every caller
            /// inserts the separator itself.
            /// </summary>
            public readonly string ModuleIni = "PrinterCalibration.ini";
            public readonly string ColorimetryDat = "Colorimetry.dat";
            public readonly string SettingIni = "Setting.ini";
            public readonly string StandardLab = "Standard.lab";
            public readonly string MeasurementLab = "Measurement.lab";
            public readonly string ErrTableIni = "ErrorTable.ini";
            public readonly string MSGDefaultIni = "MSG_ENGLISH.ini";

            /// <summary>
            /// These three depend on the boot mode or serial and are filled in by the constructor.
            /// </summary>
            public readonly string CLBDat = string.Empty;
            public readonly string CalibStDat = string.Empty;
            public readonly string CbDataLha = string.Empty;

            // ver.1.7.0（Windows10）：以降のバージョンで追加したファイル名
            public readonly string CorrectInfoDat = "CorrectInfo.dat";
            // ---------------------------------------------------------
            // ver.1.8.0：測色器データのフォルダを管理する以下を追加
            // ---------------------------------------------------------
            public readonly string ModuleSettingIni = "CBMSetting.ini";
            public readonly string EyeOneIOSettingIni = "EyeOneIOSetting.ini";
            public readonly string OverlayDisplayDat = "OverlayDisplay.dat";
            public readonly string SchemaXsd = "NkcRemoteCalibration.xsd";
            public readonly string ClientSettingInf = "ClientSetting.inf";
            /// <summary>
            /// The D12 and D8 specifiers pad only integral arguments with zeros. The path methods
            /// below pass chartNo and the serial as strings, which composite formatting inserts as
            /// given.
            /// </summary>
            public readonly string ColorimetryLha = "ColorimetryData{0:D12}.lzh";
            public readonly string RegChartPrintInfo = "RegChartPrintInfo{0:D12}.xml";
            public readonly string GetChartPrintInfo = "GetChartPrintInfo{0:D12}.xml";
            public readonly string UploadCorrectionData = "UploadCorrectionData{0:D12}.xml";
            public readonly string DownloadCorrectionData = "DownloadCorrectionData{0:D12}.xml";
            public readonly string RegApplyCorrectionData = "RegApplyCorrectionData{0:D12}.xml";
            public readonly string CalibrationHistory = "CalibrationHistory{0:D8}.xml";
            public readonly string UploadAppInfo = "UploadAppInfo.dat";

            // ver.2.4.0（EZiS-C対応）：オンライン校正用に以下を追加
            public readonly string BaseDat = "Base.dat";
            public readonly string ChartInfoIni = "ChartInfo.ini";
            public readonly string GradTxt = "Grad.txt";
            public readonly string ConfirmChartBmp = "ConfirmChart.bmp";
            public readonly string CorrectDat = "Correct.dat";

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="serialNo">シリアル番号</param>
            public FileName(int bootMode, string serialNo)
            {
                // For example, boot mode 2 and serial "A1" give "CLBA1.dat", "CalibStA1.dat" and
                // "2_A1_CBDATA.CBD".
                CLBDat = @"CLB" + serialNo + ".dat";
                CalibStDat = @"CalibSt" + serialNo + ".dat";
                CbDataLha = bootMode.ToString() + "_" + serialNo + "_CBDATA.CBD";
            }
        }

        /// <summary>
        /// ファイル名パターン 情報
        /// </summary>
        public class FilePattern
        {
            /// <summary>
            /// These are wildcard masks. The first three match any serial. The two built in the
            /// constructor fix the serial and leave the remainder open, so serial "A1" gives
            /// "CalibrationHistoryA1*.xml".
            /// </summary>
            public readonly string CLBDat = "CLB*.dat";
            public readonly string CalibStDat = "CalibSt*.dat";
            public readonly string MSGIni = "MSG_*.ini";
            public readonly string DownloadCorrectionData = string.Empty;
            public readonly string CalibrationHistory = string.Empty;

            public FilePattern(string serialNo)
            {
                CalibrationHistory = @"CalibrationHistory" + serialNo + "*.xml";
                DownloadCorrectionData = @"DownloadCorrectionData" + serialNo + "*.xml";
            }
        }

        /// <summary>
        /// Selects between the upload and download directories in the XML path methods. Any value
        /// other than Upload falls through to the download branch there.
        /// </summary>
        public enum EZiS_FileType
        {
            Upload,
            Download
        }

        /// <summary>
        /// These are created once in the constructor, shared by every method below, and handed out
        /// unchanged by the Folder, File and Pattern properties.
        /// </summary>
        private FolderName m_Folder;
        private FileName m_File;
        private FilePattern m_Pattern;

        /// <summary>
        /// The initializer is overwritten in the constructor, so the stored value is always the
        /// enum's member count.
        /// </summary>
        private readonly int COLORIMETER_NUM = 4;
        private readonly string SERIAL_NO = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="serialNo">シリアル番号</param>
        public CPathManager(int bootMode, string serialNo)
        {
            // Enum.GetNames counts every named member, labelled or not. This count sizes the
            // placeholder first array in the list methods, and it can differ from the length of
            // the DeviceFolders arrays.
            COLORIMETER_NUM = System.Enum.GetNames(typeof(CModuleDef.Colorimeter)).Length;
            SERIAL_NO = serialNo;
            m_Folder = new FolderName(bootMode, serialNo);
            m_File = new FileName(bootMode, serialNo);
            m_Pattern = new FilePattern(serialNo);
        }

        // ---------------------------------------------------------------
        // メソッド
        // ---------------------------------------------------------------

        /// <summary>
        /// インストールされるべきファイル名一覧を返却する
        /// </summary>
        /// <returns>
        /// ファイル名リスト
        /// <para>現在有効な実行ファイルを起点とする相対パス指定</para>
        /// </returns>
        public static List<string> GetInstalledFileList()
        {
            // Does not depend on the serial or boot mode. A new list is built on each call, so a
            // caller may modify it freely.
            return new List<string>()
            {
                @".\nkcIpcSharedMemory.dll",
                @".\nkcLogCommonCs.dll",
                @".\nkcWin32API.dll",
                @".\MSG\ErrorTable.ini",
                @".\MSG\MSG_ENGLISH.ini",
                @".\Colorimeter\DTP20\DTP20Controller.dll",
                @".\Colorimeter\DTP20\XdsIII.dll",
                @".\Colorimeter\EyeOne\EyeOneController.dll",
                @".\Colorimeter\EyeOne\EyeOne.dll",
                @".\Colorimeter\EyeOne\EyeOneIOController.dll",
                @".\Colorimeter\EyeOne\EyeOneIO.dll",
                @".\EyeOne.dll",
                @".\nkcIpcCs.dll"
            };
        }

        /// <summary>
        /// 暗室機が展開するディレクトリパスリストを取得する
        /// </summary>
        /// <remarks>展開直前に毎回所定の処理を行うので列挙するのみにする</remarks>
        /// <returns>展開ディレクトリパスリスト</returns>
        public List<string> GetCopyDirectoryList()
        {
            // Entries are relative to the work folder, and no root is prepended. With N device
            // folders the list holds 4N+1 entries.
            List<string> list = new List<string>();

            // 暗室                             \Correct\{0,1,2,...}\Resources
            //                                  \Correct\{0,1,2,...}\Data\{serialNo}
            //                                  \Verify\{0,1,2,...}\Resources
            //                                  \Verify\{0,1,2,...}\Data\{serialNo}
            //                                  \Backup\{serialNo}
            // 初回起動時のバックアップは、暗室独自のデータを準拠にしたいので残す

            // 作業フォルダ（CBDATA.CBD）展開
            foreach (string suffix in m_Folder.DeviceFolders)
            {
                // All Correct entries come before all Verify entries. With a device segment "\X"
                // and serial "A1", this loop adds "\Correct\X\Resources" and "\Correct\X\Data\A1".
                list.Add(m_Folder.Correct + suffix + m_Folder.Resources);
                list.Add(m_Folder.Correct + suffix + m_Folder.Data + m_Folder.Serial);
            }
            foreach (string suffix in m_Folder.DeviceFolders)
            {
                list.Add(m_Folder.Verify + suffix + m_Folder.Resources);
                list.Add(m_Folder.Verify + suffix + m_Folder.Data + m_Folder.Serial);
            }
            // The single backup folder comes last and is not split per device.
            list.Add(m_Folder.Backup + m_Folder.Serial);

            return list;
        }

        /// <summary>
        /// 暗室機に展開するファイルパスリストを取得する
        /// </summary>
        /// <remarks>展開直前に毎回所定の処理を行うので列挙するのみにする</remarks>
        /// <returns>作業用ディレクトリからの相対パスファイル名リスト</returns>
        public List<string> GetCopyFileList()
        {
            // Returns three shared files, the two serial-named files under Correct, and one
            // Setting.ini per device folder, so N devices give 5+N relative entries.
            List<string> list = new List<string>();

            // 共通
            list.Add(@"\" + m_File.ModuleSettingIni);
            list.Add(@"\" + m_File.OverlayDisplayDat);
            list.Add(@"\" + m_File.SchemaXsd);

            // 補正 ディレクトリ直下
            list.Add(m_Folder.Correct + @"\" + m_File.CLBDat);        // CLBdatPath
            list.Add(m_Folder.Correct + @"\" + m_File.CalibStDat);    // CalibStDatPath

            // 補正 測色器毎
            foreach (string sub in m_Folder.DeviceFolders)
            {
                // Setting.ini is listed only under Correct, with no per-serial folder. The Verify
                // tree receives no copy here.
                list.Add(m_Folder.Correct + sub + m_Folder.Data + @"\" + m_File.SettingIni);
            }

            return list;
        }

        /// <summary>
        /// 暗室機の補正データ起動チェックファイルパスリストを取得する
        /// </summary>
        /// <param name="colorimeterID">測色器ID</param>
        /// <returns>チェックファイルパスリスト</returns>
        public List<string> GetCheckFileList(int calibIndexNum, int colorimeterID)
        {
            // The numeric ID becomes the folder name, and its backslash is restored so the segment
            // has the same form as a DeviceFolders entry.
            return GetBaseCheckFileList(calibIndexNum, @"\" + m_Folder.GetColorimeterFolderName(colorimeterID));
        }

        /// <summary>
        /// 暗室機の補正データ起動チェックファイルパスリストを取得する
        /// </summary>
        /// <param name="folderName">チェック対象フォルダ名</param>
        /// <returns>チェックファイルパスリスト</returns>
        public List<string> GetBaseCheckFileList(int calibIndexNum, string folderName)
        {
            // Paths are relative and cover one device folder only. The count is 5 + 2 ×
            // calibIndexNum: the two serial files, Colorimetry.dat, the Standard.lab files and
            // Setting.ini under Correct, then Colorimetry.dat and the Standard.lab files under
            // Verify.
            List<string> list = new List<string>();

            // 1つのフォルダを起点に、相互に関係のあるファイルが有無をチェック
            list.Add(m_Folder.Correct + @"\" + m_File.CLBDat);
            list.Add(m_Folder.Correct + @"\" + m_File.CalibStDat);

            // Colorimetry.datをチェック
            list.Add(m_Folder.Correct + folderName + m_Folder.Resources + @"\" + m_File.ColorimetryDat);
            // Index folders are numbered from one with six digits. For example, calibIndexNum 3
            // gives 000001, 000002 and 000003, and zero or a negative count adds none.
            for (int index = 0; index < calibIndexNum; index++)
            {
                list.Add(m_Folder.Correct + folderName + m_Folder.Resources + m_Folder.Default + @"\" + (index + 1).ToString("000000") + @"\" + m_File.StandardLab);
            }
            // Only the Correct tree is checked for Setting.ini. The Verify block below stops after
            // the Standard.lab files.
            list.Add(m_Folder.Correct + folderName + m_Folder.Data + @"\" + m_File.SettingIni);

            // 検算フォルダも補正フォルダと同様にチェックする
            list.Add(m_Folder.Verify + folderName + m_Folder.Resources + @"\" + m_File.ColorimetryDat);
            for (int index = 0; index < calibIndexNum; index++)
            {
                list.Add(m_Folder.Verify + folderName + m_Folder.Resources + m_Folder.Default + @"\" + (index + 1).ToString("000000") + @"\" + m_File.StandardLab);
            }

            return list;
        }

        /// <summary>
        /// StandardLabのパスリスト ver.1.8.0
        /// とりあえず、標準値取得の手間を回避するアプローチで、根本的に利用しかたを見直すべき
        /// </summary>
        /// <param name="calibIndex">標準値取得における補正需要のインデックス</param>
        /// <returns>{0}:校正用標準値、{1}:チャート別の標準値、{2}:全測色器の標準値を格納する。順に関しては次の仕様がある。
        /// 0: CbComm.clsCbModule.E_CLB,
        /// 1: CbComm.clsCbModule.E_VRF,
        /// 2: PrinterCalibration.DataCounterOperator.Colorimeter.DTP20,
        /// 3: PrinterCalibration.DataCounterOperator.Colorimeter.EyeOne
        /// </returns>
        public List<string[]> GetStandardLabList(int calibIndex)
        {
            // Always rooted at WorkFolderPath. The private overload exists so the EZiS_ helpers
            // can pass a different root.
            return GetStandardLabList(calibIndex, WorkFolderPath);
        }

        /// <summary>
        /// StandardLabのパスリスト ver.1.8.0
        /// EZiS-Cのチャートに対応して、パスの起点を任意に切り替えられるようにする
        /// </summary>
        private List<string[]> GetStandardLabList(int calibIndex, string root)
        {
            // An empty or null root falls back to the work folder, so the private list methods
            // never build paths that start with a bare segment.
            if (string.IsNullOrEmpty(root))
            {
                root = WorkFolderPath;
            }

            List<string[]> list = new List<string[]>();
            // The fresh array already holds nulls. The cleared copy added below becomes entry 0 of
            // the result, so the list is laid out as 0 for the null placeholder, 1 for Correct per
            // device, and 2 for Verify per device.
            string[] def = new string[COLORIMETER_NUM];         // 校正用標準値データ （4項目すべて空欄）
            CIni ini = new CIni();
            // The settings are always read from the CLB file under WorkFolderPath, even when root
            // points elsewhere.
            ini.SetIniFilePath(CLBdatPath);

            string defLabel = m_Folder.Default;
            // The key is calibIndex in two digits, for example 3 gives "03" under CALIB_DEFAULT.
            // Only the exact value "0" removes the Default segment, and any other returned value
            // keeps it.
            if (ini.GetIniString("CALIB_DEFAULT", calibIndex.ToString("00")) == "0")
            {
                defLabel = string.Empty;
            }

            // 校正用標準値データを格納
            Array.Clear(def, 0, def.Length);
            list.Add((string[])def.Clone());

            // 各測色器の標準値データを格納
            List<string> buff = new List<string>();
            foreach (string folder in m_Folder.DeviceFolders)
            {
                // Here calibIndex is used as it stands, not plus one as in GetBaseCheckFileList.
                // For example, index 3 with Default kept gives
                // root\Correct\X\Resources\Default\000003\Standard.lab.
                buff.Add(root + m_Folder.Correct + folder + m_Folder.Resources + defLabel + @"\" + calibIndex.ToString("000000") + @"\" + m_File.StandardLab);
            }
            list.Add(buff.ToArray());

            // 検算用標準値データを格納
            {
                List<string> buff2 = new List<string>();
                foreach (string folder in m_Folder.DeviceFolders)
                {
                    buff2.Add(root + m_Folder.Verify + folder + m_Folder.Resources + defLabel + @"\" + calibIndex.ToString("000000") + @"\" + m_File.StandardLab);
                }
                list.Add(buff2.ToArray());
            }

            return list;
        }

        /// <summary>
        /// MeasurementLabのパスリスト ver.1.8.0
        /// </summary>
        /// <param name="calibIndex">補正データのインデックス</param>
        public List<string[]> GetMeasurementLabList(int calibIndex)
        {
            // Returns the same three-entry layout as GetStandardLabList, but the files sit under
            // Data and the serial folder, and the root is always WorkFolderPath.
            List<string[]> list = new List<string[]>();
            string[] def = new string[COLORIMETER_NUM];   // 校正用測色値データ （4項目すべて空欄）

            // 校正用測色値データを格納
            Array.Clear(def, 0, def.Length);
            list.Add((string[])def.Clone());

            // 各測色器の測色値データを格納
            List<string> buff = new List<string>();
            foreach (string folder in m_Folder.DeviceFolders)
            {
                // For example, serial "A1" and calibIndex 5 give
                // WorkFolderPath\Correct\X\Data\A1\000005\Measurement.lab.
                buff.Add(WorkFolderPath + m_Folder.Correct + folder + m_Folder.Data + m_Folder.Serial + @"\" + calibIndex.ToString("000000") + @"\" + m_File.MeasurementLab);
            }
            list.Add(buff.ToArray());

            // 検算用測色値データを格納
            {
                List<string> buff2 = new List<string>();
                foreach (string folder in m_Folder.DeviceFolders)
                {
                    buff2.Add(WorkFolderPath + m_Folder.Verify + folder + m_Folder.Data + m_Folder.Serial + @"\" + calibIndex.ToString("000000") + @"\" + m_File.MeasurementLab);
                }
                list.Add(buff2.ToArray());
            }

            return list;
        }

        /// <summary>
        /// UploadAppInfo.datのパスリスト ver.1.8.0
        /// </summary>
        /// <param name="calibIndex">補正データのインデックス</param>
        public List<string[]> GetUploadAppInfoList(int calibIndex)
        {
            // 背景色の補正以外は無効になるので、そちらだけ作ればよい
            List<string[]> list = new List<string[]>();
            // Only two entries are returned, the null placeholder and the Correct array, so index
            // 2 does not exist in this list.
            string[] def = new string[COLORIMETER_NUM];   // 校正用測色値データ （4項目すべて空欄）

            // 校正用測色値データを格納
            Array.Clear(def, 0, def.Length);
            list.Add((string[])def.Clone());

            // 各測色器の測色値データを格納
            List<string> buff = new List<string>();
            foreach (string folder in m_Folder.DeviceFolders)
            {
                buff.Add(WorkFolderPath + m_Folder.Correct + folder + m_Folder.Data + m_Folder.Serial + @"\" + calibIndex.ToString("000000") + @"\" + m_File.UploadAppInfo);
            }
            list.Add(buff.ToArray());

            return list;
        }

        /// <summary>
        /// Correct.datのパスリスト ver.2.4.0
        /// </summary>
        /// <param name="calibIndex">補正データのインデックス</param>
        public List<string[]> GetCorrectDatList(int calibIndex)
        {
            // Correct.dat and CorrectInfo.dat share one layout and differ only in the file name
            // passed down.
            return GetCorrectFileList(calibIndex, m_File.CorrectDat);
        }

        /// <summary>
        /// CorrectInfoDat.datのパスリスト ver.1.8.0
        /// </summary>
        /// <param name="calibIndex">補正データのインデックス</param>
        public List<string[]> GetCorrectInfoDatList(int calibIndex)
        {
            return GetCorrectFileList(calibIndex, m_File.CorrectInfoDat);
        }

        /// <summary>
        /// 補正情報を取得 ver.1.8.0
        /// </summary>
        /// <param name="calibIndex">補正データのインデックス</param>
        private List<string[]> GetCorrectFileList(int calibIndex, string filename)
        {
            // Builds the same two-entry layout as GetUploadAppInfoList, with the given file name
            // in each serial and index folder under Correct.
            List<string[]> list = new List<string[]>();
            string[] def = new string[COLORIMETER_NUM];   // 校正用測色値データ （4項目すべて空欄）

            // 校正用測色値データを格納
            Array.Clear(def, 0, def.Length);
            list.Add((string[])def.Clone());

            // 各測色器の測色値データを格納
            List<string> buff = new List<string>();
            foreach (string folder in m_Folder.DeviceFolders)
            {
                buff.Add(WorkFolderPath + m_Folder.Correct + folder + m_Folder.Data + m_Folder.Serial + @"\" + calibIndex.ToString("000000") + @"\" + filename);
            }
            list.Add(buff.ToArray());

            return list;
        }

        /// <summary>
        /// SettingIniのパスリスト for EZiS-C ver.1.8.0
        /// </summary>
        public List<string[]> GetSettingIniList()
        {
            // Rooted at the work folder, like the other public overloads.
            return GetSettingIniList(WorkFolderPath);
        }

        /// <summary>
        /// SettingIniのパスリスト ver.1.8.0
        /// EZiS-Cのチャートに対応して、パスの起点を任意に切り替えられるようにする
        /// </summary>
        private List<string[]> GetSettingIniList(string root)
        {
            if (string.IsNullOrEmpty(root))
            {
                root = WorkFolderPath;
            }

            List<string[]> list = new List<string[]>();
            string[] def = new string[COLORIMETER_NUM];   // 校正用測色値データ （4項目すべて空欄）

            // 校正用測色値データを格納
            Array.Clear(def, 0, def.Length);
            list.Add((string[])def.Clone());

            // 各測色器の測色値データを格納
            List<string> buff = new List<string>();
            foreach (string folder in m_Folder.DeviceFolders)
            {
                // Setting.ini has neither a serial nor an index folder, and there is no Verify
                // array. The list therefore has two entries, which is why
                // GetEZiS_ColorimetryFileList always reads index 1 of it.
                buff.Add(root + m_Folder.Correct + folder + m_Folder.Data + @"\" + m_File.SettingIni);
            }
            list.Add(buff.ToArray());

            return list;
        }

        /// <summary>
        /// ColorimetryDatのパスリスト ver.1.8.0
        /// </summary>
        public List<string[]> GetColorimetryDatList()
        {
            // Delegates with the work folder as root.
            return GetColorimetryDatList(WorkFolderPath);
        }

        /// <summary>
        /// ColorimetryDatのパスリスト ver.1.8.0
        /// EZiS-Cのチャートに対応して、パスの起点を任意に切り替えられるようにする
        /// </summary>
        private List<string[]> GetColorimetryDatList(string root)
        {
            if (string.IsNullOrEmpty(root))
            {
                root = WorkFolderPath;
            }

            List<string[]> list = new List<string[]>();
            string[] def = new string[COLORIMETER_NUM];         // 校正用標準値データ （4項目すべて空欄）

            // 校正用測色値データを格納
            Array.Clear(def, 0, def.Length);
            list.Add((string[])def.Clone());

            // 各測色器の標準値データを格納
            List<string> buf = new List<string>();
            foreach (string folder in m_Folder.DeviceFolders)
            {
                // Colorimetry.dat sits directly in each device's Resources folder, with no index
                // folder. This list keeps the three-entry layout.
                buf.Add(root + m_Folder.Correct + folder + m_Folder.Resources + @"\" + m_File.ColorimetryDat);
            }
            list.Add(buf.ToArray());

            // 検算用標準値データを格納
            {
                List<string> buf2 = new List<string>();
                foreach (string folder in m_Folder.DeviceFolders)
                {
                    buf2.Add(root + m_Folder.Verify + folder + m_Folder.Resources + @"\" + m_File.ColorimetryDat);
                }
                list.Add(buf2.ToArray());
            }

            return list;
        }

        /// <summary>
        /// EZiS-Cスキーマファイルパスを取得する ver.2.4.0
        /// </summary>
        public string GetEZiS_SchemaXsdPath(string root)
        {
            // With no root, the schema is placed in the upload directory read from the registry.
            // Otherwise it goes directly under the given root.
            if (string.IsNullOrEmpty(root))
            {
                return m_Folder.EZiS_Upload + @"\" + m_File.SchemaXsd;
            }
            else
            {
                return root + @"\" + m_File.SchemaXsd;
            }
        }

        /// <summary>
        /// EZiS-C色弁当データファイルパス群を取得する ver.2.4.0
        /// </summary>
        public List<string> GetEZiS_ColorimetryFileList(int calibIndex, int chartType, int colorimeterType, string root)
        {
            // The root is resolved before the calls below, so all four entries share it. The
            // schema entry then lands in this root, not in the upload directory.
            if (string.IsNullOrEmpty(root))
            {
                root = WorkFolderPath;
            }

            // chartType picks entry 0, 1 or 2 of the three-entry lists, and 0 yields nulls from
            // the placeholder. colorimeterType indexes a device array, or the placeholder when
            // chartType is 0. An index outside either array throws.
            return new List<string>()
            {
                GetEZiS_SchemaXsdPath(root),
                GetStandardLabList     (calibIndex, root)[chartType][colorimeterType],
                GetColorimetryDatList  (          root)[chartType][colorimeterType],
                GetSettingIniList      (          root)[1][colorimeterType],
            };
        }

        /// <summary>
        /// EZiS-C色弁当データファイルパスを取得する ver.2.4.0
        /// </summary>
        public string GetEZiS_ColorimetryLhaPath(string chartNo)
        {
            // chartNo goes into the name through string.Format, and the file sits in the upload
            // directory.
            return m_Folder.EZiS_Upload + @"\" + string.Format(m_File.ColorimetryLha, chartNo);
        }

        /// <summary>
        /// EZiS-C色値ファイルパスを取得する ver.2.4.0
        /// </summary>
        public string GetEZiS_UploadLabPath(string chartNo, string root)
        {
            if (string.IsNullOrEmpty(root))
            {
                // chartNo is inserted before the first dot of the file name, so "0007" gives
                // "Measurement0007.lab". With no root, the file goes to the upload directory.
                return m_Folder.EZiS_Upload + @"\" + m_File.MeasurementLab.Insert(m_File.MeasurementLab.IndexOf('.'), chartNo);
            }
            else
            {
                return root + @"\" + m_File.MeasurementLab.Insert(m_File.MeasurementLab.IndexOf('.'), chartNo);
            }
        }

        /// <summary>
        /// EZiS-Cチャート印刷情報XMLを取得する ver.2.6.1
        /// </summary>
        public string GetEZiS_PrintInfoXmlPath(EZiS_FileType type, string chartNo)
        {
            // Upload uses the registration file name in the upload directory. Every other value
            // uses the retrieval file name in the download directory.
            switch (type)
            {
                case EZiS_FileType.Upload:
                    return m_Folder.EZiS_Upload + @"\" + string.Format(m_File.RegChartPrintInfo, chartNo);
                case EZiS_FileType.Download:
                default:
                    return m_Folder.EZiS_Download + @"\" + string.Format(m_File.GetChartPrintInfo, chartNo);
            }
        }

        /// <summary>
        /// EZiS-Cデータ情報XMLを取得する ver.1.9.0
        /// </summary>
        public string GetEZiS_DataInfoXmlPath(EZiS_FileType type, string chartNo, string root)
        {
            // A root applies only to the upload case. Download paths always use the registry
            // download directory.
            switch (type)
            {
                case EZiS_FileType.Upload:
                    if (string.IsNullOrEmpty(root))
                    {
                        return m_Folder.EZiS_Upload + @"\" + string.Format(m_File.UploadCorrectionData, chartNo);
                    }
                    return root + @"\" + string.Format(m_File.UploadCorrectionData, chartNo);
                case EZiS_FileType.Download:
                default:
                    return m_Folder.EZiS_Download + @"\" + string.Format(m_File.DownloadCorrectionData, chartNo);
            }
        }

        /// <summary>
        /// EZiS-C適用情報XMLを取得する ver.1.7.0
        /// </summary>
        public string GetEZiS_ApplicationInfoXmlPath(string chartNo)
        {
            // The name is formatted with chartNo only, and the file sits in the upload directory.
            return m_Folder.EZiS_Upload + @"\" + string.Format(m_File.RegApplyCorrectionData, chartNo, string.Empty);
        }

        /// <summary>
        /// EZiS-C適用情報XMLを取得する ver.1.7.0
        /// </summary>
        public string GetEZiS_ApplicationInfoXmlPath(string chartNo, string addFileName)
        {
            // addFileName goes before the first dot of the formatted name. For example, chartNo
            // "42" and "_A" give "RegApplyCorrectionData42_A.xml".
            string file = string.Format(m_File.RegApplyCorrectionData, chartNo);
            return m_Folder.EZiS_Upload + @"\" + file.Insert(file.IndexOf('.'), addFileName);
        }

        /// <summary>
        /// EZiS-C履歴管理情報XMLを取得する ver.2.4.0
        /// </summary>
        public string GetEZiS_HistoryInfoXmlPath()
        {
            // The serial saved in the constructor fills the history file name, in the download
            // directory.
            return m_Folder.EZiS_Download + @"\" + string.Format(m_File.CalibrationHistory, SERIAL_NO);
        }

        // ---------------------------------------------------------------
        // プロパティ
        // ---------------------------------------------------------------

        /// <summary>
        /// 色弁当ファイルパス
        /// 
        /// リリース前、適切に更新されるディレクトリに保存する必要がある
        /// 少なくとも開発中は作業ディレクトリに保存しておくのが基本的な考えだったはず
        /// </summary>
        public string CbDataLhaPath { get { return m_Folder.Common + @"\" + m_File.CbDataLha; } }

        /// <summary>
        /// 校正用CLBパス
        /// </summary>
        public string CLBdatPath { get { return WorkFolderPath + m_Folder.Correct + @"\" + m_File.CLBDat; } }

        /// <summary>
        /// 校正用測定ステータスパス
        /// </summary>
        public string CalibStDatPath { get { return WorkFolderPath + m_Folder.Correct + @"\" + m_File.CalibStDat; } }

        /// <summary>
        /// エラーテーブル.iniパス
        /// </summary>
        public string ErrTableIniPath { get { return Directory.GetCurrentDirectory() + m_Folder.MSG + @"\" + m_File.ErrTableIni; } }


        // ---------------------------------------------------------
        // root直下の「Common」が直下にあるものを扱う
        // ---------------------------------------------------------
        /// <summary>
        /// 耐性評価用測定値
        /// </summary>
        public string FactoryBackUpMeasurementLabPath { get { return m_Folder.Common + m_Folder.MeasurementLab + @"\" + m_File.MeasurementLab; } }

        /// <summary>
        /// 測定ステータス.datパス
        /// </summary>
        public string FactoryCalibStatusDatPath { get { return m_Folder.Common + @"\" + m_File.CalibStDat; } }

        /// <summary>
        /// PrinterCalibration.iniパス
        /// </summary>
        public string ModuleIniPath { get { return m_Folder.Common + @"\" + m_File.ModuleIni; } }

        // ---------------------------------------------------------
        // CBDATA.CBD 直下のデータを扱う
        // CbDataLhaの解凍先（明示的に作業ディレクトリへ出力しなければならない。デバッグの場合は、実行位置の同名フォルダか）
        // ---------------------------------------------------------

        /// <summary>
        /// 作業フォルダパス
        /// </summary>
        /// <remarks>
        /// （ver.1.6.0において）左記フォルダは色値取得機能起動時の入力ディレクトリとして使用されるため、
        /// 必ずフォルダパスが入力情報となっている必要がある。
        /// </remarks>
        public string WorkFolderPath { get { return m_Folder.Common + m_Folder.CBDATA; } }

        /// <summary>
        /// テンポラリフォルダパス
        /// </summary>
        public string TemporaryFolderPath { get { return m_Folder.Common + m_Folder.Temporary; } }

        /// <summary>
        /// ログフォルダパス
        /// </summary>
        public string DefaultLogFolderPath { get { return m_Folder.Common + m_Folder.Log; } }

        /// <summary>
        /// 今日の日付のログフォルダパス  （※今後はこの関数で取得する）
        /// </summary>
        public string DefaultTodaysLogFolderPath { get { return DefaultLogFolderPath; } }

        /// <summary>
        /// 共有モジュールでは無い詳細設定が定義されたファイル
        /// </summary>
        public string ModuleSettingIniPath { get { return WorkFolderPath + @"\" + m_File.ModuleSettingIni; } }

        /// <summary>
        /// eyeone設定.iniパス
        /// </summary>
        public string EyeOneIOSettingIniPath
        {
            // The EyeOne segment is re-derived on each read from enum index 1. The file lives only
            // in the Correct tree's Resources folder under the work folder.
            get { return WorkFolderPath + m_Folder.Correct + m_Folder.EyeOne + m_Folder.Resources + @"\" + m_File.EyeOneIOSettingIni; }
        }

        /// <summary>
        /// 取得した色値をオーバーレイ表示するための基準となるレイアウトファイル
        /// </summary>
        public string OverlayDisplayDatPath { get { return WorkFolderPath + @"\" + m_File.OverlayDisplayDat; } }

        /// <summary>
        /// ベースEZiS-Cスキーマファイルパスを取得する ver.2.4.0
        /// </summary>
        public string EZiS_BaseSchemaXsdPath { get { return GetEZiS_SchemaXsdPath(WorkFolderPath); } }

        // ---------------------------------------------------------
        // UACの昇格が必要となるディレクトリ
        // ---------------------------------------------------------
        public string EZiS_ClientSettingInfPath
        {
            // SettingDir comes from the registry. It stays empty when the key is missing, in which
            // case this returns "\ClientSetting.inf".
            get { return m_Folder.EZiS_Setting + @"\" + m_File.ClientSettingInf; }
        }

        /// <summary>
        /// フォルダ名情報
        /// </summary>
        public FolderName Folder { get { return m_Folder; } }

        /// <summary>
        /// ファイル名情報
        /// </summary>
        public FileName File { get { return m_File; } }

        /// <summary>
        /// ファイル名パターン情報
        /// </summary>
        public FilePattern Pattern { get { return m_Pattern; } }
    }
}
