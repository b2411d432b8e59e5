/*
 * Wraps one subkey of HKEY_LOCAL_MACHINE. Open must succeed before any other method is called,
 * because they all use the key it stores.
 */
using System;
using Microsoft.Win32;

namespace PrinterCalibration
{
	internal class CRegistry
	{
		public enum Error
		{
			OK,
			OpenFailure,
			Exception
		};

		private RegistryKey m_RegKey;
		private string m_strSubKey;

		public Error Open(string subKey)
		{
			return Open(subKey, true);
		}

		/// <summary>
		/// Writable mode uses CreateSubKey, which creates the key if it is missing. Read-only mode
		/// only opens the key and returns OpenFailure when it is absent.
		/// </summary>
		public Error Open(string subKey, bool isReadOnly)
		{
			m_strSubKey = subKey;
			if (isReadOnly)
			{
				m_RegKey = Registry.LocalMachine.OpenSubKey(subKey);
			}
			else
			{
				m_RegKey = Registry.LocalMachine.CreateSubKey(subKey);
			}

			if (m_RegKey == null)
			{
				return Error.OpenFailure;
			}
			return Error.OK;
		}

		public object GetValue(string keyName, object defaultValue)
		{
			return m_RegKey.GetValue(keyName, defaultValue);
		}

		public void SetValue(string keyName, object value)
		{
			m_RegKey.SetValue(keyName, value);
		}

		/// <summary>
		/// Removes every child key tree but leaves this key and its values in place.
		/// </summary>
		public void DeleteSubkey()
		{
			foreach (string name in m_RegKey.GetSubKeyNames())
			{
				m_RegKey.DeleteSubKeyTree(name);
			}
		}

		public void DeleteKey(string keyName)
		{
			m_RegKey.DeleteValue(keyName);
		}

		public void Close()
		{
			m_RegKey.Close();
		}
	}
}
