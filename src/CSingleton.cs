/*
 * Holds one shared instance of each application-wide service, built when the class is initialised,
 * and each property returns that same instance every time. Static initialisers run in textual
 * order. m_CInformation must therefore stay above the module state, communication and log fields,
 * which read its boot mode, serial number, IPC names and log paths.
 */
namespace PrinterCalibration
{
	internal class CSingleton
    {
        #region Static Variable
		private static readonly CMsgIniFile m_CMsgIniFile = new CMsgIniFile();
		private static readonly CInformation m_CInformation = new CInformation();
		private static readonly CModuleStateInfo m_CModuleStateInfo = new CModuleStateInfo(m_CInformation.BootMode, m_CInformation.SerialNo);
		private static readonly CTemporaryInfo m_CTemporaryInfo = new CTemporaryInfo();
		private static readonly CColorimeterCtrlList m_CtrlList = new CColorimeterCtrlList();
		private static readonly CCommunication m_CCommunication = new CCommunication(m_CInformation.IpcClientName, m_CInformation.IpcServerName, m_CInformation.BootMode, m_CInformation.SerialNo);
		private static readonly CPrinterCalibrationLog m_CCalibLog = new CPrinterCalibrationLog(m_CInformation.PrinterShortName, m_CInformation.LogFolderPath, m_CInformation.TodaysLogFolderPath, m_CInformation.IsDirectColorimetry);
        #endregion

		#region Static Property
		public static CMsgIniFile Msg
		{
			get { return m_CMsgIniFile; }
		}
		public static CInformation Inf
		{
			get { return m_CInformation; }
		}
		public static CModuleStateInfo Module
		{
			get { return m_CModuleStateInfo; }
		}
		public static CTemporaryInfo Temp
		{
			get { return m_CTemporaryInfo; }
		}
		public static CColorimeterCtrlList Ctrl
		{
			get { return m_CtrlList; }
		}
		public static CCommunication Com
		{
			get { return m_CCommunication; }
		}
		public static CPrinterCalibrationLog Log
		{
			get { return m_CCalibLog; }
		}
		#endregion
    }
}
