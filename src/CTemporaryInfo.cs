/*
 * Keeps session data that must survive screen changes: printer name and serial, on-site chart
 * numbers, the calib index count, a data-read flag, a list view index and Eye-One mode flags.
 * Every member is a plain get/set with no checks. SetChartNo writes through CSingleton.Temp and
 * not through its own instance.
 */
namespace PrinterCalibration
{
	/// <summary>
	/// 画面遷移が発生してもデータが消えない静的フィールド。
	/// </summary>
	/// <remarks>
	/// 以下のような場合に使います。
	/// ・キャリブレーションを行う際に使用するプリンタ名とシリアルNoが欲しいのでキャリブレーション画面まで引き継ぐ必要がある
	/// とか。
	/// 
	/// なるべく消えないで欲しいもの(プリンタ名とか)以外は使わないでください。
	/// </remarks>
	class CTemporaryInfo
	{
        //---------------------------------------------------------------------
        // テンポラリー変数
        //---------------------------------------------------------------------
		
		private CPrinterInfo m_PrinterInfo = new CPrinterInfo();
		/// <summary>
		/// There is no setter, so this object stays the same for the instance's lifetime; its
		/// fields are still writable.
		/// </summary>
		private COnSiteInfo m_OnSiteInfo = new COnSiteInfo();
        private int m_CalibIndexNum;
        private bool m_isDataRead;		//CalStatusデータの読み込み完了フラグ
        private int m_ListViewIndex;	//キャリブテーブル一覧画面の右クリックメニューに用いる番号
        /// <summary>
        /// The Eye-One mode flags start with IO on and UV off.
        /// </summary>
        private bool m_isUseEyeOneIO = true; //i1Pro2で、通常はfalse、IOモードはtrue
        private bool m_isUseEyeOneUV = false; //i1Pro2で、通常はfalse、UVモードはtrue


		/// <summary>
		/// プリンタ情報。
		/// </summary>
		public CPrinterInfo PrinterInfo
		{
			get { return this.m_PrinterInfo; }
			set { this.m_PrinterInfo = value; }
		}

		/// <summary>
		/// 現場のチャート情報。
		/// </summary>
		public COnSiteInfo OnSiteInfo
		{
			get { return this.m_OnSiteInfo; }
		}

        //---------------------------------------------------------------------
        // プロパティ
        //---------------------------------------------------------------------
        
		public int CalibIndexNum
        {
            get { return this.m_CalibIndexNum; }
            set { this.m_CalibIndexNum = value; }
        }
        public bool IsDataRead
        {
            get { return this.m_isDataRead; }
            set { this.m_isDataRead = value; }
        }
        public int ListViewIndex
        {
            get { return this.m_ListViewIndex; }
            set { this.m_ListViewIndex = value; }
        }
		
		// Eye-One IO モード
		public bool IsUseEyeOneIO
 		{
			get { return m_isUseEyeOneIO; }
 			set { m_isUseEyeOneIO = value; }
 		}
		// Eye-One UV モード
		public bool IsUseEyeOneUV
		{
			get { return m_isUseEyeOneUV; }
			set { m_isUseEyeOneUV = value; }
		}

		/// <summary>
		/// プリンタ情報を保持するクラス
		/// </summary>
		public class CPrinterInfo
		{
			public string PrinterName = string.Empty;
			public string SerialNo = string.Empty;
		}

		/// <summary>
		/// 現場のチャート情報を保持するクラス
		/// </summary>
		public class COnSiteInfo
		{
			public string CorrectChartNo = string.Empty;
			public string VerifyChartNo  = string.Empty;

			/// <summary>
			/// chartTypeNo 1 returns the correct chart number and 2 the verify chart number; any
			/// other value returns an empty string.
			/// </summary>
			public string GetChartNo(int chartTypeNo)
			{
				string strChartNo = string.Empty;

				switch(chartTypeNo) 
				{
				case 1: 
					strChartNo = CorrectChartNo;
					break; 
				
				case 2:
					strChartNo = VerifyChartNo;
					break;
				}
 
				return strChartNo;
			}

			/// <summary>
			/// Writes to CSingleton.Temp.OnSiteInfo, which affects this object only when it is that
			/// instance. Values other than 1 and 2 are ignored.
			/// </summary>
			public void SetChartNo(int chartTypeNo, string strChartNo)
			{
				switch(chartTypeNo) 
				{
				case 1: 
					CSingleton.Temp.OnSiteInfo.CorrectChartNo = strChartNo;
					break; 
				
				case 2:
					CSingleton.Temp.OnSiteInfo.VerifyChartNo = strChartNo;
					break;
				}
 
			}
		}
 
	} 
}
