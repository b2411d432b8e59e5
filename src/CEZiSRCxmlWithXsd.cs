/*
 * Keeps an XML document bound to a DataSet whose tables come from an XSD, so elements are read and
 * written as DataTable rows. The constructor loads the schema, and ReadXml loads a file into the
 * matching tables. GetCount, GetIndex, GetValue and SetValue work on those tables by element name.
 * WriteXml stamps schema-instance attributes on the root and writes indented UTF-8, accepting the
 * DataSet changes on success and rejecting them on failure. IsValidXml validates a file on its own
 * through an XmlReader and gathers its results in static fields that all instances share and that
 * each call resets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Data;


namespace PrinterCalibration
{
    class CEZiSRCxmlWithXsd : CEZiSRCxml
    {
        /// <summary>
        /// The XML Schema instance namespace URI, bound to the xsi prefix on the root element when
        /// writing.
        /// </summary>
        private const string SCHEMA_INST_NS = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// Static so the static ValidationHandler can set it; IsValidXml resets it to true at the
        /// start of each call.
        /// </summary>
        private static bool s_isValid = true;
        private static List<string> s_ValidMsg = null;


        /// <summary>
        /// Only the file name part of this path is written into the output as the schema location.
        /// </summary>
        readonly private string m_xsd_path;        // XSDファイルへのパス

        private XmlDataDocument m_doc;


        public CEZiSRCxmlWithXsd(string xsd_path)
            : base(xsd_path)
        {
            m_xsd_path = xsd_path;

            m_doc = new XmlDataDocument();
            // With no resolver, loading does not fetch external resources referenced by the
            // document.
            m_doc.XmlResolver = null;
            // The schema is loaded before any XML, so a later Load fills tables that match it.
            m_doc.DataSet.ReadXmlSchema(xsd_path);
            // Accepting here makes the empty schema-only state the baseline that RejectChanges in
            // WriteXml can return to.
            m_doc.DataSet.AcceptChanges();
        }


        /// <summary>
        /// XMLを初期状態に戻します。
        /// </summary>
        public override void Clear()
        {
            if (m_doc != null)
            {
                m_doc.RemoveAll();
                // Clearing the path makes the document look unloaded again, just as before the
                // first successful ReadXml.
                m_xml_path = string.Empty;
            }
        }

        /// <summary>
        /// XMLファイルを読み込む。
        ///. CEZiSRCxmlWithXsd.ReadXml()
        /// </summary>
        /// <param name="path"></param>
        public override void ReadXml(string path)
        {
            // A missing file is skipped silently; the previous contents and m_xml_path stay.
            if (File.Exists(path))
            {
                m_doc.Load(path);
                // The freshly loaded data becomes the baseline for a later RejectChanges.
                m_doc.DataSet.AcceptChanges();

                m_xml_path = path;
            }
        }


        /// <summary>
        /// XMLファイルを書き出す。
        /// ファイルへの書き出しが正常に行なわれた場合には、Datasetの変更が保存される。
        /// また、ファイルへの書き出しが正常に行なわれなかった場合には、例外が投げられます。
        /// これは、XML.WriteXmlで処理に失敗したときに問題な動作しないようInputEzis.cs,
        /// InputSE.cs, QEX.cs で例外処理を追加しているためです。
        /// (修正日：2009/12/3)
        /// . CEZiSRCxmlWithXsd.WriteXml()
        /// </summary>
        /// <param name="path"></param>
        public override void WriteXml(string path)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;

            XmlWriter writer = null;
            try
            {
                writer = XmlWriter.Create(path, settings);

                // These attributes are set on the in-memory document each time, so they stay on
                // the root after the write. With no root element this throws and takes the catch
                // path.
                m_doc.DocumentElement.SetAttribute("xmlns:xsi", SCHEMA_INST_NS);
                // Example: for an xsd path of C:\x\a.xsd, this writes
                // xsi:noNamespaceSchemaLocation="a.xsd".
                m_doc.DocumentElement.SetAttribute("noNamespaceSchemaLocation", SCHEMA_INST_NS, Path.GetFileName(m_xsd_path));

                m_doc.WriteTo(writer);
                // Changes are accepted only once the write has finished without an exception.
                m_doc.DataSet.AcceptChanges();
            }
            catch
            {
                // On any failure, the DataSet goes back to its last accepted state and the
                // exception is rethrown to the caller.
                m_doc.DataSet.RejectChanges();
                throw;
            }
            finally
            {
                // The writer is closed whether the write succeeded or failed.
                if (writer != null) writer.Close();
            }
        }


        /// <summary>
        /// パスに指定されたXMLファイルが適当であるかどうかを判定する。
        /// </summary>
        /// <param name="path">XMLファイルへのパス</param>
        /// <returns>検査結果。</returns>
        public override bool IsValidXml(string path)
        {
            if (s_ValidMsg == null)
                s_ValidMsg = new List<string>();

            s_isValid = true;
            s_ValidMsg.Clear();

            // A missing file gives a false result and one message, without an exception.
            if (!File.Exists(path))
            {
                s_isValid = false;
                s_ValidMsg.Add("Error : file not found. [" + path + "]");
                return s_isValid;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);
            // ProcessSchemaLocation makes the reader use schema hints inside the file itself.
            // Warnings are reported too, and ValidationHandler counts a warning as a failure.
            settings.ValidationFlags = XmlSchemaValidationFlags.ProcessSchemaLocation |
                                       XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.ValidationType = ValidationType.Schema;

            XmlReader reader = null;
            try
            {
                reader = XmlReader.Create(path, settings);
                // Reading every node to the end is what drives validation; the handler runs once
                // for each problem found.
                while (reader.Read()) { }
            }
            catch (Exception ex)
            {
                // Exceptions such as malformed XML also mark the file invalid and add a message.
                s_isValid = false;
                s_ValidMsg.Add("Exception : " + ex.Message);
            }
            finally
            {
                if (reader != null) reader.Close();
            }

            return s_isValid;
        }

        /// <summary>
        /// メッセージを格納したリストを取得します。
        /// </summary>
        public override List<string> ValidationMsg { get { return s_ValidMsg; } }


        /// <summary>
        /// エレメント名を指定して、そのエレメントの個数を得る。
        /// . CEZiSRCxmlWithXsd.GetCount()
        /// </summary>
        /// <param name="element">「MANAGEMENT_ID」みたいな要素名。</param>
        /// <returns>見つかった個数。</returns>
        protected override int GetCount(string element)
        {
            // Tables[element] is null when the schema has no such element, and reading Rows then
            // throws.
            DataTable tbl = m_doc.DataSet.Tables[element];
            return tbl.Rows.Count;
        }



        /// <summary>
        /// エレメント名と属性名と値を指定して、インデックスID(配列)を得る。
        /// . CEZiSRCxmlWithXsd.GetIndex()
        /// </summary>
        /// <param name="element">「MANAGEMENT_ID」みたいな要素名。</param>
        /// <param name="attribute">検索したい属性名を表す文字列。</param>
        /// <param name="value">検索したい属性値を表す文字列。</param>
        /// <returns>見つかった個数ぶんの index。</returns>
        protected override int[] GetIndex(string element, string attribute, string value)
        {
            DataTable tbl = m_doc.DataSet.Tables[element];

            DataView dv = tbl.DefaultView;
            // Quotes are doubled for the RowFilter literal, so O'Neil becomes 'O''Neil'. A null
            // value turns into '' and matches empty strings. The attribute name is inserted as
            // given.
            string escapedValue = (value == null) ? null : value.Replace("'", "''");
            dv.RowFilter = attribute + "='" + escapedValue + "'";

            // The filter stays set on the table's DefaultView after this returns.
            int[] result = new int[dv.Count];
            for (int i = 0; i < result.Length; i++)
            {
                // IndexOf turns each filtered view row back into its table position, the form that
                // GetValue expects.
                result[i] = tbl.Rows.IndexOf(dv[i].Row);
            }

            return result;
        }


        /// <summary>
        /// エレメント名と属性名とインデックスを指定して、属性の値を得る。
        /// . CEZiSRCxmlWithXsd.GetValue()
        /// </summary>
        /// <param name="element">「MANAGEMENT_ID」みたいな要素名。</param>
        /// <param name="attribute">検索したい属性名を表す文字列。</param>
        /// <param name="index"><see cref="GetIndex"/>で得た値。</param>
        /// <returns>値。</returns>
        protected override object GetValue(string element, string attribute, int index)
        {
            DataTable tbl = m_doc.DataSet.Tables[element];

            // An index past the last row gives null instead of throwing.
            if ((tbl.Rows.Count - 1) < index)
                return null;
            // Both a deleted row and a DBNull attribute come back as null.
            if (tbl.Rows[index].RowState != DataRowState.Deleted)
            {
                if (!tbl.Rows[index].IsNull(attribute))
                    return tbl.Rows[index][attribute];
                else
                    return null;
            }

            return null;
        }


        /// <summary>
        /// エレメント名と属性名と値を指定して、その属性に値を設定する。
        /// . CEZiSRCxmlWithXsd.SetValue()
        /// </summary>
        /// <param name="element">「MANAGEMENT_ID」みたいな要素名。</param>
        /// <param name="attribute">設定したい属性名を表す文字列。</param>
        /// <param name="value">設定したい属性値を表す文字列。</param>
        protected override void SetValue(string element, string attribute, string value)
        {
            DataTable tbl = m_doc.DataSet.Tables[element];


            // The first SetValue on an empty table adds the row; only row 0 is ever written.
            if (tbl.Rows.Count == 0)
            {
                tbl.Rows.Add(new object[] { });
                EstablishRelationship(ref tbl);
            }

            if (attribute == "command_line")
            {
                // command_line is cut to at most CXmlDef.MAX_ATT_DATA_LENGTH characters; for
                // example, with a limit of 10, a 25-character value keeps its first 10. A null
                // value throws here.
                tbl.Rows[0][attribute] = value.Substring(0, Math.Min(CXmlDef.MAX_ATT_DATA_LENGTH, value.Length));
            }
            else
            {
                tbl.Rows[0][attribute] = value;
            }
        }


        private static void ValidationHandler(object sender, ValidationEventArgs args)
        {
            // Every event, warning or error alike, marks the result invalid.
            s_isValid = false;
            string msg = string.Empty;

            switch (args.Severity)
            {
                case XmlSeverityType.Error:
                    msg = "Error : ";
                    break;
                case XmlSeverityType.Warning:
                    msg = "Warning : ";
                    break;
            }

            msg += args.Message;
            s_ValidMsg.Add(msg);
        }

        private void EstablishRelationship(ref DataTable tbl)
        {
            for (int i = 0; i < tbl.Columns.Count; i++)
            {
                // Sets to 0 each hidden Int32 column that is still null in the new row, such as
                // the key columns a DataSet adds to link nested tables.
                if (tbl.Columns[i].ColumnMapping == MappingType.Hidden &&
                    tbl.Columns[i].DataType.Name == typeof(int).Name &&
                    tbl.Rows[0].IsNull(i))
                {
                    tbl.Rows[0][i] = 0;
                }
            }
        }
    }
}
