/*
 * Reads and writes a calibration data file kept in INI format. Its path is fixed at construction,
 * either given directly or taken from CPathManager. Every method opens a fresh CIni on that path,
 * so the path is the only state kept between calls. CreateCLBdat builds the file from scratch,
 * while the WriteDefault methods update IDENTIFIER keys in a file that must already exist. IsError
 * reports whether any of the four IDENTIFIER values reads back empty.
 */
using System.IO;


namespace PrinterCalibration
{
    internal class CCLBdat
    {
        /// <summary>CALIB_INDEXセクションのデフォルトのキー数</summary>
        private const int CALIBINDEX_NUM = 12;

        private string m_ClbDatPath = string.Empty;

        public CCLBdat(string clbDatPath)
        {
            m_ClbDatPath = clbDatPath;
        }

        public CCLBdat(int bootMode, string serialNo)
        {
            CPathManager pathMng = new CPathManager(bootMode, serialNo);
            m_ClbDatPath = pathMng.CLBdatPath;
        }

        public string DatPath
        {
            get
            {
                return m_ClbDatPath;
            }
        }

        // IDENTIFIER[PRT]を返す
        public string GetPrinterName()
        {            
            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);

            return ini.GetIniString("IDENTIFIER", "PRT");
        }

        public string GetSerialNo()
        {            
            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);

            return ini.GetIniString("IDENTIFIER", "SN");
        }

        //  IDENTIFIER[SPM]を返す
        public string GetColorimeterName()
        {
            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);

            return ini.GetIniString("IDENTIFIER", "SPM");
        }

        //  IDENTIFIER[VERSION]を返す
        public string GetFileVersion()
        {
            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);

            return ini.GetIniString("IDENTIFIER", "VERSION");
        }

        public void GetCorrectInfo(int calibIndex, out int correctIndex, out bool isNkcStandard ,out bool isInitialData, out string colorimeter)
        {
            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);
            // Keys are at least two digits: 3 becomes 03, while 123 stays 123.
            string key = calibIndex.ToString("00");
            // When the value is missing or is not an integer, TryParse leaves correctIndex at 0.
            int.TryParse(ini.GetIniString("CALIB_INDEX", key), out correctIndex);
            // Each flag is true only when its value reads as "0". "0" is also the default passed
            // to the reader for these two keys.
            isNkcStandard = (ini.GetIniString("CALIB_DEFAULT", key, "0") == 0.ToString());
            isInitialData = (ini.GetIniString("CALIB_ENABLE", key, "0") == 0.ToString());

            // Initial data takes its colorimeter from IDENTIFIER SPM instead of from its own
            // CALIB_COLORIMETER entry.
            if (isInitialData)
            {
                // 初期値データの場合は初期値データに適用するカラリメータ名＝ヘッドセクションのカラリメータ名を取得する
                colorimeter = GetColorimeterName();
                return;
            }
            colorimeter = ini.GetIniString("CALIB_COLORIMETER", key);
        }

        // CLB.dat作成
        public CCLBdat.Error CreateCLBdat(string printerName, string serialNo)
        {
            // キャリブレーションDataファイル(CLB.dat)作成
            StreamWriter sw = null;
            try
            {
                // Opening with append set to false truncates any existing file. The section
                // headers written here give the INI writes below existing sections to fill.
                sw = new StreamWriter(m_ClbDatPath, false); // 上書き
                sw.WriteLine("[IDENTIFIER]");
                sw.WriteLine();
                sw.WriteLine("[CALIB_INDEX]");
            }
            catch
            {
                // Any failure to open or write returns before a single key is written. The finally
                // block still closes the writer.
                return Error.CreateFailure;
            }
            finally
            {
                if (sw != null)
                {
                    // Closing here releases the file before CIni opens the same path below.
                    sw.Close();
                }
            }
            
            // The non-short-circuit &= runs every write even after one fails, and any single
            // failure turns the result into CreateFailure.
            bool ret = true;
            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);

            ret &= ini.SetIniString("IDENTIFIER", "PRT", printerName);
            ret &= ini.SetIniString("IDENTIFIER", "SN", serialNo);

            // カラリメータ名はとりあえず初期値のカラリメータ情報を書いておく、
            // 校正実行時に実際に使用したカラリメータ名が書かれ直される。
            string spm = LabelAttribute.GetLabel<DataFolderAttribute>(CModuleDef.Colorimeter.DTP20);
            // The first character of the attribute label is dropped before it is stored.
            ret &= ini.SetIniString("IDENTIFIER", "SPM", spm.Substring(1));

            // バージョンは現行のものを書いておく
            ret &= ini.SetIniString("IDENTIFIER", "VERSION", "2.00");

            // 校正番号は 000000 で埋めておく
            for (int i = 0; i < CALIBINDEX_NUM; i++)
            {
                // Writes keys 01 through 12, each set to 000000.
                ret &= ini.SetIniString("CALIB_INDEX", (i + 1).ToString("00"), "000000");
            }
            if (ret)
            {
                return Error.OK;
            }
            return Error.CreateFailure;
        }


        public CCLBdat.Error WriteDefaultPrinterInfo(string printerName, string serialNo)
        {
            // 書き込み先ファイルの存在チェック
            if (!File.Exists(m_ClbDatPath))
            {
                // Unlike CreateCLBdat, these writers never create the file.
                return Error.CLBdatNotFound;
            }

            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);
            bool ret = true;

            ret &= ini.SetIniString("IDENTIFIER", "PRT", printerName);
            ret &= ini.SetIniString("IDENTIFIER", "SN", serialNo);

            if (ret)
            {
                return Error.OK;
            }
            return Error.WriteFailure;
        }


        public CCLBdat.Error WriteDefaultColorimeter(string name)
        {
            // 書き込み先ファイルの存在チェック
            if (!File.Exists(m_ClbDatPath))
            {
                return Error.CLBdatNotFound;
            }

            CIni ini = new CIni();
            ini.SetIniFilePath(m_ClbDatPath);

            if (ini.SetIniString("IDENTIFIER", "SPM", name))
            {
                return Error.OK;
            }
            return Error.WriteFailure;
        }

        // 各セクションの取得・書き込みエラーチェック
        public bool IsError()
        {
            bool isError = false;

            // |= does not short-circuit, so all four getters run, and each one opens its own CIni.
            isError |= string.IsNullOrEmpty(GetPrinterName());
            isError |= string.IsNullOrEmpty(GetSerialNo());
            isError |= string.IsNullOrEmpty(GetColorimeterName());
            isError |= string.IsNullOrEmpty(GetFileVersion());

            return isError;
        }

        public enum Error
        {
            /// <summary>
            /// OK is 0, and the failures follow as 1, 2 and 3.
            /// </summary>
            OK = 0,
            CreateFailure,
            CLBdatNotFound,
            WriteFailure
        }

    }
}
