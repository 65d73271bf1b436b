/*
 * Static helpers shared across the add-in: error display, initial paths for file dialogs, Win32
 * path and window calls, reading dBASE files through OLE DB, writing a DataTable as delimited
 * text, reflection search and copy, raw struct marshalling, and COM release. Most methods catch
 * their own exceptions and show them through HandleError, so callers get a default result such as
 * null or false instead of an exception. GetMapPointWindowHandle works with
 * FindWindowHandleByCaption to find MapPoint's main window by briefly giving it a unique caption.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Data;
using System.Net;
using System.Data.OleDb;
using System.Text;
using System.Runtime.InteropServices;
using MapPoint;
using Jalteren.ZalbeRo.Properties;
using Jalteren.LanroviaHelpers.Windows;

namespace Jalteren.ZalbeRo
{
    internal sealed class GeneralFunctions
    {
        /// <summary>
        /// Retrieves the long path name of a specified short path.
        /// </summary>
        /// <param name="shortname">The name of a file or path.</param>
        /// <param name="longnamebuff">A pointer to a buffer to receive the long path name.</param>
        /// <param name="bufferSize">The size, in characters, of the long path name buffer.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        private static extern uint GetLongPathName(string shortname, StringBuilder longnamebuff,
             uint bufferSize);

        /// <summary>
        /// Retrieves the short path for the specified path. (i.e. C:\\Program Files\XXX\XXX)
        /// </summary>
        /// <param name="path">File or directory whose path name is to be returned as a short path. The
        /// specified path is relative to the current directory.</param>
        /// <param name="shortPath">Pointer to the buffer that contains the path as short path. If the function fails,
        /// the contents of the buffer pointed to by the lpszShortPath parameter are undefined.</param>
        /// <param name="shortPathLength">Size, in characters, of a buffer to receive the path as short path.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName(
            [MarshalAs(UnmanagedType.LPTStr)]
                   string path, 
            [MarshalAs(UnmanagedType.LPTStr)]
                   StringBuilder shortPath,
                   int shortPathLength);

        /// <summary>
        /// Displays an error message.
        /// </summary>
        /// <param name="ex"></param>
        public static void ShowException(System.Exception ex)
        {
            // The add-in's own exceptions show their stored message and caption. Any other
            // exception shows its full ToString, including type and stack trace, under the shared
            // resource caption.
            if(ex is ZalbeRoGeneralException)
		    {
                ZalbeRoGeneralException GeneralException = (ZalbeRoGeneralException)ex;
			    MessageBox.Show(GeneralException.Message, GeneralException.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
		    else
		    {
                MessageBox.Show(ex.ToString(), Resources.MessageCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		    }
        }

        #region GeneralFunctions PROPERTIES
        internal static string AppPath
        {
            get
            {
                // Location of the executing add-in assembly. The folder is returned with a
                // trailing separator, so callers can append a file name directly, as in AppPath +
                // "blank.ico".
                string appname = Assembly.GetExecutingAssembly().Location;
                string appPath = Path.GetDirectoryName(appname);
                if (!appPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    appPath += Path.DirectorySeparatorChar;
                }

                return appPath;
            }
        }

        #endregion

        #region GeneralFunctions Methods
        internal static void HandleError(System.Exception ex)
        {
            ShowException(ex);
        }

        /// <summary>
        /// Depth-first search that returns the first object of exactly objectType whose public
        /// field or property named propertyName equals propertyValue. Fields are tried before
        /// properties. Only array-typed members are searched further; other reference members are
        /// not followed. Any exception, such as one thrown while reading a property value, ends the
        /// search with a message and null.
        /// </summary>
        internal static object FindObject(object parentObj, Type objectType, string propertyName, object propertyValue)
        {
            object foundObj = null;
            try
            {
                #region fields
                FieldInfo[] fis = parentObj.GetType().GetFields();
                foreach (FieldInfo fi in fis)
                {
                    string fieldName = fi.Name;
                    object fieldValue = fi.GetValue(parentObj);
                    bool isArray = fi.FieldType.IsArray;
                    foundObj = FindObject(parentObj, objectType, propertyName, propertyValue, fieldName, fieldValue, isArray);
                    if (foundObj != null)
                        break;
                }
                #endregion
                #region properties
                if (foundObj == null)
                {

                    PropertyInfo[] pis = parentObj.GetType().GetProperties();
                    foreach (PropertyInfo pi in pis)
                    {
                        // an indexer has no one value to compare
                        if (pi.GetIndexParameters().Length != 0)
                            continue;
                        string fieldName = pi.Name;
                        object fieldValue = pi.GetValue(parentObj, null);
                        bool isArray = pi.PropertyType.IsArray;
                        foundObj = FindObject(parentObj, objectType, propertyName, propertyValue, fieldName, fieldValue, isArray);
                        if (foundObj != null)
                            break;
                    }
                }
                #endregion
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
            return foundObj;
        }

        private static object FindObject(object parentObj, Type objectType, string propertyName, object propertyValue, string fieldName, object fieldValue, bool isArray)
        {
            object foundObject = null;
            try
            {
                // The type check needs an exact match, so subclasses of objectType never match.
                // Equals is called on propertyValue, so a null propertyValue ends in the catch.
                if (objectType == parentObj.GetType() && propertyName == fieldName && propertyValue.Equals(
                    fieldValue))
                {
                    foundObject = parentObj;
                }
                else if (isArray == true && fieldValue != null)
                {
                    // Recurses into each array element through the public overload, searching that
                    // element's own members; null elements have none.
                    foreach (object objField in (Array)fieldValue)
                    {
                        if (objField != null)
                            foundObject = FindObject(objField, objectType, propertyName, propertyValue);
                        if (foundObject != null)
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
            return foundObject;
        }

        /// <summary>
        /// Synchronizes object's properties.  False is returned if sourceObj and targetObj are
        /// not the same type.
        /// </summary>
        internal static bool SyncObjects(object sourceObj, object targetObj)
        {
            bool ret = false;
            try
            {
                if (sourceObj.GetType() == targetObj.GetType())
                {
                    //First update the properties
                    foreach (PropertyInfo pi in sourceObj.GetType().GetProperties())
                    {
                        // read-only properties can't be set, nor indexers read without an index
                        if (!pi.CanWrite || pi.GetIndexParameters().Length != 0)
                            continue;
                        object piValue = pi.GetValue(sourceObj, null);
                        pi.SetValue(targetObj, piValue, null);
                    }
                    //Next update the fields
                    foreach (FieldInfo fi in sourceObj.GetType().GetFields())
                    {
                        // constants can't be set
                        if (fi.IsLiteral)
                            continue;
                        object fiValue = fi.GetValue(sourceObj);
                        fi.SetValue(targetObj, fiValue);
                    }
                    ret = true;
                }
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
            return ret;
        }

        internal static void ShowMsg(string msg, MessageBoxIcon icon)
        {
            // The message is written to the trace output as well as shown, so it also appears in
            // trace logs.
            Trace.WriteLine(msg, "Message");
            MessageBox.Show(msg, Resources.MessageCaption, MessageBoxButtons.OK, icon);
        }

        #region functions that set the initial path of a FileDialog or FolderBrowserDialog
        public static void SetPath(FileDialog fd, TextBox txtBox)
        {
            try
            {
                string pathFileName  = txtBox.Text.Trim();
                // A shape file can have extra text at the end.  This is to include text in the file drop-down after
                // a |  (i.e. .shp|Extra Text). Get the part to the left of the optional |
                string pathFileNameOnly = pathFileName.Split('|')[0];
                string path = string.Empty;
                if (pathFileNameOnly.Length > 0)
                {
                    // Only the text before the first '|' is used as the path. For example,
                    // "D:\maps\roads.shp|Extra" gives the directory "D:\maps\" and the file
                    // "roads.shp".
                    path = Path.GetDirectoryName(pathFileNameOnly);
                    if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        path += System.IO.Path.DirectorySeparatorChar;
                    }
                }
                string file = Path.GetFileName(pathFileNameOnly);
                // An empty text box opens the dialog in the add-in's folder.
                if (path.Length == 0)
                {
                    fd.InitialDirectory = GeneralFunctions.AppPath;
                }
                else
                {
                    try
                    {
                        fd.InitialDirectory = path;
                        fd.FileName = file;
                    }
                    catch
                    {
                        // If assigning the directory or file name throws, the dialog falls back to
                        // the add-in's folder.
                        fd.InitialDirectory = GeneralFunctions.AppPath;
                    }
                }
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
        }

        public static void SetPath(FolderBrowserDialog fd, TextBox txtBox)
        {
            try
            {
                try
                {
                    fd.SelectedPath = txtBox.Text.Trim();
                }
                catch
                {
                    // if invalid, set selectedPath to AppPath
                    fd.SelectedPath = GeneralFunctions.AppPath;
                }
                // Covers both an empty text box and a setter that leaves the path empty, so the
                // browser always starts somewhere.
                if (fd.SelectedPath.Length == 0)
                    fd.SelectedPath = GeneralFunctions.AppPath;
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
        }
        #endregion

        #region functions that help with importing and manipulating data
        /// <summary>
        /// Fills a DataTable with data from a DBASE-III file
        /// </summary>
        public static void FillDataTableFromDBASE(ref DataTable dtDest, string pathFileName)
        {
            try
            {
                // The name is converted to its short form, and that converted name supplies both
                // the folder and the table name below.
                pathFileName = GeneralFunctions.ToShortPathName(pathFileName);
                if (File.Exists(pathFileName))
                {
                    string path = Path.GetDirectoryName(pathFileName);
                    string file = Path.GetFileName(pathFileName);

                    StringBuilder sbConnection = new StringBuilder();
                    // Jet's dBASE driver treats the folder as the database and each file as a
                    // table. The file name is bracketed with any ']' doubled, so "a]b.dbf" becomes
                    // [a]]b.dbf].
                    sbConnection.Append("Provider=Microsoft.Jet.OLEDB.4.0;");
                    sbConnection.Append("Data Source=\"");
                    sbConnection.Append(path);
                    sbConnection.Append("\";");
                    sbConnection.Append("Extended Properties=\"dBASE 5.0\";");

                    StringBuilder sbSQL = new StringBuilder();
                    sbSQL.Append("SELECT * FROM [");
                    sbSQL.Append(file.Replace("]", "]]"));
                    sbSQL.Append("]");

                    OleDbDataAdapter da = new OleDbDataAdapter(sbSQL.ToString(), sbConnection.ToString());
                    // Fill appends rows to dtDest. A failure is shown, and the caller gets back an
                    // unchanged or partly filled table.
                    da.Fill(dtDest);
                }
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
        }

        /// <summary>
        /// Writes the contents of a DataTable to a delimited file.
        /// </summary>
        /// <param name="fileName">Name of the file the contents will be written to.</param>
        /// <param name="dt">DataTable containing the data.</param>
        public static void WriteDataTableToDelimitedFile(string fileName, DataTable dt)
        {
            // Tab-delimited by default, which matches the geoDelimiterTab format that
            // ImportCollection gives MapPoint.
            GeneralFunctions.WriteDataTableToDelimitedFile(fileName, dt, '\t');
        }

        /// <summary>
        /// Writes the contents of a DataTable to a delimited file.
        /// </summary>
        /// <param name="fileName">Name of the file the contents will be written to.</param>
        /// <param name="dt">DataTable containing the data.</param>
        /// <param name="delimiter">Delimiter to put in between the fields.</param>
        public static void WriteDataTableToDelimitedFile(string fileName, DataTable dt, Char delimiter)
        {
            try
            {
                using (StreamWriter sw = File.CreateText(fileName))
                {
                    StringBuilder sbRow = new StringBuilder();
                    // Tracks whether anything was appended, so the trailing delimiter is removed
                    // only then. For example, columns A and B give "A\tB\t", which is trimmed to
                    // "A\tB". A table with no columns produces an empty header line.
                    bool addLastDelimiter = false;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        sbRow.Append(dc.ColumnName);
                        sbRow.Append(delimiter);
                        addLastDelimiter = true;
                    }
                    if (addLastDelimiter)
                        sbRow.Remove(sbRow.Length - 1, 1);
                    sw.WriteLine(sbRow.ToString());
                    foreach (DataRow row in dt.Rows)
                    {
                        // The same builder is cleared and reused for every row.
                        sbRow.Length = 0;
                        addLastDelimiter = false;
                        foreach (DataColumn dc in dt.Columns)
                        {
                            // Each value is written via ToString, so DBNull becomes an empty
                            // field. Values containing the delimiter or line breaks are written
                            // without quoting.
                            sbRow.Append(row[dc].ToString());
                            sbRow.Append(delimiter);
                            addLastDelimiter = true;
                        }
                        if (addLastDelimiter)
                        sbRow.Remove(sbRow.Length - 1, 1);
                        sw.WriteLine(sbRow.ToString());
                    }
                    sw.Close();
                }
            }
            catch (System.Exception ex)
            {
                GeneralFunctions.HandleError(ex);
            }
        }
        #endregion

        #region functions the deal with MapPoint
        public static IWin32Window GetMapPointWindowHandle(MapPoint.Application mpApplication)
        {
            IntPtr hWnd = IntPtr.Zero;
            // Saves the caption and appends a marker so the title is unique during the window
            // search, then puts the caption back. If no window matches, the wrapper holds a zero
            // handle.
            string savTitle = mpApplication.Caption;
            mpApplication.Caption = savTitle + " -- $$$Find";
            hWnd = new FindWindowHandleByCaption().Find(mpApplication.Caption);
            mpApplication.Caption = savTitle;
            return new WindowWrapper(hWnd);
        }
        #endregion

        [DllImport("user32")]
        private static extern IntPtr SetWindowLong
            (
                IntPtr hWnd,
                int nIndex,
                IntPtr dwNewLong
            );
        /// <summary>
        /// Index passed to SetWindowLong. For a top-level window, setting it replaces the owner
        /// window, and the previous owner is returned.
        /// </summary>
        private const int GWL_HWNDPARENT = -8;
        public static IntPtr SetWindowOwner(IntPtr windowHandle, IntPtr newOwnerHandle)
        {
            return SetWindowLong(windowHandle, GWL_HWNDPARENT, newOwnerHandle);
        }

        public static string ToLongPathName(string shortName)
        {
            // Both path helpers use a 256-character buffer and return whatever the Win32 call
            // wrote into it.
            StringBuilder sb = new StringBuilder(256);
            uint n = (uint)sb.Capacity;

            // pInvoke function app path.
            GetLongPathName(shortName, sb, n);
            return sb.ToString();
        }

        public static string ToShortPathName(string longName)
        {
            StringBuilder sb = new StringBuilder(256);
            int n = sb.Capacity;

            // pInvoke function app path.
            GetShortPathName(longName, sb, n);
            return sb.ToString();
        }

        public static byte[] RawSerialize(object anything)
        {
            // Copies a struct's unmanaged layout into a byte array through a temporary global
            // memory block. The size comes from Marshal.SizeOf, so the argument must be a struct
            // or a class with a defined layout.
            int rawSize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawDatas = new byte[rawSize];
            Marshal.Copy(buffer, rawDatas, 0, rawSize);
            Marshal.FreeHGlobal(buffer);
            return rawDatas;
        }

        public static object RawDeserialize(byte[] rawdatas, Type anytype)
        {
            int rawsize = Marshal.SizeOf(anytype);
            // Input shorter than the structure returns null. Extra bytes are ignored: an 8-byte
            // structure read from a 10-byte array uses only the first 8 bytes.
            if(rawsize > rawdatas.Length)
                return null;
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawdatas, 0, buffer, rawsize);
            object retobj = Marshal.PtrToStructure(buffer, anytype);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }

        public static int ToLittleEndian (int originalNumber)
        {
            // HostToNetworkOrder reverses the bytes on a little-endian host, so 0x00000102 becomes
            // 0x02010000. On a big-endian host the value is unchanged.
            return IPAddress.HostToNetworkOrder (originalNumber);
        }

        public static void ReleaseComObject(object obj)
        {
            if (obj != null)
            {
                #region if the object is an Array, re-run this function for each of the objects in the array
                // Null and non-COM values are ignored. Arrays are handled element by element,
                // recursively. Each COM object has its runtime wrapper's reference count
                // decremented once.
                if (obj.GetType().IsArray)
                {
                    Array objArray = (Array)obj;
                    foreach (object objElement in objArray)
                    {
                        ReleaseComObject(objElement);
                    }
                }
                else
                #endregion
                #region release the object if it is a com object
                if (Marshal.IsComObject(obj))
                {
                    Marshal.ReleaseComObject(obj);
                }
                #endregion
            }
        }

        #endregion
    }
    #region class FindWindowHandleByCaption
    /// <summary>
    /// Finds a top-level window whose title exactly matches a given caption. EnumWindows calls the
    /// callback for each window until a match is found, and the match is stored in m_WindowHandle.
    /// </summary>
    class FindWindowHandleByCaption
    {
        private string m_Caption;

        [DllImport("user32.Dll")]
        private static extern Int32 EnumWindows(CallBack lpEnumFunc, Int32 lParam);
        delegate bool CallBack(IntPtr hwnd, Int32 lParam);

        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, Int32 count);

        private IntPtr m_WindowHandle = IntPtr.Zero;

        public FindWindowHandleByCaption()
        {
        }

        public IntPtr Find(string caption)
        {
            m_Caption = caption;
            EnumWindows(new CallBack(EnumWindowsCallback), 0);
            return m_WindowHandle;
        }

        private bool EnumWindowsCallback(IntPtr hWnd, int lParam)
        {
            bool retRemainWindows = true;
            // GetWindowText counts the terminating null, so at most 255 title characters are read
            // and longer titles cannot match.
            int intChars = 256;
            StringBuilder szBuf = new StringBuilder(intChars);

            int len = GetWindowText(hWnd, szBuf, intChars);

            if (len > 0)
            {
                if (szBuf.ToString() == m_Caption)
                {
                    m_WindowHandle = hWnd;
                    // Returning false tells EnumWindows to stop at the first match.
                    retRemainWindows = false;
                }
            }
            return retRemainWindows;
        }
    }
    #endregion
}
