using Microsoft.Win32;

namespace Jalteren.ZalbeRo
{
	/// <summary>
	/// Settings kept under HKEY_CURRENT_USER\Software\Jalteren\ZalbeRo.
	/// </summary>
	internal sealed class RegistrySettings
	{
		private const string KeyName = "Software\\Jalteren\\ZalbeRo";

		private RegistrySettings() {}

		/// <summary>
		/// The last import path; empty when there is none.
		/// </summary>
		public static string ImportPath
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
				{
					return key == null ? string.Empty : (string)key.GetValue("ImportPath", string.Empty);
				}
			}
			set
			{
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
				{
					key.SetValue("ImportPath", value);
				}
			}
		}
	}
}
