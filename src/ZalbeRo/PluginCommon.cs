using System;
using System.Collections.Generic;
using System.IO;

using C1.Win.C1FlexGrid;

using MapPoint;

namespace Jalteren.ZalbeRo
{
	#region Obsfucation Attributes - Marks classes/functions/fields/etc to not be obsufcated
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field)]
	class ObfuscateAttribute : Attribute // use to make private / protected etc elements public for obsfucation (private and protected elements cannot be obsfucated)
	{
		public ObfuscateAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Parameter)]
	class DoNotObfuscateAttribute : Attribute // use for public elements we don't want obsfucated (constructors are never obsfucated - we support 2 - a private empty unused one and a public one - again for obsfucation reasons)
	{                                         // Note - we do not obsfucate parameters (attribute not used) but needed for build and can make it more readable here
		public DoNotObfuscateAttribute()
		{
		}
	}
	#endregion
}

#region Licensing
namespace Jalteren.LanroviaHelpers.Licensing
{
	public sealed class LicensingMgr
	{
		// vars
		InteractiveStudios.QlmLicenseLib.QlmLicense m_QLMLicenseMgr = null;
		int m_MaxRetries = 3;
		LicensingSettings m_LicensingSettings = null;
		int m_MinorVersion = 0;

		// properties
		public LicensingSettings Settings
		{
			get { return m_LicensingSettings; }
		}

		public int MaxRetries
		{
			set { m_MaxRetries = value; }
			get { return m_MaxRetries; }
		}

		public LicensingMgr()
		{
			m_LicensingSettings = new LicensingSettings();

			m_QLMLicenseMgr = new InteractiveStudios.QlmLicenseLib.QlmLicense();
			m_QLMLicenseMgr.DefineProduct(m_ProductID, m_ProductName, m_MajorVersion, m_MinorVersion, m_EncryptionKey, m_PersistenceKey);
		}

		#region registry helpers
		private string m_EncryptionKey			// dont need obsfucation but no harm ...
		{
			get
			{
				return DecryptString("");
			}
		}

		private string m_PersistenceKey			// dont need obsfucation but no harm ...
		{
			get
			{
				return DecryptString("");
			}
		}
		#endregion

		#region product defn
		// PLUGIN SPECIFIC values (must make changes if copied to another plugin!)
		private int m_ProductID = 11;
		private string m_ProductName = "ZalbeRo";
		private int m_MajorVersion = 1;
		#endregion

		public string LicenseKey
		{
			get
			{
				string key = string.Empty;
				Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Jalteren\\" + m_ProductName);
				if (RegKey != null)
				{
					List<string> KeyNames = new List<string>(RegKey.GetValueNames());
					if (KeyNames.Contains("key"))
					{
						key = RegKey.GetValue("key").ToString();
					}
				}
				if (key.Length == 0)
				{
					key = TrialLicense;
				}
				return key;
			}

			set
			{
				Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Jalteren\\" +  m_ProductName);
				if (RegKey == null)
				{
					RegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Jalteren\\" + m_ProductName);
				}
				if (RegKey != null)
				{
					Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\Software\\Jalteren\\" + m_ProductName, "key", value);
				}
			}
		}

		public int TrialPeriodRemaining
		{
			get { return m_QLMLicenseMgr.DaysLeft; }
		}

		public int TrialLength
		{
			get { return m_LicensingSettings.TrialLength; }
			set { m_LicensingSettings.TrialLength = value;  }
		}

		public string TrialLicense = "TRIAL-LICENSE-KEY-PLACEHOLDER";

