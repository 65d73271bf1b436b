using System.IO;

namespace ZalbeRo.Tests
{
	internal static class Data
	{
		/// <summary>
		/// The full path of a file in the test data folder.
		/// </summary>
		public static string Path(string fileName)
		{
			return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Data).Assembly.Location), "Data", fileName);
		}
	}
}
