/*
 * Models imported spatial data. An ImportCollection owns a list of ImportObject items and one
 * attribute DataTable, and each Region holds a Points list that it draws as a MapPoint polyline.
 * ImportCollection.Render picks a symbol, renders each object while reporting progress to
 * ImportForm, and stops when ImportForm asks to close. It then exports the attribute table to a
 * temporary tab-delimited file and imports that file as a MapPoint dataset. Objects must be added
 * through ImportCollection.Add so that ParentCollection is set, because Region.ID and
 * Region.Render dereference it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Data;
using MapPoint;

namespace Jalteren.ZalbeRo
{
    #region class ImportObject
    internal abstract class ImportObject
    {
        /// <summary>
        /// Back-reference assigned by ImportCollection.Add. It is null until the object is added.
        /// </summary>
        private ImportCollection m_ParentCollection;
        private string m_ID;
        private int m_RecordIndex;

        /// <summary>
        /// Draws the object on the map with the given colors, line weight and z-order.
        /// ImportCollection.Render calls it once per object.
        /// </summary>
        public abstract void Render(Map map, Color fillColor, Color lineColor, int lineWeight, GeoZOrderCmd zOrderCmd);

        public ImportCollection ParentCollection
        {
            get { return m_ParentCollection; }
        }

        internal void SetParentCollection(ImportCollection parentCollection)
        {
            m_ParentCollection = parentCollection;
        }

        public virtual string ID
        {
            get { return m_ID; }
        }

        protected void SetID(string ID)
        {
            m_ID = ID;
        }

        public int RecordIndex
        {
            get { return m_RecordIndex; }
            set { m_RecordIndex = value; }
        }

        public ImportObject(int recordIndex)
        {
            m_RecordIndex = recordIndex;
            // Every object starts with a new GUID string as its ID. Region's three-argument
            // constructor replaces it, so that several parts of one record can share a single ID.
            m_ID = System.Guid.NewGuid().ToString();
        }
    }
    #endregion
    #region class Region
    internal class Region : ImportObject
    {
        private int m_PartIndex;
        private Points m_Points;

        public int PartIndex
        {
            get { return m_PartIndex; }
        }

        public Points Points
        {
            get { return m_Points; }
        }

        public override string ID
        {
            // Joins the table name, the shared region ID and the part index. For example, table
            // "Roads", region "R1" and part 2 give "Roads|R1|2". Render assigns this string as the
            // MapPoint shape name, so each part gets its own name while still carrying its
            // record's key.
            get { return ParentCollection.dtAttributes.TableName + "|" + base.ID + "|" + m_PartIndex.ToString(); }
        }

        public string RegionID
        {
            // The bare shared ID, without the table or part. Render uses it as the primary-key
            // value to look up the record's attribute row.
            get { return base.ID; }
        }

        public Region(int recordIndex)
            : base(recordIndex)
        {
            m_Points = new Points();
        }

        public Region(string regionID, int recordIndex, int partIndex)
            : this(recordIndex)
        {
            // Overwrites the GUID that the base constructor generated, so all parts of a record
            // report the same RegionID.
            SetID(regionID);
            m_PartIndex = partIndex;
        }

        public override void Render(Map map, Color fillColor, Color lineColor, int lineWeight, GeoZOrderCmd zOrderCmd)
        {
            try
            {
                int count = m_Points.Count;
                // A line needs at least two points. With zero or one point nothing is drawn and
                // the attribute row is left untouched.
                if (count > 1)
                {
                    // AddPolyline receives an object array of Location values, built in the same
                    // order as the points.
                    System.Array locarr = System.Array.CreateInstance(typeof(object), count);
                    int i = 0;
                    foreach (Point p in m_Points.ObjectList)
                    {
                        // Each point becomes a Location at altitude 0.
                        Location loc = map.GetLocation(p.Latitude, p.Longitude, 0d);
                        locarr.SetValue(loc, i);
                        i += 1;
                    }
                    MapPoint.Shapes shapes = map.Shapes;
                    MapPoint.Shape newShape = shapes.AddPolyline(locarr);
                    MapPoint.LineFormat lineFormat = newShape.Line;
                    MapPoint.FillFormat fillFormat = newShape.Fill;
                    // ToOle converts the .NET Color into the OLE color integer that MapPoint's
                    // format objects take.
                    lineFormat.ForeColor = System.Drawing.ColorTranslator.ToOle(lineColor);
                    lineFormat.Weight = lineWeight;
                    // Color.Empty means outline only, so the fill is hidden rather than given a
                    // color.
                    if (fillColor == Color.Empty)
                    {
                        fillFormat.Visible = false;
                    }
                    else
                    {
                        fillFormat.ForeColor = System.Drawing.ColorTranslator.ToOle(fillColor);
                        fillFormat.Visible = true;
                    }

                    newShape.ZOrder(zOrderCmd);
                    // The shape name encodes the table, region and part (see ID), which links the
                    // drawn shape back to its attribute row.
                    newShape.Name = this.ID;

                    #region Update the Lat\Lon for the attribute
                    if (this.ParentCollection.dtAttributes.Rows.Count > 0)
                    {
                        // the region table
                        Point point = (Point)this.Points.ObjectList[0];
                        // Rows.Find matches RegionID against the table's primary key. If the table
                        // has no primary key, Find throws and the catch below reports it. If no
                        // row matches, nothing is written.
                        DataRow dr = this.ParentCollection.dtAttributes.Rows.Find(this.RegionID);
                        if (dr != null)
                        {
                            // Stores the region's first point in the row. Parts share a RegionID,
                            // so each part overwrites the row and the last part rendered decides
                            // the value.
                            dr[GlobalValues.FieldNames.Latitude] = point.Latitude;
                            dr[GlobalValues.FieldNames.Longitude] = point.Longitude;
                            dr = null;
                        }
                    }
                    #endregion

                    #region clean up
                    // Releases the COM wrappers created here. Passing locarr makes
                    // ReleaseComObject walk the array and release every Location it holds.
                    GeneralFunctions.ReleaseComObject(shapes);
                    GeneralFunctions.ReleaseComObject(newShape);
                    GeneralFunctions.ReleaseComObject(fillFormat);
                    GeneralFunctions.ReleaseComObject(lineFormat);
                    GeneralFunctions.ReleaseComObject(locarr);
                    #endregion
                }
            }
            catch (System.Exception ex)
            {
                // An error is reported for this region only. The collection's loop then goes on to
                // the next object.
                GeneralFunctions.HandleError(ex);
            }
        }

    }
    #endregion
    #region class ImportCollection
    internal class ImportCollection
    {
        private List<ImportObject> m_ObjectList;
        /// <summary>
        /// Starts as an empty table with no columns. Render skips the MapPoint dataset import while
        /// it has no columns.
        /// </summary>
        private DataTable m_dtAttributes = new DataTable();
        /// <summary>
        /// Stays 0 until SetSymbolID runs during Render.
        /// </summary>
        private short m_SymbolID;

        public List<ImportObject> ObjectList
        {
            get { return m_ObjectList; }
        }

        public DataTable dtAttributes
        {
            get { return m_dtAttributes; }
            set { m_dtAttributes = value; }
        }

        public short SymbolID
        {
            get { return m_SymbolID; }
        }

        public ImportCollection()
        {
            m_ObjectList = new List<ImportObject>();
        }

        public void Add(ImportObject obj)
        {
            m_ObjectList.Add(obj);
            obj.SetParentCollection(this);
        }

        public int Count
        {
            get { return m_ObjectList.Count; }
        }

        public virtual void Render(Map map, Color fillColor, Color lineColor, int lineWeight, GeoZOrderCmd zOrderCmd)
        {
            try
            {
                if (m_ObjectList.Count > 0)
                {
                    ImportObject io = m_ObjectList[0];
                    // Only the first item decides for the whole list. The symbol lookup is skipped
                    // when that item's type is Point or a type Point derives from.
                    if (!io.GetType().IsAssignableFrom(typeof(Point)))
                        SetSymbolID(map);
                }

                int recordsRendered = 0;
                // CloseRequested is checked before the loop and after each object. If it is
                // already set, nothing is drawn or imported. If it is set during the loop, the
                // loop stops, but the attribute table is still imported.
                if (!ImportForm.CloseRequested)
                {
                    foreach (ImportObject io in m_ObjectList)
                    {
                        #region Update progress meter and check for close
                        recordsRendered += 1;
                        // Passes a 1-based count and the total, for example 3 of 10 after the
                        // third object.
                        ImportForm.UpdateProgress(recordsRendered, m_ObjectList.Count);
                        #endregion

                        io.Render(map, fillColor, lineColor, lineWeight, zOrderCmd);
                        if (ImportForm.CloseRequested)
                        {
                            break;
                        }
                    }

                    #region Add the attribute table to MapPoint as a DataSet
                    // The dataset is imported only after all regions have rendered, because
                    // Region.Render fills the Latitude and Longitude cells that the export writes
                    // out.
                    if (m_dtAttributes.Columns.Count > 0)
                    {
                        MapPoint.DataSet MpDataSet = RenderAttributes(map);
                        // null when RenderAttributes failed and has reported it
                        if (MpDataSet != null)
                            MpDataSet.ZoomTo();
                        GeneralFunctions.ReleaseComObject(MpDataSet);
                    }
                    #endregion
                }
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
        }

        private MapPoint.DataSet RenderAttributes(Map map)
        {
            MapPoint.DataSet mpDataSet = null;
            try
            {
                // GetTempFileName creates an empty file with a unique name. That file is deleted
                // and its name is reused with a .csv extension for the export.
                string tempFileName = Path.GetTempFileName();
                File.Delete(tempFileName);
                string tempCSVFileName = Path.ChangeExtension(tempFileName, ".csv");
                GeneralFunctions.WriteDataTableToDelimitedFile(tempCSVFileName, m_dtAttributes);
                // The file has a .csv name but holds tab-separated text, because
                // WriteDataTableToDelimitedFile defaults to tabs. ImportData is therefore told
                // geoDelimiterTab, and the header row supplies the field names.
                mpDataSet = map.DataSets.ImportData(tempCSVFileName, System.Type.Missing, GeoCountry.geoCountryDefault, GeoDelimiter.geoDelimiterTab, 0);
                // The dataset takes the table name, which is also the first segment of every shape
                // name from Region.ID.
                mpDataSet.Name = m_dtAttributes.TableName;
                // The dataset's pushpins use the symbol that SetSymbolID found or added.
                mpDataSet.Symbol = m_SymbolID;
                // The temporary file is deleted only after a successful import. If an earlier step
                // throws, the file stays on disk.
                File.Delete(tempCSVFileName);
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
            return mpDataSet;
        }

        private void SetSymbolID(Map map)
        {
            bool blankFound = false;
            // Looks up the symbol by name first, so repeated imports reuse one custom symbol
            // instead of adding a copy each time.
            foreach (MapPoint.Symbol msymbol in map.Symbols)
            {
                if (msymbol.Name == GlobalValues.blankSymbolName)
                {
                    m_SymbolID = msymbol.ID;
                    blankFound = true;
                    break;
                }
            }
            if (blankFound == false)
            {
                // Loads the icon from the add-in's own folder. AppPath already ends with a
                // separator, so plain concatenation forms the path.
                MapPoint.Symbol msymbol = map.Symbols.Add(GeneralFunctions.AppPath + GlobalValues.blankSymbolName);
                msymbol.Name = GlobalValues.blankSymbolName;
                m_SymbolID = msymbol.ID;
            }
        }

    }
    #endregion
    #region class Regions
    internal class Regions : ImportCollection
    {
        public Regions()
            : base()
        {
        }
    }
    #endregion
}
