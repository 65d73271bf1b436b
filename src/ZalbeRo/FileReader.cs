using System.IO;
using System.Windows.Forms;

namespace Jalteren.ZalbeRo
{
	/// <summary>
	/// Picks the parser for a file by its extension.
	/// </summary>
	internal sealed class FileReader
	{
		private FileReader() {}

		/// <summary>
		/// The file's shapes and attributes, or null (with a message) for an extension no parser
		/// reads.
		/// </summary>
		public static ImportCollection GetObjects(string fileName, int fileIndex, int fileCount)
		{
			IParser parser;
			switch (Path.GetExtension(fileName).ToLower())
			{
				case GlobalValues.FileExtensions.ESRI_SHP:
					parser = new ESRIParser(fileName);
					break;
				case GlobalValues.FileExtensions.MapInfo_MIF:
					parser = new MapInfoParser(fileName);
					break;
				default:
					GeneralFunctions.ShowMsg(string.Format(Properties.Resources.Error_FileCorrupt, fileName), MessageBoxIcon.Warning);
					return null;
			}

			return parser.GetObjects(fileIndex, fileCount);
		}
	}
}
