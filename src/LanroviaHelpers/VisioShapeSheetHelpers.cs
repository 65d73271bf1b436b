using System.Collections.Generic;

namespace Jalteren.LanroviaHelpers
{
	internal sealed class VisioShapeSheetHelpers
	{
		private VisioShapeSheetHelpers() {}

		/// <summary>
		/// The name itself when no existing name has it, else the name with the lowest number
		/// appended that no existing name has (roads, roads2, roads3, ...).
		/// </summary>
		public static string MakeThisNameUnique(string name, List<string> existingNames)
		{
			string uniqueName = name;
			for (int i = 2; existingNames.Contains(uniqueName); i++)
				uniqueName = name + i.ToString();
			return uniqueName;
		}
	}
}
