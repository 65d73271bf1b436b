/*
 * Imports shapefiles and MapInfo files through the AddIn helper and checks the resulting shapes,
 * datasets, pushpins, symbols, status text and messages. Shape names hold three '|'-separated
 * fields: the file name, a key shared by the parts of one record and stored in that record's key
 * field, and the part's index within the record. AssertVertices and AssertPushpin compare
 * coordinates to six decimals. The tests rely on shapes and records keeping import order.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Jalteren.ZalbeRo.Properties;
using Xunit;

namespace ZalbeRo.Tests
{
	/// <summary>
	/// Imports through ImportForm (file box, Start) with the add-in connected to a stand-in map.
	/// </summary>
	public class ImportTests
	{
		/// <summary>
		/// Checks the shape's vertices against latitude, longitude pairs, within 1e-6.
		/// </summary>
		internal static void AssertVertices(MapPoint.Shape shape, params double[] latLongs)
		{
			// latLongs holds latitude then longitude for each vertex, so it has twice as many
			// values as the shape has vertices.
			Assert.Equal(latLongs.Length / 2, shape.Vertices.Length);
			for (int i = 0; i < shape.Vertices.Length; i++)
			{
				// The precision argument 6 rounds both values to six decimals before they are
				// compared.
				Assert.Equal(latLongs[2 * i], shape.Vertices[i].Latitude, 6);
				Assert.Equal(latLongs[2 * i + 1], shape.Vertices[i].Longitude, 6);
			}
		}

		internal static void AssertPushpin(AddIn.Record record, double latitude, double longitude)
		{
			Assert.Equal(latitude, record.Pushpin.Location.Latitude, 6);
			Assert.Equal(longitude, record.Pushpin.Location.Longitude, 6);
		}

		[Fact]
		public void EsriPolygonsInUtmBecomeNamedShapesInLatLongAndADatasetOfTheDbfRows()
		{
			using (AddIn addIn = new AddIn())
			{
				addIn.Import("regions.shp");

				Assert.Empty(addIn.Messages);
				MapPoint.Shape[] shapes = addIn.Shapes;
				string[][] names = shapes.Select(shape => shape.Name.Split('|')).ToArray();
				Assert.Equal(new[] { "regions", "regions", "regions" }, names.Select(name => name[0]));
				// The first record has two parts (0 and 1) that share a key; the second has one
				// part, with a different key.
				Assert.Equal(new[] { "0", "1", "0" }, names.Select(name => name[2]));
				Assert.Equal(names[0][1], names[1][1]);
				Assert.NotEqual(names[0][1], names[2][1]);
				// UTM input comes out in degrees, each pair being latitude, longitude.
				AssertVertices(shapes[0], 42.0, 15.0, 42.1, 15.0, 42.1, 15.1, 42.0, 15.1, 42.0, 15.0);
				AssertVertices(shapes[1], 42.0, 15.3, 42.1, 15.4, 42.0, 15.4, 42.0, 15.3);
				AssertVertices(shapes[2], 41.0, 14.0, 41.2, 14.1, 41.0, 14.2, 41.0, 14.0);

				// The dataset is named after the file without its extension.
				MapPoint.DataSet dataSet = addIn.DataSet("regions");
				// The polygon import adds exactly one symbol, blank.ico, and uses it as the
				// dataset's symbol.
				MapPoint.Symbol blank = addIn.Map.Symbols.Cast<MapPoint.Symbol>().Single();
				Assert.Equal("blank.ico", blank.Name);
				Assert.Equal(blank.ID, dataSet.Symbol);
				// Two records for three shapes: one per DBF row, each holding the key of its
				// shapes in the key field.
				var records = AddIn.Records(dataSet);
				Assert.Equal(2, records.Count);
				Assert.Equal(new[] { names[0][1], "North", "1200", "12.5" }, new[] { records[0]["lanroviaKey"], records[0]["NAME"], records[0]["POP"], records[0]["AREA"] });
				Assert.Equal(new[] { names[2][1], "South", "300", "4.25" }, new[] { records[1]["lanroviaKey"], records[1]["NAME"], records[1]["POP"], records[1]["AREA"] });
				// the pushpin stands at the first point of the record's last part
				AssertPushpin(records[0], 42.0, 15.3);
				// The second record has one part, so its pushpin stands at that part's first
				// point.
				AssertPushpin(records[1], 41.0, 14.0);
			}
		}

		[Fact]
		public void EsriPointsAndMultipointsBecomePushpinsWithTheirAttributes()
		{
			using (AddIn addIn = new AddIn())
			{
				addIn.Import("points.shp");
				addIn.Import("multipoints.shp");
				// without its .dbf a point file has no dataset to show
				string noDbf = Path.Combine(Path.GetTempPath(), "ZalbeRo.Tests", "nodbf.shp");
				Directory.CreateDirectory(Path.GetDirectoryName(noDbf));
				File.Copy(Data.Path("points.shp"), noDbf, true);
				File.Copy(Data.Path("points.shx"), Path.ChangeExtension(noDbf, ".shx"), true);
				addIn.Import(noDbf);

				Assert.Empty(addIn.Messages);
				// Only points and multipoints make datasets; the copy without a .dbf adds none and
				// reports nothing.
				Assert.Equal(2, addIn.Map.DataSets.Cast<MapPoint.DataSet>().Count());
				Assert.Empty(addIn.Shapes);
				var points = AddIn.Records(addIn.DataSet("points"));
				Assert.Equal(new[] { "Alpha", "Beta" }, points.Select(record => record["NAME"]));
				AssertPushpin(points[0], 50.25, 10.5);
				AssertPushpin(points[1], 40.5, -3.75);
				var multipoints = AddIn.Records(addIn.DataSet("multipoints"));
				Assert.Equal(new[] { "30", "40" }, multipoints.Select(record => record["POP"]));
				// a multipoint record's pushpin stands at its last point
				AssertPushpin(multipoints[0], 4, 3);
				AssertPushpin(multipoints[1], 6, 5);
				// Point files add no symbol, unlike the polygon import.
				Assert.Empty(addIn.Map.Symbols);
			}
		}

		[Fact]
		public void EsriPolylinesBecomeLinesWithNoFill()
		{
			using (AddIn addIn = new AddIn())
			{
				using (Jalteren.ZalbeRo.ImportForm form = addIn.OpenImportForm())
				{
					// A red fill is set, yet the lines must still get no fill.
					AddIn.Get<Jalteren.ZalbeRo.ColorButton>(form, "btnFillColor").CenterColor = System.Drawing.Color.Red;
					AddIn.Start(form, "lines.shp");
				}

				MapPoint.Shape[] shapes = addIn.Shapes;
				// The first record of lines.shp has two parts, so three shapes come from two
				// records.
				Assert.Equal(new[] { "0", "1", "0" }, shapes.Select(shape => shape.Name.Split('|')[2]));
				AssertVertices(shapes[0], 0, 0, 1, 1, 1, 2);
				AssertVertices(shapes[1], 5, 5, 6, 6);
				AssertVertices(shapes[2], 10, 10, 12, 11);
				Assert.All(shapes, shape => Assert.False(shape.Fill.Visible));
				Assert.Equal(new[] { "Road", "Path" }, AddIn.Records(addIn.DataSet("lines")).Select(record => record["NAME"]));
			}
		}

		/// <summary>
		/// The Z and M shape types carry their Z and M arrays after all of a record's points;
		/// each reads to the same map as its plain two-dimensional twin.
		/// </summary>
		[Theory]
		[InlineData("points")]
		[InlineData("multipoints")]
		[InlineData("lines")]
		[InlineData("polygons")]
		public void EsriZAndMShapesImportLikeTheirPlainTwins(string plain)
		{
			// Each variant's summary is compared with the previous one, so all four must match the
			// plain file.
			string expected = null;
			foreach (string suffix in new[] { "", "Z", "M", "ZM" })
			{
				using (AddIn addIn = new AddIn())
				{
					addIn.Import(plain + suffix + ".shp");
					Assert.Empty(addIn.Messages);
					// The summary joins each shape's part index and vertices, then after '/' each
					// record's NAME and pushpin location; any change in geometry, order or
					// attributes changes the string.
					string map = string.Join(";", addIn.Shapes.Select(shape => shape.Name.Split('|')[2] + ":" + string.Join(" ", shape.Vertices.Select(v => v.Latitude + "," + v.Longitude))))
						+ "/" + string.Join(";", AddIn.Records(addIn.DataSet(plain + suffix)).Select(record => record["NAME"] + "@" + record.Pushpin.Location.Latitude + "," + record.Pushpin.Location.Longitude));
					// On the first pass expected is null, so the plain file's summary is compared
					// with itself and becomes the reference.
					Assert.Equal(expected ?? map, map);
					expected = map;
				}
			}
		}

		[Fact]
		public void MapInfoRegionsPlinesPointsAndRectsImportWithTheirMidRows()
		{
			using (AddIn addIn = new AddIn())
			{
				addIn.Import("mapinfo_regions.mif");
				addIn.Import("mapinfo_plines.mif");
				addIn.Import("mapinfo_points.mif");
				addIn.Import("mapinfo_rects.mif");

				Assert.Equal(new string[0], addIn.Messages);
				MapPoint.Shape[] shapes = addIn.Shapes;
				// Seven shapes: three region parts, three polyline sections and one rectangle;
				// points add none.
				Assert.Equal(7, shapes.Length);
				// projected CoordSys (UTM zone 33N), two regions, the first of two parts
				AssertVertices(shapes[0], 42.0, 15.0, 42.0, 15.1, 42.1, 15.1, 42.1, 15.0, 42.0, 15.0);
				AssertVertices(shapes[1], 42.0, 15.3, 42.0, 15.4, 42.1, 15.4, 42.0, 15.3);
				AssertVertices(shapes[2], 41.0, 14.0, 41.0, 14.2, 41.2, 14.1, 41.0, 14.0);
				// The two parts of the first region share one key.
				Assert.Equal(shapes[0].Name.Split('|')[1], shapes[1].Name.Split('|')[1]);
				var regions = AddIn.Records(addIn.DataSet("mapinfo_regions"));
				Assert.Equal(new[] { "North:1200", "South:300" }, regions.Select(record => record["Name"] + ":" + record["Pop"]));
				// The second region's single shape carries the key of the second MID row.
				Assert.Equal(shapes[2].Name.Split('|')[1], regions[1]["lanroviaKey"]);

				// latitude/longitude: a Pline and a Pline Multiple of two sections
				AssertVertices(shapes[3], 0, 0, 1, 1, 1, 2);
				AssertVertices(shapes[4], 5, 5, 6, 6);
				AssertVertices(shapes[5], 7, 7, 8, 8, 7, 9);
				// The Pline Multiple's two sections become parts 0 and 1 of one record.
				Assert.Equal(new[] { "0", "1" }, new[] { shapes[4].Name.Split('|')[2], shapes[5].Name.Split('|')[2] });
				Assert.Equal(shapes[4].Name.Split('|')[1], shapes[5].Name.Split('|')[1]);
				var plines = AddIn.Records(addIn.DataSet("mapinfo_plines"));
				// "River, North" stays one value, so a comma inside a MID value doesn't split it.
				Assert.Equal(new[] { "Road", "River, North" }, plines.Select(record => record["Name"]));
				Assert.Equal(shapes[4].Name.Split('|')[1], plines[1]["lanroviaKey"]);

				var points = AddIn.Records(addIn.DataSet("mapinfo_points"));
				Assert.Equal(new[] { "Alpha:10", "Beta:20" }, points.Select(record => record["Name"] + ":" + record["Pop"]));
				AssertPushpin(points[0], 50.25, 10.5);
				AssertPushpin(points[1], 40.5, -3.75);

				// The rectangle becomes a closed ring of five vertices, starting and ending at its
				// corner (50, 10).
				AssertVertices(shapes[6], 50, 10, 51, 10, 51, 11, 50, 11, 50, 10);
				var rects = AddIn.Records(addIn.DataSet("mapinfo_rects"));
				Assert.Equal("Block", rects.Single()["Name"]);
				// The rectangle's pushpin stands at the ring's first point.
				AssertPushpin(rects[0], 50, 10);

				// Lambert conformal conic with two standard parallels, and Mercator, in a culture
				// whose decimal separator is a comma
				CultureInfo culture = CultureInfo.CurrentCulture;
				// de-DE writes 2,5 for 2.5, so these imports pass only if MIF numbers are read the
				// same way whatever the current culture.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				try
				{
					addIn.Import("mapinfo_lcc.mif");
					addIn.Import("mapinfo_merc.mif");
				}
				finally
				{
					// Restored in finally so a failure doesn't leave the culture changed for later
					// tests.
					CultureInfo.CurrentCulture = culture;
				}
				Assert.Equal(new string[0], addIn.Messages);
				// Both projections give the same three points, as shapes 7 and 8 after the earlier
				// seven.
				AssertVertices(addIn.Shapes[7], 40, -100, 38, -95, 35, -90);
				AssertVertices(addIn.Shapes[8], 40, -100, 38, -95, 35, -90);
			}
		}

		[Fact]
		public void SeveralFilesImportEachWithTheirIndexInTheStatus()
		{
			using (AddIn addIn = new AddIn())
			{
				// Import returns the status text; Status_AppendFileIndex adds each step's file
				// index and the count, such as 1 and 2 for points.shp.
				string status = addIn.Import("points.shp", "mapinfo_rects.mif");

				Assert.Contains(string.Format(Resources.Status_AppendFileIndex, Resources.Status_GettingObjects, 1, 2), status);
				Assert.Contains(string.Format(Resources.Status_AppendFileIndex, Resources.Status_Done, 1, 2), status);
				Assert.Contains(string.Format(Resources.Status_AppendFileIndex, Resources.Status_RegionsFound, 2, 2), status);
				Assert.EndsWith(string.Format(Resources.Status_AppendFileIndex, Resources.Status_Done, 2, 2), status);
				Assert.Equal(2, AddIn.Records(addIn.DataSet("points")).Count);
				// One shape, the rectangle; points.shp gives pushpins only.
				Assert.Single(addIn.Shapes);
			}
		}

		[Fact]
		public void AMissingFileIsReportedAndTheOthersStillImport()
		{
			using (AddIn addIn = new AddIn())
			{
				addIn.Import("missing.shp", "points.shp");

				// The error names the full path and is the only message, and the second file still
				// imports.
				Assert.Equal(new[] { string.Format(Resources.Error_FileNotFound, Data.Path("missing.shp")) }, addIn.Messages);
				Assert.Equal(2, AddIn.Records(addIn.DataSet("points")).Count);
			}
		}

		[Fact]
		public void TheSameFileTwiceGivesTwoDatasetsWithUniqueNames()
		{
			using (AddIn addIn = new AddIn())
			{
				addIn.Import("regions.shp");
				addIn.Import("regions.shp", "regions.shp");

				// A repeated name gets a number appended starting at 2: regions, regions2,
				// regions3.
				Assert.Equal(new[] { "regions", "regions2", "regions3" }, addIn.Map.DataSets.Cast<MapPoint.DataSet>().Select(dataSet => dataSet.Name));
				// Three shapes per import, nine in all.
				Assert.Equal(9, addIn.Shapes.Length);
				// The blank symbol is added once and shared by all three datasets.
				Assert.Single(addIn.Map.Symbols);
			}
		}

		/// <summary>
		/// What can't be read is reported and leaves the map as it was: a file of a kind no parser
		/// reads, a shapefile without its index, a shapefile that isn't one.
		/// </summary>
		[Fact]
		public void FilesThatCantBeReadAreReported()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ZalbeRo.Tests");
			Directory.CreateDirectory(folder);
			string noIndex = Path.Combine(folder, "noindex.shp");
			File.Copy(Data.Path("points.shp"), noIndex, true);
			string notShapefile = Path.Combine(folder, "text.shp");
			// 200 bytes of 'x' make a .shp and a .shx that exist but aren't shapefiles.
			File.WriteAllText(notShapefile, new string('x', 200));
			File.WriteAllText(Path.ChangeExtension(notShapefile, ".shx"), new string('x', 200));
			using (AddIn addIn = new AddIn())
			{
				// A .dbf given alone is a kind no parser reads.
				addIn.Import("points.dbf", noIndex, notShapefile);

				// The noindex file reports its missing .shx, and the text file's corrupt message
				// names its .shx, not the .shp.
				Assert.Equal(new[]
				{
					string.Format(Resources.Error_FileCorrupt, Data.Path("points.dbf")),
					string.Format(Resources.Error_FileNotFound, Path.ChangeExtension(noIndex, ".shx")),
					string.Format(Resources.Error_FileCorrupt, Path.ChangeExtension(notShapefile, ".shx"))
				}, addIn.Messages);
				Assert.Empty(addIn.Shapes);
				Assert.Empty(addIn.Map.DataSets);
			}
		}
	}
}
