// defines file extensions and file default filters used within the program
using System;
using System.IO;
using System.Security.Cryptography;

namespace Jalteren.ZalbeRo
{
	/// <summary>
	/// Assorted global, constant value used within the program.
	/// </summary>
	internal class GlobalValues
	{
		// Defines constants for specific field names
		internal class FieldNames
		{
			public const string UniqueID = "lanroviaKey";
			public const string Latitude = "Latitude";
			public const string Longitude = "Longitude";
		}

		// Defines constants for specific file extensions
		internal class FileExtensions
		{
			public const string ESRI_SHP = ".shp";	// Shapefile: ArcView 3.x and ArcGIS 8.x
			public const string ESRI_SHX = ".shx";	// ESRI shape index: this is required but is ignored at the present time
			public const string ESRI_PRJ = ".prj";  // ESRI Projection file: this is the coordinate system in standard ESRI .PRJ format
			public const string MapInfo_MIF = ".mif";	//	MapInfo text format "Transfer file"
			public const string MapInfo_MID = ".mid";	//	MapInfo data file text (comma separated) values per line set for each row in MIF file
		}

		// Defines blank symbol file to be used
		public const string blankSymbolName = "blank.ico";
		public const string helpFileName = "ZalbeRo.chm";
		public const string importFileFilterString = "ESRI Shapefiles (*.shp)|*.shp|MapInfo Data Files (*.mif)|*.mif|All Files (*.*)|*.*";

		private GlobalValues() {}

		#region private key processing

		#region constant string values (encrypted)

		static byte[] m_Key = {0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF};
		static byte[] m_IV = {0, 0, 0, 0, 0, 0, 0, 0};

		public static string PrivateKey
		{
			get {return DecryptString("");}
		}

		public static string RegLocBase
		{
			get {return DecryptString("");}
		}

		public static string PrimaryRegLoc
		{
			get {return DecryptString("");}
		}

		public static string SecondaryRegLoc
		{
			get {return DecryptString("7Z6go9EjwJpwMTNEhfPDaygo6VeKLvC/nYB7lRsHUYhZYC/4CLZ6/g==");}
		}

		#endregion

		// helper functions to encrypt and decrypt a string value
		private static string EncryptString(string stringToEncrypt)
		{
			string encryptedString = string.Empty;

			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			using (MemoryStream memStream = new MemoryStream())
			{
				using (CryptoStream cryStream = new CryptoStream(memStream, des.CreateEncryptor(m_Key, m_IV), CryptoStreamMode.Write))
				{
					using (StreamWriter sw = new StreamWriter(cryStream))
					{
						sw.Write(stringToEncrypt);
						sw.Flush();
						cryStream.FlushFinalBlock();
						memStream.Flush();							

						encryptedString = Convert.ToBase64String(memStream.GetBuffer(), 0, (int)memStream.Length);
					}
				}
			}

			return encryptedString;
		}

		private static string DecryptString(string encryptedString)
		{
			string decryptedString = string.Empty;

			DESCryptoServiceProvider des = new DESCryptoServiceProvider();

			byte[] buffer = Convert.FromBase64String(encryptedString);

			using (MemoryStream memStream = new MemoryStream(buffer))
			{
				using (CryptoStream cryStream = new CryptoStream(memStream, des.CreateDecryptor(m_Key, m_IV), CryptoStreamMode.Read))
				{
					using (StreamReader sr = new StreamReader(cryStream))
					{
						try										
						{
							decryptedString = sr.ReadToEnd();	
						}
						catch (Exception)
						{
							// do not handle exception to reduce 
							// API errors for client
						}
					}
				}
			}

			return decryptedString;
		}

		#endregion
	}
}