		public bool Register()
		{
			// returns true if successful
			bool bSuccessful = false;
			try
			{
				using (Licensing.LicensingRegistrationForm frm = new Licensing.LicensingRegistrationForm(m_LicensingSettings))
				{
					int i = 0; // loop counter
					bool bRetry = false; // true to try again
					bool bCancel = false; // true if the dialog box is cancelled
					while (i < m_MaxRetries && !bRetry && !bCancel)
					{
						string strLicense = string.Empty;
						bCancel = frm.Display(m_LicensingSettings, ref strLicense);
						if (bCancel)
							break;
						bRetry = CheckProtection(true, strLicense, true);
						i++;
						if (bRetry)
							System.Windows.Forms.MessageBox.Show(m_LicensingSettings.MsgTextRegistrationOK, m_LicensingSettings.MsgTextApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
						else
							System.Windows.Forms.MessageBox.Show(m_LicensingSettings.MsgTextRegistrationFailed, m_LicensingSettings.MsgTextApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
					}
					bSuccessful = bRetry;
				}
			}
			catch (Exception ex)
			{
				bSuccessful = false;
				throw ex;
			}
			return bSuccessful;
		}

		public bool CheckProtection(bool unlocking, string licenseKey, bool silent)
		{
			// returns true if successful
			bool bSuccessful = false;
			try
			{
				m_QLMLicenseMgr.ValidateLicense(licenseKey);
				int m_LicenseState = (int)m_QLMLicenseMgr.GetStatus();
				if (IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.REGISTRYDATAWRONG) || IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.REGISTRYMODIFIED) || IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.EXCEPTIONDETECTED) || IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.UNLICENSED) || IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.NOTREAD))
				{
					bSuccessful = false;
					if (!silent)
						System.Windows.Forms.MessageBox.Show(m_LicensingSettings.MsgTextRegistryModified, m_LicensingSettings.MsgTextApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
				}
				else
				{
					if (IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.TRIAL))
					{
						if (IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.TRIALEXPIRED))
						{
							bSuccessful = false;
							if (!silent)
							{
								using (LicensingTrialPeriodForm frm = new LicensingTrialPeriodForm(this, true))
								{
									frm.ShowDialog();
								}
							}
						}
						else
						{
							bSuccessful = true;
							if (!silent)
							{
								using (LicensingTrialPeriodForm frm = new LicensingTrialPeriodForm(this, false))
								{
									frm.ShowDialog();
								}
							}
						}
					}
					else if (IsTrue(m_LicenseState, (int)InteractiveStudios.QlmLicenseLib.licenseState.LICENSED))
					{
						bSuccessful = true;
						if (unlocking)
						{ // unlocking add/store
							LicenseKey = licenseKey;
						}
					}
				}
			}
			catch (Exception ex)
			{
				bSuccessful = false;
				throw ex;
			}
			return bSuccessful;
		}

		private bool IsTrue(int nVal1, int nVal2)            // my license bit manipulator (cleaner always use this than & since then youll get consistent results in this code)
		{
			if (((nVal1 & nVal2) == nVal1) || ((nVal1 & nVal2) == nVal2))
				return true;
			return false;
		}

		# region Encryption
		// salts (8)
		static byte[] dummy1 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		static byte[] m_Key = { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
		static byte[] dummy2 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		static byte[] m_IV =  { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		static byte[] dummy3 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		static byte[] dummy4 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		static byte[] dummy5 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		private static string EncryptString(string stringToEncrypt)                     // help function to use a internal secret salt to get sufficient encryption
		{
			string EncryptedString = string.Empty;
			System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
			using (System.IO.MemoryStream MyMemoryStream = new System.IO.MemoryStream())
			{
				using (System.Security.Cryptography.CryptoStream MyCryptoStream = new System.Security.Cryptography.CryptoStream(MyMemoryStream, DES.CreateEncryptor(m_Key, m_IV), System.Security.Cryptography.CryptoStreamMode.Write))
				{
					using (System.IO.StreamWriter MyStreamWriter = new System.IO.StreamWriter(MyCryptoStream))
					{
						MyStreamWriter.Write(stringToEncrypt);
						MyStreamWriter.Flush();
						MyCryptoStream.FlushFinalBlock();
						MyMemoryStream.Flush();
						EncryptedString = Convert.ToBase64String(MyMemoryStream.GetBuffer(), 0, (int)MyMemoryStream.Length);
					}
				}
			}
			return EncryptedString;
		}

		private static string DecryptString(string encryptedString)               // help function to use a internal secret salt to get sufficient decryption - ignore errors we are decrypting obfuscation
		{
			string DecryptedString = string.Empty;
			System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();
			byte[] DecryptedArray = Convert.FromBase64String(encryptedString);
			try
			{
				using (System.IO.MemoryStream MyMemoryStream = new System.IO.MemoryStream(DecryptedArray))
				using (System.Security.Cryptography.CryptoStream MyCryptoStream = new System.Security.Cryptography.CryptoStream(MyMemoryStream, DES.CreateDecryptor(m_Key, m_IV), System.Security.Cryptography.CryptoStreamMode.Read))
				using (System.IO.StreamReader MyStreamReader = new System.IO.StreamReader(MyCryptoStream))
				{
					DecryptedString = MyStreamReader.ReadToEnd();
				}
			}
			catch (Exception)
			{ // eat errors - we might be using this for obsfucated value that directly contain values and might be bogus - we do not want to bail in this case (closing the streams included)
			}
			return DecryptedString;
		}
#endregion
	}
}
#endregion

#region Jalteren Helper - should be generic and use for all plugins (copy/paste math issues to all)
namespace Jalteren.Helpers
{
	/// <summary>
	/// Summary description for WinAPIHelper.
	/// </summary>
	class WinAPIHelpers
	{
		private WinAPIHelpers()
		{
		}

		public const int SW_SHOWNORMAL = 1;

		[System.Runtime.InteropServices.DllImport("shell32.dll")]
		public static extern int ShellExecute(IntPtr hwnd, string operation,string file,string parameters,string directory,IntPtr showCmd);
	}
}
#endregion
