/*
 * The add-in class that MapPoint loads through IDTExtensibility2. On connection it keeps the
 * application, makes itself reachable through obj, and adds its two commands to the Tools menu;
 * each command passes the licence check before it opens its form.
 */
using System;
using System.Collections.Generic;
using Extensibility;
using Jalteren.LanroviaHelpers.Licensing;

namespace Jalteren.ZalbeRo
{
	public class Connect_Internal : IDTExtensibility2
	{
		#region properties
		internal static Connect_Internal obj = null;

		private MapPoint.Application m_MapPointApplication = null;
		private ShapePropertyViewer m_ShapePropertyViewer = null;

		internal MapPoint.Application MapPointApplication
		{
			get { return m_MapPointApplication; }
		}

		/// <summary>
		/// The names of the active map's datasets.
		/// </summary>
		internal List<string> ExistingDatasetNames
		{
			get
			{
				List<string> names = new List<string>();
				foreach (MapPoint.DataSet dataSet in m_MapPointApplication.ActiveMap.DataSets)
				{
					names.Add(dataSet.Name);
					GeneralFunctions.ReleaseComObject(dataSet);
				}
				return names;
			}
		}
		#endregion

		#region IDTExtensibility2 Members

		public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
		{
			m_MapPointApplication = (MapPoint.Application)Application;
			obj = this;

			m_MapPointApplication.AddCommand("&Import GIS Data...", "ImportCommand", this);
			m_MapPointApplication.AddCommand("Shape &Property Viewer", "ShapePropertyViewerCommand", this);
		}

		public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
		{
			if (m_ShapePropertyViewer != null)
				m_ShapePropertyViewer.Dispose();
			m_ShapePropertyViewer = null;

			m_MapPointApplication = null;
			obj = null;
		}

		public void OnAddInsUpdate(ref Array custom)
		{
		}

		public void OnStartupComplete(ref Array custom)
		{
		}

		public void OnBeginShutdown(ref Array custom)
		{
		}

		#endregion

		#region commands

		public void ImportCommand()
		{
			try
			{
				if (CheckProtection())
				{
					using (ImportForm importForm = new ImportForm())
					{
						importForm.ShowDialog();
					}
				}
			}
			catch (System.Exception ex)
			{
				GeneralFunctions.HandleError(ex);
			}
		}

		public void ShapePropertyViewerCommand()
		{
			try
			{
				if (CheckProtection())
					ShowShapePropertyViewer(true);
			}
			catch (System.Exception ex)
			{
				GeneralFunctions.HandleError(ex);
			}
		}

		/// <summary>
		/// Shows the one Shape Property Viewer, modeless, or brings it forward. With toggle set, a
		/// viewer already shown is closed instead.
		/// </summary>
		internal void ShowShapePropertyViewer(bool toggle)
		{
			if (m_ShapePropertyViewer == null || m_ShapePropertyViewer.IsDisposed)
				m_ShapePropertyViewer = new ShapePropertyViewer(m_MapPointApplication);
			else if (toggle && m_ShapePropertyViewer.Visible)
			{
				m_ShapePropertyViewer.Close();
				return;
			}

			m_ShapePropertyViewer.Show();
			m_ShapePropertyViewer.Activate();
		}

		private static bool CheckProtection()
		{
			LicensingMgr licensingMgr = LicensingSingleton.GetInstance();
			return licensingMgr.CheckProtection(false, licensingMgr.LicenseKey, false);
		}

		#endregion
	}
}
