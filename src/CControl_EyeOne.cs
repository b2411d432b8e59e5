using System;
using System.Runtime.InteropServices;


namespace PrinterCalibration
{
	/// <summary>
	/// Each override forwards to one export of the EyeOne controller DLL, loaded by a path relative
	/// to the current directory.
	/// </summary>
	class CControl_EyeOne : CColorimeterControl
	{
		//////////////////
		/// 定数定義
		//////////////////
		#region 
		private const String DLL_PATH = ".\\Colorimeter\\EyeOne\\EyeOneController.dll";

		/// <summary>
		/// EyeOne用dllからのデータ要求通知
		/// </summary>
		public enum NotifyMsg
		{
			/// <summary>
			/// Notification codes start at 1.
			/// </summary>
			GetData = 1,
			Offline,
			Error
		}

		#endregion

		//////////////////
		/// メソッド定義
		//////////////////
		#region
		/// <summary>
		/// ライブラリを初期化するメソッド
		/// </summary>
		[DllImport(DLL_PATH, EntryPoint = "Init")]
		static extern int InitEyeOne();

		public override int InitLibrary()
		{
			return InitEyeOne() ;
		}
		
		/// <summary>
		/// ライブラリを終了するメソッド
		/// </summary>
		[DllImport(DLL_PATH, EntryPoint = "End")]
		static extern void EndEyeOne();

		public override void ReleaseLibrary()
		{
			EndEyeOne();
		}

		/// <summary>
		/// キャリブレーションを行うメソッド
		/// </summary>
		[DllImport(DLL_PATH, EntryPoint = "Calibration")]		
		static extern int CalibrateEyeOne();
		public override int Calibrate()
		{
			return CalibrateEyeOne();
		}

		/// <summary>
		/// 測色を開始するメソッド
		/// </summary>
		/// <param name="notify">データ要求用関数</param>
		[DllImport(DLL_PATH, EntryPoint = "StartColorimetry")]
		static extern int StartEyeOneColorimetry(NotifyDelegate notify);

		/// <summary>
		/// The delegate is handed to native code. The caller must keep it referenced for as long as
		/// the DLL may call it, or the garbage collector can reclaim it.
		/// </summary>
		public override int StartColorimetry(NotifyDelegate notify)
		{
			return StartEyeOneColorimetry(notify);
		}

		/// <summary>
		/// 測色を中断するメソッド
		/// </summary>
		[DllImport(DLL_PATH, EntryPoint = "EndColorimetry")]
		static extern void EndEyeOneColorimetry();

		public override void EndColorimetry()
		{
			EndEyeOneColorimetry();
		}

		[DllImport(DLL_PATH, EntryPoint = "GetLineData")]
		static extern int GetEyeOnePatchData(int nStrip, int nIndex, ref Lab pColor);

		/// <summary>
		/// Each patch is read into a native Lab struct and copied. ClearEyeOneData runs in finally
		/// whether reading succeeds or throws, and a failed read or any exception returns null
		/// rather than a partial array.
		/// </summary>
		public override CLab.Lab[] GetLineData(int lineNo)
		{
			CLab.Lab[] colors = new CLab.Lab[m_PatchNum];
			try
			{
				for (int i = 0; i < PatchNum; ++i)
				{
					Lab color = new Lab();
					colors[i] = new CLab.Lab();
					// A failed read drops the whole strip, as an exception does.
					if (GetEyeOnePatchData(lineNo, i, ref color) != 0)
					{
						return null;
					}
					colors[i].L = color.L;
					colors[i].a = color.a;
					colors[i].b = color.b;
				}
			}
			catch
			{
				return null;
			}
			finally
			{
				ClearEyeOneData();
			}

			return colors;
		}

		/// <summary>
		/// EyeOneのシリアルNoを取得するメソッド
		/// </summary>
		/// <param name="ulSerialNo">ulong型のシリアルNo</param>
		/// <returns>実行エラーコード</returns>
		[DllImport(DLL_PATH, EntryPoint = "GetSerialNo")]
		static extern int GetEyeOneSerialNo(out UInt64 ulSerialNo);

		public override ulong GetSerialNo()
		{
			ulong serial = 0x00;
			// Any nonzero return code is reported as serial 0, so 0 means no serial was obtained.
			int ret = GetEyeOneSerialNo(out serial);
			if (ret == 0)
			{
				return serial;
			}
			else
			{
				return 0x00;
			}
		}

		/// <summary>
		/// EyeOneのフィルタータイプを取得するメソッド
		/// </summary>
		/// <returns>フィルタータイプ</returns>
		[DllImport(DLL_PATH, EntryPoint = "GetFilterType")]
		static extern int GetEyeOneFilterType();

		[DllImport(DLL_PATH, EntryPoint = "ClearData")]
		static extern void ClearEyeOneData();

		/// <summary>
		/// EyeOneの接続を確認するメソッド
		/// </summary>
		/// <returns>接続状態</returns>
		[DllImport(DLL_PATH, EntryPoint = "IsConnected")]
		static extern int IsEyeOneConnected();

		public override bool IsConnected()
		{
			// Only an exact 1 counts as connected. IsCalibrated follows the same rule.
			return IsEyeOneConnected() == 1;
		}

		/// <summary>
		/// EyeOneの校正情報を返すメソッド
		/// </summary>
		/// <returns>校正情報</returns>
		[DllImport(DLL_PATH, EntryPoint = "IsCalibrated")]
		static extern int IsEyeOneCalibrated();

		public override bool IsCalibrated()
		{
			return IsEyeOneCalibrated() == 1;
		}

		/// <summary>
		/// EyeOneのフィルタータイプを確認するメソッド
		/// </summary>
		/// <returns>true:UVcut false:non uvcut</returns>
		public bool IsUVCutType()
		{
			return GetEyeOneFilterType() == (int)CONFIG.FILTERTYPE.eUVCUT;
		}
		#endregion
	}

	/// <summary>
	/// Constants of the EyeOne device library.
	/// </summary>
	class CONFIG
	{
		/// <summary>
		/// Filter type that GetFilterType reports.
		/// </summary>
		public enum FILTERTYPE
		{
			eUVCUT = 1,
		}
	}
}
