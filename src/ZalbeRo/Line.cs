using System.Drawing;
using MapPoint;

namespace Jalteren.ZalbeRo
{
	/// <summary>
	/// A polyline: a Region whose parts share one ID, drawn with no fill.
	/// </summary>
	internal class Line : Region
	{
		public Line(string lineID, int recordIndex, int partIndex)
			: base(lineID, recordIndex, partIndex)
		{
		}

		public Line(int recordIndex)
			: base(recordIndex)
		{
		}

		public string LineID
		{
			get { return RegionID; }
		}

		public override void Render(Map map, Color fillColor, Color lineColor, int lineWeight, GeoZOrderCmd zOrderCmd)
		{
			base.Render(map, Color.Empty, lineColor, lineWeight, zOrderCmd);
		}
	}

	// a collection of Line objects
	internal class Lines : ImportCollection
	{
		public Lines()
		{
		}
	}
}
