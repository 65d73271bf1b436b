/*
 * Drives ImportForm's controls through the AddIn helper and checks what reaches the map. A dialog
 * the form opens is answered by a lambda set on addIn.OnDialog before the click that opens it, so
 * each test sets that handler first, and ChooseColor wraps this for the colour palettes. Controls
 * are found by name through AddIn.Get, and protected or private Windows Forms members are reached
 * by reflection where no public call raises the event. The help and link tests wrap everything in
 * a Shell so the opened target can be read back afterwards.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Jalteren.ZalbeRo;
using Jalteren.ZalbeRo.Properties;
using Xunit;

namespace ZalbeRo.Tests
{
	/// <summary>
	/// ImportForm's controls, with the add-in connected behind the licence gate.
	/// </summary>
	public class ImportFormTests
	{
		/// <summary>
		/// Clicks the colour button and, in its palette, the button that chooses the colour (or
		/// the top button, for Color.Empty); the palette opens just below the button.
		/// </summary>
		private static void ChooseColor(AddIn addIn, ImportForm form, string button, Color color)
		{
			// Stays Point.Empty unless the handler runs, so the location check at the end also
			// proves that the palette opened.
			System.Drawing.Point shownAt = System.Drawing.Point.Empty;
			addIn.OnDialog = palette =>
			{
				shownAt = palette.Location;
				// When the colour is empty, the palette button with text is taken as the no-colour
				// choice; otherwise the button whose BackColor equals the colour is clicked. First
				// throws if none matches, which fails the test.
				palette.Controls.Cast<Button>().First(choice => color.IsEmpty ? choice.Text.Length > 0 : choice.BackColor == color).PerformClick();
			};
			ColorButton colorButton = AddIn.Get<ColorButton>(form, button);
			colorButton.PerformClick();
			// The palette's top-left must land on the screen point of the button's bottom-left
			// corner, (0, Height) in button coordinates.
			Assert.Equal(colorButton.PointToScreen(new System.Drawing.Point(0, colorButton.Height)), shownAt);
		}

		[Fact]
		public void FormattingStartsFromTheMapsDefaultShapeAndReachesEachShape()
		{
			using (AddIn addIn = new AddIn())
			using (ImportForm form = addIn.OpenImportForm())
			{
				// A fresh form shows no fill colour, a black line (OLE 0) and 2 pt, and the map
				// has no shapes and is still marked saved.
				Assert.Equal(Color.Empty, AddIn.Get<ColorButton>(form, "btnFillColor").CenterColor);
				Assert.Equal(ColorTranslator.FromOle(0), AddIn.Get<ColorButton>(form, "btnLineColor").CenterColor);
				Assert.Equal("2 pt", AddIn.Get<ComboBox>(form, "cboLineWeight").SelectedItem);
				Assert.Empty(addIn.Shapes);
				Assert.True(addIn.Map.Saved);

				ChooseColor(addIn, form, "btnFillColor", Color.Red);
				// Esc leaves the palette without a choice
				addIn.OnDialog = palette => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(palette, new object[] { new KeyEventArgs(Keys.Escape) });
				AddIn.Get<ColorButton>(form, "btnFillColor").PerformClick();
				// Still red: the Escape above left the earlier choice in place.
				Assert.Equal(Color.Red, AddIn.Get<ColorButton>(form, "btnFillColor").CenterColor);
				ChooseColor(addIn, form, "btnLineColor", Color.Blue);
				AddIn.Get<ComboBox>(form, "cboLineWeight").SelectedItem = "5 pt";
				AddIn.Get<CheckBox>(form, "chkSendBehindRoads").Checked = false;
				// First import: red fill, blue 5 pt line, in front of roads because the box is
				// unchecked.
				AddIn.Start(form, "mapinfo_rects.mif");
				// Second import with no fill and behind roads; line colour and weight carry over,
				// so both shapes share them.
				ChooseColor(addIn, form, "btnFillColor", Color.Empty);
				AddIn.Get<CheckBox>(form, "chkSendBehindRoads").Checked = true;
				AddIn.Start(form, "mapinfo_rects.mif");

				// mapinfo_rects.mif holds one rectangle, so shapes[0] comes from the first Start
				// and shapes[1] from the second.
				MapPoint.Shape[] shapes = addIn.Shapes;
				Assert.True(shapes[0].Fill.Visible);
				// Colours are compared as OLE colour integers, the form the shape's Fill and Line
				// hold.
				Assert.Equal(ColorTranslator.ToOle(Color.Red), shapes[0].Fill.ForeColor);
				Assert.Equal(MapPoint.GeoZOrderCmd.geoBringInFrontOfRoads, shapes[0].ZOrderPosition);
				Assert.False(shapes[1].Fill.Visible);
				Assert.Equal(MapPoint.GeoZOrderCmd.geoSendBehindRoads, shapes[1].ZOrderPosition);
				Assert.All(shapes, shape => Assert.Equal(ColorTranslator.ToOle(Color.Blue), shape.Line.ForeColor));
				Assert.All(shapes, shape => Assert.Equal(5, shape.Line.Weight));
			}
		}

		[Fact]
		public void TheLastImportPathShowsWhenTheFormOpensAgain()
		{
			using (AddIn addIn = new AddIn())
			{
				// After an import, a newly opened form shows the imported files as full paths
				// joined with '|'.
				addIn.Import("points.shp", "lines.shp");

				using (ImportForm form = addIn.OpenImportForm())
				{
					Assert.Equal(Data.Path("points.shp") + "|" + Data.Path("lines.shp"), AddIn.Get<TextBox>(form, "txtSourceFilename").Text);
				}
			}
		}

		/// <summary>
		/// Browse opens in the folder of the file in the box and joins the chosen files with '|'.
		/// </summary>
		[Fact]
		public void BrowseJoinsTheChosenFiles()
		{
			using (AddIn addIn = new AddIn())
			using (ImportForm form = addIn.OpenImportForm())
			{
				TextBox box = AddIn.Get<TextBox>(form, "txtSourceFilename");
				box.Text = Data.Path("lines.shp");
				string initialDirectory = null;
				addIn.OnDialog = dialogForm =>
				{
					// The form given to the handler holds its FileDialog in a private "owner"
					// field; the dialog's private file-name box is filled and its open button
					// clicked, as a user would.
					FileDialog dialog = (FileDialog)dialogForm.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialogForm);
					initialDirectory = dialog.InitialDirectory;
					((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = "\"points.shp\" \"mapinfo_rects.mif\"";
					((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
				};

				AddIn.Get<Button>(form, "btnBrowse").PerformClick();

				// The initial directory is the folder of the file in the box, with a trailing '/'.
				Assert.Equal(Path.GetDirectoryName(Data.Path("lines.shp")) + "/", initialDirectory);
				// Two quoted names give two files, joined by '|' as full paths in the order typed.
				Assert.Equal(Data.Path("points.shp") + "|" + Data.Path("mapinfo_rects.mif"), box.Text);
			}
		}

		/// <summary>
		/// Close while the shapes are drawn stops the import before its end; the files after it
		/// are not read.
		/// </summary>
		[Fact]
		public void CloseDuringAnImportStopsIt()
		{
			// One hundred regions make the drawing long enough for the timer to close the dialog
			// partway through.
			const int regionCount = 100;
			string fileName = Path.Combine(Path.GetTempPath(), "ZalbeRo.Tests.many.mif");
			StringBuilder mif = new StringBuilder("Version 300\nCoordSys Earth Projection 1, 104\nColumns 0\nData\n");
			for (int i = 0; i < regionCount; i++)
				mif.Append("Region  1\n  4\n0 0\n0 1\n1 1\n0 0\n");
			File.WriteAllText(fileName, mif.ToString());
			using (AddIn addIn = new AddIn())
			using (ImportForm form = new ImportForm())
			using (Timer close = new Timer { Interval = 1 })
			{
				// ShowDialog below makes this form the dialog given to the handler, so the import
				// runs from inside the modal loop.
				addIn.OnDialog = dialog =>
				{
					TextBox status = AddIn.Get<TextBox>(dialog, "txtStatus");
					status.TextChanged += delegate
					{
						// Once the status shows the rendering step of file 1 of 2, the timer
						// starts; its tick then clicks Close while drawing goes on.
						if (status.Text.EndsWith(string.Format(Resources.Status_AppendFileIndex, Resources.Status_RenderingObjects, 1, 2)))
							close.Start();
					};
					close.Tick += delegate
					{
						// Stopped first so Close is clicked only once.
						close.Stop();
						AddIn.Get<Button>(dialog, "btnClose").PerformClick();
					};
					AddIn.Start((ImportForm)dialog, fileName, "points.shp");
				};

				form.ShowDialog();

				// At most 99 of the 100 regions reach the map, and the empty dataset list shows
				// that points.shp, the second file, was never imported.
				Assert.InRange(addIn.Shapes.Length, 0, regionCount - 1);
				Assert.Empty(addIn.Map.DataSets);
			}
		}

		[Fact]
		public void TheHelpButtonOpensTheHelpFile()
		{
			using (Shell shell = new Shell())
			using (AddIn addIn = new AddIn())
			using (ImportForm form = addIn.OpenImportForm())
			{
				AddIn.Get<Button>(form, "btnHelp").PerformClick();

				// Opened waits up to 10 s for the handler's record, since the shell runs it
				// detached.
				string helpFile = shell.Opened();
				// The help file is expected beside the add-in assembly, and it must exist there.
				Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(ImportForm).Assembly.Location), "ZalbeRo.chm"), helpFile);
				Assert.True(File.Exists(helpFile));
			}
		}

		[Fact]
		public void TheVendorLinkOpensTheVendorsSite()
		{
			using (Shell shell = new Shell())
			using (AddIn addIn = new AddIn())
			using (ImportForm form = addIn.OpenImportForm())
			{
				LinkLabel link = AddIn.Get<LinkLabel>(form, "lnkJalteren");
				// OnLinkClicked is protected, so it's invoked by reflection to raise LinkClicked
				// for the first link as a click would.
				typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });

				Assert.Equal(Resources.JalterenURL, shell.Opened());
			}
		}
	}
}
