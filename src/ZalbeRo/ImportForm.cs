/*
 * Windows Forms dialog that imports one or more GIS data files into the active MapPoint map as
 * shapes. The constructor records the form in a static field so that static UpdateStatus and
 * UpdateProgress calls can reach it, and GetData preloads the saved import path and the map's
 * default shape formatting. Start runs SetData, which reads each '|'-separated file through
 * FileReader and renders the result with the chosen colors, line weight and road ordering. Status
 * updates pump the message loop, so Close stays clickable mid-import and raises a flag that the
 * file loop checks between files.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;

using System.IO;
using System.Reflection;

using System.Windows.Forms;
using System.Xml;

using Jalteren.Helpers;

namespace Jalteren.ZalbeRo {
	internal class ImportForm : Form
	{
		#region VariablesAndClassDefs........................

		/// <summary>
		/// The open form, or null once it is disposed; the static members below silently do nothing
		/// while it is null.
		/// </summary>
		private static ImportForm obj = null;
		/// <summary>
		/// Set only by the Close button and read by SetData's file loop through CloseRequested,
		/// which stops before the next file.
		/// </summary>
		private bool m_CloseRequested = false;
        internal static bool CloseRequested
        {
            get
            {
                bool close = false;
                if (obj != null)
                    close = obj.m_CloseRequested;
                return close;
            }
        }

        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtSourceFilename;
        private System.Windows.Forms.Label lblSourceFilename;
        private System.Windows.Forms.GroupBox gbStatus;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.LinkLabel lnkJalteren;

		private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.ProgressBar pbProgress;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.GroupBox gbOptions;
        private System.Windows.Forms.CheckBox chkCloseAfterProcessing;
        private System.Windows.Forms.CheckBox chkShowPropertyViewer;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.PictureBox pbJalteren;
        private System.Windows.Forms.Label lblJalteren1;
        private System.Windows.Forms.Label lblJalteren2;
        private ColorButton btnFillColor;
        private System.Windows.Forms.GroupBox gbFormatting;
        private ColorButton btnLineColor;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ComboBox cboLineWeight;
        private System.Windows.Forms.CheckBox chkSendBehindRoads;

		#endregion

		#region NewConstruct_Dispose.........................

		/// <summary>
		/// The field must be set before InitializeComponent and GetData so that static status calls
		/// made during setup already find this form.
		/// </summary>
		public ImportForm()
		{
			obj = this;
			
			InitializeComponent();
			GetData();
		} //Constructor

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Cleared so static progress and status calls made after disposal no longer touch
				// this form's controls.
				obj = null;

				if (components != null)
					components.Dispose();
			} //disposing
			
			base.Dispose(disposing);
		} //Dispose

		#endregion

		#region WindowsFormDesignerCode......................

        /// <summary>
        /// The line weight items all use the "N pt" format, which GetData builds and SetData parses
        /// back to an integer. Start is the AcceptButton and Close the CancelButton, so Enter and
        /// Escape act on them.
        /// </summary>
        [DoNotObfuscate]
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImportForm));
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtSourceFilename = new System.Windows.Forms.TextBox();
            this.lblSourceFilename = new System.Windows.Forms.Label();
            this.gbStatus = new System.Windows.Forms.GroupBox();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.pbProgress = new System.Windows.Forms.ProgressBar();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.lnkJalteren = new System.Windows.Forms.LinkLabel();
            this.lblHeader = new System.Windows.Forms.Label();
            this.pbJalteren = new System.Windows.Forms.PictureBox();
            this.lblJalteren1 = new System.Windows.Forms.Label();
            this.lblJalteren2 = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.gbOptions = new System.Windows.Forms.GroupBox();
            this.chkCloseAfterProcessing = new System.Windows.Forms.CheckBox();
            this.chkShowPropertyViewer = new System.Windows.Forms.CheckBox();
            this.btnHelp = new System.Windows.Forms.Button();
            this.gbFormatting = new System.Windows.Forms.GroupBox();
            this.chkSendBehindRoads = new System.Windows.Forms.CheckBox();
            this.cboLineWeight = new System.Windows.Forms.ComboBox();
            this.btnFillColor = new Jalteren.ZalbeRo.ColorButton();
            this.btnLineColor = new Jalteren.ZalbeRo.ColorButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.gbStatus.SuspendLayout();
            this.gbOptions.SuspendLayout();
            this.gbFormatting.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBrowse
            // 
            this.btnBrowse.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnBrowse.Location = new System.Drawing.Point(416, 70);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.TabIndex = 3;
            this.btnBrowse.Text = "&Browse...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtSourceFilename
            // 
            this.txtSourceFilename.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txtSourceFilename.Location = new System.Drawing.Point(8, 72);
            this.txtSourceFilename.Name = "txtSourceFilename";
            this.txtSourceFilename.Size = new System.Drawing.Size(400, 20);
            this.txtSourceFilename.TabIndex = 2;
            this.txtSourceFilename.Text = "";
            // 
            // lblSourceFilename
            // 
            this.lblSourceFilename.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.lblSourceFilename.Location = new System.Drawing.Point(8, 48);
            this.lblSourceFilename.Name = "lblSourceFilename";
            this.lblSourceFilename.Size = new System.Drawing.Size(400, 23);
            this.lblSourceFilename.TabIndex = 1;
            this.lblSourceFilename.Text = "Specify a &file to import:";
            this.lblSourceFilename.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // gbStatus
            // 
            this.gbStatus.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.gbStatus.Controls.Add(this.txtStatus);
            this.gbStatus.Controls.Add(this.pbProgress);
            this.gbStatus.Location = new System.Drawing.Point(8, 200);
            this.gbStatus.Name = "gbStatus";
            this.gbStatus.Size = new System.Drawing.Size(482, 100);
            this.gbStatus.TabIndex = 7;
            this.gbStatus.TabStop = false;
            this.gbStatus.Text = "Status";
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.txtStatus.Location = new System.Drawing.Point(8, 16);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = ScrollBars.Both;
            this.txtStatus.Size = new System.Drawing.Size(464, 64);
            this.txtStatus.TabIndex = 0;
            this.txtStatus.Text = "";
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new System.Drawing.Point(8, 80);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(464, 16);
            this.pbProgress.TabIndex = 1;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(410, 401);
            this.btnClose.Name = "btnClose";
            this.btnClose.TabIndex = 14;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnStart
            // 
            this.btnStart.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnStart.Location = new System.Drawing.Point(330, 401);
            this.btnStart.Name = "btnStart";
            this.btnStart.TabIndex = 13;
            this.btnStart.Text = "Start";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // lnkJalteren
            // 
            this.lnkJalteren.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.lnkJalteren.Location = new System.Drawing.Point(200, 376);
            this.lnkJalteren.Name = "lnkJalteren";
            this.lnkJalteren.Size = new System.Drawing.Size(160, 16);
            this.lnkJalteren.TabIndex = 10;
            this.lnkJalteren.TabStop = true;
            this.lnkJalteren.Text = "http://www.jalteren.example";
            this.lnkJalteren.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lnkJalteren.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkJalteren_LinkClicked);
            // 
            // lblHeader
            // 
            this.lblHeader.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.lblHeader.Location = new System.Drawing.Point(8, 16);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(480, 32);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "This utility is used to import ESRI ShapeFiles or MapInfo data files into MapPoin" +
                "t.  The geometry data is imported as a Shape, and the attribute data is imported" +
                " as a DataSet.";
            // 
            // pbJalteren
            // 
            this.pbJalteren.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.pbJalteren.Image = ((Image)(resources.GetObject("pbJalteren.Image")));
            this.pbJalteren.Location = new System.Drawing.Point(8, 312);
            this.pbJalteren.Name = "pbJalteren";
            this.pbJalteren.Size = new System.Drawing.Size(192, 72);
            this.pbJalteren.TabIndex = 9;
            this.pbJalteren.TabStop = false;
            // 
            // lblJalteren1
            // 
            this.lblJalteren1.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.lblJalteren1.Location = new System.Drawing.Point(200, 312);
            this.lblJalteren1.Name = "lblJalteren1";
            this.lblJalteren1.Size = new System.Drawing.Size(288, 16);
            this.lblJalteren1.TabIndex = 8;
            this.lblJalteren1.Text = "A product of Jalteren, Inc.";
            // 
            // lblJalteren2
            // 
            this.lblJalteren2.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.lblJalteren2.Location = new System.Drawing.Point(200, 336);
            this.lblJalteren2.Name = "lblJalteren2";
            this.lblJalteren2.Size = new System.Drawing.Size(288, 40);
            this.lblJalteren2.TabIndex = 9;
            this.lblJalteren2.Text = "There are better ways to view your business!  Contact us today to see how our cus" +
                "tom solutions and LanroviaTools can help you visualize your business data.";
            // 
            // lblVersion
            // 
            this.lblVersion.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.lblVersion.Location = new System.Drawing.Point(8, 400);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(160, 23);
            this.lblVersion.TabIndex = 11;
            this.lblVersion.Text = "Version {0}";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // gbOptions
            // 
            this.gbOptions.Controls.Add(this.chkCloseAfterProcessing);
            this.gbOptions.Controls.Add(this.chkShowPropertyViewer);
            this.gbOptions.Location = new System.Drawing.Point(8, 104);
            this.gbOptions.Name = "gbOptions";
            this.gbOptions.Size = new System.Drawing.Size(296, 88);
            this.gbOptions.TabIndex = 4;
            this.gbOptions.TabStop = false;
            this.gbOptions.Text = "Options";
            // 
            // chkCloseAfterProcessing
            // 
            this.chkCloseAfterProcessing.Checked = true;
            this.chkCloseAfterProcessing.CheckState = CheckState.Checked;
            this.chkCloseAfterProcessing.Location = new System.Drawing.Point(8, 40);
            this.chkCloseAfterProcessing.Name = "chkCloseAfterProcessing";
            this.chkCloseAfterProcessing.Size = new System.Drawing.Size(280, 24);
            this.chkCloseAfterProcessing.TabIndex = 1;
            this.chkCloseAfterProcessing.Text = "&Close this dialog after processing is complete";
            // 
            // chkShowPropertyViewer
            // 
            this.chkShowPropertyViewer.Checked = true;
            this.chkShowPropertyViewer.CheckState = CheckState.Checked;
            this.chkShowPropertyViewer.Location = new System.Drawing.Point(8, 16);
            this.chkShowPropertyViewer.Name = "chkShowPropertyViewer";
            this.chkShowPropertyViewer.Size = new System.Drawing.Size(280, 24);
            this.chkShowPropertyViewer.TabIndex = 0;
            this.chkShowPropertyViewer.Text = "&Show the Shape Property Viewer after importing";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnHelp.Image = ((Image)(resources.GetObject("btnHelp.Image")));
            this.btnHelp.Location = new System.Drawing.Point(298, 401);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(24, 23);
            this.btnHelp.TabIndex = 12;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // gbFormatting
            // 
            this.gbFormatting.Controls.Add(this.chkSendBehindRoads);
            this.gbFormatting.Controls.Add(this.cboLineWeight);
            this.gbFormatting.Controls.Add(this.btnFillColor);
            this.gbFormatting.Controls.Add(this.btnLineColor);
            this.gbFormatting.Location = new System.Drawing.Point(312, 104);
            this.gbFormatting.Name = "gbFormatting";
            this.gbFormatting.Size = new System.Drawing.Size(176, 88);
            this.gbFormatting.TabIndex = 5;
            this.gbFormatting.TabStop = false;
            this.gbFormatting.Text = "Shape Formatting";
            // 
            // chkSendBehindRoads
            // 
            this.chkSendBehindRoads.Checked = true;
            this.chkSendBehindRoads.CheckState = CheckState.Checked;
            this.chkSendBehindRoads.Location = new System.Drawing.Point(8, 56);
            this.chkSendBehindRoads.Name = "chkSendBehindRoads";
            this.chkSendBehindRoads.Size = new System.Drawing.Size(160, 24);
            this.chkSendBehindRoads.TabIndex = 3;
            this.chkSendBehindRoads.Text = "Place shapes behind roads";
            // 
            // cboLineWeight
            // 
            this.cboLineWeight.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboLineWeight.Items.AddRange(new object[] {
                                                               "1 pt",
                                                               "2 pt",
                                                               "3 pt",
                                                               "4 pt",
                                                               "5 pt",
                                                               "6 pt",
                                                               "9 pt",
                                                               "12 pt",
                                                               "14 pt"});
            this.cboLineWeight.Location = new System.Drawing.Point(96, 24);
            this.cboLineWeight.MaxDropDownItems = 9;
            this.cboLineWeight.Name = "cboLineWeight";
            this.cboLineWeight.Size = new System.Drawing.Size(58, 21);
            this.cboLineWeight.TabIndex = 2;
            this.toolTip1.SetToolTip(this.cboLineWeight, "Line Weight");
            // 
            // btnFillColor
            // 
            this.btnFillColor.CenterColor = ((System.Drawing.Color)(System.Drawing.Color.Empty));
            this.btnFillColor.Image = ((System.Drawing.Image)(resources.GetObject("btnFillColor.Image")));
            this.btnFillColor.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnFillColor.Location = new System.Drawing.Point(8, 24);
            this.btnFillColor.Name = "btnFillColor";
            this.btnFillColor.ShowTopButton = true;
            this.btnFillColor.Size = new System.Drawing.Size(32, 28);
            this.btnFillColor.TabIndex = 0;
            this.toolTip1.SetToolTip(this.btnFillColor, "Fill Color");
            this.btnFillColor.TopButtonText = "No Fill";
            // 
            // btnLineColor
            // 
            this.btnLineColor.CenterColor = ((System.Drawing.Color)(System.Drawing.Color.Empty));
            this.btnLineColor.Image = ((System.Drawing.Image)(resources.GetObject("btnLineColor.Image")));
            this.btnLineColor.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.btnLineColor.Location = new System.Drawing.Point(48, 24);
            this.btnLineColor.Name = "btnLineColor";
            this.btnLineColor.ShowTopButton = false;
            this.btnLineColor.Size = new System.Drawing.Size(32, 28);
            this.btnLineColor.TabIndex = 1;
            this.toolTip1.SetToolTip(this.btnLineColor, "Line Color");
            this.btnLineColor.TopButtonText = "";
            // 
            // ImportForm
            // 
            this.AcceptButton = this.btnStart;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(498, 432);
            this.Controls.Add(this.gbFormatting);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.gbOptions);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblJalteren1);
            this.Controls.Add(this.pbJalteren);
            this.Controls.Add(this.lblHeader);
            this.Controls.Add(this.lnkJalteren);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.gbStatus);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.txtSourceFilename);
            this.Controls.Add(this.lblSourceFilename);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.lblJalteren2);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Jalteren GIS Data Import for MapPoint";
            this.HelpRequested += new HelpEventHandler(this.ImportForm_HelpRequested);
            this.gbStatus.ResumeLayout(false);
            this.gbOptions.ResumeLayout(false);
            this.gbFormatting.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		#region GetData_SetData_Etc..........................

		/// <summary>
		/// Errors are passed to HandleError rather than thrown, so the form still opens if MapPoint
		/// cannot be queried.
		/// </summary>
		private void GetData()
		{
			try {
				this.txtSourceFilename.Text = RegistrySettings.ImportPath;
				// Fills the "{0}" placeholder of the version label with the executing assembly's
				// version.
				this.lblVersion.Text = this.lblVersion.Text.Replace("{0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

				MapPoint.Application App = Connect_Internal.obj.MapPointApplication;

				MapPoint.Map Map = App.ActiveMap;
				// Adding and deleting the probe shape marks the map as changed, so the original
				// Saved flag is kept here and restored afterwards.
				bool MapSaved = Map.Saved;

				// A throwaway 1x1 rectangle is created only to read MapPoint's default line and
				// fill formatting, which seeds the color buttons and the weight list.
				MapPoint.Location NewLoc = Map.GetLocation(0.0, 0.0, 0);
				MapPoint.Shapes Shapes = Map.Shapes;
				MapPoint.Shape NewShape = Shapes.AddShape(MapPoint.GeoAutoShapeType.geoShapeRectangle, NewLoc, 1.0, 1.0);
				
				MapPoint.LineFormat NewLine = NewShape.Line;
				MapPoint.FillFormat NewFill = NewShape.Fill;

				// An invisible default fill maps to Color.Empty, the state the fill button offers
				// as "No Fill".
				if(NewFill.Visible)
					this.btnFillColor.CenterColor = System.Drawing.ColorTranslator.FromOle(NewFill.ForeColor);
				else
					this.btnFillColor.CenterColor = System.Drawing.Color.Empty;

				this.btnLineColor.CenterColor = System.Drawing.ColorTranslator.FromOle(NewLine.ForeColor);
				// A default weight of 2 selects the "2 pt" item.
				this.cboLineWeight.SelectedItem = NewLine.Weight.ToString() + " pt";
								
				NewShape.Delete();
				Map.Saved = MapSaved;
				
				GeneralFunctions.ReleaseComObject(NewFill);
				GeneralFunctions.ReleaseComObject(NewLine);
				GeneralFunctions.ReleaseComObject(NewShape);
				GeneralFunctions.ReleaseComObject(Shapes);
				GeneralFunctions.ReleaseComObject(NewLoc);

			} //try
			catch(System.Exception ex) {
				GeneralFunctions.HandleError(ex);
			} //catch
		} //GetData


		/// <summary>
		/// Returns true if at least one file was read and rendered. During the run Start is
		/// disabled and Close shows the cancel text; the finally block restores both even after an
		/// error.
		/// </summary>
		private bool SetData() {
			bool Result = false;
			this.btnStart.Enabled = false;
			string OriginalCloseText = this.btnClose.Text;
			this.btnClose.Text = Properties.Resources.CancelButtonText;

			try {
		        UpdateStatus(string.Empty, 0, 0);
				string filename = this.txtSourceFilename.Text.Trim();
				// Browse joins multiple selections with '|', so "C:\a.shp|C:\b.tab" becomes two
				// files handled in order.
				string[] Filenames = filename.Split('|');
                // "12 pt" parses to 12.
                int LineWeight = int.Parse(this.cboLineWeight.SelectedItem.ToString().Replace(" pt", string.Empty));
				MapPoint.GeoZOrderCmd shapeFormat;
				if (this.chkSendBehindRoads.Checked)
					shapeFormat = MapPoint.GeoZOrderCmd.geoSendBehindRoads;
				else
					shapeFormat = MapPoint.GeoZOrderCmd.geoBringInFrontOfRoads;

				// The whole '|'-joined string is saved, so a later GetData restores the full
				// multi-file selection.
				RegistrySettings.ImportPath = this.txtSourceFilename.Text.Trim();
				int FileCount = Filenames.Length;
				for (int i=0; i < FileCount; i++) {
					string Filename = Filenames[i];
					// A missing file gets a warning and the loop moves on to the next file.
					if (System.IO.File.Exists(Filename)) {
						UpdateStatus(Properties.Resources.Status_GettingObjects, i+1, FileCount);
						ImportCollection ImportObjects = FileReader.GetObjects(Filename, i + 1, FileCount);

						// A null collection from the reader means nothing is rendered and no
						// "done" status is shown for that file.
						if (ImportObjects != null) {
							UpdateStatus(Properties.Resources.Status_RenderingObjects, i + 1, FileCount);
							MapPoint.Application App = Connect_Internal.obj.MapPointApplication;
							MapPoint.Map InMap = App.ActiveMap;
							ImportObjects.Render(InMap, this.btnFillColor.CenterColor, this.btnLineColor.CenterColor, LineWeight, shapeFormat);
							Result = true;

							UpdateStatus(Properties.Resources.Status_Done, i + 1, FileCount);
							GeneralFunctions.ReleaseComObject(InMap);
						} //has objects
					} //file exists
					else
						GeneralFunctions.ShowMsg(string.Format(Properties.Resources.Error_FileNotFound, Filename), MessageBoxIcon.Warning);

					// Checked after every file, so a Close click lets the current file finish
					// before the loop stops.
					if (ImportForm.CloseRequested)
						break;
				} //i

                if (this.chkShowPropertyViewer.Checked)
                    Connect_Internal.obj.ShowShapePropertyViewer(false);

				if (this.chkCloseAfterProcessing.Checked)
					this.Close();
			} //try
			catch(System.Exception ex) {
				GeneralFunctions.HandleError(ex);
			} //catch
			finally {
				this.btnStart.Enabled = true;
				this.btnClose.Text = OriginalCloseText;
			} //finally

			return Result;
		} //SetData


		/// <summary>
		/// Maximum is set before Value because Value must lie between Minimum and Maximum; 3 of 10
		/// gives Maximum 10 and Value 3. DoEvents repaints the bar and lets a Close click through.
		/// </summary>
		public static void UpdateProgress(int processingNumber, int processingTotal ) 
		{
			try {
				if(obj != null) {
					obj.pbProgress.Maximum = processingTotal;
					obj.pbProgress.Value = processingNumber;
					Application.DoEvents();
				} //if obj
			} //try
			catch(System.Exception ex) {
				GeneralFunctions.HandleError(ex);
			} //catch
		} //UpdateProgress


		/// <summary>
		/// An empty status clears the box. Otherwise the line is appended, and when fileCount is
		/// above 1 the file index and count are added through the Status_AppendFileIndex format.
		/// </summary>
		public static void UpdateStatus(string newStatus, int fileIndex, int fileCount) {
		    try {
		        if (obj != null) {
                    if (newStatus.Length == 0)
                        obj.txtStatus.Text = string.Empty;
                    else {
                        string this_status = obj.txtStatus.Text;

                        if (fileCount > 1)
                            newStatus = string.Format(Properties.Resources.Status_AppendFileIndex, newStatus, fileIndex, fileCount);

                        if (this_status.Length == 0)
                            obj.txtStatus.Text = newStatus;
                        else
                            obj.txtStatus.Text = this_status + Environment.NewLine + newStatus;

		                //bottomize text box contents
                        obj.txtStatus.SelectionStart = obj.txtStatus.Text.Length - 1;
                        // The caret is moved to the last character first so that the box scrolls
                        // to the newest line.
                        obj.txtStatus.ScrollToCaret();
		            } //has status

                    Application.DoEvents();
                } //if obj
			} //try
			catch(System.Exception ex) {
				GeneralFunctions.HandleError(ex);
			} //catch
		} //UpdateStatus

		#endregion

		#region EventHandlers................................

		private void lnkJalteren_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			string url = Properties.Resources.JalterenURL;
			WebHelpers.NavigateToURL(url);
		} //lnkJalteren_LinkClicked


		private void btnBrowse_Click(object sender, EventArgs e)
		{
			try {
				// Each selected name is followed by '|', and the trailing separator is cut off,
				// giving the form SetData splits on.
				using (OpenFileDialog dlg = new OpenFileDialog()) {
					dlg.AddExtension = true;
					dlg.CheckFileExists = true;
					dlg.CheckPathExists = true;
					dlg.Multiselect = true;
					dlg.Filter = GlobalValues.importFileFilterString;

					GeneralFunctions.SetPath(dlg, this.txtSourceFilename);
					if(dlg.ShowDialog() == DialogResult.OK) {
						this.txtSourceFilename.Text = string.Empty;
						foreach (string filename in dlg.FileNames) {
							this.txtSourceFilename.Text += filename + '|';
						} //foreach filename
						if (this.txtSourceFilename.Text.Length > 0) {
							this.txtSourceFilename.Text = this.txtSourceFilename.Text.Substring(0, this.txtSourceFilename.Text.Length - 1);
						}
					} //if ok
				} //using dlg
			} //try
			catch(System.Exception ex) {
				GeneralFunctions.HandleError(ex);
			} //catch
		} //btnBrowse_Click


		private void btnStart_Click(object sender, EventArgs e) {
			Cursor OriginalCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			
			// The MapPoint pointer is swapped for an hourglass alongside the form's wait cursor,
			// and both are restored in finally.
			MapPoint.GeoPointer OrigMousePointer = Connect_Internal.obj.MapPointApplication.MousePointer;
			Connect_Internal.obj.MapPointApplication.MousePointer = MapPoint.GeoPointer.geoPointerHourglass;

			try {
				// Guards against a second SetData starting while one is running, since DoEvents in
				// the status calls lets other UI events run during an import.
				if(!m_Processing) {
					m_Processing = true;
					this.SetData();
					m_Processing = false;
				} //if !processing
			} //try
			catch(System.Exception ex) {
				GeneralFunctions.HandleError(ex);
			} //catch
			finally {
				Cursor.Current = OriginalCursor;
				Connect_Internal.obj.MapPointApplication.MousePointer = OrigMousePointer;
			} //finally
		} //btnStart_Click


		private void btnClose_Click(object sender, EventArgs e)
		{
			// Raises the flag before closing so that an import in progress stops after its current
			// file.
			m_CloseRequested = true;
			this.Close();
		} //btnClose_Click


		/// <summary>
		/// Handles both F1 and the help button, which raises this event through OnHelpRequested.
		/// </summary>
		private void ImportForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent) {
			HtmlHelpFunctions.DisplayHtmlHelp(this, GeneralFunctions.AppPath + GlobalValues.helpFileName, "");
		} //ImportForm_HelpRequested

		private void btnHelp_Click(object sender, System.EventArgs e) {
			this.OnHelpRequested(new HelpEventArgs(Cursor.Position));
		} //btnHelp_Click

		#endregion

		/// <summary>
		/// Set only around the SetData call in btnStart_Click.
		/// </summary>
		private bool m_Processing = false;
	} //ImportForm

} //Namespace
