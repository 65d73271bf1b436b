namespace Jalteren.ZalbeRo
{
	/// <summary>
	/// Reads one file's shapes and attributes into an ImportCollection.
	/// </summary>
	internal interface IParser
	{
		ImportCollection GetObjects(int fileIndex, int fileCount);
	}
}
