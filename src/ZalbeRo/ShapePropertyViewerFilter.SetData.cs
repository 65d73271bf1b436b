using System.Data;

namespace Jalteren.ZalbeRo
{
	internal partial class ShapePropertyViewerFilter
	{
		/// <summary>
		/// Writes each row's Selected box to the VisibleInBalloon of the dataset field of that name.
		/// </summary>
		private void SetData()
		{
			MapPoint.Fields mpFields = m_mpDataset.Fields;
			foreach (DataRow dr in dtProps.Rows)
			{
				MapPoint.Field mpField = mpFields[(string)dr[1]];
				mpField.VisibleInBalloon = (bool)dr[0];
				GeneralFunctions.ReleaseComObject(mpField);
			}
			GeneralFunctions.ReleaseComObject(mpFields);
		}
	}
}
