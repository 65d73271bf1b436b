/*
 * Stand-in for the QLM licence library that LicensingMgr calls. No licence server or key check is
 * rebuilt: it refuses every licence, reporting an expired trial with no days left.
 */
using System;

namespace InteractiveStudios.QlmLicenseLib
{
	[Flags]
	public enum licenseState
	{
		LICENSED = 1,
		TRIAL = 2,
		TRIALEXPIRED = 4,
		UNLICENSED = 8,
		REGISTRYMODIFIED = 16,
		REGISTRYDATAWRONG = 32,
		EXCEPTIONDETECTED = 64,
		NOTREAD = 128
	}

	public class QlmLicense
	{
		public void DefineProduct(int productID, string productName, int majorVersion, int minorVersion, string encryptionKey, string persistenceKey)
		{
		}

		public bool ValidateLicense(string licenseKey)
		{
			return false;
		}

		public licenseState GetStatus()
		{
			return licenseState.TRIAL | licenseState.TRIALEXPIRED;
		}

		public int DaysLeft
		{
			get { return 0; }
		}
	}
}
