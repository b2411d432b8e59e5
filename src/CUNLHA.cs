/*
 * Wraps the native unlha32 DLL through P/Invoke to extract and build LHA archives. Each public
 * method turns its paths into a command string, passes it to the DLL's Unlha entry point and maps
 * the result to ERROR, where any nonzero code becomes FAILURE. Before extracting, the code checks
 * that the DLL loads and is idle, that the file exists and that the DLL accepts it as an archive.
 * Compression runs none of these checks.
 */
using System;	// DllNotFoundException
using System.Runtime.InteropServices;	// DllImport
using System.IO;

namespace PrinterCalibration
{
    /// <summary>
    /// unlha32.dll ラッパー
    /// </summary>
    class CUNLHA
    {
        // unlha32.dll
        //
        // UnlhaGetVersion    求 unlha32.dll 版本
        // UnlhaGetRunning    求 unlha32.dll 是否正在使用中
        // UnlhaCheckArchive  进行压缩文件的内容列表的表示或进行压缩状态的判断
        // Unlha              执行LHA / LZH文件/ TAR文件等压缩文件的解压缩
        // UnlhaSetCursorMode 设定 Unlha 执处理过程的鼠标光标形状

        // 最初に DllImport を記述しておくと、初めて DLL のメソッドが呼び出される際に DLL が読み込まれる。
        // 実行時に DLL が存在しない場合、DllNotFoundException 例外が発生する。

        private const string C_UNLHA32_DLL_PATH = "unlha32";

        /// <summary>
        /// Result codes. RUNNING comes from the DLL reporting itself busy, and CAN_NOT_ARCHIVE
        /// comes from UnlhaCheckArchive rejecting the file.
        /// </summary>
        public enum ERROR : int
        {
            OK,
            NOT_EXIST_DLL,
            NOT_EXIST_FILE,
            NOT_EXIST_PATH,
            RUNNING,
            CAN_NOT_ARCHIVE,	// 此文件不是LHA压缩文件
            FAILURE,
        }

        #region "DLL 関数定義"

        // unlha32.dll固有の関数
        [DllImport(C_UNLHA32_DLL_PATH)]
        private static extern ushort UnlhaGetVersion();		// 版本号

        [DllImport(C_UNLHA32_DLL_PATH)]
        private static extern bool UnlhaGetRunning();		// 使用中 TRUE

        [DllImport(C_UNLHA32_DLL_PATH)]
        private static extern bool UnlhaCheckArchive(string szFileName, int iMode);

        /// <summary>
        /// Takes a window handle, the command string, and an output buffer with its size. Every
        /// call here passes null and 0, so no text output is collected.
        /// </summary>
        [DllImport(C_UNLHA32_DLL_PATH)]
        private static extern int Unlha(int hwnd, string szCmdLine, string szOutput, int dwSize);

        [DllImport(C_UNLHA32_DLL_PATH)]
        private static extern bool UnlhaSetCursorMode(bool _CursorMode);

        #endregion

        /// <summary>
        /// 解压档案到指定路径
        /// </summary>
        public static ERROR LhaExtractArchive(string archiveFile, string extractDir)
        {
            // DLL の事前チェック
            if (checkDLL() != ERROR.OK)
            {
                // checkDLL runs a second time here, and that second result is what the caller
                // receives.
                return checkDLL();
            }
            // 対象ファイルの存在チェック
            if (!File.Exists(archiveFile))
            {
                return ERROR.NOT_EXIST_FILE;
            }
            // 压缩文件是否正确
            if (!UnlhaCheckArchive(archiveFile, 0))
            {
                return ERROR.CAN_NOT_ARCHIVE;
            }
            // 空白文字があれば " で囲む
            if (archiveFile.IndexOf(' ') > 0)
            {
                archiveFile = "\"" + archiveFile + "\"";
            }
            // 解凍先パスの末尾に \マークがなければ追加する
            if (!extractDir.EndsWith("\\"))
            {
                // The backslash is added before quoting, so C:\My Dir becomes "C:\My Dir\" with
                // the quote after the separator.
                extractDir += "\\";
            }
            // 解凍先のパスに空白文字があるか
            if (extractDir.IndexOf(' ') > 0)
            {
                // " を先頭と末尾に挿入する
                extractDir = "\"" + extractDir + "\"";
            }
            UnlhaSetCursorMode(false);
            // The archive and destination go into the command in that order, followed by the
            // pattern *; the option letters are passed as they stand.
            int ret = Unlha(0, string.Format("x -y -n1 -c1 -gm {0} {1} *", archiveFile, extractDir), null, 0);

            if (ret != 0)
            {
                return ERROR.FAILURE;
            }
            return ERROR.OK;
        }

        /// <summary>
        /// 压缩文件到指定压缩文件名
        /// </summary>
        public static ERROR LhaCompressionArchive(string archiveFile, string compressionDir)
        {
            // 相対パスの場合は絶対パスに変換する
            if (!Path.IsPathRooted(archiveFile))
            {
                // Relative paths are resolved against the process's current directory.
                archiveFile = Path.GetFullPath(archiveFile);
            }
            if (!Path.IsPathRooted(compressionDir))
            {
                compressionDir = Path.GetFullPath(compressionDir);
            }
            // 空白文字があれば " で囲む
            if (archiveFile.IndexOf(' ') > 0)
            {
                archiveFile = "\"" + archiveFile + "\"";
            }
            // 圧缩先パスの末尾に \マークがなければ追加する
            if (!compressionDir.EndsWith("\\"))
            {
                compressionDir += "\\";
            }
            // 压缩先のパスに空白文字があるか
            if (compressionDir.IndexOf(' ') > 0)
            {
                // " を先頭と末尾に挿入する
                compressionDir = "\"" + compressionDir + "\"";
            }
            UnlhaSetCursorMode(false);
            // No DLL, busy or existence check comes before this call, so a missing DLL surfaces as
            // DllNotFoundException from the first native call rather than as an ERROR value.
            int ret = Unlha(0, string.Format("a -d1 -n1 -gm {0} {1}", archiveFile, compressionDir), null, 0);

            if (ret != 0)
            {
                return ERROR.FAILURE;
            }
            return ERROR.OK;
        }

        /// <summary>
        /// 是否正在使用中
        /// </summary>
        public static bool IsUnlhaRunning()
        {
            return UnlhaGetRunning();
        }

        /// <summary>
        /// dll検査
        /// </summary>
        private static ERROR checkDLL()
        {
            // Calling the version export forces the DLL to load. Any exception during that call,
            // not only DllNotFoundException, is reported as NOT_EXIST_DLL.
            try
            {
                // 関数型 DLL の場合、存在チェック
                UnlhaGetVersion();
            }
            catch
            {
                return ERROR.NOT_EXIST_DLL;
            }

            // If the DLL loads but reports itself busy, the result is RUNNING, and extraction
            // stops before touching the archive.
            if (IsUnlhaRunning())
            {
                return ERROR.RUNNING;
            }

            return ERROR.OK;
        }
    }
}
