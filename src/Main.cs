/*
 * Holds start-up and list-handling helpers. CStartUpParameter turns "/KEY=value" arguments, plus
 * any read from an EZiS XML file, into values indexed by the SW enum. ListViewItemComparer orders
 * ListView rows by one column as text, integer or date. CModuleSettingInfo reads the module
 * setting INI that lists the colorimeters and two on/off flags.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;

namespace PrinterCalibration
{
	internal class CStartUpParameter
	{
		#region Enum
		/// <summary>
		/// Each member's CEnumLinkText is the switch name matched before '='. m_Params is indexed
		/// by the members' implicit values 0 to 7, so these values must stay consecutive from 0.
		/// </summary>
		public enum SW
		{
			[CEnumLinkText("/M")] MODE,
			[CEnumLinkText("/LV")] LEVEL,
			[CEnumLinkText("/PR")] PRINTER,
			[CEnumLinkText("/PRS")] PRINTER_SHORT,
			[CEnumLinkText("/SN")] SERIALNO,
			[CEnumLinkText("/IF")] INTERFACE,
			[CEnumLinkText("/CNO")] CHART_NO,
			[CEnumLinkText("/XML")] XML_PATH,
		};
		#endregion

		#region Variable
		private string[] m_Params;
		private readonly string m_strModuleFullPath = string.Empty;
		#endregion

		#region Constructor/Destructor
		public CStartUpParameter()
		{
			m_Params = new string[Enum.GetNames(typeof(SW)).Length];

			string[] args = GetCommandLineArgs();
			m_strModuleFullPath = args[0];

			for (int swNo = 0; swNo < m_Params.Length; swNo++)
			{
				// Converting the ordinal's string back to SW works only because the enum values
				// are consecutive.
				SW sw = (SW)Enum.Parse(typeof(SW), swNo.ToString());
				m_Params[swNo] = Extraction(args, CEnumLinkTextAttribute.GetText(sw));
			}

			// When /PRS is absent, the short printer name falls back to the /PR value.
			if (string.IsNullOrEmpty(m_Params[(int)SW.PRINTER_SHORT]))
			{
				m_Params[(int)SW.PRINTER_SHORT] = m_Params[(int)SW.PRINTER];
			}
		}
		#endregion

		#region Privat Method
		private string[] GetCommandLineArgs()
		{
			List<string> retList = new List<string>(Environment.GetCommandLineArgs());

			string mode = Extraction(retList.ToArray(), CEnumLinkTextAttribute.GetText(SW.MODE));
			// A lone argument without /M or /XML, for example "a.xml", is rewritten to "/XML=a.xml",
			// so an XML file can be passed bare.
			if (retList.Count == 2 && string.IsNullOrEmpty(mode) && string.IsNullOrEmpty(Extraction(retList.ToArray(), CEnumLinkTextAttribute.GetText(SW.XML_PATH))))
			{
				retList[1] = CEnumLinkTextAttribute.GetText(SW.XML_PATH) + "=" + retList[1];
			}

			// Switches read from the XML are appended after the real arguments, and Extraction
			// takes the first match. A switch given on the command line therefore wins over the
			// same switch in the XML.
			string xmlPath = Extraction(retList.ToArray(), CEnumLinkTextAttribute.GetText(SW.XML_PATH));
			if (!string.IsNullOrEmpty(xmlPath))
			{
				CEZiSFileIO ezis = new CEZiSFileIO();
				List<string> xmlParamList = new List<string>(ezis.GetCommandLineArgs(xmlPath));
				retList.AddRange(xmlParamList);
			}
			return retList.ToArray();
		}

		/// <summary>
		/// Returns the second '='-separated part of the first argument whose key matches exactly
		/// (case-sensitive), or an empty string when none matches. An argument holding only the
		/// key, such as "/M", throws on keyValue[1], and the catch returns an empty string.
		/// </summary>
		private string Extraction(string[] targetArray, string key)
		{
			string retStr = string.Empty;
			try
			{
				for (int index = 0; index < targetArray.Length; index++)
				{
					string[] keyValue = targetArray[index].Split('=');
					if (keyValue[0] == key)
					{
						retStr = keyValue[1];
						break;
					}
				}
			}
			catch
			{
			}
			return retStr;
		}
		#endregion

		#region Property
		public string ModuleFullPath
		{
			get { return m_strModuleFullPath; }
		}

		/// <summary>
		/// Returns an empty string for a switch that was not supplied.
		/// </summary>
		public string this[SW id]
		{
			get { return m_Params[(int)id]; }
		}

		#endregion
	}

	public class ListViewItemComparer : System.Collections.IComparer
	{
		public enum Type
		{
			String,
			Number,
			DateTime,
		}

		private readonly int m_column;
		private readonly SortOrder m_order;
		private readonly Type m_type;
		/// <summary>
		/// Used when the constructor receives a null or empty format.
		/// </summary>
		private readonly string m_dateTimeFormat = "g";

		public ListViewItemComparer(int column, SortOrder order, Type type, string dateTimeFormat)
		{
			m_column = column;
			m_order = order;
			m_type = type;
			if (!string.IsNullOrEmpty(dateTimeFormat))
			{
				m_dateTimeFormat = dateTimeFormat;
			}
		}

		public int Compare(object x, object y)
		{
			int retInt = 0;

			string px = ((ListViewItem)x).SubItems[m_column].Text;
			string py = ((ListViewItem)y).SubItems[m_column].Text;

			switch (m_type)
			{
				case Type.String:
					retInt = string.Compare(px, py);
					break;
				case Type.Number:
					// Number columns must parse as int, or Compare throws. For example, "10" and
					// "2" give 8, so ascending order puts "2" first and descending puts "10"
					// first.
					retInt = int.Parse(px) - int.Parse(py);
					break;
				case Type.DateTime:
					// ParseExact with a null provider uses the current culture, and a cell that
					// does not match m_dateTimeFormat throws.
					retInt = DateTime.Compare(
						DateTime.ParseExact(px, m_dateTimeFormat, null),
						DateTime.ParseExact(py, m_dateTimeFormat, null));
					break;
			}
			switch (m_order)
			{
				case SortOrder.Ascending:
					return retInt;
				case SortOrder.Descending:
					return -retInt;
			}
			// SortOrder.None returns 0 for every pair, so all rows compare as equal.
			return 0;
		}
	}

    internal class CModuleSettingInfo
    {
        public class CColorimeterInfo
        {
            public int ID = 0;
            public int MsgID = 0;
            public string Name = string.Empty;
        }

        private List<CColorimeterInfo> m_InfoList;
        private int m_AutoReflect = 0;
        private int m_FunctionBtn = 0;

        public CModuleSettingInfo()
        {
            m_InfoList = new List<CColorimeterInfo>();
        }

        public void ReadModuleSettingInfo(int bootMode)
        {
            CPathManager pManager = new CPathManager(bootMode, string.Empty);
            ReadModuleSettingInfo(pManager.ModuleSettingIniPath);
        }

        public void ReadModuleSettingInfo(string path)
        {
            CIni ini = new CIni();
            ini.SetIniFilePath(path);

            m_InfoList.Clear();

            // Missing keys fall back to defaults. An absent file is created empty by CIni, which
            // gives two colorimeters and both flags off. Non-numeric values make int.Parse throw.
            int count = int.Parse(ini.GetIniString("SETTING", "Colorimeter", "2"));
            m_AutoReflect = int.Parse(ini.GetIniString("SETTING", "AutoReflect", "0"));
            m_FunctionBtn = int.Parse(ini.GetIniString("SETTING", "FunctionBtn", "0"));

            for (int i = 0; i < count; i++)
            {
                CColorimeterInfo info = new CColorimeterInfo();

                string section = "COLORIMETER_" + i.ToString();
                int id = 0;
                CPathManager.FolderName fn = new CPathManager.FolderName(id, id.ToString());

                // The ID defaults to the section index, so a COLORIMETER_1 section without an ID
                // key gets ID 1.
                info.ID = int.Parse(ini.GetIniString(section, "ID", i.ToString()));
                info.MsgID = GetMessageID(info.ID);
                info.Name = ini.GetIniString(section, "Name", fn.GetColorimeterFolderName(info.ID));

                m_InfoList.Add(info);
            }
        }

        public List<int> GetColorimeterIDList()
        {
            List<int> idList = new List<int>();
            for (int index = 0; index < Colorimeter.Count; index++)
            {
                idList.Add(Colorimeter[index].ID);
            }
            return idList;
        }

        private int GetMessageID(int id)
        {
            // Casts the ID to CModuleDef.Colorimeter and gets its ComboColorDevice label. It then
            // looks up, by reflection, a CMsgIniDef.MsgID field with exactly that name. A missing
            // label or field gives 0.
            string strMsgAttr = LabelAttribute.GetLabel<ComboColorDeviceAttribute>((CModuleDef.Colorimeter)id);
            if (string.IsNullOrEmpty(strMsgAttr))
            {
                return 0;
            }

            System.Reflection.FieldInfo info = typeof(CMsgIniDef.MsgID).GetField(strMsgAttr);
            if (info == null)
            {
                return 0;
            }

            return Convert.ToInt32(info.GetValue(null));
        }

        public List<CColorimeterInfo> Colorimeter
        {
            get { return m_InfoList; }
        }

        public bool IsAutoReflectEnabled
        {
            // Enabled only when the value is exactly 1; any other number counts as off.
            get { return m_AutoReflect == 1; }
        }

        public bool IsFunctionBtnEnabled
        {
            get { return m_FunctionBtn == 1; }
        }
    }
}
