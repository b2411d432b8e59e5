// Stand-in for the outside IPC library (nkcIpcCs.dll, namespace ZENROTIX.IPC) that the program
// and its controller use to exchange messages. Not the original library: written from the
// program's calls. A server is known by its name: it listens on a loopback port chosen by the
// system and writes that port to <temp>/nkcipc/<name>; a client looks the name up there. Each
// message is delivered on the server's receive thread to the callback registered for its ID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZENROTIX.IPC
{
    public enum eNkcIpcResult
    {
        NKC_IPC_RESULT_OK = 0,
        NKC_IPC_ERROR,
        NKC_IPC_SERVER_NOT_RUN,
        NKC_IPC_NAME_DUPLICATED,
        NKC_IPC_CALLBACK_ADD_ERROR,
        NKC_IPC_CALLBACKFUNC_ERROR,
        NKC_IPC_MESSAGE_ID_ERROR,
        NKC_IPC_CLIENT_SHUTDOWN,
        NKC_IPC_CLIENT_INITIALIZE_ERROR,
        NKC_IPC_CLIENT_MUTEX_TIMEOUT,
        NKC_IPC_CLIENT_MUTEX_ERROR,
        NKC_IPC_BUSY,
        NKC_IPC_CLIENT_NOT_INITIALIZED,
        NKC_IPC_RESULT_DATA_TOO_BIG,
        NKC_IPC_BAD_IPCRESULT,
        NKC_IPC_MUTEX_ALREADY_EXIST,
        NKC_IPC_UNKNOWN_ERROR,
        NKC_IPC_CLIENT_NO_REPLY,
        NKC_IPC_CLIENT_IPC_TIMEOUT,
        NKC_IPC_CLIENT_NO_REPLY_FUNC,
    }

    public delegate int NKC_IPC_CALLBACK(object obj);

    public struct TIpcData
    {
        public uint messageID;
        public int dataLen;
        public byte[] data;
    }

    internal static class NkcIpcName
    {
        public static string PortFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "nkcipc");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }
    }

    public class CNkcIpcServer
    {
        public bool debugMode;
        public bool traceMode;
        public int threadNumber;

        private string m_Name = string.Empty;
        private uint m_TableSize;
        private readonly Dictionary<uint, NKC_IPC_CALLBACK> m_CallbackTable = new Dictionary<uint, NKC_IPC_CALLBACK>();
        private TcpListener m_Listener;
        private Thread m_Thread;

        public void SetIpcName(string name)
        {
            m_Name = name;
        }

        public void SetCallbackTblSize(uint size)
        {
            m_TableSize = size;
        }

        public eNkcIpcResult SetCallbackFunc(uint messageID, NKC_IPC_CALLBACK callback)
        {
            lock (m_CallbackTable)
            {
                if (!m_CallbackTable.ContainsKey(messageID) && m_CallbackTable.Count >= m_TableSize)
                {
                    return eNkcIpcResult.NKC_IPC_CALLBACK_ADD_ERROR;
                }
                m_CallbackTable[messageID] = callback;
            }
            return eNkcIpcResult.NKC_IPC_RESULT_OK;
        }

        public eNkcIpcResult BeginMessageReceive(uint timeOut)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, 0);
            m_Listener.Start();
            File.WriteAllText(NkcIpcName.PortFile(m_Name), ((IPEndPoint)m_Listener.LocalEndpoint).Port.ToString());
            m_Thread = new Thread(ReceiveLoop);
            m_Thread.IsBackground = true;
            threadNumber = m_Thread.ManagedThreadId;
            m_Thread.Start();
            return eNkcIpcResult.NKC_IPC_RESULT_OK;
        }

        public eNkcIpcResult EndMessageReceive()
        {
            if (m_Listener != null)
            {
                try { File.Delete(NkcIpcName.PortFile(m_Name)); } catch (IOException) { }
                m_Listener.Stop();
                m_Listener = null;
            }
            return eNkcIpcResult.NKC_IPC_RESULT_OK;
        }

        private void ReceiveLoop()
        {
            TcpListener listener = m_Listener;
            while (true)
            {
                TIpcData rx = new TIpcData();
                NKC_IPC_CALLBACK callback;
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        BinaryReader reader = new BinaryReader(client.GetStream());
                        rx.messageID = reader.ReadUInt32();
                        rx.dataLen = reader.ReadInt32();
                        rx.data = reader.ReadBytes(rx.dataLen);
                        reader.ReadString();
                        lock (m_CallbackTable)
                        {
                            m_CallbackTable.TryGetValue(rx.messageID, out callback);
                        }
                        new BinaryWriter(client.GetStream()).Write((int)(callback == null ? eNkcIpcResult.NKC_IPC_CLIENT_NO_REPLY_FUNC : eNkcIpcResult.NKC_IPC_RESULT_OK));
                    }
                }
                catch (IOException)
                {
                    continue;
                }
                catch (Exception)
                {
                    // The listener was stopped by EndMessageReceive.
                    return;
                }
                if (callback != null)
                {
                    callback(rx);
                }
            }
        }
    }

    public class CNkcIpcClient
    {
        private int m_Port;

        public eNkcIpcResult BeginMessageSend(string targetName, bool wait, int timeOut)
        {
            string portFile = NkcIpcName.PortFile(targetName);
            if (!File.Exists(portFile) || !int.TryParse(File.ReadAllText(portFile), out m_Port))
            {
                return eNkcIpcResult.NKC_IPC_SERVER_NOT_RUN;
            }
            return eNkcIpcResult.NKC_IPC_RESULT_OK;
        }

        public eNkcIpcResult SendMessageController(uint messageID, ushort dataLen, byte[] data, string replyName)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, m_Port);
                    BinaryWriter writer = new BinaryWriter(client.GetStream());
                    writer.Write(messageID);
                    writer.Write((int)dataLen);
                    writer.Write(data, 0, dataLen);
                    writer.Write(replyName ?? string.Empty);
                    writer.Flush();
                    return (eNkcIpcResult)new BinaryReader(client.GetStream()).ReadInt32();
                }
            }
            catch (SocketException)
            {
                return eNkcIpcResult.NKC_IPC_SERVER_NOT_RUN;
            }
            catch (IOException)
            {
                return eNkcIpcResult.NKC_IPC_ERROR;
            }
        }

        public eNkcIpcResult EndMessageSend()
        {
            return eNkcIpcResult.NKC_IPC_RESULT_OK;
        }
    }
}
