/*
 * Imports geometry from an ESRI shapefile set into the program's point, line and region
 * collections, with the matching .dbf rows as an attribute table. GetObjects drives the run in a
 * fixed order: OpenShapeFile opens the .shp and its .shx index and checks both headers,
 * GetAttributeData loads the .dbf, InitPointConverter builds ProLat coordinate-system handles from
 * the .prj, and then GeneratePoints, GenerateLines or GenerateRegions walks the records through
 * their index entries. Each record is found through its .shx offset, and its header is loaded into
 * shared fields that RecordHolds uses to bound the counts and optional sections read after it. X
 * and Y of every point read from the coordinate arrays pass through ProLat toward WGS84 latitude
 * and longitude. ProLat errors are collected in a buffer and shown once at the end, and the
 * finally block closes whichever readers were opened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Jalteren.Helpers;
using Jalteren.LanroviaHelpers;

namespace Jalteren.ZalbeRo
{
    /// <summary>
    /// Parses the one shapefile set named in the constructor. Open readers, decoded headers, the
    /// attribute table, ProLat handles and the error buffer are kept in fields, so the methods
    /// below share state and must run in the order GetObjects calls them.
    /// </summary>
    class ESRIParser : IParser
    {
        /// <summary>
        /// Value the first header field of both files must hold once byte-swapped; either file is
        /// rejected when it differs.
        /// </summary>
        const int SHAPE_FILE_CODE = 9994;
        /// <summary>
        /// Byte length of the main header of both the .shp and the .shx; the first .shx index entry
        /// starts right after it.
        /// </summary>
        const int MAIN_HEADER_SIZE = 100;
        /// <summary>
        /// Byte length of one .shx index entry: a 4-byte offset followed by a 4-byte content
        /// length.
        /// </summary>
        const int INDEX_REC_SIZE = 8;

        /// <summary>
        /// Shape type codes as stored in the main header and at the start of each record, numbered
        /// as in the shapefile format, with gaps. GetObjects handles only the point, multipoint,
        /// polyline and polygon families; a Null or Multipatch file matches no case there and
        /// yields no objects.
        /// </summary>
        enum ESRIShapeType : int
        {
            Null = 0,
            Point = 1,
            Polyline = 3,
            Polygon = 5,
            Multipoint = 8,
            Point_Z = 11,
            Polyline_Z = 13,
            Polygon_Z = 15,
            Multipoint_Z = 18,
            Point_M = 21,
            Polyline_M = 23,
            Polygon_M = 25,
            Multipoint_M = 28,
            Multipatch = 31,
        };

        /// <summary>
        /// Mirrors the field order of the main header of both files. FileCode, the five unused
        /// words and FileLength are big-endian on disk and are byte-swapped after reading; Version,
        /// ShapeType and the bounding-box doubles are little-endian and are used as read.
        /// FileLength counts 16-bit words, not bytes.
        /// </summary>
        struct Type_FileHeader
        {
            public Int32 FileCode;
            public Int32 Unused1;
            public Int32 Unused2;
            public Int32 Unused3;
            public Int32 Unused4;
            public Int32 Unused5;
            public Int32 FileLength;
            public Int32 Version;
            public Int32 ShapeType;
            public double BoundingBoxXMin;
            public double BoundingBoxYMin;
            public double BoundingBoxXMax;
            public double BoundingBoxYMax;
            public double BoundingBoxZmin;
            public double BoundingBoxZmax;
            public double BoundingBoxMmin;
            public double BoundingBoxMmax;
        }

        /// <summary>
        /// Header in front of each .shp record; both fields are big-endian, and ContentLength
        /// counts the 16-bit words of content that follow this header.
        /// </summary>
        struct Type_SHP_RecordHeader
        {
            public Int32 RecordNumber;
            public Int32 ContentLength;
        }

        /// <summary>
        /// One .shx index entry. Offset is where the record header sits in the .shp and
        /// ContentLength is the record's content size, both in 16-bit words and big-endian.
        /// </summary>
        struct Type_SHX_RecordHeader
        {
            public Int32 Offset;
            public Int32 ContentLength;
        }

        /// <summary>
        /// Four doubles stored inside multipoint, polyline and polygon records; they are read only
        /// to move the stream past them, and the values are not used further.
        /// </summary>
        struct Type_BoundingBox
        {
            public double fXMin;
            public double fYMin;
            public double fXMax;
            public double fYMax;
        }

        /// <summary>
        /// Number of .shx index entries, derived from the index file length in OpenShapeFile; the
        /// Generate methods loop record numbers 1 through this value.
        /// </summary>
        private int m_RecordCount;
        /// <summary>
        /// File-level shape type from the .shp header. It picks the Generate method and filters out
        /// records whose own type differs, which also drops Null records inside a non-null file.
        /// </summary>
        private ESRIShapeType m_ShapeType;

        private Type_FileHeader m_SHPFileHeader = new Type_FileHeader();
        private Type_FileHeader m_SHXFileHeader = new Type_FileHeader();
        /// <summary>
        /// Header of the record currently being read. GetSHPRecordHeader overwrites it and
        /// RecordHolds reads it, so every bound check applies to whichever record was loaded last.
        /// </summary>
        private Type_SHP_RecordHeader m_SHPRecordHeader = new Type_SHP_RecordHeader();
        /// <summary>
        /// Index entry of the current record, written by GetSHXRecordHeader; its Offset is what the
        /// Generate methods pass on to GetSHPRecordHeader.
        /// </summary>
        private Type_SHX_RecordHeader m_SHXRecordHeader = new Type_SHX_RecordHeader();

        /// <summary>
        /// Attribute rows from the .dbf. Row index - 1 is paired with record number index, and its
        /// UniqueID cell receives the ID of the object built from that record.
        /// </summary>
        private DataTable m_dtAttributes = new DataTable();

        private string m_shpFileName;
        private BinaryReader m_brSHP;
        private BinaryReader m_brSHX;
        /// <summary>
        /// ProLat error messages appended during converter setup and per-point transforms;
        /// GetObjects shows the whole text in one message box at the end.
        /// </summary>
        private StringBuilder m_Errors = new StringBuilder();
        /// <summary>
        /// ProLat handle for the file's own coordinate system. It stays 0 until a definition
        /// assigns it, and InitPointConverter tests for 0 to decide whether to build one from the
        /// projection name.
        /// </summary>
        private int m_SourceCoordHandle;
        /// <summary>
        /// ProLat handle for the WGS84 latitude/longitude system that every transform targets.
        /// </summary>
        private int m_DestCoordHandle;

        /// <summary>
        /// Only stores the .shp path; the .shx, .dbf and .prj paths are all derived from it by
        /// changing the extension.
        /// </summary>
        public ESRIParser(string fileName)
        {
            m_shpFileName = fileName;
        }

        /// <summary>
        /// Runs one complete import and returns the built collection, or null when a header check
        /// fails, the shape type has no case below, generation throws, or no object was built.
        /// Attributes are loaded before generation so rows can be stamped with object IDs, and the
        /// converter is set up before any coordinate is read. fileIndex and fileCount are only
        /// passed on to the status display.
        /// </summary>
        public ImportCollection GetObjects(int fileIndex, int fileCount)
        {
           // Stays null unless one of the switch cases assigns it.
           ImportCollection objects = null;

            try
            {
                // A false result means a message was already shown; the method then skips straight
                // to closing the readers.
                if (OpenShapeFile())
                {
                    ImportForm.UpdateStatus(Properties.Resources.Status_LoadingAttributes, fileIndex, fileCount);
                    m_dtAttributes = GetAttributeData();
                    InitPointConverter();

                    // Single and multi variants of each family share one Generate method, which
                    // branches again on each record's own type; any other file type leaves objects
                    // null.
                    switch (m_ShapeType)
                    {
                        case ESRIShapeType.Point:
                        case ESRIShapeType.Multipoint:
                        case ESRIShapeType.Point_Z:
                        case ESRIShapeType.Multipoint_Z:
                        case ESRIShapeType.Point_M:
                        case ESRIShapeType.Multipoint_M:
                            ImportForm.UpdateStatus(Properties.Resources.Status_PointsFound, fileIndex, fileCount);
                            objects = GeneratePoints();
                            break;
                        case ESRIShapeType.Polyline:
                        case ESRIShapeType.Polyline_Z:
                        case ESRIShapeType.Polyline_M:
                            ImportForm.UpdateStatus(Properties.Resources.Status_LinesFound, fileIndex, fileCount);
                            objects = GenerateLines();
                            break;
                        case ESRIShapeType.Polygon:
                        case ESRIShapeType.Polygon_Z:
                        case ESRIShapeType.Polygon_M:
                            ImportForm.UpdateStatus(Properties.Resources.Status_RegionsFound, fileIndex, fileCount);
                            objects = GenerateRegions();
                            break;
                    }

                    // Releases both ProLat handles; all conversions happen inside the Generate
                    // calls above.
                    CleanUpPointConverter();

                    if (objects != null)
                    {
                        // A file whose records were all skipped, for wrong type, bad counts or
                        // mismatched record numbers, yields an empty collection, which is reported
                        // to the user and turned into a null result.
                        if (objects.Count == 0)
                        {
                            objects = null;
                            GeneralFunctions.ShowMsg(Properties.Resources.Error_No_Shape_Data_Found, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }
                        else
                        {
                            // A table with no columns means no .dbf was found. Otherwise UniqueID
                            // becomes the primary key, which needs a distinct value in each row;
                            // any exception from adding the constraint goes to the catch below.
                            if (m_dtAttributes.Columns.Count > 0)
                            {
                                DataColumn dc = m_dtAttributes.Columns[GlobalValues.FieldNames.UniqueID];
                                m_dtAttributes.Constraints.Add(new UniqueConstraint(dc, true));
                            }

                            objects.dtAttributes = m_dtAttributes;
                        }
                    }

                    // Errors gathered by GetProLatErr during setup and conversion are shown
                    // together after the import, not one box per point.
                    if (m_Errors.Length != 0)
                    {
                        MessageBox.Show(m_Errors.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
            finally
            {
                // Runs on every path out of the try, including early returns; either reader may be
                // null when the .shx was missing or an exception came before it was opened.
                if (m_brSHP != null)
                {
                    m_brSHP.Close();
                }

                if (m_brSHX != null)
                {
                    m_brSHX.Close();
                }
            }

            return objects;
        }

        /// <summary>
        /// Opens both files and validates their headers, setting m_RecordCount and m_ShapeType for
        /// the Generate methods. It returns false after showing a message when the .shx is missing
        /// or either file code is wrong, and also after an exception; readers opened by then are
        /// left to the finally block in GetObjects.
        /// </summary>
        private bool OpenShapeFile()
        {
            bool bOK = false;

            try
            {
                // The index shares the shapefile's base name and differs only in extension.
                string shxFileName = Path.ChangeExtension(m_shpFileName, GlobalValues.FileExtensions.ESRI_SHX);

                // The .shx is required because records are located only through its offsets. The
                // .shp is not checked for existence; File.OpenRead throws if it is absent and the
                // catch below reports it.
                if (File.Exists(shxFileName))
                {
                    m_brSHP = new BinaryReader(File.OpenRead(m_shpFileName));
                    m_brSHX = new BinaryReader(File.OpenRead(shxFileName));

                    // Both headers are read from position 0 of their streams, leaving each reader
                    // just past its header.
                    byte[] fh = new byte[Marshal.SizeOf(m_SHXFileHeader)];

                    fh = m_brSHX.ReadBytes(fh.Length);

                    m_SHXFileHeader = (Type_FileHeader)GeneralFunctions.RawDeserialize(fh, typeof(Type_FileHeader));
                    // Only the file code is swapped before the check, so a file with the wrong
                    // code is rejected before its other fields are converted.
                    m_SHXFileHeader.FileCode = GeneralFunctions.ToLittleEndian(m_SHXFileHeader.FileCode);
                    if (m_SHXFileHeader.FileCode != SHAPE_FILE_CODE)
                    {
                        GeneralFunctions.ShowMsg(String.Format(Properties.Resources.Error_FileCorrupt, shxFileName), System.Windows.Forms.MessageBoxIcon.Warning);
                        return bOK;
                    }

                    // FileLength is in 16-bit words, so the record count subtracts the 50-word
                    // header and divides by 4 words per entry, with integer division. Example: a
                    // 124-byte index stores 62, giving (62 - 50) / 4 = 3 records.
                    m_SHXFileHeader.FileLength = GeneralFunctions.ToLittleEndian(m_SHXFileHeader.FileLength);
                    m_SHXFileHeader.Unused1 = GeneralFunctions.ToLittleEndian(m_SHXFileHeader.Unused1);
                    m_SHXFileHeader.Unused2 = GeneralFunctions.ToLittleEndian(m_SHXFileHeader.Unused2);
                    m_SHXFileHeader.Unused3 = GeneralFunctions.ToLittleEndian(m_SHXFileHeader.Unused3);
                    m_SHXFileHeader.Unused4 = GeneralFunctions.ToLittleEndian(m_SHXFileHeader.Unused4);
                    m_SHXFileHeader.Unused5 = GeneralFunctions.ToLittleEndian(m_SHXFileHeader.Unused5);

                    // Calculate record count
                    m_RecordCount = (m_SHXFileHeader.FileLength - MAIN_HEADER_SIZE / 2) / (INDEX_REC_SIZE / 2);

                    // The .shp header is read the same way; of its fields only the shape type is
                    // used later, and its FileLength is swapped but not consulted.
                    fh = new byte[Marshal.SizeOf(m_SHPFileHeader)];
                    fh = m_brSHP.ReadBytes(fh.Length);
                    
                    m_SHPFileHeader = (Type_FileHeader)GeneralFunctions.RawDeserialize(fh, typeof(Type_FileHeader));
                    m_SHPFileHeader.FileCode = GeneralFunctions.ToLittleEndian(m_SHPFileHeader.FileCode);
                    if (m_SHPFileHeader.FileCode != SHAPE_FILE_CODE)
                    {
                        GeneralFunctions.ShowMsg(String.Format(Properties.Resources.Error_FileCorrupt, m_shpFileName), System.Windows.Forms.MessageBoxIcon.Warning);
                        return bOK;
                    }

                    m_SHPFileHeader.FileLength = GeneralFunctions.ToLittleEndian(m_SHPFileHeader.FileLength);
                    m_SHPFileHeader.Unused1 = GeneralFunctions.ToLittleEndian(m_SHPFileHeader.Unused1);
                    m_SHPFileHeader.Unused2 = GeneralFunctions.ToLittleEndian(m_SHPFileHeader.Unused2);
                    m_SHPFileHeader.Unused3 = GeneralFunctions.ToLittleEndian(m_SHPFileHeader.Unused3);
                    m_SHPFileHeader.Unused4 = GeneralFunctions.ToLittleEndian(m_SHPFileHeader.Unused4);
                    m_SHPFileHeader.Unused5 = GeneralFunctions.ToLittleEndian(m_SHPFileHeader.Unused5);

                    // ShapeType is little-endian in the format and is cast without swapping; a
                    // code outside the enum still casts and then matches no case in GetObjects.
                    m_ShapeType = (ESRIShapeType)m_SHPFileHeader.ShapeType;

                    bOK = true;
                }
                else
                {
                    GeneralFunctions.ShowMsg(String.Format(Properties.Resources.Error_FileNotFound, shxFileName), System.Windows.Forms.MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }

            return bOK;
        }

        /// <summary>
        /// Loads the index entry for a 1-based record number into m_SHXRecordHeader and returns
        /// whether it succeeded. Entry n sits at byte 100 + (n - 1) * 8, so record 1 is at 100 and
        /// record 3 at 116; both branches below give that position.
        /// </summary>
        private bool GetSHXRecordHeader(int recordIndex)
        {
            bool bOK = false;

            try
            {
                int offset;

                if (recordIndex == 1)
                    offset = MAIN_HEADER_SIZE;
                else
                    offset = MAIN_HEADER_SIZE + (recordIndex - 1) * INDEX_REC_SIZE;

                // Rejects an entry whose 8 bytes would run past the declared index length.
                // Example: FileLength 62 words is 124 bytes, so the limit is 117; record 3 at 116
                // passes and record 4 at 124 fails.
                if (offset > ((m_SHXFileHeader.FileLength * 2) - (INDEX_REC_SIZE - 1)))
                    return false;

                byte[] rh = new byte[Marshal.SizeOf(m_SHXRecordHeader)];

                // Seeking per call makes each lookup independent of where the previous read left
                // the stream.
                m_brSHX.BaseStream.Seek(offset, SeekOrigin.Begin);
                rh = m_brSHX.ReadBytes(rh.Length);

                m_SHXRecordHeader = (Type_SHX_RecordHeader)GeneralFunctions.RawDeserialize(rh, typeof(Type_SHX_RecordHeader));

                // Both values stay in 16-bit words after swapping; callers double Offset to get a
                // byte position.
                m_SHXRecordHeader.ContentLength = GeneralFunctions.ToLittleEndian(m_SHXRecordHeader.ContentLength);
                m_SHXRecordHeader.Offset = GeneralFunctions.ToLittleEndian(m_SHXRecordHeader.Offset);

                bOK = true;
            }
            catch (Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }

            return bOK;
        }
        
        /// <summary>
        /// Seeks the .shp to a byte offset, reads the record header into m_SHPRecordHeader and
        /// returns whether it succeeded. It leaves the stream at the first content byte, the
        /// record's shape type, which is where every Generate method continues reading.
        /// </summary>
        private bool GetSHPRecordHeader(int offset)
        {
            bool bOK = false;

            try
            {
                // Get the record header
                byte[] rh = new byte[Marshal.SizeOf(m_SHPRecordHeader)];

                m_brSHP.BaseStream.Seek(offset, SeekOrigin.Begin);
                rh = m_brSHP.ReadBytes(rh.Length);

                m_SHPRecordHeader = (Type_SHP_RecordHeader)GeneralFunctions.RawDeserialize(rh, typeof(Type_SHP_RecordHeader));

                // Both fields are big-endian; ContentLength stays in words for RecordHolds to
                // double.
                m_SHPRecordHeader.ContentLength = GeneralFunctions.ToLittleEndian(m_SHPRecordHeader.ContentLength);
                m_SHPRecordHeader.RecordNumber = GeneralFunctions.ToLittleEndian(m_SHPRecordHeader.RecordNumber);

                bOK = true;
            }
            catch (Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }

            return bOK;
        }

        /// <summary>
        /// Tells whether the current record's declared content, ContentLength words times 2 bytes,
        /// holds at least byteCount bytes. Callers use it to bound counts read from the record and
        /// to detect optional trailing sections; the long arithmetic keeps large counts from
        /// overflowing. Example: a Point record declares 10 words, 20 bytes, exactly a 4-byte type
        /// and two 8-byte coordinates.
        /// </summary>
        private bool RecordHolds(long byteCount)
        {
            return byteCount >= 0 && byteCount <= (long)m_SHPRecordHeader.ContentLength * 2;
        }

        /// <summary>
        /// Checks a part-start array against the point count: each start must be no smaller than
        /// the previous one and no larger than nPoints, and since previous begins at 0 the first
        /// must be at least 0. Example: starts 0, 3, 5 with 7 points pass; 0, 5, 3 or 0, 8 fail. An
        /// empty array passes, though callers only pass arrays with at least one entry.
        /// </summary>
        private static bool PartsInRange(int[] aParts, int nPoints)
        {
            int previous = 0;
            foreach (int start in aParts)
            {
                if (start < previous || start > nPoints)
                    return false;
                previous = start;
            }
            return true;
        }
        #region Generate Points
        /// <summary>
        /// Builds Point objects for point and multipoint files. Each record is reached through its
        /// index entry and is skipped when the entry or header cannot be read, when the header's
        /// record number differs from the loop index, or when its type differs from the file's. Any
        /// exception discards everything collected and returns null.
        /// </summary>
        private Points GeneratePoints()
        {
            Points points = new Points();

            try
            {
                for (int index = 1; index <= m_RecordCount; index++)
                {
                    // Progress counts index entries, skipped ones included.
                    ImportForm.UpdateProgress(index, m_RecordCount);

                    if (GetSHXRecordHeader(index))
                    {
                        // The index offset is in 16-bit words; doubling it gives the byte position
                        // of the record header.
                        if (GetSHPRecordHeader(m_SHXRecordHeader.Offset * 2))
                        {
                            // Only a record whose header number equals its index position is read,
                            // so attribute row index - 1 is stamped only for a matching record.
                            if (m_SHPRecordHeader.RecordNumber == index)
                            {
                                // The record's own type is the first content field; after it the
                                // stream sits at the coordinates or, for multipoints, at the box.
                                ESRIShapeType shapeType = (ESRIShapeType)m_brSHP.ReadInt32();

                                if (shapeType == m_ShapeType)
                                {
                                    switch (shapeType)
                                    {
                                        case ESRIShapeType.Point:
                                        case ESRIShapeType.Point_Z:
                                        case ESRIShapeType.Point_M:
                                            #region Single Point
                                            {
                                                // Read point data
                                                double dX = m_brSHP.ReadDouble();
                                                // Z and M start at 0 and stay 0 unless the record
                                                // type carries them.
                                                double dY = m_brSHP.ReadDouble();
                                                double dZ = 0;
                                                double dM = 0;

                                                // A PointZ record holds the type, X, Y and Z, 28
                                                // bytes, and optionally an M value; 36 bytes of
                                                // content means M is present.
                                                if (shapeType == ESRIShapeType.Point_Z)
                                                {
                                                    dZ = m_brSHP.ReadDouble();
                                                    if (RecordHolds(36))
                                                        dM = m_brSHP.ReadDouble();
                                                }

                                                // A PointM record holds X, Y and M with no Z, so Z
                                                // stays 0.
                                                if (shapeType == ESRIShapeType.Point_M)
                                                {
                                                    dM = m_brSHP.ReadDouble();
                                                }

                                                // Convert coordinates to Latitude and Longitude
                                                ConvertPoint(ref dX, ref dY, ref dZ);

                                                // Create and add a point
                                                Point p = new Point(index, dX, dY, dZ, dM);
                                                // Only X, Y and Z went through ConvertPoint; M is
                                                // stored as read.
                                                points.Add(p);

                                                // The guard allows more records than .dbf rows, and
                                                // an empty table when there is no .dbf; row index -
                                                // 1 receives this point's ID.
                                                if (index <= m_dtAttributes.Rows.Count)
                                                    m_dtAttributes.Rows[index - 1][GlobalValues.FieldNames.UniqueID] = p.ID;
                                            }
                                            #endregion
                                            break;

                                        case ESRIShapeType.Multipoint:
                                        case ESRIShapeType.Multipoint_Z:
                                        case ESRIShapeType.Multipoint_M:
                                            #region Multi Point
                                            {
                                                // Get the bounding box
                                                Type_BoundingBox bb = new Type_BoundingBox();
                                                // The 32-byte box is read only to move the stream on
                                                // to the point count.
                                                byte[] bytes = new byte[Marshal.SizeOf(bb)];

                                                bytes = m_brSHP.ReadBytes(bytes.Length);
                                                bb = (Type_BoundingBox)GeneralFunctions.RawDeserialize(bytes, typeof(Type_BoundingBox));

                                                // Get the number of points, one dataset per point
                                                int nPoints = m_brSHP.ReadInt32();
                                                // Content must hold the 4-byte type, 32-byte box,
                                                // 4-byte count and 16 bytes per point, 40 + 16n in
                                                // all. Example: 3 points need 88 bytes, 44 words. A
                                                // negative or too-large count leaves the switch and
                                                // the record adds nothing.
                                                if (nPoints < 0 || !RecordHolds(40L + 16L * nPoints))
                                                {
                                                    break;
                                                }

                                                // Get the first cluster of data (x and y coordinates)
                                                for (int inner = 0; inner < nPoints; inner++)
                                                {
                                                    // Shape Point value array
                                                    double dX = m_brSHP.ReadDouble();
                                                    double dY = m_brSHP.ReadDouble();
                                                    double dZ = 0;
                                                    double dM = 0;

                                                    // Convert coordinates to Latitude and Longitude
                                                    ConvertPoint(ref dX, ref dY, ref dZ);

                                                    // Every point of the record becomes its own Point
                                                    // with its own ID, all tagged with the same record
                                                    // number.
                                                    Point p = new Point(index, dX, dY, dZ, dM);
                                                    points.Add(p);

                                                    // All points of one multipoint record share one
                                                    // attribute row, so each overwrites the same
                                                    // UniqueID cell and the last point's ID remains.
                                                    if (index <= m_dtAttributes.Rows.Count)
                                                        m_dtAttributes.Rows[index - 1][GlobalValues.FieldNames.UniqueID] = p.ID;
                                                }
                                                // the record's own points, for its Z and M arrays
                                                int firstPoint = points.Count - nPoints;
                                                // MultipointM adds a 16-byte measure range and 8
                                                // bytes per point after the XY array, 56 + 24n in
                                                // all; a shorter record leaves every measure at 0.
                                                // Example: 2 points need 104 bytes.
                                                if (shapeType == ESRIShapeType.Multipoint_M && RecordHolds(56L + 24L * nPoints))
                                                {
                                                    // Measure range
                                                    double dMMin = m_brSHP.ReadDouble();
                                                    double dMMax = m_brSHP.ReadDouble();

                                                    // Measure value array
                                                    for (int inner = 0; inner < nPoints; inner++)
                                                    {
                                                        double dM = m_brSHP.ReadDouble();
                                                        // The points just appended are the last nPoints
                                                        // entries, so firstPoint + inner addresses this
                                                        // record's point number inner.
                                                        Point p = (Point)points.ObjectList[firstPoint + inner];
                                                        p.Measure = dM;
                                                    }
                                                }

                                                // MultipointZ always carries its Z range and array,
                                                // so they are read without a length check. The Z
                                                // values replace the 0 that went through
                                                // ConvertPoint and are stored as read.
                                                if (shapeType == ESRIShapeType.Multipoint_Z)
                                                {
                                                    // Z-value range
                                                    double dZMin = m_brSHP.ReadDouble();
                                                    double dZMax = m_brSHP.ReadDouble();

                                                    // Z-value array
                                                    for (int inner = 0; inner < nPoints; inner++)
                                                    {
                                                        double dZ = m_brSHP.ReadDouble();
                                                        Point p = (Point)points.ObjectList[firstPoint + inner];
                                                        p.Altitude = dZ;
                                                    }
                                                }

                                                // The measure section of MultipointZ is optional and
                                                // follows the Z array: 40 + 16n for the XY part, 16
                                                // + 8n for Z and 16 + 8n for M gives 72 + 32n.
                                                if (shapeType == ESRIShapeType.Multipoint_Z && RecordHolds(72L + 32L * nPoints))
                                                {
                                                    // Measure range
                                                    double dMMin = m_brSHP.ReadDouble();
                                                    double dMMax = m_brSHP.ReadDouble();

                                                    // Measure value array
                                                    for (int inner = 0; inner < nPoints; inner++)
                                                    {
                                                        double dM = m_brSHP.ReadDouble();
                                                        Point p = (Point)points.ObjectList[firstPoint + inner];
                                                        p.Measure = dM;
                                                    }
                                                }
                                            }
                                            #endregion
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read past the end of the stream, or any other exception, drops all points
                // collected so far.
                points = null;
                GeneralFunctions.HandleError(ex);
            }

            return points;
        }
        #endregion

        #region Generate Lines
        /// <summary>
        /// Builds Line objects for polyline files, one Line per part, all parts of a record sharing
        /// a new GUID string as their line ID. Record lookup and skipping work as in
        /// GeneratePoints. A record's points are read part by part in file order, and its optional
        /// M and Z arrays are then applied to those same points in the same flat order.
        /// </summary>
        private Lines GenerateLines()
        {
            Lines lines = new Lines();

            try
            {
                for (int index = 1; index <= m_RecordCount; index++)
                {
                    ImportForm.UpdateProgress(index, m_RecordCount);
                    
                    if (GetSHXRecordHeader(index))
                    {
                        if (GetSHPRecordHeader(m_SHXRecordHeader.Offset * 2))
                        {
                            if (m_SHPRecordHeader.RecordNumber == index)
                            {
                                // The record's type comes first; the box, the two counts, the part
                                // starts and the points follow in that order.
                                ESRIShapeType shapeType = (ESRIShapeType)m_brSHP.ReadInt32();

                                if (shapeType == m_ShapeType)
                                {
                                    // The box values are read only to reach the counts after them
                                    // and are not used.
                                    Type_BoundingBox bb1 = new Type_BoundingBox();
                                    byte[] bytes = new byte[Marshal.SizeOf(bb1)];

                                    bytes = m_brSHP.ReadBytes(bytes.Length);
                                    bb1 = (Type_BoundingBox)GeneralFunctions.RawDeserialize(bytes, typeof(Type_BoundingBox));
                                    int nParts = m_brSHP.ReadInt32();
                                    int nPoints = m_brSHP.ReadInt32();
                                    // At least one part is required. The fixed prefix is 4 type +
                                    // 32 box + 4 + 4 count bytes = 44, then 4 bytes per part start
                                    // and 16 per point. Example: 2 parts and 5 points need 44 + 8
                                    // + 80 = 132 bytes.
                                    if (nParts > 0 && nPoints >= 0 && RecordHolds(44L + 4L * nParts + 16L * nPoints))
                                    {
                                        // One ID per record, shared by every part's Line and
                                        // written to the record's attribute row.
                                        String lineID = Guid.NewGuid().ToString();
                                        List<Line> lineList = new List<Line>();

                                        // The part-start array precedes all point data, so it is
                                        // read in full before any point.
                                        int[] aParts = new int[nParts];
                                        for (int i = 0; i < nParts; i++)
                                        {
                                            aParts[i] = m_brSHP.ReadInt32();
                                        }

                                        // Out-of-order or out-of-range starts skip the whole
                                        // record; continue moves to the next index, whose seek
                                        // repositions the stream.
                                        if (!PartsInRange(aParts, nPoints))
                                        {
                                            continue;
                                        }

                                        // Part shapeindex runs from its own start up to the next
                                        // part's start, and the last part up to nPoints. Example:
                                        // starts 0, 3 with 5 points give points 0 to 2 and 3 to 4.
                                        // Points are read sequentially from the stream, so the
                                        // starts only decide how many points each part takes.
                                        for (int shapeindex = 0; shapeindex < nParts; shapeindex++)
                                        {
                                            // The record number and the part's position are passed
                                            // with the shared ID.
                                            Line line = new Line(lineID, index, shapeindex);
                                            int nEnd;
                                            if (shapeindex == nParts - 1)
                                            {
                                                nEnd = nPoints;
                                            }
                                            else
                                            {
                                                nEnd = aParts[shapeindex + 1];
                                            }

                                            for (int inner = aParts[shapeindex]; inner < nEnd; inner++)
                                            {
                                                double dX = m_brSHP.ReadDouble();
                                                double dY = m_brSHP.ReadDouble();
                                                double dZ = 0;
                                                ConvertPoint(ref dX, ref dY, ref dZ);
                                                // Line points are built from the converted X and Y
                                                // only, without a record number.
                                                line.Points.Add(new Point(dX, dY));
                                            }
                                            lines.Add(line);
                                            lineList.Add(line);
                                        }

                                        // the record's own points, all its parts, for its Z and M arrays
                                        List<ImportObject> recordPoints = new List<ImportObject>();
                                        // Joining the parts in order rebuilds the file's flat
                                        // point order, so element inner of each M or Z array
                                        // belongs to recordPoints[inner].
                                        foreach (Line line in lineList)
                                        {
                                            recordPoints.AddRange(line.Points.ObjectList);
                                        }

                                        // PolylineM appends a 16-byte range and 8 bytes per point,
                                        // 60 + 4 per part + 24 per point in all; a shorter record
                                        // gets no measures assigned.
                                        if (shapeType == ESRIShapeType.Polyline_M && RecordHolds(60L + 4L * nParts + 24L * nPoints))
                                        {
                                            // Measure Range
                                            double dMMin = m_brSHP.ReadDouble();
                                            double dMMax = m_brSHP.ReadDouble();

                                            // Measure value array
                                            for (int inner = 0; inner < nPoints; inner++)
                                            {
                                                double dM = m_brSHP.ReadDouble();
                                                // The cast holds because every entry was created as
                                                // a Point in the part loop.
                                                Point p = (Point)recordPoints[inner];
                                                p.Measure = dM;
                                            }
                                        }

                                        // PolylineZ always has its Z section, read without a
                                        // length check; the values go into Altitude as read.
                                        if (shapeType == ESRIShapeType.Polyline_Z)
                                        {
                                            // Z-value range
                                            double dZMin = m_brSHP.ReadDouble();
                                            double dZMax = m_brSHP.ReadDouble();

                                            // Z-value array
                                            for (int inner = 0; inner < nPoints; inner++)
                                            {
                                                double dZ = m_brSHP.ReadDouble();
                                                Point p = (Point)recordPoints[inner];
                                                p.Altitude = dZ;
                                            }
                                        }

                                        // The optional M section after Z needs 76 + 4 per part +
                                        // 32 per point in all.
                                        if (shapeType == ESRIShapeType.Polyline_Z && RecordHolds(76L + 4L * nParts + 32L * nPoints))
                                        {
                                            // Measure range
                                            double dMMin = m_brSHP.ReadDouble();
                                            double dMMax = m_brSHP.ReadDouble();

                                            // Measure value array
                                            for (int inner = 0; inner < nPoints; inner++)
                                            {
                                                double dM = m_brSHP.ReadDouble();
                                                Point p = (Point)recordPoints[inner];
                                                p.Measure = dM;
                                            }
                                        }

                                        // Written once per record, after all parts, with the
                                        // shared line ID.
                                        if (index <= m_dtAttributes.Rows.Count)
                                        {
                                            m_dtAttributes.Rows[index - 1][GlobalValues.FieldNames.UniqueID] = lineID;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception all lines collected so far are dropped and null is returned.
                lines = null;
                GeneralFunctions.HandleError(ex);
            }

            return lines;
        }
        #endregion

        #region Generate Regions
        /// <summary>
        /// Same record walk, byte layout and bounds as GenerateLines, building Region objects for
        /// polygon files. Each part of a polygon record becomes its own Region, all parts sharing
        /// one GUID string that is also written to the record's attribute row.
        /// </summary>
        private Regions GenerateRegions()
        {
            Regions regions = new Regions();

            try
            {
                for (int index = 1; index <= m_RecordCount; index++)
                {
                    ImportForm.UpdateProgress(index, m_RecordCount);

                    if (GetSHXRecordHeader(index))
                    {
                        if (GetSHPRecordHeader(m_SHXRecordHeader.Offset * 2))
                        {
                            if (m_SHPRecordHeader.RecordNumber == index)
                            {
                                // Records of another type, including Null records, fail the next
                                // test and add nothing.
                                ESRIShapeType shapeType = (ESRIShapeType)m_brSHP.ReadInt32();

                                if (shapeType == m_ShapeType)
                                {
                                    Type_BoundingBox bb1 = new Type_BoundingBox();
                                    byte[] bytes = new byte[Marshal.SizeOf(bb1)];

                                    bytes = m_brSHP.ReadBytes(bytes.Length);
                                    bb1 = (Type_BoundingBox)GeneralFunctions.RawDeserialize(bytes, typeof(Type_BoundingBox));
                                    int nParts = m_brSHP.ReadInt32();
                                    int nPoints = m_brSHP.ReadInt32();
                                    // Same prefix bound as for polylines: 44 + 4 per part + 16 per
                                    // point.
                                    if (nParts > 0 && nPoints >= 0 && RecordHolds(44L + 4L * nParts + 16L * nPoints))
                                    {
                                        String regionID = Guid.NewGuid().ToString();
                                        List<Region> regionList = new List<Region>();

                                        int[] aParts = new int[nParts];
                                        for (int i = 0; i < nParts; i++)
                                        {
                                            aParts[i] = m_brSHP.ReadInt32();
                                        }

                                        // A bad part array skips the record, as in GenerateLines.
                                        if (!PartsInRange(aParts, nPoints))
                                        {
                                            continue;
                                        }

                                        // Part boundaries are derived as in GenerateLines: each
                                        // part ends where the next starts, the last at nPoints.
                                        for (int shapeindex = 0; shapeindex < nParts; shapeindex++)
                                        {
                                            Region region = new Region(regionID, index, shapeindex);
                                            int nEnd;
                                            if (shapeindex == nParts - 1)
                                            {
                                                nEnd = nPoints;
                                            }
                                            else
                                            {
                                                nEnd = aParts[shapeindex + 1];
                                            }

                                            for (int inner = aParts[shapeindex]; inner < nEnd; inner++)
                                            {
                                                double dX = m_brSHP.ReadDouble();
                                                double dY = m_brSHP.ReadDouble();
                                                double dZ = 0;
                                                ConvertPoint(ref dX, ref dY, ref dZ);
                                                // Region points hold only the converted X and Y.
                                                region.Points.Add(new Point(dX, dY));
                                            }
                                            regions.Add(region);
                                            regionList.Add(region);
                                        }

                                        // the record's own points, all its parts, for its Z and M arrays
                                        List<ImportObject> recordPoints = new List<ImportObject>();
                                        foreach (Region region in regionList)
                                        {
                                            // Concatenation restores the flat point order that the
                                            // M and Z arrays follow.
                                            recordPoints.AddRange(region.Points.ObjectList);
                                        }

                                        // PolygonM bound: 60 + 4 per part + 24 per point.
                                        if (shapeType == ESRIShapeType.Polygon_M && RecordHolds(60L + 4L * nParts + 24L * nPoints))
                                        {
                                            // Measure Range
                                            double dMMin = m_brSHP.ReadDouble();
                                            double dMMax = m_brSHP.ReadDouble();

                                            // Measure value array
                                            for (int inner = 0; inner < nPoints; inner++)
                                            {
                                                double dM = m_brSHP.ReadDouble();
                                                Point p = (Point)recordPoints[inner];
                                                p.Measure = dM;
                                            }
                                        }

                                        // PolygonZ's Z range and array are read unconditionally.
                                        if (shapeType == ESRIShapeType.Polygon_Z)
                                        {
                                            // Z-value range
                                            double dZMin = m_brSHP.ReadDouble();
                                            double dZMax = m_brSHP.ReadDouble();

                                            // Z-value array
                                            for (int inner = 0; inner < nPoints; inner++)
                                            {
                                                double dZ = m_brSHP.ReadDouble();
                                                Point p = (Point)recordPoints[inner];
                                                p.Altitude = dZ;
                                            }
                                        }

                                        // Optional M after Z: 76 + 4 per part + 32 per point.
                                        if (shapeType == ESRIShapeType.Polygon_Z && RecordHolds(76L + 4L * nParts + 32L * nPoints))
                                        {
                                            // Measure range
                                            double dMMin = m_brSHP.ReadDouble();
                                            double dMMax = m_brSHP.ReadDouble();

                                            // Measure value array
                                            for (int inner = 0; inner < nPoints; inner++)
                                            {
                                                double dM = m_brSHP.ReadDouble();
                                                Point p = (Point)recordPoints[inner];
                                                p.Measure = dM;
                                            }
                                        }

                                        // The record's attribute row receives the region ID shared
                                        // by all its parts.
                                        if (index <= m_dtAttributes.Rows.Count)
                                        {
                                            m_dtAttributes.Rows[index - 1][GlobalValues.FieldNames.UniqueID] = regionID;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception all regions collected so far are dropped and null is returned.
                regions = null;
                GeneralFunctions.HandleError(ex);
            }

            return regions;
        }
        #endregion

        /// <summary>
        /// Loads the .dbf beside the shapefile into a table, or returns an empty table with no
        /// columns when there is none. UniqueID, Latitude and Longitude columns are added before
        /// filling; UniqueID is later stamped by the Generate methods and made the primary key by
        /// GetObjects. The table name is the file's base name made unique against dataset names
        /// already in use.
        /// </summary>
        private DataTable GetAttributeData()
        {
            DataTable dt = new DataTable();

            try
            {
                string dbfFileName = Path.ChangeExtension(m_shpFileName, ".dbf");
                string objectSetName = Path.GetFileNameWithoutExtension(m_shpFileName);

                // With no .dbf the table stays columnless, which GetObjects reads as having no
                // attributes.
                if (File.Exists(dbfFileName))
                {
                    dt.Columns.Add(GlobalValues.FieldNames.UniqueID, typeof(System.String));
                    dt.Columns.Add(GlobalValues.FieldNames.Latitude, typeof(System.Double));
                    dt.Columns.Add(GlobalValues.FieldNames.Longitude, typeof(System.Double));
                    GeneralFunctions.FillDataTableFromDBASE(ref dt, dbfFileName);
                    List<string> existingNames = Connect_Internal.obj.ExistingDatasetNames;
                    // The list of existing names is fetched just before naming, so the name is
                    // unique against the datasets known at this point.
                    dt.TableName = VisioShapeSheetHelpers.MakeThisNameUnique(objectSetName, existingNames);
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }

            return dt;
        }

        /// <summary>
        /// Prepares the source and destination ProLat handles used by ConvertPoint. The destination
        /// is WGS84 latitude/longitude. With a .prj, the source comes first from ProLat's own .prj
        /// conversion; if that reports an error, from a FIPS state-plane zone in the PROJCS name;
        /// and failing that, from parameters picked out of the .prj text by projection type.
        /// Without a .prj the source is WGS84 too. Exceptions are reported and leave whichever
        /// handles were already set.
        /// </summary>
        private void InitPointConverter()
        {
            try
            {
                // The DLL path is set before any definition call.
                ProLatDLL.ProLatSetFilePath(GeneralFunctions.AppPath + "ProLatDLL");
                m_DestCoordHandle = ProLatDLL.ProLatDefineLatLong("WGS84");

                string prjFileName = Path.ChangeExtension(m_shpFileName, GlobalValues.FileExtensions.ESRI_PRJ);
                if (File.Exists(prjFileName))
                {
                    string textLine = String.Empty;
                    using (StreamReader sr = File.OpenText(prjFileName))
                    {
                        textLine = sr.ReadToEnd();
                    }

                    StringBuilder sbCmd = new StringBuilder(2048);
                    // The converted definition is written into a 2048-character buffer; a result
                    // of 0 means success.
                    int errNo = ProLatDLL.ProLatConvertPRJToStr(textLine, sbCmd, sbCmd.Capacity);
                    if (errNo == 0)
                    {
                        // The string becomes a new custom definition, which ProLatDefineCustom
                        // then finalizes; its return value replaces the handle.
                        m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, sbCmd.ToString());
                        m_SourceCoordHandle = ProLatDLL.ProLatDefineCustom(m_SourceCoordHandle);
                    }
                    else
                    {
                        // SetFIPSCoordSystem only sets the handle when it finds and parses a zone
                        // number, so a 0 handle afterwards calls for the parameter-based fallback.
                        SetFIPSCoordSystem(textLine);

                        if (m_SourceCoordHandle == 0)
                        {
                            // Only lcc, omerc and tmerc have dedicated builders. Every other key
                            // GetProjection returns, utm and merc included, goes to the latlong
                            // builder, which adds the same datum, origin, offset, scale and unit
                            // parameters under proj=latlong.
                            string projection = GetProjection(textLine);
                            switch (projection)
                            {
                                case "lcc":
                                    SetProjection_lcc(textLine);
                                    break;
                                case "omerc":
                                    SetProjection_omerc(textLine);
                                    break;
                                case "tmerc":
                                    SetProjection_tmerc(textLine);
                                    break;
                                default:
                                    SetProjection_latlong(textLine);
                                    break;
                            }
                            // Finalizing must return the same handle; any other value is logged as
                            // a ProLat error, and the handle is kept either way.
                            if (m_SourceCoordHandle != 0)
                            {
                                int handle = ProLatDLL.ProLatDefineCustom(m_SourceCoordHandle);
                                if (handle != m_SourceCoordHandle)
                                {
                                    GetProLatErr();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a .prj, source and destination are both WGS84 latitude/longitude.
                    m_SourceCoordHandle = ProLatDLL.ProLatDefineLatLong("WGS84");
                }
            }
            catch (Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
        }

        /// <summary>
        /// Starts a custom definition with proj=latlong and appends each parameter the .prj
        /// supplies. CustomAdd with handle 0 creates the definition and returns its handle; later
        /// calls with that handle append to it and return the handle on success, so any other
        /// return is logged. A parameter missing from the .prj comes back empty and is skipped; the
        /// datum is always added because GetDatum never returns an empty string.
        /// </summary>
        private void SetProjection_latlong(string textLine)
        {
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=latlong");

            int errNo = 0;
            string datum = GetDatum(textLine);
            if (datum.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + datum);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            // Central_Meridian maps to lon_0; the value text is passed on exactly as written in
            // the .prj.
            string Central_Meridian = GetPrjValue(textLine, "PARAMETER", "Central_Meridian");
            if (Central_Meridian.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_0=" + Central_Meridian);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Latitude_Of_Origin = GetPrjValue(textLine, "PARAMETER", "Latitude_Of_Origin");
            if (Latitude_Of_Origin.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + Latitude_Of_Origin);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            // False easting and northing become x_0 and y_0, in the file's linear unit as written.
            string False_Easting = GetPrjValue(textLine, "PARAMETER", "False_Easting");
            if (False_Easting.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + False_Easting);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string False_Northing = GetPrjValue(textLine, "PARAMETER", "False_Northing");
            if (False_Northing.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + False_Northing);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Scale_Factor = GetPrjValue(textLine, "PARAMETER", "Scale_Factor");
            if (Scale_Factor.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "k_0=" + Scale_Factor);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            // The unit is the PROJCS linear unit as normalized by GetUnits; a .prj without PROJCS
            // gives an empty unit and none is added.
            string unit = GetUnits(textLine);
            if (unit.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + unit);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }
        }

        /// <summary>
        /// Builds a transverse Mercator definition with the same parameter set and error handling
        /// as SetProjection_latlong: datum, lon_0, lat_0, x_0, y_0, k_0 and unit.
        /// </summary>
        private void SetProjection_tmerc(string textLine)
        {
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=tmerc");

            int errNo = 0;
            string datum = GetDatum(textLine);
            if (datum.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + datum);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Central_Meridian = GetPrjValue(textLine, "PARAMETER", "Central_Meridian");
            if (Central_Meridian.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_0=" + Central_Meridian);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Latitude_Of_Origin = GetPrjValue(textLine, "PARAMETER", "Latitude_Of_Origin");
            if (Latitude_Of_Origin.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + Latitude_Of_Origin);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string False_Easting = GetPrjValue(textLine, "PARAMETER", "False_Easting");
            if (False_Easting.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + False_Easting);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string False_Northing = GetPrjValue(textLine, "PARAMETER", "False_Northing");
            if (False_Northing.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + False_Northing);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Scale_Factor = GetPrjValue(textLine, "PARAMETER", "Scale_Factor");
            if (Scale_Factor.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "k_0=" + Scale_Factor);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string unit = GetUnits(textLine);
            if (unit.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + unit);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }
        }

        /// <summary>
        /// Builds a Lambert conformal conic definition. Besides datum, meridian, origin latitude,
        /// offsets and unit, it passes the two standard parallels as lat_1 and lat_2, and adds no
        /// scale factor.
        /// </summary>
        private void SetProjection_lcc(string textLine)
        {
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=lcc");

            int errNo = 0;
            string datum = GetDatum(textLine);
            if (datum.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + datum);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Central_Meridian = GetPrjValue(textLine, "PARAMETER", "Central_Meridian");
            if (Central_Meridian.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_0=" + Central_Meridian);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Standard_Parallel_1 = GetPrjValue(textLine, "PARAMETER", "Standard_Parallel_1");
            if (Standard_Parallel_1.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_1=" + Standard_Parallel_1);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Standard_Parallel_2 = GetPrjValue(textLine, "PARAMETER", "Standard_Parallel_2");
            if (Standard_Parallel_2.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_2=" + Standard_Parallel_2);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Latitude_Of_Origin = GetPrjValue(textLine, "PARAMETER", "Latitude_Of_Origin");
            if (Latitude_Of_Origin.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + Latitude_Of_Origin);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string False_Easting = GetPrjValue(textLine, "PARAMETER", "False_Easting");
            if (False_Easting.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + False_Easting);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string False_Northing = GetPrjValue(textLine, "PARAMETER", "False_Northing");
            if (False_Northing.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + False_Northing);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string unit = GetUnits(textLine);
            if (unit.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + unit);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }
        }

        /// <summary>
        /// Builds an oblique Mercator definition. With an Azimuth parameter it uses the center
        /// form: alpha, lonc from Longitude_Of_Center and lat_0 from Latitude_Of_Center. Without
        /// one it uses the two-point form, lon_1/lat_1 and lon_2/lat_2 from the standard meridians
        /// and parallels. Datum, scale factor, offsets and unit are added in both cases.
        /// </summary>
        private void SetProjection_omerc(string textLine)
        {
            m_SourceCoordHandle = ProLatDLL.ProLatCustomAdd(0, "proj=omerc");

            int errNo = 0;
            string datum = GetDatum(textLine);
            if (datum.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "datum=" + datum);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Scale_Factor = GetPrjValue(textLine, "PARAMETER", "Scale_Factor");
            if (Scale_Factor.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "k_0=" + Scale_Factor);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string Azimuth = GetPrjValue(textLine, "PARAMETER", "Azimuth");

            // Azimuth alone decides which parameter family is looked up; the other family is
            // ignored even if present.
            if (Azimuth.Length == 0)
            {
                string Standard_Meridian_1 = GetPrjValue(textLine, "PARAMETER", "Standard_Meridian_1");
                if (Standard_Meridian_1.Length != 0)
                {
                    errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_1=" + Standard_Meridian_1);
                    if (errNo != m_SourceCoordHandle)
                    {
                        GetProLatErr();
                    }
                }

                string Standard_Parallel_1 = GetPrjValue(textLine, "PARAMETER", "Standard_Parallel_1");
                if (Standard_Parallel_1.Length != 0)
                {
                    errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_1=" + Standard_Parallel_1);
                    if (errNo != m_SourceCoordHandle)
                    {
                        GetProLatErr();
                    }
                }

                string Standard_Meridian_2 = GetPrjValue(textLine, "PARAMETER", "Standard_Meridian_2");
                if (Standard_Meridian_2.Length != 0)
                {
                    errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lon_2=" + Standard_Meridian_2);
                    if (errNo != m_SourceCoordHandle)
                    {
                        GetProLatErr();
                    }
                }

                string Standard_Parallel_2 = GetPrjValue(textLine, "PARAMETER", "Standard_Parallel_2");
                if (Standard_Parallel_2.Length != 0)
                {
                    errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_2=" + Standard_Parallel_2);
                    if (errNo != m_SourceCoordHandle)
                    {
                        GetProLatErr();
                    }
                }
            }
            else
            {
                // The azimuth is added before the center values, and each step is checked against
                // the handle as elsewhere.
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "alpha=" + Azimuth);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }

                string Longitude_Of_Center = GetPrjValue(textLine, "PARAMETER", "Longitude_Of_Center");
                if (Longitude_Of_Center.Length != 0)
                {
                    errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lonc=" + Longitude_Of_Center);
                    if (errNo != m_SourceCoordHandle)
                    {
                        GetProLatErr();
                    }
                }

                string Latitude_Of_Center = GetPrjValue(textLine, "PARAMETER", "Latitude_Of_Center");
                if (Latitude_Of_Center.Length != 0)
                {
                    errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "lat_0=" + Latitude_Of_Center);
                    if (errNo != m_SourceCoordHandle)
                    {
                        GetProLatErr();
                    }
                }
            }

            string False_Easting = GetPrjValue(textLine, "PARAMETER", "False_Easting");
            if (False_Easting.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "x_0=" + False_Easting);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string False_Northing = GetPrjValue(textLine, "PARAMETER", "False_Northing");
            if (False_Northing.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "y_0=" + False_Northing);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }

            string unit = GetUnits(textLine);
            if (unit.Length != 0)
            {
                errNo = ProLatDLL.ProLatCustomAdd(m_SourceCoordHandle, "unit=" + unit);
                if (errNo != m_SourceCoordHandle)
                {
                    GetProLatErr();
                }
            }
        }

        /// <summary>
        /// Closes both handles; GetObjects calls it once generation is done.
        /// </summary>
        private void CleanUpPointConverter()
        {
            ProLatDLL.ProLatClose(m_DestCoordHandle);
            ProLatDLL.ProLatClose(m_SourceCoordHandle);
        }

        /// <summary>
        /// Transforms one point in place from the source system to WGS84; the last argument is the
        /// point count. A nonzero result is logged, and the values are left as ProLat returns them,
        /// so the caller still adds the point.
        /// </summary>
        private void ConvertPoint(ref double xValue, ref double yValue, ref double zValue)
        {
            int errNo = ProLatDLL.ProLatTransform(m_SourceCoordHandle, m_DestCoordHandle, ref xValue, ref yValue, ref zValue, 1);
            if (errNo != 0)
            {
                GetProLatErr();
            }
        }

        /// <summary>
        /// Formats the current ProLat error number and its message, read into a 256-character
        /// buffer, and appends it with a line break to m_Errors for GetObjects to show later.
        /// Nothing is thrown, so processing continues after every error.
        /// </summary>
        private void GetProLatErr()
        {
            StringBuilder sb = new StringBuilder(256);
            ProLatDLL.ProLatStrErr(ProLatDLL.ProLatGetErrNo(), sb, sb.Capacity);
            string errMsg = "ProLat DLL Error: " + ProLatDLL.ProLatGetErrNo() + " Message: " + sb;

            m_Errors.Append(errMsg);
            m_Errors.Append("\r\n");
        }

        /// <summary>
        /// Tries to define the source as a state-plane system from the PROJCS name. The name is
        /// split on underscores and the token after the first one containing FIPS is taken as the
        /// zone. Example: a name ending in _FIPS_4203_Feet gives zone 4203, which ProLatDefineSPCS
        /// gets with GetDatum's and GetUnits' results. A zone that does not parse as an integer is
        /// ignored and the handle stays unchanged.
        /// </summary>
        private void SetFIPSCoordSystem(string textLine)
        {
            string PROJCSvalue = GetPrjValue(textLine, "PROJCS");
            if (PROJCSvalue.Length != 0)
            {
                string[] values = PROJCSvalue.Split('_');
                string zone = String.Empty;

                // Stopping one short of the end keeps values[i + 1] in range; FIPS as the last
                // token yields no zone.
                for (int i = 0; i < values.Length - 1; i++)
                {
                    string key = values[i];
                    // The test is a case-insensitive substring match, so a token such as FIPSZONE
                    // also qualifies.
                    if (key.Trim().ToUpper().IndexOf("FIPS") != -1)
                    {
                        zone = values[i + 1];
                        break;
                    }
                }

                if (zone.Length != 0)
                {
                    try
                    {
                        int zoneNumber = Int32.Parse(zone);
                        string datum = GetDatum(textLine);
                        string unit = GetUnits(textLine);

                        // Exceptions here, from parsing or from the call, are swallowed so
                        // InitPointConverter can fall back to the projection builders.
                        m_SourceCoordHandle = ProLatDLL.ProLatDefineSPCS(datum, zoneNumber, unit);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Maps the PROJECTION name to a short projection key, defaulting to latlong when the name
        /// is missing or unmatched. Underscores become spaces and the name is uppercased before the
        /// switch. Example: Transverse_Mercator becomes TRANSVERSE MERCATOR and gives tmerc;
        /// Lambert_Conformal_Conic gives lcc.
        /// </summary>
        private string GetProjection(string textLine)
        {
            string projection = "latlong";
            string projValue = GetPrjValue(textLine, "PROJECTION");
            projValue = projValue.Replace("_", " ");

            switch (projValue.ToUpper())
            {
                case "ALBERS EQUAL AREA":
                case "AEA":
                    projection = "aea";
                    break;
                case "AZIMUTHAL EQUIDISTANT":
                case "AEQD":
                    projection = "aeqd";
                    break;
                case "AIRY":
                    projection = "airy";
                    break;
                case "AITOFF":
                    projection = "aitoff";
                    break;
                case "MOD. STEREOGRAPHICS OF ALASKA":
                case "ALSK":
                    projection = "alsk";
                    break;
                case "ASPIAN GLOBULAR I":
                case "ASPIAN":
                    projection = "aspian";
                    break;
                case "AUGUST EPICYCLOIDAL":
                case "august":
                    projection = "august";
                    break;
                case "BACON GLOBULAR":
                case "bacon":
                    projection = "bacon";
                    break;
                case "BIPOLAR CONIC OF WESTERN HEMISPHERE":
                case "bipc":
                    projection = "bipc";
                    break;
                case "BOGGS EUMORPHIC":
                case "boggs":
                    projection = "boggs";
                    break;
                case "BONNE":
                case "bonne":
                    projection = "bonne";
                    break;
                case "CASSINI":
                case "cass":
                    projection = "cass";
                    break;
                case "CENTRAL CYLINDRICAL":
                case "cc":
                    projection = "cc";
                    break;
                case "EQUAL AREA CYLINDRICAL":
                case "cea":
                    projection = "cea";
                    break;
                case "KAVRAISKY VII":
                case "KAV7":
                    projection = "kav7";
                    break;
                case "KROVAK":
                    projection = "krovak";
                    break;
                case "LAMBERT AZIMUTHAL EQUAL AREA":
                case "LAEA":
                    projection = "laea";
                    break;
                case "LAMBERT CONFORMAL CONIC":
                case "LCC":
                    projection = "lcc";
                    break;
                case "LAMBERT CONFORMAL CONIC ALTERNATIVE":
                case "LCCA":
                    projection = "lcca";
                    break;
                case "LATLONG":
                case "LAT LONG":
                case "LAT/LONG":
                case "LATITUDE LONGITUDE":
                case "LATITUDE/LONGITUDE":
                    projection = "latlong";
                    break;
                case "MERCATOR":
                case "MERC":
                    projection = "merc";
                    break;
                case "ORTHOGRAPHIC":
                case "ORTHO":
                    projection = "ortho";
                    break;
                case "TRANSVERSE MERCATOR":
                    projection = "tmerc";
                    break;
                case "UNIVERSAL TRANSVERSE MERCATOR":
                case "UNIVERSAL TRANSVERSE MERCATOR (UTM)":
                case "UTM":
                    projection = "utm";
                    break;
                // The Hotine natural-origin name also reaches the omerc builder, which takes the
                // Azimuth branch when the .prj gives an azimuth.
                case "OBLIQUE MERCATOR": 
                case "HOTINE OBLIQUE MERCATOR AZIMUTH NATURAL ORIGIN":
                case "OMERC":
                    projection = "omerc";
                    break;
            }

            return projection;
        }

        /// <summary>
        /// Reduces the DATUM name to a datum key, WGS84 when absent or unrecognized. Digits are
        /// tested first, in the order 84, 83, 27, so D_WGS_1984 gives WGS84, D_North_American_1983
        /// gives NAD83 and D_North_American_1927 gives NAD27. Only names containing none of those
        /// digits reach the switch, which matches four names after underscores become spaces and
        /// the text is uppercased.
        /// </summary>
        private string GetDatum(string textLine)
        {
            string datum = "WGS84";
            string datumValue = GetPrjValue(textLine, "DATUM");
            // The first hit wins, so a name containing both 84 and 27 gives WGS84.
            if (datumValue.IndexOf("84") != -1)
            {
                datum = "WGS84";
            }
            else if (datumValue.IndexOf("83") != -1)
            {
                datum = "NAD83";
            }
            else if (datumValue.IndexOf("27") != -1)
            {
                datum = "NAD27";
            }
            else
            {
                datumValue = datumValue.Replace("_", " ");
                switch (datumValue.ToUpper())
                {
                    case "POTSDAM":
                        datum = "potsdam";
                        break;
                    case "CARTHAGE":
                        datum = "carthage";
                        break;
                    case "HERMANNSKOGEL":
                        datum = "hermannskogel";
                        break;
                    case "IRE65":
                        datum = "ire65";
                        break;
                }
            }

            return datum;
        }

        /// <summary>
        /// Finds the linear unit of a projected system and converts it to a short unit key, or
        /// returns an empty string when there is no PROJCS or no UNIT. The greedy .* makes the
        /// match take the last UNIT[" after PROJCS, which passes over the angular unit of a nested
        /// GEOGCS when the linear unit comes after it.
        /// </summary>
        string GetUnits(string textLine)
        {
            string unit = String.Empty;
            string unitValue = String.Empty;
            string regExPattern = "PROJCS\\[.*UNIT\\[\\\"([^\\\"]*)";

            Match match = Regex.Match(textLine, regExPattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                // The last group is the single capture group: the unit name up to the next quote.
                unitValue = match.Groups[match.Groups.Count - 1].ToString();
            }

            if (unitValue.Length != 0)
            {
                // The name is uppercased, underscores and hyphens become spaces and dots are
                // dropped. Example: U.S._Feet becomes US FEET and gives us-ft, and Foot_US becomes
                // FOOT US, also us-ft.
                string val = unitValue.ToUpper();
                val = val.Replace("_", " ");
                val = val.Replace("-", " ");
                val = val.Replace(".", String.Empty);

                if (val == "KILOMETER" || val == "KILOMETERS")
                {
                    unit = "km";
                }
                else if (val == "METER" || val == "METERS")
                {
                    unit = "m";
                }
                else if (val == "DECIMETER" || val == "DECIMETERS")
                {
                    unit = "dm";
                }
                else if (val == "CENTIMETER" || val == "CENTIMETERS")
                {
                    unit = "cm";
                }
                else if (val == "MILLIMETER" || val == "MILLIMETERS")
                {
                    unit = "mm";
                }
                else if (val == "NAUTICAL MILE" || val == "NAUTICAL MILES")
                {
                    unit = "kmi";
                }
                else if (val == "INCH" || val == "INCHES")
                {
                    unit = "in";
                }
                else if (val == "FEET" || val == "FOOT")
                {
                    unit = "ft";
                }
                else if (val == "YARD" || val == "YARDS")
                {
                    unit = "yd";
                }
                else if (val == "MILE" || val == "MILES")
                {
                    unit = "mi";
                }
                else if (val == "FATHOM" || val == "FATHOMS")
                {
                    unit = "fath";
                }
                else if (val == "CHAIN" || val == "CHAINS")
                {
                    unit = "ch";
                }
                else if (val == "LINK" || val == "LINKS")
                {
                    unit = "link";
                }
                else if (val == "IN US" || val == "INCH US" || val == "INCHES US" || val == "US IN" || val == "US INCH" || val == "US INCHES")
                {
                    unit = "us-in";
                }
                else if (val == "FT US" || val == "FOOT US" || val == "FEET US" || val == "US FT" || val == "US FOOT" || val == "US FEET")
                {
                    unit = "us-ft";
                }
                else if (val == "YD US" || val == "YARD US" || val == "YARDS US" || val == "US YD" || val == "US YARD" || val == "US YARDS")
                {
                    unit = "us-yd";
                }
                else if (val == "CH US" || val == "CHAIN US" || val == "CHAINS US" || val == "US CH" || val == "US CHAIN" || val == "US CHAINS")
                {
                    unit = "us-ch";
                }
                else
                {
                    // An unrecognized name is passed on lowercased but otherwise as written in the
                    // .prj.
                    unit = unitValue.ToLower();
                }
            }

            return unit;
        }

        /// <summary>
        /// Returns the first quoted name after attributeName[ in the .prj text, matched
        /// case-insensitively, or an empty string. Example: PROJECTION["Transverse_Mercator"] gives
        /// Transverse_Mercator. attributeName is inserted into the pattern unescaped, so it has to
        /// be plain text without regex metacharacters.
        /// </summary>
        private string GetPrjValue(string text, string attributeName)
        {
            String returnValue = String.Empty;
            string regExPattern = "{0}\\[\\\"([^\"]*)\\\".*$";
            regExPattern = String.Format(regExPattern, attributeName);

            Match match = Regex.Match(text, regExPattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                // The last group is the single capture, the characters between the quotes.
                returnValue = match.Groups[match.Groups.Count - 1].ToString();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the text between the comma and the first closing bracket of the entry
        /// prefix["name"...], matched case-insensitively, or an empty string. Example:
        /// PARAMETER["False_Easting",500000.0] gives 500000.0. The quotes around name require an
        /// exact name, so Standard_Parallel_1 does not match Standard_Parallel_10; [^,]* allows
        /// extra text before the comma and the lazy .*? stops at the first ].
        /// </summary>
        private string GetPrjValue(string text, string parameterPrefix, string parameterName)
        {
            String returnValue = String.Empty;
            string regExPattern = "{0}\\[\"{1}\"[^,]*,(.*?)\\]";
            regExPattern = String.Format(regExPattern, parameterPrefix, parameterName);

            Match match = Regex.Match(text, regExPattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                // The captured text is returned untrimmed and unparsed; callers pass it on
                // verbatim.
                returnValue = match.Groups[match.Groups.Count - 1].ToString();
            }

            return returnValue;
        }
    }
}
