/*
 * Imports regions.shp and points.shp, then checks the Shape Property Viewer that the import leaves
 * open. Grid reads the property grid of the viewer or the filter dialog through its DataTable as
 * column0=column1 strings. ClickToolbar sets a button's pushed state and raises the toolbar click
 * by reflection, and Pushpin finds a record's pushpin. Selecting a shape or pushpin changes what
 * the viewer lists: toolbar button 0 hides fields not shown in balloons, and button 1 opens the
 * filter dialog answered by OnDialog.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using Jalteren.ZalbeRo;
using Jalteren.ZalbeRo.Properties;
using Xunit;

namespace ZalbeRo.Tests
{
	/// <summary>
	/// The Shape Property Viewer and its filter dialog, after an import through ImportForm.
	/// </summary>
	public class ViewerTests
	{
		/// <summary>
		/// Imports the regions and the points; ImportForm then shows the viewer.
		/// </summary>
		private static ShapePropertyViewer ImportAndView(AddIn addIn)
		{
			addIn.Import("regions.shp", "points.shp");
			// Single fails if the import left no viewer or more than one.
			return Application.OpenForms.OfType<ShapePropertyViewer>().Single();
		}

		private static string[] Grid(Form form)
		{
			DataTable table = (DataTable)AddIn.Get<C1FlexGrid>(form, "fgProps").DataSource;
			// In the viewer the columns are name and value; in the filter dialog they are the
			// balloon check and the name, giving True=NAME.
			return table.Rows.Cast<DataRow>().Select(row => row[0] + "=" + row[1]).ToArray();
		}

		private static void ClickToolbar(ShapePropertyViewer viewer, int button, bool pushed)
		{
			ToolBar toolBar = AddIn.Get<ToolBar>(viewer, "toolBar1");
			// Pushed is set before the click is raised so the handler sees the new state;
			// OnButtonClick is protected, hence reflection.
			toolBar.Buttons[button].Pushed = pushed;
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(toolBar, new object[] { new ToolBarButtonClickEventArgs(toolBar.Buttons[button]) });
		}

		private static MapPoint.Pushpin Pushpin(AddIn addIn, string dataSet, int record)
		{
			return AddIn.Records(addIn.DataSet(dataSet))[record].Pushpin;
		}

		[Fact]
		public void TheViewerShowsTheSelectedShapesOrPushpinsRecord()
		{
			using (AddIn addIn = new AddIn())
			{
				ShapePropertyViewer viewer = ImportAndView(addIn);
				// Nothing is selected yet, so the grid is empty.
				Assert.Empty(Grid(viewer));

				// Shape 1 is the second part of the first region record, so North's row shows.
				addIn.Shapes[1].Select();
				Assert.Equal(new[] { "NAME=North", "POP=1200", "AREA=12.5" }, Grid(viewer));
				Pushpin(addIn, "points", 1).Select();
				Assert.Equal(new[] { "NAME=Beta", "POP=20" }, Grid(viewer));
				Pushpin(addIn, "regions", 1).Select();
				Assert.Equal(new[] { "NAME=South", "POP=300", "AREA=4.25" }, Grid(viewer));

				addIn.DataSet("regions").Fields["POP"].VisibleInBalloon = false;
				// With button 0 pushed, POP is left out because it is hidden in balloons;
				// unpushing it lists all three again.
				ClickToolbar(viewer, 0, true);
				Assert.Equal(new[] { "NAME=South", "AREA=4.25" }, Grid(viewer));
				ClickToolbar(viewer, 0, false);
				Assert.Equal(3, Grid(viewer).Length);
			}
		}

		[Fact]
		public void TheViewerCommandTogglesTheOneViewer()
		{
			using (AddIn addIn = new AddIn())
			{
				ShapePropertyViewer viewer = ImportAndView(addIn);

				// With false the open viewer stays; with true the command closes it, and a second
				// call opens a new one.
				addIn.Connect.ShowShapePropertyViewer(false);
				Assert.Same(viewer, Application.OpenForms.OfType<ShapePropertyViewer>().Single());
				addIn.Connect.ShowShapePropertyViewer(true);
				Assert.Empty(Application.OpenForms.OfType<ShapePropertyViewer>());
				// the closed viewer no longer listens to the application
				Assert.All(new[] { "BeforeClose", "New", "Open" }, name => Assert.Null(typeof(MapPoint.Application).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addIn.Application)));
				addIn.Connect.ShowShapePropertyViewer(true);
				ShapePropertyViewer newViewer = Application.OpenForms.OfType<ShapePropertyViewer>().Single();
				addIn.Shapes[0].Select();
				// The new viewer follows the selection like the first one did.
				Assert.Equal(3, Grid(newViewer).Length);
			}
		}

		/// <summary>
		/// The filter dialog lists the dataset's fields with their balloon setting; OK writes the
		/// boxes back, Cancel leaves them.
		/// </summary>
		[Fact]
		public void ThePropertyFilterSetsWhichFieldsShowInBalloons()
		{
			using (AddIn addIn = new AddIn())
			{
				ShapePropertyViewer viewer = ImportAndView(addIn);
				MapPoint.DataSet regions = addIn.DataSet("regions");
				regions.Fields["POP"].VisibleInBalloon = false;
				addIn.Shapes[2].Select();
				List<string[]> listed = new List<string[]>();
				// The button that closes the filter dialog: Cancel on the first run, OK on the
				// second.
				string close = "btnCancel";
				addIn.OnDialog = filter =>
				{
					listed.Add(Grid(filter));
					AddIn.Get<Button>(filter, "btnSelectAll").PerformClick();
					listed.Add(Grid(filter));
					AddIn.Get<Button>(filter, "btnClearAll").PerformClick();
					listed.Add(Grid(filter));
					AddIn.Get<Button>(filter, close).PerformClick();
				};

				ClickToolbar(viewer, 1, false);
				Assert.Equal(new[] { "True=NAME", "False=POP", "True=AREA" }, listed[0]);
				Assert.Equal(new[] { "True=NAME", "True=POP", "True=AREA" }, listed[1]);
				Assert.Equal(new[] { "False=NAME", "False=POP", "False=AREA" }, listed[2]);
				// Cancel kept the balloon settings despite Select All and Clear All.
				Assert.Equal(new[] { true, false, true }, new[] { "NAME", "POP", "AREA" }.Select(name => regions.Fields[name].VisibleInBalloon));

				close = "btnOK";
				Pushpin(addIn, "regions", 0).Select();
				ClickToolbar(viewer, 1, false);
				// With OK the cleared boxes are written back, so every field is hidden.
				Assert.All(new[] { "NAME", "POP", "AREA" }, name => Assert.False(regions.Fields[name].VisibleInBalloon));
				Assert.Empty(addIn.Messages);
			}
		}

		[Fact]
		public void DefiningAFilterWithNoImportedObjectSelectedSaysSo()
		{
			using (AddIn addIn = new AddIn())
			{
				ShapePropertyViewer viewer = ImportAndView(addIn);
				// A rectangle drawn straight on the map belongs to no imported dataset.
				addIn.Map.Shapes.AddShape(MapPoint.GeoAutoShapeType.geoShapeRectangle, addIn.Map.GetLocation(0, 0, 0), 1, 1).Select();

				ClickToolbar(viewer, 1, false);

				// The filter reports the missing dataset and opens no dialog, since OnDialog is
				// never set here.
				Assert.Equal(new[] { Resources.Error_No_Dataset_Found }, addIn.Messages);
			}
		}
	}
}
