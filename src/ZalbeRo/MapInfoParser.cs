/*
 * Reads a MapInfo MIF text file and, when it exists, its companion MID attribute file, and turns
 * the geometry into Points, Lines or Regions collections whose coordinates are reprojected to
 * WGS84 latitude/longitude through ProLatDLL. GetObjects drives the work. It loads the MIF's
 * non-empty lines and moves a shared line cursor past the Data keyword. It then sets up the source
 * and destination coordinate systems from the CoordSys header, builds the attribute table, and
 * hands the cursor to the generator that matches the first object keyword. The header readers save
 * and restore the cursor, so the generator starts at the first object line, and a shared record
 * counter ties each generated object to the attribute row of the same index, whose UniqueID column
 * receives the object's ID.
 */
#region Using Directive

using System;
using System.IO;
using System.Data;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Jalteren.Helpers;
using Jalteren.ZalbeRo.Properties;

#endregion

namespace Jalteren.ZalbeRo
{
    /// <summary>
    /// Keeps all parse state in fields for one MIF file path, so every step reads and moves the
    /// same line cursor and record counter; the private methods rely on the order in which
    /// GetObjects calls them.
    /// </summary>
    class MapInfoParser : IParser
    {
        /// <summary>
        /// Lower-case keywords compared against the lower-cased first word of a data line; Rect and
        /// RoundRect both end up as four-cornered regions.
        /// </summary>
        private class MapInfoShapeType
        {
            public const string Point = "point";
            public const string Polyline = "pline";
            public const string Region = "region";
            public const string Rect = "rect";
            public const string RoundRect = "roundrect";
        };

        /// <summary>
        /// Path of the MIF file; the MID attribute file path and the attribute table name are both
        /// derived from it.
        /// </summary>
        private string m_mifFileName;
        /// <summary>
        /// Non-empty lines of the MIF file, so every index the parser uses counts only non-blank
        /// lines.
        /// </summary>
        private List<string> m_TextLines = new List<string>();
        /// <summary>
        /// Zero-based count of objects generated so far; it is both the record number handed to
        /// each object and the index of that object's attribute row in m_dtAttributes.
        /// </summary>
        private int m_RecordIndex;
        /// <summary>
        /// Cursor into m_TextLines shared by every method; header scans move it and put it back,
        /// while the generators advance it through the data section.
        /// </summary>
        private int m_LineIndex;
        /// <summary>
        /// Attribute table built from the MID file; it stays empty, with no columns, when no MID
        /// file exists.
        /// </summary>
        private DataTable m_dtAttributes = new DataTable();

        /// <summary>
        /// ProLat handles for the source system read from CoordSys and for the WGS84 destination;
        /// zero means no system has been defined yet.
        /// </summary>
        private int m_SourceCoordHandle = 0;
        private int m_DestCoordHandle = 0;

        /// <summary>
        /// Only stores the path; the file is read when GetObjects runs.
        /// </summary>
        public MapInfoParser(string fileName)
        {
            m_mifFileName = fileName;
        }

