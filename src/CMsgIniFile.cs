/*
 * Looks up message strings by numeric ID in an INI-style text file. Each message found is kept in
 * a dictionary, so later requests for the same ID skip the file. On a cache miss the whole file is
 * read again and scanned line by line; an ID that is not found returns an empty string and is not
 * cached, so it is searched for again on every request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Resources;

namespace PrinterCalibration
{
    class CMsgIniFile
    {
        /// <summary>処理結果</summary>
        public enum Error
        {
            /// <summary>成功</summary>
            OK = 0,
            /// <summary>ファイルが見つからない</summary>
            FileNotFound,
        }

        /// <summary>
        /// Cache of messages already found; it is cleared whenever the file path is set.
        /// </summary>
        private Dictionary<int, String> m_MsgBuffer;
        private String m_strMsgIniFilePath = String.Empty;      // メッセージINIファイルパス

        public CMsgIniFile()
        {
            m_MsgBuffer = new Dictionary<int, string>();
        }

        /// <summary>
        /// メッセージINIファイルの指定
        /// </summary>
        /// <param name="strMsgIniFileName"> メッセージ定義INIファイルのパス
        /// </param>
        /// <returns><see cref="CMsgIniFile.Error"/></returns>
        public CMsgIniFile.Error SetMsgIniFilePath(String strMsgIniFileName)
        {
            m_MsgBuffer.Clear();
            // The path is kept even when the file does not exist; later lookups then fail inside
            // the catch and return an empty string.
            m_strMsgIniFilePath = strMsgIniFileName;

            if (!File.Exists(strMsgIniFileName))
            {
                return CMsgIniFile.Error.FileNotFound;
            }
            else
            {
                return CMsgIniFile.Error.OK;
            }
        }

        /// <summary>
        /// メッセージID指定によるメッセージの取り出し
        /// </summary>
        /// <param name="msgId">指定メッセージID
        /// </param>
        /// <returns>指定されたメッセージID</returns>
        public String GetMessage(int msgId)
        {
            String msg = String.Empty;

            if (m_MsgBuffer.ContainsKey(msgId))
            {
                msg = m_MsgBuffer[msgId];
            }
            else
            {
                // Any read or parse exception is swallowed, which leaves the empty string as the
                // result.
                try
                {
                    String[] line = File.ReadAllLines(Path.GetFullPath(m_strMsgIniFilePath), Encoding.Default);
                    // Starts at index 1, so the first line of the file is never searched.
                    for (int i = 1; i < line.Length; ++i)
                    {
                        int separater = line[i].IndexOf('=');
                        if (separater < 0)
                        {
                            continue;
                        }

                        int id;
                        // Lines without '=' or with a key that is not an integer, such as headers
                        // and comments, are skipped.
                        if (!int.TryParse(line[i].Substring(0, separater), out id))
                        {
                            continue;
                        }
                        if (id == msgId)
                        {
                            // Drops one character after '=' and the last character of the line.
                            // For example, 100="Hello" has '=' at index 3 and yields Hello. A
                            // value too short for this makes Substring throw, which the catch
                            // turns into an empty result.
                            msg = line[i].Substring(separater  + 2, line[i].Length - (separater + 3));
                            m_MsgBuffer.Add(id, msg);

                            break;
                        }
                    }
                }
                catch
                {
                }
            }

            return msg;
        }

        /// <summary>
        /// メッセージID指定によるメッセージの取り出し
        /// </summary>
        /// <param name="msgId">指定メッセージID</param>
        /// <returns>指定されたメッセージ</returns>
        public String GetMessage(CMsgIniDef.MsgID msgId)
        {
            return GetMessage((int)msgId);
        }
    }
}
