using System;
using MapPoint;

namespace Jalteren.ZalbeRo
{
	internal partial class ShapePropertyViewer
	{
		#region event sinks

		private void BeginAppEventSink()
		{
			m_MapPointApplication.BeforeClose += new ApplicationEvents_BeforeCloseEventHandler(m_MapPointApplication_BeforeClose);
			m_MapPointApplication.New += new ApplicationEvents_NewEventHandler(m_MapPointApplication_New);
			m_MapPointApplication.Open += new ApplicationEvents_OpenEventHandler(m_MapPointApplication_Open);
		}

		private void BeginMapEventSink()
		{
			if (m_Map != null)
				m_Map.SelectionChange += new _MapEvents_SelectionChangeEventHandler(m_Map_SelectionChange);
		}

		private void EndMapEventSink()
		{
			if (m_Map != null)
				m_Map.SelectionChange -= new _MapEvents_SelectionChangeEventHandler(m_Map_SelectionChange);
		}

		private void EndAppEventSink()
		{
			if (m_MapPointApplication == null)
				return;
			m_MapPointApplication.BeforeClose -= new ApplicationEvents_BeforeCloseEventHandler(m_MapPointApplication_BeforeClose);
			m_MapPointApplication.New -= new ApplicationEvents_NewEventHandler(m_MapPointApplication_New);
			m_MapPointApplication.Open -= new ApplicationEvents_OpenEventHandler(m_MapPointApplication_Open);
		}

		#endregion

		/// <summary>
		/// An imported shape is named Table|RegionID|part: returns the active map's dataset named
		/// Table, with the RegionID as the text that finds the shape's record; null when the shape
		/// wasn't imported.
		/// </summary>
		private MapPoint.DataSet GetMapPointDataSet(Shape shape, out string jumpObjectText)
		{
			jumpObjectText = string.Empty;
			string[] nameParts = shape.Name.Split('|');
			if (nameParts.Length != 3)
				return null;

			foreach (MapPoint.DataSet mpDataset in m_MapPointApplication.ActiveMap.DataSets)
			{
				if (mpDataset.Name == nameParts[0])
				{
					jumpObjectText = nameParts[1];
					return mpDataset;
				}
				GeneralFunctions.ReleaseComObject(mpDataset);
			}
			return null;
		}

		/// <summary>
		/// Shows the record of the selected shape or pushpin; the grid stays empty when nothing is
		/// selected or no record belongs to it.
		/// </summary>
		private void RefreshDisplay()
		{
			dtProps.Rows.Clear();

			MapPoint.DataSet mpDataset = null;
			string jumpObjectText = null;
			Pushpin pin = m_SelectedObject as Pushpin;
			Shape shape = m_SelectedObject as Shape;
			if (shape != null)
				mpDataset = GetMapPointDataSet(shape, out jumpObjectText);
			else if (pin != null)
				mpDataset = pin.Parent;
			if (mpDataset == null)
				return;

			Recordset mpRecordset = mpDataset.QueryAllRecords();
			for (mpRecordset.MoveFirst(); !mpRecordset.EOF; mpRecordset.MoveNext())
			{
				bool found;
				if (pin != null)
					found = pin.Equals(mpRecordset.Pushpin);
				else
					found = jumpObjectText == mpRecordset.Fields[GlobalValues.FieldNames.UniqueID].Value.ToString();
				if (found)
				{
					ShowDataInGrid(mpRecordset);
					break;
				}
			}

			GeneralFunctions.ReleaseComObject(mpRecordset);
			GeneralFunctions.ReleaseComObject(mpDataset);
		}
	}
}
