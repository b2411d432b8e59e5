/*
 * Exchanges text messages with a controller process through the ZENROTIX IPC client and server.
 * AsyncCommunication encodes the text as Shift_JIS and sends it under a send ID. The constructor
 * routes the reply IDs to IpcRxFunc. SyncCommunication sends, then pumps the UI message loop until
 * IpcRxFunc sets the AutoResetEvent for the expected break code, or until the timeout passes. The
 * caller and the receive callback share m_Event, m_SendMsgID, m_BreakCode and m_ReplyData. Start
 * begins message receive on a thread number; End sets any waiting event before it ends receive.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

// IPC
using ZENROTIX.IPC;

namespace PrinterCalibration
{
    public class CCBMIpc
    {
        /// <summary>
        /// ID of the request a synchronous call is waiting on; break codes are derived from it.
        /// </summary>
        private uint m_SendMsgID;

        public CCBMIpc(string ipcClientName, string ipcServerName)
        {
            this.m_IpcClientName = ipcClientName;

            this.m_IpcServer.SetIpcName(ipcServerName);
            this.m_IpcServer.debugMode = false;
            this.m_IpcServer.traceMode = false;

            // Sized from the reply enum: its 11 names give a table size of 12.
            uint tableSize = (uint)(Enum.GetNames(typeof(IpcReceiveMsgID)).Length + 1);
            this.m_IpcServer.SetCallbackTblSize(tableSize);

            // OffLine is not registered here; SetOffLineCallbackFunc attaches the caller's own
            // handler to that ID.
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_PrintChart, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_Create, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_Reflecte, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_CheckRevertable, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_RevertCorrectValue, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_SendAllFile, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_ReceiveAllFile, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_SendFile, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_ReceiveFile, IpcRxFunc);
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.Res_PrintEnd, IpcRxFunc);
        }

        #region Start/End
        public void SetOffLineCallbackFunc(NKC_IPC_CALLBACK pCallbackFunc)
        {
            this.m_IpcServer.SetCallbackFunc((uint)IpcReceiveMsgID.OffLine, pCallbackFunc);
        }

        public void Start(uint threadNo)
        {
            this.m_IpcServer.BeginMessageReceive(threadNo);
        }

        public void End()
        {
            if (this.m_Event != null)
            {
                // Releases a SyncCommunication loop that is still waiting. That loop then reads
                // m_ReplyData and returns OK instead of running on to its timeout.
                this.m_Event.Set();
            }
            this.m_IpcServer.EndMessageReceive();
        }
        #endregion

        #region Send/Receive
        public Error SyncCommunication(IpcSendMsgID sendMsg, string sendData, out string replyData)
        {
            // The default timeout is 30000 ms, that is 30 seconds.
            return this.SyncCommunication(sendMsg, sendData, out replyData, 30000);
        }

        public Error SyncCommunication(IpcSendMsgID sendMsg, string sendData, out string replyData, int msecTimeOut)
        {
            #region Translater
            // In translater mode nothing is sent, and every call reports success with the reply
            // "0".
            if (CSingleton.Inf.IsTranslaterMode)
            {
                replyData = "0";
                return Error.OK;
            }
            #endregion

            #region Log
            string log = "<IPC> SyncCommunication, ServerThreadNumber[" + this.m_IpcServer.threadNumber.ToString() + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
            CSingleton.Log.FileOut();
            #endregion

            Error ret = Error.OK;
            replyData = string.Empty;
            // A call made by a handler that DoEvents runs while another call waits keeps that
            // call's event, ID and break code, and hands them back when it returns.
            AutoResetEvent outerEvent = this.m_Event;
            uint outerSendMsgID = this.m_SendMsgID;
            uint outerBreakCode = this.m_BreakCode;
            try
            {
                // set sync mode.
                this.m_Event = new AutoResetEvent(false);
                // The event, the expected ID and its break code are set up before sending, so a
                // reply arriving before the wait starts is not lost, and a late Res_PrintEnd of an
                // earlier print does not release this call.
                this.m_SendMsgID = (uint)sendMsg;
                // Example: sending PrintChart (0x1001) expects 0x1002, which is Res_PrintChart. In
                // the print, correction and file IDs, each reply is its send ID plus one.
                this.m_BreakCode = this.m_SendMsgID + 1;
                this.m_ReplyData = string.Empty;

                // send controller.
                ret = this.AsyncCommunication(sendMsg, sendData);

                // wait for breakCode or time out.
                if (ret == Error.OK && this.m_Event != null)
                {
                    // Polls the event with a zero wait and pumps window messages between polls, so
                    // the form stays responsive during the wait. Elapsed time is measured by wall
                    // clock.
                    DateTime startTime = DateTime.Now;
                    TimeSpan openElapsedTime = TimeSpan.Zero;
                    while (true)
                    {
                        // check for time out.
                        openElapsedTime = DateTime.Now - startTime;
                        if (openElapsedTime.TotalMilliseconds > msecTimeOut)
                        {
                            // The loop leaves with TimeOut, and replyData stays empty.
                            this.m_Event.Set();
                            ret = Error.TimeOut;
                            break;
                        }

                        // wait.
                        if (this.m_Event.WaitOne(0, false))
                        {
                            // m_ReplyData was written by IpcRxFunc just before it set the event.
                            replyData = this.m_ReplyData;
                            break;
                        }
                        else
                        {
                            Thread.Sleep(1);
                            Application.DoEvents();
                        }
                    }
                    // Nulling the field after closing keeps the finally block from closing the
                    // same event a second time.
                    this.m_Event.Close();
                    this.m_Event = null;
                }

            }
            catch(Exception ex)
            {
                log = "*** !!! <IPC> Exception !!! ***, Msg=\"" + ex.Message + "\"";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, log);

                // The finally block below still restores the saved state and logs the result.
                ret = Error.Exception;
            }
            finally
            {
                // return to asynchronous.
                if (this.m_Event != null)
                {
                    this.m_Event.Close();
                    this.m_Event = null;
                }
                // Restores the caller's wait state, or null and the earlier IDs when there was no
                // outer call.
                this.m_Event = outerEvent;
                this.m_SendMsgID = outerSendMsgID;
                this.m_BreakCode = outerBreakCode;

                #region Log
                log = "<IPC> SyncCommunication, Return = " + ret.ToString() + ", Reply:[" + replyData + "]";
                CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
                CSingleton.Log.FileOut();
                #endregion
            }
            return ret;
        }

        public Error AsyncCommunication(IpcSendMsgID sendMsg, string sendData)
        {
            // create data buffer.
            Encoding enc = Encoding.GetEncoding("Shift_JIS");
            // Send receives the byte count cast to ushort.
            byte[] sendBuf = enc.GetBytes(sendData);

            // send controller.
            eNkcIpcResult ipcRet = eNkcIpcResult.NKC_IPC_RESULT_OK;
            if (!CSingleton.Inf.IsTranslaterMode)
            {
                // The client name is also passed as the reply name.
                ipcRet = this.Send((uint)sendMsg, (ushort)(sendBuf.Length), sendBuf, this.m_IpcClientName);
            }

            #region Log
            // The command is logged in hex, for example "0x1001" for PrintChart.
            string log = "<IPC> <--- Send,     Cmd:[0x" + ((int)sendMsg).ToString("X") + "], Data:[" + sendData + "], result = " + ((int)ipcRet).ToString();
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
            CSingleton.Log.FileOut();
            #endregion

            return this.ErrorConverter(ipcRet);
        }

        private eNkcIpcResult Send(uint command, ushort dataLen, byte[] data, string replyName)
        {
            int cnt = 0;
            eNkcIpcResult result = eNkcIpcResult.NKC_IPC_ERROR;
            // Retries BeginMessageSend while it reports BUSY, pausing 100 ms with messages pumped
            // between tries. Because cnt > 10 is checked before each pause, there are at most 12
            // attempts and 11 pauses, about 1.1 s in total. After that BUSY is returned, and
            // ErrorConverter maps it to ConnectionFailure.
            while ((result = this.m_IpcClient.BeginMessageSend(this.m_IpcClientName, false, 1)) == eNkcIpcResult.NKC_IPC_BUSY)
            {
                if (cnt > 10)
                {
                    #region Log
                    string log = "*** !!! <IPC> BeginMessageSend RetryOver !!! ***, eNkcIpcResult = " + ((int)result).ToString();
                    CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, log);
                    CSingleton.Log.FileOut();
                    #endregion

                    break;
                }
                Sleep(100);
                ++cnt;
            }
            // EndMessageSend is called only after a successful BeginMessageSend.
            if (result == eNkcIpcResult.NKC_IPC_RESULT_OK)
            {
                result = this.m_IpcClient.SendMessageController(command, dataLen, data, replyName);
                this.m_IpcClient.EndMessageSend();
            }
            return result;
        }

        /// <summary>
        /// IPC Received Task
        /// </summary>
        private int IpcRxFunc(object obj)
        {
            // lock.
            lock (this.m_LockObject)
            {
                // Starts as a default value so the finally block can read messageID even when the
                // cast below throws.
                TIpcData rxData = new TIpcData();
                string log = string.Empty;
                try
                {
                    #region Receive Log
                    rxData = (TIpcData)obj;
                    // The last byte of the payload is left out; for example, dataLen 5 decodes 4
                    // bytes. A dataLen of 0 gives a negative array size, which throws into the
                    // catch.
                    byte[] data = new byte[rxData.dataLen - 1];
                    Buffer.BlockCopy(rxData.data, 0, data, 0, data.Length);
                    log = Encoding.GetEncoding("Shift_JIS").GetString(data);
                    #endregion

                    #region Keep reply data.
                    switch (rxData.messageID)
                    {
                        case (uint)IpcReceiveMsgID.Res_PrintChart:
                            // If the first tab-separated field is "0", the break code moves to
                            // Res_PrintEnd and a waiting call keeps waiting for that message. Any
                            // other value keeps the break code at the reply, which then releases
                            // the call with its own ID appended.
                            if ((log.Split(Separator)[0]) == "0")
                            {
                                this.m_BreakCode = (uint)IpcReceiveMsgID.Res_PrintEnd;
                            }
                            else
                            {
                                this.m_BreakCode = this.m_SendMsgID + 1;
                                // Appends the message ID in hex, for example "1\t1002", so the
                                // reply text shows which message ended the wait.
                                log += Separator + rxData.messageID.ToString("X");
                            }
                            break;
                        case (uint)IpcReceiveMsgID.Res_PrintEnd:
                            log += Separator + rxData.messageID.ToString("X");
                            break;
                        case (uint)IpcReceiveMsgID.OffLine:
                            // The break code becomes 0xFFFF, a value no ID in the enums has, so an
                            // OffLine message never matches it below.
                            this.m_BreakCode = 0xFFFF;
                            break;
                        default:
                            // Other replies reset the break code to the expected reply ID, which
                            // undoes an earlier switch to Res_PrintEnd.
                            this.m_BreakCode = this.m_SendMsgID + 1;
                            break;
                    }
                    #endregion

                    // The receive log is written on a new thread, so IpcRxFunc returns without
                    // waiting for file output.
                    Thread rLogTask = new Thread(ReceivedLog);
                    rLogTask.Start(obj);
                }
                catch (Exception ex)
                {
                    Thread rLogTask = new Thread(ExceptionLog);
                    rLogTask.Start(ex);
                }
                finally
                {
                    #region Sync Received
                    // This block runs even when decoding threw; log then holds whatever was built
                    // before the exception.
                    if (this.m_Event != null)
                    {
                        // Only the expected ID releases the wait; other replies are logged, and
                        // the waiting call keeps running.
                        if (rxData.messageID == this.m_BreakCode)
                        {
                            this.m_ReplyData = log;
                            try
                            {
                                this.m_Event.Set();
                            }
                            catch (Exception ex)
                            {
                                Thread rLogTask = new Thread(ExceptionLog);
                                rLogTask.Start(ex);
                            }
                        }
                    }
                    #endregion
                }
                // Returns 1 in every case, including after an exception.
                return 1;
            }
        }

        private static void ReceivedLog(object obj)
        {
            TIpcData rxData = (TIpcData)obj;
            // Decodes the payload the same way IpcRxFunc does, dropping its last byte.
            byte[] data = new byte[rxData.dataLen - 1];
            Buffer.BlockCopy(rxData.data, 0, data, 0, data.Length);
            string log = Encoding.GetEncoding("Shift_JIS").GetString(data);

            log = "<IPC> ---> Received, Cmd:[0x" + rxData.messageID.ToString("X") + "], Data:[" + log + "]";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_INFO, log);
            CSingleton.Log.FileOut();
        }

        private static void ExceptionLog(object obj)
        {
            Exception ex = (Exception)obj;

            string log = "!!! <IPC> CallBack Exception !!!, Msg=\"" + ex.Message + "\"";
            CSingleton.Log.LogToMemory(CLog.LEVEL.LOG_WARN, log);
            CSingleton.Log.FileOut();
        }

        /// <summary>
        /// NO_REPLY and NO_REPLY_FUNC count as success. BUSY, which Send returns once its retries
        /// run out, becomes ConnectionFailure. IPC timeout and any unlisted result become
        /// Exception.
        /// </summary>
        private Error ErrorConverter(eNkcIpcResult ipcResult)
        {
            switch (ipcResult)
            {
                case eNkcIpcResult.NKC_IPC_RESULT_OK:
                    return Error.OK;
                case eNkcIpcResult.NKC_IPC_SERVER_NOT_RUN:
                case eNkcIpcResult.NKC_IPC_NAME_DUPLICATED:
                case eNkcIpcResult.NKC_IPC_CALLBACK_ADD_ERROR:
                case eNkcIpcResult.NKC_IPC_CALLBACKFUNC_ERROR:
                case eNkcIpcResult.NKC_IPC_MESSAGE_ID_ERROR:
                case eNkcIpcResult.NKC_IPC_CLIENT_SHUTDOWN:
                case eNkcIpcResult.NKC_IPC_CLIENT_INITIALIZE_ERROR:
                case eNkcIpcResult.NKC_IPC_CLIENT_MUTEX_TIMEOUT:
                case eNkcIpcResult.NKC_IPC_CLIENT_MUTEX_ERROR:
                case eNkcIpcResult.NKC_IPC_BUSY:
                case eNkcIpcResult.NKC_IPC_CLIENT_NOT_INITIALIZED:
                    return Error.ConnectionFailure;
                case eNkcIpcResult.NKC_IPC_RESULT_DATA_TOO_BIG:
                    return Error.DataTooBig;
                case eNkcIpcResult.NKC_IPC_ERROR:
                case eNkcIpcResult.NKC_IPC_BAD_IPCRESULT:
                case eNkcIpcResult.NKC_IPC_MUTEX_ALREADY_EXIST:
                case eNkcIpcResult.NKC_IPC_UNKNOWN_ERROR:
                    return Error.CommunicationError;
                case eNkcIpcResult.NKC_IPC_CLIENT_NO_REPLY:
                    return Error.OK;
                case eNkcIpcResult.NKC_IPC_CLIENT_IPC_TIMEOUT:
                    return Error.Exception;
                case eNkcIpcResult.NKC_IPC_CLIENT_NO_REPLY_FUNC:
                    return Error.OK;
                default:
                    return Error.Exception;
            }
        }

        /// <summary>
        /// Waits by wall clock while handling window messages. For example, 100 ms is spent as
        /// repeated 1 ms sleeps, each followed by DoEvents.
        /// </summary>
        private void Sleep(int msecTimeOut)
        {
            DateTime startTime = DateTime.Now;
            TimeSpan openElapsedTime = TimeSpan.Zero;
            while (true)
            {
                openElapsedTime = DateTime.Now - startTime;
                if (openElapsedTime.TotalMilliseconds > msecTimeOut)
                {
                    break;
                }

                Thread.Sleep(1);
                Application.DoEvents();
            }
        }
        #endregion

        /// <summary>
        /// Field separator of reply text; IpcRxFunc splits on it and appends message IDs after it.
        /// </summary>
        public const char Separator = '\t';

        /// <summary>
        /// Receive Message ID
        /// </summary>
        public enum IpcReceiveMsgID : int
        {
            Res_PrintChart = 0x1002,
            Res_PrintEnd = 0x1004,
            Res_Create = 0x2002,
            Res_Reflecte = 0x2004,
            Res_CheckRevertable = 0x2006,
            Res_RevertCorrectValue = 0x2008,
            Res_SendAllFile = 0x3002,
            Res_ReceiveAllFile = 0x3004,
            Res_SendFile = 0x3006,
            Res_ReceiveFile = 0x3008,

            OffLine = 0xD000,
        }

        /// <summary>
        /// Send Message ID
        /// </summary>
        public enum IpcSendMsgID : int
        {
            PrintChart = 0x1001,
            CreateCorrectValue = 0x2001,
            ReflectCorrectValue = 0x2003,
            CheckRevertable = 0x2005,
            RevertCorrectValue = 0x2007,
            SendAllFile = 0x3001,
            ReceiveAllFile = 0x3003,
            SendFile = 0x3005,
            ReceiveFile = 0x3007,
            BootCompleted = 0xC000,
            SendPosition = 0xC001,
        }

        public enum Error : int
        {
            OK,
            NotSyncMsgID,
            ConnectionFailure,
            DataTooBig,
            CommunicationError,
            TimeOut,
            Exception,
        };

        public const string SW_File = "/F=";
        public const string SW_Source = "/SRC=";
        public const string SW_Destination = "/DST=";
        public const string SW_CalibIndex = "/CI=";
        public const string SW_Chart = "/CHT=";
        public const string SW_Colorimeter = "/N=";
        public const string SW_Temperature = "/TMP=";
        public const string SW_Humidity = "/HUM=";
        public const string SW_CorrectionValue = "/CV=";
        public const string SW_Reflect = "/RFL=";
        public const string SW_Left = "/LEFT=";
        public const string SW_Top = "/TOP=";
        public const string SW_AccountID = "/AID=";
        public const string SW_StoreID = "/SID=";
        public const string SW_ChartNo = "/CNO=";

        #region Variable
        /// <summary>
        /// Non-null only while SyncCommunication waits; IpcRxFunc sets it when the break code
        /// arrives.
        /// </summary>
        private AutoResetEvent m_Event;

        private CNkcIpcServer m_IpcServer = new CNkcIpcServer();
        private CNkcIpcClient m_IpcClient = new CNkcIpcClient();
        private string m_IpcClientName = string.Empty;

        private object m_LockObject = new object();
        /// <summary>
        /// Starts at 0xFFFF, which matches no reply ID in the enums.
        /// </summary>
        private uint m_BreakCode = UInt16.MaxValue;
        /// <summary>
        /// Carries the reply text from the receive callback to the waiting call.
        /// </summary>
        private string m_ReplyData = string.Empty;
        #endregion
    }
}
