/*
 * Lists the field names and values of whatever is selected on the active MapPoint map in a
 * read-only C1FlexGrid bound to dtProps. Construction hooks application events, then the active
 * map's events, then shows the current selection. Each selection change releases the previously
 * held COM object before storing the new one. The map is released on close and taken again on New
 * or Open. A toolbar button limits the list to balloon-visible fields, and another edits that
 * filter for the selection's dataset.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Jalteren.ZalbeRo.Properties;

using MapPoint;
using C1.Win.C1FlexGrid;

namespace Jalteren.ZalbeRo
{
	internal partial class ShapePropertyViewer : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// On disposal this is only set to null, whereas m_Map and m_SelectedObject are also passed
		/// to ReleaseComObject.
		/// </summary>
		private MapPoint.Application	m_MapPointApplication = null;
		private MapPoint.Map			m_Map = null;
		/// <summary>
		/// COM object for the current selection; it is released whenever it is replaced, when
		/// MapPoint closes, and on disposal.
		/// </summary>
		private object					m_SelectedObject = null;

		private System.Data.DataSet dsProps;
		private System.Data.DataTable dtProps;
		private System.Data.DataColumn dataColumn1;
		private System.Data.DataColumn dataColumn2;

		private ArrayList m_FieldNameFilter = new ArrayList();
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ImageList ilToolbar;
		private System.Windows.Forms.ToolBarButton tbtnFilterEnable;
		private System.Windows.Forms.ToolBarButton tbtnFilterDefine;
		private C1.Win.C1FlexGrid.C1FlexGrid fgProps;

		public ShapePropertyViewer(MapPoint.Application mapPointApplication)
		{
			// InitializeComponent must run first so dtProps and the grid exist before the initial
			// selection is shown; application events are hooked before ActiveMap is read.
			InitializeComponent();

			m_MapPointApplication = mapPointApplication;
			BeginAppEventSink();

			m_Map = m_MapPointApplication.ActiveMap;
			BeginMapEventSink();

			object newSelection = m_Map.Selection;
			OnShapeSelected(newSelection);
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				// Event sinks are ended before the map and selection COM objects are released and
				// nulled.
				EndEventSink();

				GeneralFunctions.ReleaseComObject(m_Map);
				m_Map = null;

				GeneralFunctions.ReleaseComObject(m_SelectedObject);
				m_SelectedObject = null;

				m_MapPointApplication = null;

				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		[DoNotObfuscate()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShapePropertyViewer));
			this.dtProps = new System.Data.DataTable();
			this.dataColumn1 = new System.Data.DataColumn();
			this.dataColumn2 = new System.Data.DataColumn();
			this.dsProps = new System.Data.DataSet();
			this.fgProps = new C1.Win.C1FlexGrid.C1FlexGrid();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.tbtnFilterEnable = new System.Windows.Forms.ToolBarButton();
			this.tbtnFilterDefine = new System.Windows.Forms.ToolBarButton();
			this.ilToolbar = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.dtProps)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProps)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.fgProps)).BeginInit();
			this.SuspendLayout();
			// 
			// dtProps
			// 
			this.dtProps.Columns.AddRange(new System.Data.DataColumn[] {
																																	this.dataColumn1,
																																	this.dataColumn2});
			this.dtProps.TableName = "dtProps";
			// 
			// dataColumn1
			// 
			this.dataColumn1.ColumnName = "Name";
			// 
			// dataColumn2
			// 
			this.dataColumn2.ColumnName = "Value";
			// 
			// dsProps
			// 
			this.dsProps.DataSetName = "NewDataSet";
			this.dsProps.Locale = new System.Globalization.CultureInfo("en-US");
			this.dsProps.Tables.AddRange(new System.Data.DataTable[] {
																																 this.dtProps});
			// 
			// fgProps
			// 
			this.fgProps.AllowEditing = false;
			this.fgProps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.fgProps.ColumnInfo = resources.GetString("fgProps.ColumnInfo");
			this.fgProps.DataSource = this.dtProps;
			this.fgProps.ExtendLastCol = true;
			this.fgProps.Location = new System.Drawing.Point(8, 8);
			this.fgProps.Name = "fgProps";
			this.fgProps.Rows.Count = 1;
			this.fgProps.Rows.DefaultSize = 17;
			this.fgProps.Size = new System.Drawing.Size(288, 176);
			this.fgProps.StyleInfo = resources.GetString("fgProps.StyleInfo");
			this.fgProps.TabIndex = 1;
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																																								this.tbtnFilterEnable,
																																								this.tbtnFilterDefine});
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.ilToolbar;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(304, 28);
			this.toolBar1.TabIndex = 2;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// tbtnFilterEnable
			// 
			this.tbtnFilterEnable.ImageIndex = 0;
			this.tbtnFilterEnable.Name = "tbtnFilterEnable";
			this.tbtnFilterEnable.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbtnFilterEnable.ToolTipText = "Enable Property Filter";
			// 
			// tbtnFilterDefine
			// 
			this.tbtnFilterDefine.ImageIndex = 1;
			this.tbtnFilterDefine.Name = "tbtnFilterDefine";
			this.tbtnFilterDefine.ToolTipText = "Define Property Filter";
			// 
			// ilToolbar
			// 
			this.ilToolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilToolbar.ImageStream")));
			this.ilToolbar.TransparentColor = System.Drawing.Color.Transparent;
			this.ilToolbar.Images.SetKeyName(0, "");
			this.ilToolbar.Images.SetKeyName(1, "");
			// 
			// ShapePropertyViewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(304, 190);
			this.Controls.Add(this.toolBar1);
			this.Controls.Add(this.fgProps);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(216, 80);
			this.Name = "ShapePropertyViewer";
			this.ShowInTaskbar = false;
			this.Text = "Jalteren Shape Property Viewer";
			((System.ComponentModel.ISupportInitialize)(this.dtProps)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProps)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.fgProps)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void EndEventSink()
		{
			EndMapEventSink();
			EndAppEventSink();
		}

		private void OnShapeSelected(object selectedObject)
		{
			try
			{
				// The previous selection is released before it is overwritten; any failure,
				// including one from RefreshDisplay, goes to HandleError instead of leaving the
				// event.
				GeneralFunctions.ReleaseComObject(m_SelectedObject);
				m_SelectedObject = selectedObject;

				RefreshDisplay();
			}
			catch(Exception exc)
			{
				GeneralFunctions.HandleError(exc);
			}
		}

		/// <summary>
		/// Appends one row per field, except the key, Latitude and Longitude fields, without
		/// clearing dtProps first. With the filter button pushed, only fields marked
		/// VisibleInBalloon are kept, so fields Name (visible) and Notes (hidden) yield just a Name
		/// row. Every field, skipped or not, is released after its check.
		/// </summary>
		private void ShowDataInGrid(Recordset mpRecordset)
		{
			foreach (Field fld in mpRecordset.Fields)
			{
				string fieldName = fld.Name;

				switch (fieldName)
				{
					case GlobalValues.FieldNames.UniqueID:
					case GlobalValues.FieldNames.Latitude:
					case GlobalValues.FieldNames.Longitude:
						break;

					default:
						if (tbtnFilterEnable.Pushed == false || fld.VisibleInBalloon == true)
						{
							DataRow newRow = dtProps.NewRow();
							newRow[0] = fieldName;
							newRow[1] = Convert.ToString(fld.Value);

							dtProps.Rows.Add(newRow);
						}
						break;
				}

				GeneralFunctions.ReleaseComObject(fld);
			}
		}

		#region event handlers

		private void m_MapPointApplication_BeforeClose(out bool Cancel)
		{
			// Cancel is always false, so closing is never blocked; the null check makes a repeated
			// close do nothing, and the application sink stays hooked so New or Open can bind the
			// next map.
			Cancel = false;
			if (m_Map != null)
			{
				EndMapEventSink();

				GeneralFunctions.ReleaseComObject(m_Map);
				m_Map = null;

				GeneralFunctions.ReleaseComObject(m_SelectedObject);
				m_SelectedObject = null;
			}
		}

		private void m_MapPointApplication_New()
		{
			// Replaces the map released in BeforeClose with the new active map before hooking its
			// events again.
			m_Map = m_MapPointApplication.ActiveMap;
			BeginMapEventSink();
		}

		private void m_MapPointApplication_Open()
		{
			m_Map = m_MapPointApplication.ActiveMap;
			BeginMapEventSink();
		}

		private void m_Map_SelectionChange(object NewSelection, object OldSelection)
		{
			OnShapeSelected(NewSelection);
		}

		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			ToolBarButton btn = e.Button;
			if (btn == tbtnFilterEnable)
			{
				// Toggling the filter only needs a refresh, since ShowDataInGrid checks
				// tbtnFilterEnable.Pushed.
				RefreshDisplay();
				return;
			}

			if (btn == tbtnFilterDefine)
			{
				bool displayOKMessage = false;

				MapPoint.DataSet mpDataset = null;
				// A shape's dataset comes from GetMapPointDataSet, whose jump text is discarded,
				// and a pushpin's comes from its Parent; any other selection leaves mpDataset
				// null, so the information message is shown.
				MapPoint.Shape shape = m_SelectedObject as MapPoint.Shape;
				if (shape == null)
				{
					MapPoint.Pushpin pin = m_SelectedObject as MapPoint.Pushpin;
					if (pin != null)
					{
						mpDataset = pin.Parent;
					}
				}
				else
				{
					string jumpObjectText = string.Empty;
					mpDataset = GetMapPointDataSet(shape, out jumpObjectText);
				}

				if (mpDataset != null)
				{
					using (ShapePropertyViewerFilter filterDialog = new ShapePropertyViewerFilter(mpDataset))
					{
						filterDialog.ShowDialog(this);
						// Any result other than Cancel refreshes the grid; the dataset is released
						// only after the dialog has been disposed.
						if (filterDialog.DialogResult != DialogResult.Cancel)
						{
							RefreshDisplay();
						}
					}
					
					GeneralFunctions.ReleaseComObject(mpDataset);
					mpDataset = null;

					displayOKMessage = true;
				}

				if (displayOKMessage == false)
				{
					// did not find a dataset
					GeneralFunctions.ShowMsg(Resources.Error_No_Dataset_Found, MessageBoxIcon.Information);
				}
			}
		}

		#endregion

	}

	/// <summary>
	/// Holds P/Invoke declarations for prolat.dll; the comments mark the Define calls as returning
	/// a handle, and the private constructor prevents instances.
	/// </summary>
	internal class ProLatDLL
	{
		#region DLL Library defines
		[DllImport("prolat.dll")]		// returns value placed into ProLatHandle var
		public static extern int ProLatDefineLatLong(string sDatum);

		[DllImport("prolat.dll")]		// returns value placed into ProLatHandle var
		public static extern int ProLatDefineUTM(string sDatum, int iZone, int iSouth, string sUnits);

		[DllImport("prolat.dll")]		// returns value placed into ProLatHandle var
		public static extern int ProLatDefineSPCS(string sDatum, int iZone, string sUnits);

		[DllImport("prolat.dll")]		// returns value placed into ProLatHandle var
		public static extern int ProLatDefineGeocentric(string sUnits);

		[DllImport("prolat.dll")]		// returns value placed into ProLatHandle var
		public static extern int ProLatDefineFromFile(string sDefFile, string sCode, string sUnits);

		[DllImport("prolat.dll")]
		public static extern int ProLatCustomAdd(int ProLatHandle, string sParameter);

		[DllImport("prolat.dll")]		// returns value placed into ProLatHandle var
		public static extern int ProLatDefineCustom(int ProLatHandle);

		[DllImport("prolat.dll")]
		public static extern int ProLatTransform(int iSrcHandle, int iDestHandle, ref double dfX, ref double dfY, ref double dfZ, int iNCount);

		[DllImport("prolat.dll")]
		public static extern void ProLatClose(int ProLatHandle);

		[DllImport("prolat.dll")]
		public static extern void ProLatStrErr(int iErrNo, System.Text.StringBuilder sMsg, int iMaxChars);

		[DllImport("prolat.dll")]
		public static extern int ProLatGetErrNo();

		[DllImport("prolat.dll")]
		public static extern void ProLatSetFilePath(string sDir);

		[DllImport("prolat.dll")]
		public static extern int ProLatGetDMS(string sData, ref double v1, ref double v2, ref double v3, int iNSpace, ref int iNFound, System.Text.StringBuilder sErrMsg, int iMsgSize, int iOrder);

		[DllImport("prolat.dll")]
		public static extern int ProLatDMSFormat(string sFormat, ref double dfX, ref double dfY, ref double dfZ, int iN, System.Text.StringBuilder sOut, int iOutSpace);

		[DllImport("prolat.dll")]
		public static extern int ProLatDMSFormatParse(string sFormat, ref int FormatArray);
		
		[DllImport("prolat.dll")]
		public static extern int ProLatDMSFormat1(ref int FormatArray, double dfX, double dfY, double dfZ, System.Text.StringBuilder sOut, int iOutSpace);

		[DllImport("prolat.dll")]
		public static extern int ProLatConvertPRJToStr(string sPRJ, System.Text.StringBuilder sOutCust, int iOutLen);

		#endregion

		private ProLatDLL() {}
	}
}
