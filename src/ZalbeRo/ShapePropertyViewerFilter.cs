/*
 * Shows the attribute fields of a MapPoint dataset in a grid with a checkbox column, so the user
 * can choose which fields appear in pop-up balloons. The constructor builds the controls and then
 * fills dtProps from the dataset's Fields. Select All and Clear All set every checkbox, and OK
 * calls SetData under wait cursors before closing the dialog. The dataset reference is kept from
 * construction until Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MapPoint;
using Jalteren.LanroviaHelpers;
using Jalteren.LanroviaHelpers.Windows;
using Jalteren.ZalbeRo.Properties;

namespace Jalteren.ZalbeRo
{
    	internal partial class ShapePropertyViewerFilter : Form
    	{		
		private System.ComponentModel.Container components;
        /// <summary>
        /// COM dataset passed in by the caller. This form only drops the reference in Dispose and
        /// never releases it.
        /// </summary>
        private MapPoint.DataSet m_mpDataset;
		private C1.Win.C1FlexGrid.C1FlexGrid fgProps;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private System.Data.DataColumn dcSelected;
		private System.Data.DataColumn dcName;
		private System.Data.DataTable dtProps;
		private System.Data.DataSet dsProps;
		private System.Windows.Forms.Button btnSelectAll;
		private System.Windows.Forms.Button btnClearAll;

		public ShapePropertyViewerFilter(MapPoint.DataSet mpDataset)
		{
			InitializeComponent();
            m_mpDataset = mpDataset;
			// GetData must run after InitializeComponent, because it adds rows to dtProps, which
			// the designer code creates and binds to fgProps.
			GetData();
		}

		protected override void Dispose( bool disposing )
		{
            if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
			m_mpDataset = null;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[DoNotObfuscate]
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShapePropertyViewerFilter));
			this.fgProps = new C1.Win.C1FlexGrid.C1FlexGrid();
			this.dtProps = new System.Data.DataTable();
			this.dcSelected = new System.Data.DataColumn();
			this.dcName = new System.Data.DataColumn();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.dsProps = new System.Data.DataSet();
			this.btnSelectAll = new System.Windows.Forms.Button();
			this.btnClearAll = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.fgProps)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dtProps)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProps)).BeginInit();
			this.SuspendLayout();
			// 
			// fgProps
			// 
			this.fgProps.ColumnInfo = resources.GetString("fgProps.ColumnInfo");
			this.fgProps.DataSource = this.dtProps;
			this.fgProps.ExtendLastCol = true;
			this.fgProps.Location = new System.Drawing.Point(2, 5);
			this.fgProps.Name = "fgProps";
			this.fgProps.Rows.Count = 1;
			this.fgProps.Rows.DefaultSize = 17;
			this.fgProps.Size = new System.Drawing.Size(288, 183);
			this.fgProps.StyleInfo = resources.GetString("fgProps.StyleInfo");
			this.fgProps.TabIndex = 0;
			// 
			// dtProps
			// 
			this.dtProps.Columns.AddRange(new System.Data.DataColumn[] {
            this.dcSelected,
            this.dcName});
			this.dtProps.TableName = "dtProps";
			// 
			// dcSelected
			// 
			this.dcSelected.Caption = "Selected";
			this.dcSelected.ColumnName = "Selected";
			this.dcSelected.DataType = typeof(bool);
			// 
			// dcName
			// 
			this.dcName.ColumnName = "Name";
			this.dcName.ReadOnly = true;
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(296, 200);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(216, 200);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// dsProps
			// 
			this.dsProps.DataSetName = "NewDataSet";
			this.dsProps.Locale = new System.Globalization.CultureInfo("en-US");
			this.dsProps.Tables.AddRange(new System.Data.DataTable[] {
            this.dtProps});
			// 
			// btnSelectAll
			// 
			this.btnSelectAll.Location = new System.Drawing.Point(296, 32);
			this.btnSelectAll.Name = "btnSelectAll";
			this.btnSelectAll.Size = new System.Drawing.Size(75, 23);
			this.btnSelectAll.TabIndex = 1;
			this.btnSelectAll.Text = "Select &All";
			this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
			// 
			// btnClearAll
			// 
			this.btnClearAll.Location = new System.Drawing.Point(296, 64);
			this.btnClearAll.Name = "btnClearAll";
			this.btnClearAll.Size = new System.Drawing.Size(75, 23);
			this.btnClearAll.TabIndex = 2;
			this.btnClearAll.Text = "&Clear All";
			this.btnClearAll.Click += new System.EventHandler(this.btnClearAll_Click);
			// 
			// ShapePropertyViewerFilter
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(378, 230);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.fgProps);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnSelectAll);
			this.Controls.Add(this.btnClearAll);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ShapePropertyViewerFilter";
			this.Text = "Shape Property Filter";
			((System.ComponentModel.ISupportInitialize)(this.fgProps)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dtProps)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dsProps)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Adds one row per dataset field: column 0 (Selected) gets the field's VisibleInBalloon
		/// flag and column 1 (Name) gets its name. lanroviaKey, Latitude and Longitude are left out, so
		/// the user cannot toggle them. Any COM or data error is reported through HandleError, and
		/// the grid keeps whatever rows were added before the error.
		/// </summary>
		private void GetData()
		{
			try
			{
				Fields mpFields = m_mpDataset.Fields;
				foreach (MapPoint.Field mpField in mpFields)
				{
					#region add fields to data table
					string name = mpField.Name;
					switch (name)
					{
						case GlobalValues.FieldNames.UniqueID:
						case GlobalValues.FieldNames.Latitude:
						case GlobalValues.FieldNames.Longitude:
							break;
						default:
							DataRow dr = dtProps.NewRow();
							dr[0] = mpField.VisibleInBalloon;
							dr[1] = name;
							dtProps.Rows.Add(dr);
							break;
					}
					#endregion
					// Each Field wrapper is released inside the loop, whether it was listed or
					// skipped.
					GeneralFunctions.ReleaseComObject(mpField);
				}
				GeneralFunctions.ReleaseComObject(mpFields);
				// Column widths are sized once, after all rows exist, so they fit the longest
				// field name.
				fgProps.AutoSizeCols();
			}
			catch (System.Exception ex)
			{
				GeneralFunctions.HandleError(ex);
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Both the Windows Forms cursor and MapPoint's own mouse pointer are saved here, and
			// the finally block restores both even when SetData throws.
			Cursor savCurs = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
            GeoPointer savPointer = Connect_Internal.obj.MapPointApplication.MousePointer;
            Connect_Internal.obj.MapPointApplication.MousePointer = GeoPointer.geoPointerWait;
			try
			{
				SetData();
				// Close is reached only when SetData returns normally. After an error the message
				// is shown and the dialog stays open.
				Close();
			}
			catch (System.Exception ex)
			{
				GeneralFunctions.HandleError(ex);
				// btnOK's own DialogResult would close the dialog
				this.DialogResult = DialogResult.None;
			}
			finally
			{
				Cursor.Current= savCurs;
                Connect_Internal.obj.MapPointApplication.MousePointer = savPointer;
			}
		}

		private void btnSelectAll_Click(object sender, System.EventArgs e)
		{
			try
			{
				foreach (DataRow dr in dtProps.Rows)
				{
					// Writes to the Selected column through the DataTable, so the bound grid shows
					// the change without being refreshed directly.
					dr[0] = true;
				}
			}
			catch (System.Exception ex)
			{
				GeneralFunctions.HandleError(ex);
			}
		}

		private void btnClearAll_Click(object sender, System.EventArgs e)
		{
			try
			{
				foreach (DataRow dr in dtProps.Rows)
				{
					dr[0] = false;
				}
			}
			catch (System.Exception ex)
			{
				GeneralFunctions.HandleError(ex);
			}
		}
	}
}
