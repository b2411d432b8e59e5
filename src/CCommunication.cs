/*
 * Wraps a CCBMIpc connection and a CPathManager built from the boot mode and printer serial
 * number. Each operation becomes a command line of switch strings joined by CCBMIpc.Separator, and
 * the IPC reply is mapped to a CCommunication.Error value. Synchronous requests read a text reply,
 * where "0" marks success for file transfer, correction values and revert; BootCompleted and
 * SendPosition only report whether the asynchronous send went out. Whole-data transfer packs the
 * work folder into one archive before sending, and unpacks a received archive back into that
 * folder. Start, End and the offline callback registration are handed straight to the IPC object.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace PrinterCalibration
{
    public class CCommunication
    {
        /// <summary>
        /// IPC endpoint created in the constructor from the client and server names; every request
        /// in this class goes through it.
        /// </summary>
        private CCBMIpc m_CNkcIpc;
        /// <summary>
        /// Supplies the work folder, the archive path and colorimeter folder names. Its
        /// WorkFolderPath prefix is cut from full paths to form the other side's path in
        /// FileTransfer.
        /// </summary>
        private CPathManager m_CPathMgr;

        #region 定数

        /// <summary>処理結果</summary>
        public enum Error
        {
            /// <summary>成功</summary>
            OK = 0,
            /// <summary>ファイル転送失敗</summary>
            TransferFailure,
            /// <summary>印刷成功</summary>
            PrintSuccess,
            /// <summary>印刷失敗</summary>            
            PrintFailure,
            /// <summary>プリンタビジー</summary>
            PrinterBusy,            
            /// <summary>ヒーター温度調整中</summary>
            AdjustingTemperature,
            /// <summary>印刷中</summary>
            Printing,
            /// <summary>補正値作成成功</summary>            
            CreateSuccess,
            /// <summary>補正値作成失敗</summary>            
            CreateFailure,
            /// <summary>補正値反映成功</summary>            
            ReflectSuccess,
            /// <summary>補正値反映失敗</summary>            
            ReflectFailure,
            /// <summary>補正値戻し成功</summary>            
            RevertSuccess,
            /// <summary>補正値戻し失敗</summary>            
            RevertFailure,
            /// <summary>非同期送信失敗</summary>            
            AsyncSendFailure,
        }

        /// <summary>ファイル転送方向</summary>
        private enum TransferType
        {
            /// <summary>送信</summary>
            Send = 0,
            /// <summary>受信</summary>
            Receive
        }

        #endregion

        #region パブリック

        #region クラス

        /// <summary>カラーチャート印刷リクエスト</summary>
        public class PrintChartRequest
        {
            /// <summary>キャリブレーション番号</summary>
            public int CalibIndex;
            /// <summary>チャート種別</summary>
            public int ChartType;
            /// <summary>測色器種別</summary>
            public int ColorimeterType;
            /// <summary>基準値種別</summary>
            public int RefValueType;

            /// <summary>
            /// クローンを作成
            /// </summary>
            /// <returns>代入されたデータのクローン</returns>
            public PrintChartRequest Clone()
            {
                // MemberwiseClone gives a shallow copy: the int fields are copied and the two
                // string fields refer to the same string instances.
                return (PrintChartRequest)this.MemberwiseClone();
            }

            /// <summary>アカウントID</summary>
            public String AccountId = String.Empty;
            /// <summary>ストアID</summary>
            public String StoreId = String.Empty;
        }

        /// <summary>カラーチャート印刷応答</summary>
        public class PrintChartReply
        {
            /// <summary>印刷応答種別</summary>
            public int ReplyType;
            /// <summary>印刷結果</summary>
            public int Result;
            /// <summary>用紙幅</summary>
            public int PaperWidth;
            /// <summary>
            /// Filled from the third reply field of a print-chart response when that field is
            /// present and numeric; stays 0 otherwise.
            /// </summary>
            public int Unit;

            /// <summary>
            /// クローンを作成
            /// </summary>
            /// <returns>代入されたデータのクローン</returns>
            public PrintChartReply Clone()
            {
                return (PrintChartReply)this.MemberwiseClone();
            }

            /// <summary>チャート番号</summary>
            public String ChartNo = String.Empty;
        }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ipcClientName">IPCクライアント名</param>
        /// <param name="ipcServerName">IPCサーバー名</param>
        /// <param name="bootMode">起動モード</param>
        /// <param name="serialNo">プリンターのシリアルNo</param>
        public CCommunication(String ipcClientName, String ipcServerName, int bootMode, String serialNo)
        {
            m_CNkcIpc = new CCBMIpc(ipcClientName, ipcServerName);
            // The paths used by every transfer below follow from these two constructor arguments.
            m_CPathMgr = new CPathManager(bootMode, serialNo);
        }

        /// <summary>
        /// IPC通信用コールバック関数を登録
        /// </summary>
        /// <param name="pCallbackFunc">コールバック関数</param>
        public void SetOffLineCallbackFunc(ZENROTIX.IPC.NKC_IPC_CALLBACK pCallbackFunc)
        {
            m_CNkcIpc.SetOffLineCallbackFunc(pCallbackFunc);
        }

        /// <summary>
        /// IPC通信開始
        /// </summary>
        public void Start()
        {
            // A timeout of 0 is passed to the IPC start call; what 0 means is decided inside
            // CCBMIpc.
            uint timeOut = 0U;
            m_CNkcIpc.Start(timeOut);
        }

        /// <summary>
        /// IPC通信終了
        /// </summary>
        public void End()
        {
            m_CNkcIpc.End();
        }

        /// <summary>
        /// ファイル送信
        /// </summary>
        /// <param name="fileFullPath">ファイルのフルパス</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error SendFile(String fileFullPath)
        {
            // The file goes to the same path relative to the work folder on the other side; see
            // FileTransfer for how that path is formed.
            return FileTransfer(fileFullPath, TransferType.Send);
        }

        /// <summary>
        /// ファイル受信
        /// </summary>
        /// <param name="fileFullPath">ファイルのフルパス</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error ReceiveFile(String fileFullPath)
        {
            return FileTransfer(fileFullPath, TransferType.Receive);
        }

        /// <summary>
        /// ファイル転送
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="type">転送方向</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        private CCommunication.Error FileTransfer(String filePath, TransferType type)
        {
            CCBMIpc.Error ipcResult = CCBMIpc.Error.OK;
            CCBMIpc.IpcSendMsgID sendMsgId = CCBMIpc.IpcSendMsgID.SendFile;
            // For sending, the full local path is the source. The destination is the same path
            // with its first WorkFolderPath.Length characters cut off, which is the relative path
            // only when filePath begins with the work folder; a filePath shorter than the work
            // folder path makes Substring throw. For example, with work folder C:\Work and file
            // C:\Work\a.txt, the destination part is \a.txt.
            String commandLine = CCBMIpc.SW_Source + filePath + CCBMIpc.Separator + CCBMIpc.SW_Destination + filePath.Substring(m_CPathMgr.WorkFolderPath.Length);
            if (type == TransferType.Receive)
            {
                sendMsgId = CCBMIpc.IpcSendMsgID.ReceiveFile;
                // Receiving swaps the roles: the relative path is the source on the other side and
                // the full local path is the destination.
                commandLine = CCBMIpc.SW_Source + filePath.Substring(m_CPathMgr.WorkFolderPath.Length) + CCBMIpc.Separator + CCBMIpc.SW_Destination + filePath;
            }

            String ipcReply;
            // Uses the SyncCommunication default timeout. Success needs both an OK IPC result and
            // a reply of exactly "0"; any other text is TransferFailure.
            ipcResult = m_CNkcIpc.SyncCommunication(sendMsgId, commandLine, out ipcReply);
            if (ipcResult == CCBMIpc.Error.OK && ipcReply == "0")
            {
                return CCommunication.Error.OK;
            }
            else
            {
                return CCommunication.Error.TransferFailure;
            }
        }

        /// <summary>
        /// キャリブパッチ情報、プリンタ情報送信
        /// </summary>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error SendCBData()
        {
            // Starts as Exception so that, when compression fails and no IPC call is made, the
            // failure log still shows a non-OK IPC result.
            CCBMIpc.Error ipcResult = CCBMIpc.Error.Exception;
            CUnlha32Utility.Error lhaResult = CUnlha32Utility.Error.CompressFailure;

            String lhaPath = m_CPathMgr.CbDataLhaPath;

            // Placeholder until SyncCommunication fills it; it is never parsed when the call is
            // skipped.
            String ipcReply = "-1";
            String logMsg = String.Empty;

            logMsg = "File Compress, Path:[" + lhaPath + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);
            // Packs the whole work folder into the single archive at CbDataLhaPath; the IPC send
            // is attempted only if this succeeds.
            lhaResult = CUnlha32Utility.Compress(m_CPathMgr.WorkFolderPath, lhaPath);

            if (lhaResult == CUnlha32Utility.Error.OK)
            {
                // The archive path is sent with the file switch, and the call waits up to 90000
                // ms.
                ipcResult = m_CNkcIpc.SyncCommunication(
                    CCBMIpc.IpcSendMsgID.SendAllFile,
                    CCBMIpc.SW_File + lhaPath,
                    out ipcReply,
                    90000);
            }

            // ipcResult is tested first, so after a failed compression the && stops before
            // int.Parse reads the placeholder reply. Unlike FileTransfer, the reply is compared as
            // a number, so a reply such as "00" also counts as success.
            if ((ipcResult == CCBMIpc.Error.OK) &&
                (int.Parse(ipcReply) == 0) &&
                (lhaResult == CUnlha32Utility.Error.OK))
            {
                return CCommunication.Error.OK;
            }
            else
            {
                logMsg = "FileSend Error, LhaResult = " + lhaResult.ToString() + ", IpcResult = " + ipcResult.ToString();
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                // FileOut follows the warning so the in-memory log, including this entry, is
                // written out on every failure.
                CSingleton.Log.FileOut();

                return CCommunication.Error.TransferFailure;
            }
        }

        /// <summary>
        /// キャリブパッチ情報、プリンタ情報受信
        /// </summary>
        /// <param name="isCleanUp">受信しているワークフォルダをクリーンアップするか否か</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error ReceiveCBData(bool isCleanUp)
        {
            // Stays DecompressFailure when the IPC step fails, so the failure log shows that
            // decompression was not done.
            CUnlha32Utility.Error lhaResult = CUnlha32Utility.Error.DecompressFailure;
            String lhaPath = m_CPathMgr.CbDataLhaPath;
            String ipcReply = "-1";
            String logMsg = String.Empty;

            // Requests the whole-data archive with the file switch and CbDataLhaPath, waiting up
            // to 90000 ms.
            CCBMIpc.Error ipcResult = m_CNkcIpc.SyncCommunication(
                CCBMIpc.IpcSendMsgID.ReceiveAllFile,
                CCBMIpc.SW_File + lhaPath,
                out ipcReply,
                90000);

            if (((ipcResult == CCBMIpc.Error.OK) && (ipcReply == "0")))
            {
                String workFolderPath = m_CPathMgr.WorkFolderPath;
                
                // Cleanup deletes the work folder before decompressing, so files that are not in
                // the archive do not stay behind. A failed delete is only logged, and
                // decompression still goes ahead.
                if (isCleanUp)
                {
                    if (CFileUtility.DeleteDirectory(workFolderPath) != 0)
                    {
                        logMsg = "DeleteDirectory Failure";
                        CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                        CSingleton.Log.FileOut();
                    }
                }

                logMsg = "File Decompress, Path:[" + lhaPath + "], DstDir:[" + workFolderPath + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);
                // Unpacks into the work folder, the same folder that SendCBData packs from.
                lhaResult = CUnlha32Utility.Decompress(lhaPath, workFolderPath);
            }

            // Success needs all three conditions: IPC OK, a reply of exactly "0", and a successful
            // decompression.
            if ((ipcResult == CCBMIpc.Error.OK) &&
                (ipcReply == "0") &&
                (lhaResult == CUnlha32Utility.Error.OK))
            {
                return CCommunication.Error.OK;
            }
            else
            {
                logMsg = "FileReceive Error, IpcResult = " + ipcResult.ToString() + ", LhaResult = " + lhaResult.ToString();
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();

                return CCommunication.Error.TransferFailure;
            }
        }

        /// <summary>
        /// カラーチャート印刷要求
        /// </summary>
        /// <remarks>
        /// 結果が<see cref="CCommunication.Error.AdjustingTemperature"/>または
        /// <see cref="CCommunication.Error.PrinterBusy"/>ならば
        /// 指定間隔でリトライする。
        /// キャンセル機能は無し
        /// 
        /// 戻り値<see cref="CCommunication.Error"/>に加え、印刷応答クラス<see cref="CCommunication.PrintChartReply"/>から
        /// カラーチャート印刷に使用する用紙幅を取得可能
        /// </remarks>
        /// <param name="request">印刷リクエスト</param>
        /// <param name="retry">リトライ回数</param>
        /// <param name="interval">[msec]</param>
        /// <param name="doRetryPrinting">印刷中でもリトライするか否か</param>
        /// <param name="reply">印刷応答</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error PrintColorChart(
            CCommunication.PrintChartRequest request,
            int retry,
            int interval,
            bool doRetryPrinting,
            ref CCommunication.PrintChartReply reply)
        {
            // Counts busy and printing retries only. AdjustingTemperature resets it, so the retry
            // budget starts fresh after each temperature wait.
            int count = 0;
            CCommunication.Error result = CCommunication.Error.PrintFailure;
            // The loop ends only through the else branch: on success, on any other result, or once
            // count reaches retry. AdjustingTemperature has no limit, so the loop repeats for as
            // long as the printer keeps reporting it.
            while (true)
            {
                // PrintChart is called on the CSingleton.Com instance rather than on this one.
                // Each attempt that gets an IPC reply replaces reply, so the caller sees the last
                // parsed response.
                result = CSingleton.Com.PrintChart(request, ref reply);
                if (result == CCommunication.Error.AdjustingTemperature)
                {
                    count = 0;
                    String logMsg = "Adjusting Heater Temperature ...";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);
                }
                else if ((result == CCommunication.Error.PrinterBusy) && (count < retry))
                {
                    count++;
                    String logMsg = "Printer Busy, Retry[" + count.ToString() + "/" + retry.ToString() + "]";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);
                }
                else if ((result == CCommunication.Error.Printing) && doRetryPrinting && (count < retry))
                {
                    count++;
                    String logMsg = "Now Printing ..., Retry[" + count.ToString() + "/" + retry.ToString() + "]";
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, logMsg);
                }
                else
                {
                    break;
                }

                // Waits interval milliseconds while still pumping window messages; nothing here
                // can cut the wait or the loop short.
                Sleep(interval);
            }

            return result;
        }

        /// <summary>
        /// カラーチャート印刷
        /// </summary>
        /// <param name="request">印刷リクエスト</param>
        /// <param name="reply">印刷応答</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        /// <remarks>メソッドはプライベート</remarks>
        private CCommunication.Error PrintChart(CCommunication.PrintChartRequest request, ref CCommunication.PrintChartReply reply)
        {
            // ChartType is sent one lower than stored, so ChartType 1 goes out as 0. The
            // temperature and humidity switches carry no values, and the colorimeter is sent as
            // its folder name rather than its number.
            String ipcCommandLine = CCBMIpc.SW_CalibIndex + request.CalibIndex.ToString() + CCBMIpc.Separator +
                                    CCBMIpc.SW_Chart + (request.ChartType - 1).ToString() + CCBMIpc.Separator +
                                    CCBMIpc.SW_Colorimeter + m_CPathMgr.Folder.GetColorimeterFolderName(request.ColorimeterType) + CCBMIpc.Separator +
                                    CCBMIpc.SW_CorrectionValue + request.RefValueType.ToString() + CCBMIpc.Separator +
                                    CCBMIpc.SW_Temperature + CCBMIpc.Separator +
                                    CCBMIpc.SW_Humidity + CCBMIpc.Separator +
                                    CCBMIpc.SW_AccountID + request.AccountId + CCBMIpc.Separator +
                                    CCBMIpc.SW_StoreID + request.StoreId;
            String ipcReply;
            // Waits up to 300000 ms for the print reply.
            CCBMIpc.Error ipcResult = m_CNkcIpc.SyncCommunication(
                CCBMIpc.IpcSendMsgID.PrintChart,
                ipcCommandLine,
                out ipcReply,
                300000);

            // Every print attempt is logged at warning level and written out, whatever the result,
            // so a long PrintColorChart retry run adds one entry per try.
            String logMsg = "PrintChart, IpcResult = " + ipcResult.ToString() + ", Reply:[" + ipcReply + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
            CSingleton.Log.FileOut();

            // A call that failed or timed out has no reply to parse: it is a print failure.
            if (ipcResult != CCBMIpc.Error.OK)
            {
                return CCommunication.Error.PrintFailure;
            }
            // Only a reply from a successful call is parsed; reply is replaced by the fresh object
            // from ConvertToStruct.
            reply = ConvertToStruct(ipcReply);
            // A Result of 0 means success, whatever the reply type.
            if ((ipcResult == CCBMIpc.Error.OK) && (reply.Result == 0))
            {
                return CCommunication.Error.PrintSuccess;
            }
            else if (reply.ReplyType == 0)
            {
                // Mapping: 1 is busy, 2 is printing and -1 is adjusting temperature. Anything
                // else, including the 2525 set by ConvertToStruct, is a failure.
                switch (reply.Result)
                {
                case 1:
                    return CCommunication.Error.PrinterBusy;
                case 2:
                    return CCommunication.Error.Printing;
                case -1:
                    return CCommunication.Error.AdjustingTemperature;
                default :
                    return CCommunication.Error.PrintFailure;
                }
            }
            else
            {
                return CCommunication.Error.PrintFailure;
            }
        }

        /// <summary>
        /// 補正値作成指示
        /// </summary>
        /// <param name="calibIndex">キャリブレーション番号</param>
        /// <param name="colorimeterType">測色器種別</param>
        /// <param name="chartNo">チャート番号</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error CreateCorrectValue(int calibIndex, int colorimeterType, String chartNo)
        {
            // The colorimeter is identified in the command by its folder name, not by its type
            // number.
            String col = m_CPathMgr.Folder.GetColorimeterFolderName(colorimeterType);
            String ipcCommandLine = CCBMIpc.SW_CalibIndex + calibIndex.ToString() + CCBMIpc.Separator +
                                    CCBMIpc.SW_Colorimeter + col + CCBMIpc.Separator +
                                    CCBMIpc.SW_ChartNo + chartNo;

            String ipcReply;
            CCBMIpc.Error ipcResult = m_CNkcIpc.SyncCommunication(
                CCBMIpc.IpcSendMsgID.CreateCorrectValue,
                ipcCommandLine,
                out ipcReply);

            // Uses the default SyncCommunication timeout; only the exact reply "0" counts as
            // success.
            if ((ipcResult == CCBMIpc.Error.OK) && (ipcReply == "0"))
            {
                return CCommunication.Error.CreateSuccess;
            }
            else
            {
                String logMsg = "CreateCorrectValue Error, IpcResult = " + ipcResult.ToString() + ", Reply:[" + ipcReply + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();

                return CCommunication.Error.CreateFailure;
            }
        }

        /// <summary>
        /// 補正値反映
        /// </summary>
        /// <param name="calibIndex">キャリブレーション番号</param>
        /// <param name="colorimeterType">測色器種別</param>
        /// <param name="reflectType">反映指定</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error ReflectCorrectValue(int calibIndex, int colorimeterType, int reflectType)
        {
            String colorimeterFolder = m_CPathMgr.Folder.GetColorimeterFolderName(colorimeterType);
            String ipcCommandLine = CCBMIpc.SW_CalibIndex + calibIndex.ToString() + CCBMIpc.Separator +
                                    CCBMIpc.SW_Colorimeter + colorimeterFolder + CCBMIpc.Separator +
                                    CCBMIpc.SW_Reflect + reflectType;

            String ipcReply;
            CCBMIpc.Error ipcResult = m_CNkcIpc.SyncCommunication(
                CCBMIpc.IpcSendMsgID.ReflectCorrectValue,
                ipcCommandLine,
                out ipcReply);

            // Same rule as CreateCorrectValue: IPC OK and a reply of exactly "0". Failures are
            // logged and written out.
            if ((ipcResult == CCBMIpc.Error.OK) && (ipcReply == "0"))
            {
                return CCommunication.Error.ReflectSuccess;
            }
            else
            {
                String logMsg = "ReflectCorrectValue Error, IpcResult = " + ipcResult.ToString() + ", Reply:[" + ipcReply + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();

                return CCommunication.Error.ReflectFailure;
            }
        }

        /// <summary>
        /// 補正値戻し可能か確認
        /// </summary>
        /// <param name="calibIndex">キャリブレーション番号</param>
        /// <param name="chartNo">チャート番号</param>
        /// <returns>処理結果</returns>
        public bool IsRevertEnabled(int calibIndex, out String chartNo)
        {
            String ipcCommandLine = CCBMIpc.SW_CalibIndex + calibIndex.ToString();

            String ipcReply;
            CCBMIpc.Error ipcResult = m_CNkcIpc.SyncCommunication(
                CCBMIpc.IpcSendMsgID.CheckRevertable,
                ipcCommandLine,
                out ipcReply);

            // Splits the reply into fields: the first is the status, the second the revertable
            // flag and the third the chart number.
            String[] param = ipcReply.Split(CCBMIpc.Separator);

            if ((ipcResult == CCBMIpc.Error.OK) && (param[0] == "0"))
            {
                // Missing fields become empty, so a reply holding only a status of 0 gives false
                // and an empty chart number. Only a flag of exactly "1" returns true.
                String revert = (param.Length < 2) ? String.Empty : param[1];
                chartNo = (param.Length < 3) ? String.Empty : param[2];
                
                return revert == "1";
            }
            else
            {
                String logMsg = "IsRevertEnabled Error, IpcResult = " + ipcResult.ToString() + ", Reply:[" + ipcReply + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();

                chartNo = String.Empty;
                return false;
            }
        }

        /// <summary>
        /// 補正値戻し指示
        /// </summary>
        /// <param name="calibIndex">キャリブレーションインデックス</param>
        /// <param name="chartNo">チャート番号</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error RevertCorrectValue(int calibIndex, out String chartNo)
        {
            String ipcCommandLine = CCBMIpc.SW_CalibIndex + calibIndex.ToString();
 
            String ipcReply;
            CCBMIpc.Error ipcResult = m_CNkcIpc.SyncCommunication(
                CCBMIpc.IpcSendMsgID.RevertCorrectValue,
                ipcCommandLine,
                out ipcReply);

            // In this reply the second field carries the chart number directly, with no flag field
            // before it.
            String[] param = ipcReply.Split(CCBMIpc.Separator);

            if ((ipcResult == CCBMIpc.Error.OK) && (param[0] == "0"))
            {
                chartNo = (param.Length < 2) ? String.Empty : param[1];
                return CCommunication.Error.RevertSuccess;
            }
            else
            {
                String logMsg = "RevertCorrectValue Error, IpcResult = " + ipcResult.ToString() + ", Reply:[" + ipcReply + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, logMsg);
                CSingleton.Log.FileOut();

                chartNo = String.Empty;
                return CCommunication.Error.RevertFailure;
            }
        }

        /// <summary>
        /// コントロールパネル側に起動完了通知を送信
        /// </summary>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error BootCompleted()
        {
            // Sent asynchronously with an empty command line. Only the send itself is checked, and
            // no reply is read.
            CCBMIpc.Error ipcResult = m_CNkcIpc.AsyncCommunication(
                CCBMIpc.IpcSendMsgID.BootCompleted,
                String.Empty);

            if (ipcResult == CCBMIpc.Error.OK)
            {
                return CCommunication.Error.OK;
            }
            else
            {
                return CCommunication.Error.AsyncSendFailure;
            }
        }

        /// <summary>
        /// コントロールパネル側に自アプリの起動位置を通知
        /// </summary>
        /// <param name="left">Left座標値</param>
        /// <param name="top">Top座標値</param>
        /// <returns><see cref="CCommunication.Error"/></returns>
        public CCommunication.Error SendPosition(int left, int top)
        {
            // The two coordinates become switch fields: for example, left 100 and top 50 give
            // SW_Left followed by 100, the separator, then SW_Top followed by 50.
            String commandLine = CCBMIpc.SW_Left + left.ToString() + CCBMIpc.Separator + CCBMIpc.SW_Top + top.ToString();

            CCBMIpc.Error ipcResult = m_CNkcIpc.AsyncCommunication(
                CCBMIpc.IpcSendMsgID.SendPosition,
                commandLine);

            if (ipcResult == CCBMIpc.Error.OK)
            {
                return CCommunication.Error.OK;
            }
            else
            {
                return CCommunication.Error.AsyncSendFailure;
            }
        }
        #endregion [パブリック]

        #region プライベートメソッド

        /// <summary>
        /// (String型)リプライデータ->(PrintChartReply型)リプライデータ
        /// </summary>
        /// <param name="reply">文字列形式リプライデータ</param>
        /// <returns>構造体形式リプライデータ</returns>
        /// <remarks>メソッドはプライベート</remarks>
        private CCommunication.PrintChartReply ConvertToStruct(String reply)
        {
            CCommunication.PrintChartReply stReply = new CCommunication.PrintChartReply();
            // The first field is the result code and the last field is a hexadecimal message ID
            // that tells which kind of response this is. With a one-field reply, the same field is
            // read both ways.
            String[] replyData = reply.Split(CCBMIpc.Separator);
            
            int status = 0;
            // A last field that does not parse as hex leaves status at 0, so the reply counts as a
            // print-chart response only if Res_PrintChart itself is 0.
            int.TryParse(replyData[replyData.Length - 1], NumberStyles.HexNumber, null, out status);
            
            // Parsed as unsigned and then cast, so a field of 4294967295 becomes -1, the
            // adjusting-temperature code. Text that is not a non-negative integer throws here.
            stReply.Result = (int)uint.Parse(replyData[0]);
            // 24 is remapped to 2525 before the type check, so PrintChart reports it as
            // PrintFailure.
            if (stReply.Result == 24)
            {
                stReply.Result = 2525;
            }
            
            if (status == (int)CCBMIpc.IpcReceiveMsgID.Res_PrintChart)
            {
                // A print-chart response carries the paper width and unit in fields two and three;
                // absent or unparsable fields leave them at 0.
                stReply.ReplyType = 0;
                if (2 <= replyData.Length)
                {
                    int.TryParse(replyData[1], out stReply.PaperWidth);
                }
                if (3 <= replyData.Length)
                {
                    int.TryParse(replyData[2], out stReply.Unit);
                }
            }
            else
            {
                // Any other response is type 1, and it may carry the chart number in its fourth
                // field.
                stReply.ReplyType = 1;
                if (4 <= replyData.Length)
                {
                    stReply.ChartNo = replyData[3];
                }
            }

            // Returns a copy of the freshly built object.
            return stReply.Clone();
        }

        /// <summary>
        /// Sleep関数の代替
        /// </summary>
        /// <param name="msecTimeOut">待ち時間[msec]</param>
        protected void Sleep(int msecTimeOut)
        {
            // Polls the clock every millisecond and calls DoEvents in between, so the form keeps
            // painting and handling input, and other event handlers can run during the wait. A
            // negative wait returns on the first check.
            DateTime dt = DateTime.Now;
            TimeSpan ts = TimeSpan.Zero;

            while (true)
            {
                ts = DateTime.Now - dt;
                if (ts.TotalMilliseconds > msecTimeOut)
                {
                    break;
                }
                System.Threading.Thread.Sleep(1);
                Application.DoEvents();
            }
        }
        #endregion
    }
}
