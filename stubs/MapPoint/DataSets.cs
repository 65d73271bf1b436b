/*
 * Stand-in for MapPoint's datasets: ImportData reads a delimited text file for real (the header row
 * gives the fields, each further line a record, and a record whose Latitude and Longitude hold
 * numbers gets a pushpin there), with fields, records, pushpins and the map's symbols.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MapPoint
{
	public enum GeoCountry
	{
		geoCountryDefault
	}

	public enum GeoDelimiter
	{
		geoDelimiterTab
	}

	public class DataSets : IEnumerable
	{
		private Map m_Map;
		private List<DataSet> m_List = new List<DataSet>();

		internal DataSets(Map map)
		{
			m_Map = map;
		}

		/// <summary>
		/// Imports a tab-delimited text file as a new dataset named after the file. Throws when the
		/// file can't be read.
		/// </summary>
		public DataSet ImportData(string DataSourceMoniker, object ArrayOfFields, GeoCountry Country, GeoDelimiter Delimiter, int ImportFlags)
		{
			string[] lines = File.ReadAllLines(DataSourceMoniker);
			DataSet dataSet = new DataSet(m_Map, Path.GetFileNameWithoutExtension(DataSourceMoniker), lines[0].Split('\t'));
			for (int i = 1; i < lines.Length; i++)
				dataSet.AddRecord(lines[i].Split('\t'));
			m_List.Add(dataSet);
			m_Map.Saved = false;
			return dataSet;
		}

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
	}

	public class DataSet
	{
		private Map m_Map;
		private Fields m_Fields = new Fields();
		private List<string[]> m_Records = new List<string[]>();
		private List<Pushpin> m_Pushpins = new List<Pushpin>();

		internal DataSet(Map map, string name, string[] fieldNames)
		{
			m_Map = map;
			Name = name;
			foreach (string fieldName in fieldNames)
				m_Fields.Add(new Field(fieldName, null, null));
		}

		public string Name { get; set; }
		public short Symbol { get; set; }

		public Fields Fields
		{
			get { return m_Fields; }
		}

		/// <summary>
		/// No renderer to move: there is nothing to zoom.
		/// </summary>
		public void ZoomTo()
		{
		}

		public Recordset QueryAllRecords()
		{
			return new Recordset(this);
		}

		internal int RecordCount
		{
			get { return m_Records.Count; }
		}

		internal string[] GetRecord(int index)
		{
			return m_Records[index];
		}

		internal Pushpin GetPushpin(int index)
		{
			return m_Pushpins[index];
		}

		internal void AddRecord(string[] values)
		{
			Pushpin pushpin = null;
			double latitude, longitude;
			if (TryGetNumber(values, FieldIndex("Latitude"), out latitude) && TryGetNumber(values, FieldIndex("Longitude"), out longitude))
				pushpin = new Pushpin(m_Map, this, values[0], new Location(latitude, longitude));
			m_Records.Add(values);
			m_Pushpins.Add(pushpin);
		}

		private int FieldIndex(string name)
		{
			Field field = m_Fields[name];
			return field == null ? -1 : m_Fields.IndexOf(field);
		}

		private static bool TryGetNumber(string[] values, int index, out double number)
		{
			number = 0;
			return index >= 0 && index < values.Length && double.TryParse(values[index], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
		}
	}

	public class Field
	{
		private Field m_DataSetField;
		private bool m_VisibleInBalloon = true;

		/// <summary>
		/// A dataset's field (dataSetField null), or a record's field that takes its balloon
		/// setting from the dataset's field of that name.
		/// </summary>
		internal Field(string name, Field dataSetField, object value)
		{
			Name = name;
			m_DataSetField = dataSetField;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }

		public bool VisibleInBalloon
		{
			get { return m_DataSetField == null ? m_VisibleInBalloon : m_DataSetField.VisibleInBalloon; }
			set
			{
				if (m_DataSetField == null)
					m_VisibleInBalloon = value;
				else
					m_DataSetField.VisibleInBalloon = value;
			}
		}
	}

	public class Fields : IEnumerable
	{
		private List<Field> m_List = new List<Field>();

		/// <summary>
		/// A field by its name, or null.
		/// </summary>
		public Field this[string name]
		{
			get { return m_List.Find(field => field.Name == name); }
		}

		internal void Add(Field field)
		{
			m_List.Add(field);
		}

		internal int IndexOf(Field field)
		{
			return m_List.IndexOf(field);
		}

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
	}

	public class Recordset
	{
		private DataSet m_DataSet;
		private int m_Index;

		internal Recordset(DataSet dataSet)
		{
			m_DataSet = dataSet;
		}

		public bool EOF
		{
			get { return m_Index >= m_DataSet.RecordCount; }
		}

		public void MoveFirst()
		{
			m_Index = 0;
		}

		public void MoveNext()
		{
			m_Index++;
		}

		/// <summary>
		/// The current record's fields, with their values.
		/// </summary>
		public Fields Fields
		{
			get
			{
				Fields fields = new Fields();
				string[] values = m_DataSet.GetRecord(m_Index);
				int i = 0;
				foreach (Field dataSetField in m_DataSet.Fields)
				{
					fields.Add(new Field(dataSetField.Name, dataSetField, i < values.Length ? values[i] : string.Empty));
					i++;
				}
				return fields;
			}
		}

		public Pushpin Pushpin
		{
			get { return m_DataSet.GetPushpin(m_Index); }
		}
	}

	public class Pushpin
	{
		private Map m_Map;

		internal Pushpin(Map map, DataSet parent, string name, Location location)
		{
			m_Map = map;
			Parent = parent;
			Name = name;
			Location = location;
		}

		public DataSet Parent { get; private set; }
		public string Name { get; set; }
		public Location Location { get; private set; }

		public void Select()
		{
			m_Map.Select(this);
		}
	}

	public class Symbols : IEnumerable
	{
		private List<Symbol> m_List = new List<Symbol>();

		/// <summary>
		/// Adds a custom symbol from an icon file; throws when the file can't be read. Custom
		/// symbols are numbered from 256 on, after the built-in ones.
		/// </summary>
		public Symbol Add(string FileName)
		{
			File.ReadAllBytes(FileName);
			Symbol symbol = new Symbol((short)(256 + m_List.Count), Path.GetFileName(FileName));
			m_List.Add(symbol);
			return symbol;
		}

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
	}

	public class Symbol
	{
		internal Symbol(short id, string name)
		{
			ID = id;
			Name = name;
		}

		public short ID { get; private set; }
		public string Name { get; set; }
	}
}