        /// <summary>
        /// Returns null when the file is missing, has no Data line, starts with an unrecognised
        /// object keyword, yields no objects, or a generator fails; problems go to ShowMsg or
        /// HandleError instead of propagating. fileIndex and fileCount only feed the status text.
        /// </summary>
        public ImportCollection GetObjects(int fileIndex, int fileCount)
        {
            ImportCollection entities = null;

            try
            {
                bool bOK = OpenMIFFile();

                if (bOK)
                {
                    bool bFoundType = true;
                    string typeLine = String.Empty;

                    //loop until you find the "data" string
                    while (typeLine.ToLower() != "data")
                    {
                        if (m_LineIndex < m_TextLines.Count)
                        {
                            typeLine = m_TextLines[m_LineIndex];
                        }
                        else
                        {
                            // Running out of lines means there is no Data section, and the file is
                            // then reported as corrupt.
                            bFoundType = false;
                            break;
                        }

                        // Incrementing after the read leaves m_LineIndex one past the Data line
                        // when the loop ends, which is the first object line. The match is on the
                        // whole untrimmed line, so a Data line with surrounding spaces is not
                        // found.
                        m_LineIndex++;
                    }

                    if (bFoundType)
                    {
                        // Must run before any generator calls ConvertPoint; it saves and restores
                        // m_LineIndex, so the cursor still points at the first object line.
                        InitPointConverter();

                        // Also restores the cursor; the three fixed columns it creates precede the
                        // MID columns, and CreateDataRows depends on that offset.
                        m_dtAttributes = GetAttributeData();

                        // The first object's keyword decides the shape type for the whole file,
                        // and each generator then skips lines whose first word is a different
                        // keyword. If Data is the last line, this index is out of range and the
                        // outer catch reports it.
                        string textLine = m_TextLines[m_LineIndex];
                        string[] words = textLine.Trim().Split(' ');

                        // A keyword outside these cases leaves entities null, with no message.
                        switch (words[0].ToLower())
                        {
                            case MapInfoShapeType.Point:
                            {
                                ImportForm.UpdateStatus(Resources.Status_PointsFound, fileIndex, fileCount);
                                entities = GeneratePoints();
                                break;
                            }
                            case MapInfoShapeType.Polyline:
                            {
                                ImportForm.UpdateStatus(Resources.Status_LinesFound, fileIndex, fileCount);
                                entities = GenerateLines();
                                break;
                            }
                            case MapInfoShapeType.Region:
                            {
                                ImportForm.UpdateStatus(Resources.Status_RegionsFound, fileIndex, fileCount);
                                entities = GenerateRegions();
                                break;
                            }
                            case MapInfoShapeType.Rect:
                            case MapInfoShapeType.RoundRect:
                            {
                                // Rectangles report the same status as regions because they are
                                // built as Region objects.
                                ImportForm.UpdateStatus(Resources.Status_RegionsFound, fileIndex, fileCount);
                                entities = GenerateRectangles();
                                break;
                            }
                        }

                        // Closes both ProLat handles once the generator has finished converting
                        // coordinates.
                        CleanUpPointConverter();
                    }
                    else
                    {
                        GeneralFunctions.ShowMsg(String.Format(Resources.Error_FileCorrupt, m_mifFileName), MessageBoxIcon.Warning);
                    }

                    if (entities != null)
                    {
                        // An empty collection is turned into null, so callers get a single result
                        // meaning no data.
                        if (entities.Count == 0)
                        {
                            entities = null;
                            GeneralFunctions.ShowMsg(Resources.Error_No_Shape_Data_Found, MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            // Columns exist only when a MID file was read.
                            if (m_dtAttributes.Columns.Count > 0)
                            {
                                DataColumn c = m_dtAttributes.Columns[GlobalValues.FieldNames.UniqueID];
                                // Makes UniqueID the primary key. By this point every row must
                                // hold a distinct non-null ID written by the generator, otherwise
                                // adding the constraint throws and the exception goes to the catch
                                // below.
                                m_dtAttributes.Constraints.Add(new UniqueConstraint(c, true));
                            }

                            entities.dtAttributes = m_dtAttributes;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                GeneralFunctions.HandleError(exc);
            }

            return entities;
        }

        /// <summary>
        /// Loads the MIF into m_TextLines and replaces any earlier content; returns false after a
        /// message when the file is missing or reading fails.
        /// </summary>
        private bool OpenMIFFile()
        {
            bool bRetVal = false;

            try
            {
                if (File.Exists(m_mifFileName))
                {
                    m_TextLines = new List<string>();

                    using (StreamReader sr = File.OpenText(m_mifFileName))
                        while (sr.Peek() >= 0)
                        {
                            string textLine = sr.ReadLine();
                            // Blank lines are dropped, so a blank line between a point count and
                            // its coordinate lines does not shift the reading.
                            if (textLine.Length != 0)
                            {
                                m_TextLines.Add(textLine);
                            }
                        }

                    bRetVal = true;
                }
                else
                {
                    GeneralFunctions.ShowMsg(String.Format(Resources.Error_FileNotFound, m_mifFileName), MessageBoxIcon.Warning);
                }
            }
            catch (Exception exc)
            {
                GeneralFunctions.HandleError(exc);
            }

            return bRetVal;
        }

        /// <summary>
        /// Scans from the cursor to the end of the file and makes one Point for each Point line; on
        /// any exception the whole result becomes null.
        /// </summary>
        private Points GeneratePoints()
        {
            Points points = new Points();

            try
            {
                while (m_LineIndex < m_TextLines.Count)
                {
                    // Progress is reported per text line, not per object.
                    ImportForm.UpdateProgress(m_LineIndex, m_TextLines.Count);

                    string textLine = m_TextLines[m_LineIndex];

                    string[] words = textLine.Trim().Split(' ');

                    if (words[0].ToLower() == MapInfoShapeType.Point)
                    {
                        // Coordinates are parsed with the invariant culture, so a period is the
                        // decimal separator whatever the system locale is.
                        double longitude = Double.Parse(words[1], CultureInfo.InvariantCulture);
                        double latitude = Double.Parse(words[2], CultureInfo.InvariantCulture);
                        double z = 0;

                        // Reprojects in place from the CoordSys system to WGS84; z starts at zero
                        // and is not used afterwards.
                        ConvertPoint(ref longitude, ref latitude, ref z);

                        Point p = new Point(m_RecordIndex, longitude, latitude);

                        // Objects beyond the number of MID rows get no attribute link; with no MID
                        // file Rows.Count is zero and this never runs.
                        if (m_RecordIndex < m_dtAttributes.Rows.Count)
                            m_dtAttributes.Rows[m_RecordIndex][GlobalValues.FieldNames.UniqueID] = p.ID;

                        points.Add(p);

                        m_RecordIndex++;
                    }

                    m_LineIndex++;
                }
            }
            catch (Exception exc)
            {
                points = null;
                GeneralFunctions.HandleError(exc);
            }

            return points;
        }

        /// <summary>
        /// Builds Line objects from each Pline entry. A Pline Multiple entry becomes several Lines
        /// that share one GUID as their line ID and take up a single attribute row.
        /// </summary>
        private Lines GenerateLines()
        {
            Lines lines = new Lines();

            try
            {
                while (m_LineIndex < m_TextLines.Count)
                {
                    ImportForm.UpdateProgress(m_LineIndex, m_TextLines.Count);

                    string textLine = m_TextLines[m_LineIndex];

                    string[] words = textLine.Trim().Split(' ');

                    if (words[0].ToLower() == MapInfoShapeType.Polyline)
                    {                           
                        // Example: 'Pline Multiple 2', then '3' with three coordinate lines, then
                        // '2' with two coordinate lines, gives two Lines with section numbers 0
                        // and 1 under the same GUID.
                        if (words[1].ToLower() == "multiple")
                        {
                            // Section count, the third word of the Pline Multiple line.
                            int numLines = Int32.Parse(words[2]);
                            // the sections are parts of one object, as a region's are
                            string lineID = System.Guid.NewGuid().ToString();

                            // Each section begins with its point-count line. The cursor is moved
                            // onto that line before it is read, and each coordinate read moves it
                            // again, so after the loop it rests on the last coordinate line and
                            // the outer increment moves past it.
                            for (int i = 1; i <= numLines; i++)
                            {
                                m_LineIndex++;

                                textLine = m_TextLines[m_LineIndex];
                                words = textLine.Trim().Split(' ');
                                int nPoints = Int32.Parse(words[0]);

                                // i - 1 makes the section number zero-based.
                                Line line = new Line(lineID, m_RecordIndex, i - 1);
                                for (int j = 0; j < nPoints; j++)
                                {
                                    m_LineIndex++;

                                    textLine = m_TextLines[m_LineIndex];
                                    words = textLine.Trim().Split(' ');

                                    double longitude = Double.Parse(words[0], CultureInfo.InvariantCulture);
                                    double latitude = Double.Parse(words[1], CultureInfo.InvariantCulture);
                                    double z = 0;

                                    ConvertPoint(ref longitude, ref latitude, ref z);

                                    Point p = new Point(longitude, latitude);

                                    line.Points.Add(p);
                                }

                                lines.Add(line);

                                // Only the first section writes the attribute link and advances
                                // the record counter, so the whole entry takes one attribute row.
                                if (i == 1)
                                { 
                                    if (m_RecordIndex < m_dtAttributes.Rows.Count)
                                        m_dtAttributes.Rows[m_RecordIndex][GlobalValues.FieldNames.UniqueID] = line.LineID;

                                    m_RecordIndex++;
                                }
                            }
                        }
                        else
                        {
                            // Single-section form, such as 'Pline 3' followed by three coordinate
                            // lines, where the count is the second word.
                            int nPoints = Int32.Parse(words[1]);

                            // The Line's own LineID, rather than a GUID made here, becomes the
                            // attribute key.
                            Line line = new Line(m_RecordIndex);
                            for (int j = 0; j < nPoints; j++)
                            {
                                m_LineIndex++;

                                textLine = m_TextLines[m_LineIndex];
                                words = textLine.Trim().Split(' ');

                                double longitude = Double.Parse(words[0], CultureInfo.InvariantCulture);
                                double latitude = Double.Parse(words[1], CultureInfo.InvariantCulture);
                                double z = 0;

                                ConvertPoint(ref longitude, ref latitude, ref z);

                                Point p = new Point(longitude, latitude);

                                line.Points.Add(p);
                            }

                            if (m_RecordIndex < m_dtAttributes.Rows.Count)
                                m_dtAttributes.Rows[m_RecordIndex][GlobalValues.FieldNames.UniqueID] = line.LineID;

                            lines.Add(line);

                            m_RecordIndex++;
                        }
                    }

                    m_LineIndex++;
                }
            }
            catch (Exception exc)
            {
                lines = null;
                GeneralFunctions.HandleError(exc);
            }

            return lines;
        }

        /// <summary>
        /// A Region entry can hold several polygons. They become separate Region objects that share
        /// one GUID and the same record number, and that GUID is written to the attribute row.
        /// </summary>
        private Regions GenerateRegions()
        {
            Regions regions = new Regions();

            try
            {
                while (m_LineIndex < m_TextLines.Count)
                {
                    ImportForm.UpdateProgress(m_LineIndex, m_TextLines.Count);

                    string textLine = m_TextLines[m_LineIndex];

                    string[] words = textLine.Trim().Split(' ');

                    if (words[0].ToLower() == MapInfoShapeType.Region)
                    {
                        //keep track of each region so that we know which ones belong to a single object.
                        string uniqueObject = System.Guid.NewGuid().ToString();

                        // The polygon count is taken from the third space-separated word of the
                        // Region line.
                        int numberOfRegions = Int32.Parse(words[2]);
                        for (int i = 0; i < numberOfRegions; i++)
                        {
                            // The polygon index i is stored with each Region, so the parts of one
                            // entry can be told apart.
                            Region region = new Region(uniqueObject, m_RecordIndex, i);

                            m_LineIndex++;

                            textLine = m_TextLines[m_LineIndex];
                            words = textLine.Trim().Split(' ');

                            // Each polygon starts with a line holding its point count, followed by
                            // that many coordinate lines; the cursor ends on the last coordinate
                            // line of the last polygon.
                            int numberOfPointsInRegion = Int32.Parse(words[0]);
                            for (int j = 0; j < numberOfPointsInRegion; j++)
                            {
                                m_LineIndex++;

                                textLine = m_TextLines[m_LineIndex];
                                words = textLine.Trim().Split(' ');

                                double longitude = Double.Parse(words[0], CultureInfo.InvariantCulture);
                                double latitude = Double.Parse(words[1], CultureInfo.InvariantCulture);
                                double z = 0;

                                ConvertPoint(ref longitude, ref latitude, ref z);

                                Point p = new Point(longitude, latitude);

                                region.Points.Add(p);
                            }

                            regions.Add(region);
                        }

                        //if the attribute data exists
                        if (m_dtAttributes.Rows.Count > 0)
                        {
                            //update the key value for the row
                            if (m_RecordIndex < m_dtAttributes.Rows.Count)
                                m_dtAttributes.Rows[m_RecordIndex][GlobalValues.FieldNames.UniqueID] = uniqueObject;
                        }

                        // The counter advances once per Region entry, even when no attribute row
                        // exists for it.
                        m_RecordIndex++;
                    }

                    m_LineIndex++;
                }
            }
            catch (Exception exc)
            {
                regions = null;
                GeneralFunctions.HandleError(exc);
            }

            return regions;
        }
        
        /// <summary>
        /// Turns each Rect or RoundRect line into a closed five-point Region built from its two
        /// opposite corners.
        /// </summary>
        private Regions GenerateRectangles()
        {
            Regions regions = new Regions();

            try
            {
                while (m_LineIndex < m_TextLines.Count)
                {
                    ImportForm.UpdateProgress(m_LineIndex, m_TextLines.Count);

                    string textLine = m_TextLines[m_LineIndex];

                    string[] words = textLine.Trim().Split(' ');
                    string wordOne = words[0].ToLower();

                    if (wordOne == MapInfoShapeType.Rect || wordOne == MapInfoShapeType.RoundRect)
                    {
                        if (words.Length >= 4)
                        {
                            // The two corners come from the four numbers that follow the keyword,
                            // parsed with the invariant culture.
                            double x1 = Double.Parse(words[1], CultureInfo.InvariantCulture);
                            double y1 = Double.Parse(words[2], CultureInfo.InvariantCulture);
                            double x2 = Double.Parse(words[3], CultureInfo.InvariantCulture);
                            double y2 = Double.Parse(words[4], CultureInfo.InvariantCulture);
                            double z = 0;

                            // The corners are converted first and the other two vertices are built
                            // from the converted values, so the rectangle is axis-aligned in WGS84
                            // coordinates rather than in the source system.
                            ConvertPoint(ref x1, ref y1, ref z);
                            ConvertPoint(ref x2, ref y2, ref z);

                            Point p1 = new Point(x1, y1);
                            Point p2 = new Point(x2, y2);
                            // p3 repeats p1 so the ring closes on its starting point.
                            Point p3 = new Point(p1.Longitude, p1.Latitude);
                            Point p4 = new Point(p1.Longitude, p2.Latitude);
                            Point p5 = new Point(p2.Longitude, p1.Latitude);

                            Region region = new Region(m_RecordIndex);

                            // Order p1, p4, p2, p5, p3: for corners (0,0) and (10,5) the vertices
                            // are (0,0), (0,5), (10,5), (10,0), (0,0).
                            region.Points.Add(p1);
                            region.Points.Add(p4);
                            region.Points.Add(p2);
                            region.Points.Add(p5);
                            region.Points.Add(p3);

                            //if the attribute data exists
                            if (m_RecordIndex < m_dtAttributes.Rows.Count)
                                m_dtAttributes.Rows[m_RecordIndex][GlobalValues.FieldNames.UniqueID] = region.RegionID;

                            regions.Add(region);

                            m_RecordIndex++;
                        }
                    }

                    m_LineIndex++;
                }
            }
            catch (Exception exc)
            {
                regions = null;
                GeneralFunctions.HandleError(exc);
            }

            return regions;
        }

        /// <summary>
        /// Builds the attribute table from the MID file next to the MIF. With no MID file it
        /// returns an empty table without columns, and if reading fails it returns a partly filled
        /// one.
        /// </summary>
        private DataTable GetAttributeData()
        {
            DataTable dt = new DataTable();

            try
            {
                // AddColumnsToTable rewinds the cursor to read the header, so the position is
                // saved here and restored below.
                int lineIndex = m_LineIndex;

                string midFileName = Path.ChangeExtension(m_mifFileName, GlobalValues.FileExtensions.MapInfo_MID);

                //create the table name
                string tableName = Path.GetFileNameWithoutExtension(m_mifFileName);

                if (File.Exists(midFileName))
                {
                    // These three columns come first, so the MID values start at column index 3.
                    dt.Columns.Add(GlobalValues.FieldNames.UniqueID, typeof(string));
                    dt.Columns.Add(GlobalValues.FieldNames.Latitude, typeof(Double));
                    dt.Columns.Add(GlobalValues.FieldNames.Longitude, typeof(Double));

                    FillDataTableFromMapInfoFile(ref dt, midFileName);

                    List<string> existingNames = Connect_Internal.obj.ExistingDatasetNames;
                    // The file name becomes the table name, changed if it clashes with an existing
                    // dataset name.
                    dt.TableName = Jalteren.LanroviaHelpers.VisioShapeSheetHelpers.MakeThisNameUnique(tableName, existingNames);
                }

                m_LineIndex = lineIndex;
            }
            catch (Exception exc)
            {
                GeneralFunctions.HandleError(exc);
            }

            return dt;
        }

        /// <summary>
        /// Columns must exist before rows are read, because the row reader uses both the delimiter
        /// found in the header and the column types.
        /// </summary>
        private void FillDataTableFromMapInfoFile(ref DataTable dt, string midFileName)
        {
            char delimiter;
            AddColumnsToTable(ref dt, out delimiter);
            CreateDataRows(dt, delimiter, midFileName);
        }

        /// <summary>
        /// Reads the MIF header's Delimiter and Columns lines; the delimiter stays a comma when no
        /// Delimiter line is found.
        /// </summary>
        private void AddColumnsToTable(ref DataTable dt, out char delimiter)
        {
            delimiter = ',';

            try
            {
                // The header search starts at the top of the MIF, and the Columns search continues
                // from where the Delimiter search stopped. Without a Delimiter line both searches
                // hit the end, and no MID columns are added.
                m_LineIndex = 0;

                bool bFoundType = true;
                string typeLine = String.Empty;

                //loop until you find the "delimiter" string
                while (!typeLine.ToLower().StartsWith("delimiter"))
                {
                    if (m_LineIndex < m_TextLines.Count)
                    {
                        typeLine = m_TextLines[m_LineIndex];
                    }
                    else
                    {
                        bFoundType = false;
                        break;
                    }

                    m_LineIndex++;
                }

                if (bFoundType)
                {
                    string textLine = typeLine.Trim();
                    string[] words = textLine.Split(' ');
                    string charDelim = words[1];
                    // The delimiter is written in quotes, so the character at index 1 is taken:
                    // for 'Delimiter ","' words[1] is a quoted comma and the result is ','.
                    char[] charDelims = charDelim.ToCharArray(1, 1);
                    delimiter = charDelims[0];
                }

                bFoundType = true;
                typeLine = String.Empty;

                //loop until you find the "columns" string
                while (!typeLine.ToLower().StartsWith("columns"))
                {
                    if (m_LineIndex < m_TextLines.Count)
                    {
                        typeLine = m_TextLines[m_LineIndex];
                    }
                    else
                    {
                        bFoundType = false;
                        break;
                    }

                    m_LineIndex++;
                }

                if (bFoundType)
                {
                    string textLine = typeLine.Trim();
                    string[] words = textLine.Split(' ');
                    // Example: 'Columns 3' makes the next three lines column definitions, and the
                    // cursor already sits on the first of them.
                    int numColumns = Int32.Parse(words[1]);

                    for (int i = 0; i < numColumns; i++)
                    {
                        textLine = m_TextLines[m_LineIndex];

                        words = textLine.Trim().Split(' ');

                        string columnName = words[0];
                        string columnDataType = words[1].ToLower();
                        int dataLength = 0;

                        // Types such as char(20) carry a length; it becomes the column's
                        // MaxLength, and the type name is reduced to char.
                        if (columnDataType.StartsWith("char"))
                        {
                            int leftParen = columnDataType.IndexOf('(');
                            int rightParen = columnDataType.IndexOf(')');
                            // For char(20), leftParen is 4 and rightParen is 7, so Substring(5, 2)
                            // gives 20.
                            string columnLength = columnDataType.Substring(leftParen + 1, rightParen - leftParen - 1);
                            dataLength = Int32.Parse(columnLength);

                            columnDataType = "char";
                        }

                        DataColumn dc = new DataColumn(columnName);

                        switch (columnDataType)
                        {
                            case "char":
                            {
                                dc.DataType = Type.GetType("System.String");
                                dc.MaxLength = dataLength;
                                break;
                            }
                            case "integer":
                            {
                                dc.DataType = Type.GetType("System.Int32");
                                break;
                            }
                            // Any type other than char and integer becomes an Object column, which
                            // CreateDataRows fills with the text, quotes removed.
                            default:
                            {
                                dc.DataType = Type.GetType("System.Object");
                                break;
                            }
                        }

                        dt.Columns.Add(dc);

                        m_LineIndex++;
                    }
                }
            }
            catch (Exception exc)
            {
                GeneralFunctions.HandleError(exc);
            }
        }

        /// <summary>
        /// Each non-empty MID line becomes one row in file order, so row i is the one the
        /// generators link to record number i. An exception stops the reading and keeps the rows
        /// added so far.
        /// </summary>
        private void CreateDataRows(DataTable dt, char delimiter, string midFileName)
        {
            try
            {
                List<string> dataLines = new List<string>();

                using (StreamReader sr = File.OpenText(midFileName))
                    while (sr.Peek() >= 0)
                    {
                        string textLine = sr.ReadLine();
                        if (textLine.Length != 0)
                        {
                            dataLines.Add(textLine);
                        }
                    }

                for (int i = 0; i < dataLines.Count; i++)
                {
                    DataRow dr = dt.NewRow();

                    string dataLine = dataLines[i];

                    // Splitting on the delimiter also splits inside quoted text, so the loop below
                    // joins such pieces back together.
                    string[] words = dataLine.Split(delimiter);
                    
                    List<string> columnValues = new List<string>();
                    for (int j = 0; j < words.Length; j++)
                    {
                        string columnValue = words[j];

                        if (columnValue.StartsWith("\""))
                        {
                            if (columnValue.Length > 1 && columnValue.EndsWith("\""))
                            {
                                columnValues.Add(columnValue);
                            }
                            else
                            {
                                // on to the closing quote; a lone quote opens a value that begins with the delimiter
                                do
                                {
                                    j++;
                                    columnValue += delimiter + words[j];
                                }
                                while (!columnValue.EndsWith("\""));

                                columnValues.Add(columnValue);
                            }
                        }
                        else if (!columnValue.EndsWith("\""))
                        {
                            // Pieces that end with a quote without starting with one are left out.
                            columnValues.Add(columnValue);
                        }
                    }

                    for (int j = 0; j < columnValues.Count; j++)
                    {
                        string columnValue = columnValues[j];

                        // Value j goes into column j + 3, after the UniqueID, Latitude and
                        // Longitude columns; a line with more values than MID columns makes this
                        // index throw.
                        string dataType = dt.Columns[j + 3].DataType.Name;

                        switch (dataType)
                        {
                            case "Int32":
                            {
                                // Integer columns are parsed with the current culture, and a
                                // non-numeric value throws and ends the reading.
                                dr[j + 3] = Int32.Parse(columnValue);
                                break;
                            }
                            default:
                            {
                                // Quotes are removed for text and all other column types,
                                // including values rejoined across the delimiter.
                                dr[j + 3] = columnValue.Replace("\"", String.Empty);
                                break;
                            }
                        }
                    }

                    // The row is added only after all its values are set, so a failing value
                    // leaves that row out.
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception exc)
            {
                GeneralFunctions.HandleError(exc);
            }
        }

        /// <summary>
        /// Defines the WGS84 destination and, from the MIF's CoordSys line, the source system; it
        /// must run before ConvertPoint and is paired with CleanUpPointConverter.
        /// </summary>
        private void InitPointConverter()
        {
            try
            {
                int lineIndex = m_LineIndex;
                m_LineIndex = 0;

                // Gives the library a folder under the application path before any system is
                // defined.
                ProLatDLL.ProLatSetFilePath(GeneralFunctions.AppPath + "ProLatDLL");

                m_DestCoordHandle = ProLatDLL.ProLatDefineLatLong("WGS84");

                string typeLine = String.Empty;
                // -1 means no CoordSys line was found before Data.
                int coordSysLineIndex = -1;

                //loop until you find the "data" string
                while (typeLine.ToLower() != "data")
                {
                    if (m_LineIndex >= m_TextLines.Count)
                    {
                        break;
                    }

                    typeLine = m_TextLines[m_LineIndex];

                    // The CoordSys line is matched by prefix, case-insensitively, and the scan
                    // ends at Data, so a CoordSys line after Data is ignored.
                    if (typeLine.ToLower().StartsWith("coordsys"))
                    {
                        coordSysLineIndex = m_LineIndex;
                        break;
                    }

                    m_LineIndex++;
                }

                // The cursor is restored so the caller keeps its position past Data.
                m_LineIndex = lineIndex;

                if (coordSysLineIndex != -1)
                {
                    string textLine = typeLine;
                    string[] words = textLine.Split(' ');

                    // Only an Earth system is projected here; otherwise no source is defined in
                    // this method and m_SourceCoordHandle keeps its current value.
                    if (words[1].ToLower() == "earth")
                    {
                        string projection = GetProjection(typeLine);

                        // Each setter starts a new custom definition with ProLatCustomAdd(0, ...),
                        // stores its handle in m_SourceCoordHandle, and appends parameters read at
                        // fixed word positions of the CoordSys line.
                        switch (projection)
                        {
                            case "omerc":
                            {
                                break;
                            }
                            case "lcc":
                            {
                                SetProjection_lcc(typeLine);
                                break;
                            }
                            case "tmerc":
                            case "merc":
                            {
                                SetProjection_tmerc(typeLine);
                                break;
                            }
                            case "aea":
                            {
                                SetProjection_aea(typeLine);
                                break;
                            }
                            default:
                            {
                                SetProjection_latlong(typeLine);
                                break;
                            }
                        }

                        // Wait until the very end to commit the source Proj4
                        if (m_SourceCoordHandle != 0)
                        {
                            // The definition is committed once all parameters are added; a
                            // returned value other than the source handle is shown as a library
                            // error.
                            int ret = ProLatDLL.ProLatDefineCustom(m_SourceCoordHandle);
                            if (ret != m_SourceCoordHandle)
                                GetProLatErr();
                        }
                    }
                }
                else
                {
                    // Without a CoordSys line the coordinates are taken as WGS84
                    // latitude/longitude, the same as the destination.
                    m_SourceCoordHandle = ProLatDLL.ProLatDefineLatLong("WGS84");
                }
            }
            catch (Exception exc)
            {
                GeneralFunctions.HandleError(exc);
            }
        }

        /// <summary>
        /// Maps the projection number to a keyword, falling back to latlong for unlisted numbers.
        /// The number is the fourth word with its comma removed, so 'CoordSys Earth Projection 8,
        /// 104, ...' gives words[3] = '8,' and therefore tmerc.
        /// </summary>
        private string GetProjection(string textLine)
        {
            string projection = "latlong";

            string[] words = textLine.Split(' ');

            string word = words[3].Replace(",", string.Empty);

            switch (word)
            {
                case "1":       //latlong
                {
                    projection = "latlong";
                    break;
                }
                case "3":       //lambert conical conformal 2 std parallels
                case "19":      //modif. lambert conical conformal 2 std parallels 
                {
                    projection = "lcc";
                    break;
                }
                case "8":       //tmerc ~
                case "21":      //modif. Transverse Mercator
                case "22":      //Gauß-Kruger 
                case "23":      //Gauß-Kruger modif. 
                case "24":      //Gauß-Kruger modif. Alter Maßstab
                {
                    projection = "tmerc";
                    break;
                }
                case "9":       //aea
                {
                    projection = "aea";
                    break;
                }
                case "10":      //mercator
                {
                    projection = "merc";
                    break;
                }
            }
            return projection;
        }

        /// <summary>
        /// Maps the datum number in the fifth word to a datum name; unlisted numbers default to
        /// WGS84, so the result is never empty.
        /// </summary>
        private string GetDatum(string textLine)
        {
            string datum = "WGS84";

            string[] words = textLine.Split(' ');
            // For 'CoordSys Earth Projection 8, 104, ...' words[4] is '104,', which maps to WGS84
            // below.
            string word = words[4].Replace(",", string.Empty);

            switch (word)
            {
                case "33":
                {
                    datum = "WGS84";
                    break;
                }
                case "104":
                {
                    datum = "WGS84";
                    break;
                }
                case "62":
                case "63":
                case "64":
                case "65":
                case "66":
                case "67":
                case "68":
                case "69":
                case "70":
                case "71":
                case "72":
                case "73":
                {
                    datum = "NAD27";
                    break;
                }
                case "74":
                {
                    datum = "NAD83";
                    break;
                }
            }

            return datum;
        }

        /// <summary>
        /// Builds a latlong source definition. The words after the datum are read by position, each
        /// only when present and non-empty: the unit at index 5, then lon_0, lat_0, k_0, x_0 and
        /// y_0 at indexes 6 to 10.
        /// </summary>
        private void SetProjection_latlong(string textLine)
        {
            // A first argument of zero starts a new definition, and the returned value becomes the
            // handle for the following additions.
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=latlong");

            int r = 0;

            string strDatum = GetDatum(textLine);
            if (strDatum.Length != 0)
            {
                r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + strDatum);
                // Any return other than the handle counts as a failure; the library error is shown
                // and the next parameter is still added.
                if (r != m_SourceCoordHandle)
                    GetProLatErr();
            }

            // The line is split on single spaces, so parameters must be separated by exactly one
            // space each. 'CoordSys Earth Projection 1, 104' has five words, so only the datum is
            // added.
            string[] words = textLine.Split(' ');

            // unit
            if (words.Length >= 6)
            {
                // The unit comes quoted, for example "m", so both the quotes and the trailing
                // comma are stripped.
                string strUnit = words[5].Replace(",", string.Empty).Replace("\"", string.Empty);
                if (strUnit.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + strUnit);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lon_0
            if (words.Length >= 7)
            {
                string strLon0 = words[6].Replace(",", string.Empty);
                if (strLon0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_0=" + strLon0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_0
            if (words.Length >= 8)
            {
                string strLat0 = words[7].Replace(",", string.Empty);
                if (strLat0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + strLat0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // k_0
            if (words.Length >= 9)
            {
                string strK0 = words[8].Replace(",", string.Empty);
                if (strK0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "k_0=" + strK0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // x_0 false easting
            if (words.Length >= 10)
            {
                string strX0 = words[9].Replace(",", string.Empty);
                if (strX0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + strX0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // y_0 false northing
            if (words.Length >= 11)
            {
                string strY0 = words[10].Replace(",", string.Empty);
                if (strY0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + strY0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }
        }

        // also Mercator, whose parameters stand in the same places
        private void SetProjection_tmerc(string textLine)
        {
            // Example: 'CoordSys Earth Projection 8, 104, "m", 9, 0, 0.9996, 500000, 0' has eleven
            // words and adds proj=tmerc, datum=WGS84, unit=m, lon_0=9, lat_0=0, k_0=0.9996,
            // x_0=500000 and y_0=0.
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=" + GetProjection(textLine));

            int r = 0;

            string strDatum = GetDatum(textLine);
            if (strDatum.Length != 0)
            {
                r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + strDatum);
                if (r != m_SourceCoordHandle)
                    GetProLatErr();
            }

            string[] words = textLine.Split(' ');

            // unit
            if (words.Length >= 6)
            {
                string strUnit = words[5].Replace(",", string.Empty).Replace("\"", string.Empty);
                if (strUnit.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + strUnit);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lon_0
            if (words.Length >= 7)
            {
                string strLon0 = words[6].Replace(",", string.Empty);
                if (strLon0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_0=" + strLon0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_0
            if (words.Length >= 8)
            {
                string strLat0 = words[7].Replace(",", string.Empty);
                if (strLat0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + strLat0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // k_0
            if (words.Length >= 9)
            {
                string strK0 = words[8].Replace(",", string.Empty);
                if (strK0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "k_0=" + strK0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // x_0 false easting
            if (words.Length >= 10)
            {
                string strX0 = words[9].Replace(",", string.Empty);
                if (strX0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + strX0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // y_0 false northing
            if (words.Length >= 11)
            {
                string strY0 = words[10].Replace(",", string.Empty);
                if (strY0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + strY0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }
        }

        /// <summary>
        /// Lambert conic layout: after the unit, lon_0 and lat_0 come two standard parallels, lat_1
        /// and lat_2, at indexes 8 and 9. These push x_0 and y_0 to indexes 10 and 11, and no k_0
        /// is read.
        /// </summary>
        private void SetProjection_lcc(string textLine)
        {
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=lcc");

            int r = 0;

            string strDatum = GetDatum(textLine);
            if (strDatum.Length != 0)
            {
                r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + strDatum);
                if (r != m_SourceCoordHandle)
                    GetProLatErr();
            }

            string[] words = textLine.Split(' ');

            // unit
            if (words.Length >= 6)
            {
                string strUnit = words[5].Replace(",", string.Empty).Replace("\"", string.Empty);
                if (strUnit.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + strUnit);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lon_0
            if (words.Length >= 7)
            {
                string strLon0 = words[6].Replace(",", string.Empty);
                if (strLon0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_0=" + strLon0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_0
            if (words.Length >= 8)
            {
                string strLat0 = words[7].Replace(",", string.Empty);
                if (strLat0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + strLat0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_1
            if (words.Length >= 9)
            {
                string strLat1 = words[8].Replace(",", string.Empty);
                if (strLat1.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_1=" + strLat1);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_2
            if (words.Length >= 10)
            {
                string strLat2 = words[9].Replace(",", string.Empty);
                if (strLat2.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_2=" + strLat2);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // x_0 false easting
            if (words.Length >= 11)
            {
                string strX0 = words[10].Replace(",", string.Empty);
                if (strX0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + strX0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // y_0 false northing
            if (words.Length >= 12)
            {
                string strY0 = words[11].Replace(",", string.Empty);
                if (strY0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + strY0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }
        }

        /// <summary>
        /// Uses the same word layout as the lcc setter, with proj=aea.
        /// </summary>
        private void SetProjection_aea(string textLine)
        {
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=aea");

            int r = 0;

            string strDatum = GetDatum(textLine);
            if (strDatum.Length != 0)
            {
                r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + strDatum);
                if (r != m_SourceCoordHandle)
                    GetProLatErr();
            }

            string[] words = textLine.Split(' ');

            // unit
            if (words.Length >= 6)
            {
                string strUnit = words[5].Replace(",", string.Empty).Replace("\"", string.Empty);
                if (strUnit.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + strUnit);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lon_0
            if (words.Length >= 7)
            {
                string strLon0 = words[6].Replace(",", string.Empty);
                if (strLon0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_0=" + strLon0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_0
            if (words.Length >= 8)
            {
                string strLat0 = words[7].Replace(",", string.Empty);
                if (strLat0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + strLat0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_1
            if (words.Length >= 9)
            {
                string strLat1 = words[8].Replace(",", string.Empty);
                if (strLat1.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_1=" + strLat1);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // lat_2
            if (words.Length >= 10)
            {
                string strLat2 = words[9].Replace(",", string.Empty);
                if (strLat2.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_2=" + strLat2);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // x_0 false easting
            if (words.Length >= 11)
            {
                string strX0 = words[10].Replace(",", string.Empty);
                if (strX0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + strX0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }

            // y_0 false northing
            if (words.Length >= 12)
            {
                string strY0 = words[11].Replace(",", string.Empty);
                if (strY0.Length != 0)
                {
                    r = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + strY0);
                    if (r != m_SourceCoordHandle)
                        GetProLatErr();
                }
            }
        }

        /// <summary>
        /// Releases both ProLat handles; it runs after the generator because ConvertPoint needs
        /// them open.
        /// </summary>
        private void CleanUpPointConverter()
        {
            ProLatDLL.ProLatClose(m_DestCoordHandle);
            ProLatDLL.ProLatClose(m_SourceCoordHandle);
        }

        /// <summary>
        /// Transforms one coordinate pair in place from the source system to the destination. A
        /// non-zero result shows the library error, and the caller still uses the values
        /// afterwards.
        /// </summary>
        private void ConvertPoint(ref double xValue, ref double yValue, ref double zValue)
        {
            int r = ProLatDLL.ProLatTransform(m_SourceCoordHandle, m_DestCoordHandle, ref xValue, ref yValue, ref zValue, 1);
            if (r != 0)
            {
                GetProLatErr();
            }
        }

        /// <summary>
        /// Reads the library's last error number and its text into a 256-character buffer and shows
        /// both in a message box; parsing continues afterwards, so each failing call shows its own
        /// box.
        /// </summary>
        private static void GetProLatErr()
        {
            StringBuilder strBld = new StringBuilder(256);
            ProLatDLL.ProLatStrErr(ProLatDLL.ProLatGetErrNo(), strBld, strBld.Capacity);
            string strMsg = "ProLat DLL Error: " + ProLatDLL.ProLatGetErrNo() + " Message: " + strBld;
            MessageBox.Show(strMsg);
        }
    }
}
