/*
 * Stand-in for MapPoint's Map and its shapes: locations, shapes with their line and fill formats,
 * the selection and its SelectionChange event. No renderer: the map only holds what is put on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MapPoint
{
	public delegate void _MapEvents_SelectionChangeEventHandler(object NewSelection, object OldSelection);

	public enum GeoAutoShapeType
	{
		geoShapeRectangle = 1
	}

	public enum GeoZOrderCmd
	{
		geoBringInFrontOfRoads,
		geoSendBehindRoads
	}

	public class Map
	{
		private object m_Selection;

		public Map()
		{
			Shapes = new Shapes(this);
			DataSets = new DataSets(this);
			Symbols = new Symbols();
		}

		public event _MapEvents_SelectionChangeEventHandler SelectionChange;

		/// <summary>
		/// False after any change to the map's shapes or datasets.
		/// </summary>
		public bool Saved { get; set; } = true;

		public Shapes Shapes { get; private set; }
		public DataSets DataSets { get; private set; }
		public Symbols Symbols { get; private set; }

		public object Selection
		{
			get { return m_Selection; }
		}

		public Location GetLocation(double Latitude, double Longitude, double Altitude)
		{
			return new Location(Latitude, Longitude);
		}

		internal void Select(object newSelection)
		{
			object oldSelection = m_Selection;
			m_Selection = newSelection;
			if (SelectionChange != null)
				SelectionChange(newSelection, oldSelection);
		}
	}

	public class Location
	{
		internal Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
	}

	public class Shapes : IEnumerable
	{
		private Map m_Map;
		private List<Shape> m_List = new List<Shape>();

		internal Shapes(Map map)
		{
			m_Map = map;
		}

		public Shape AddShape(GeoAutoShapeType Type, Location Center, double Width, double Height)
		{
			return Add(new Location[] { Center });
		}

		public Shape AddPolyline(object ArrayOfLocations)
		{
			List<Location> vertices = new List<Location>();
			foreach (object location in (Array)ArrayOfLocations)
				vertices.Add((Location)location);
			return Add(vertices.ToArray());
		}

		private Shape Add(Location[] vertices)
		{
			Shape shape = new Shape(m_Map, vertices);
			m_List.Add(shape);
			m_Map.Saved = false;
			return shape;
		}

		internal void Remove(Shape shape)
		{
			m_List.Remove(shape);
			m_Map.Saved = false;
		}

		public IEnumerator GetEnumerator()
		{
			return m_List.GetEnumerator();
		}
	}

	public class Shape
	{
		private Map m_Map;

		internal Shape(Map map, Location[] vertices)
		{
			m_Map = map;
			Vertices = vertices;
			Line = new LineFormat();
			Fill = new FillFormat();
		}

		public string Name { get; set; } = string.Empty;
		public LineFormat Line { get; private set; }
		public FillFormat Fill { get; private set; }

		/// <summary>
		/// The locations the shape was made from (a polyline's points, a rectangle's centre).
		/// </summary>
		public Location[] Vertices { get; private set; }

		/// <summary>
		/// The last z-order command given, in front of roads until one is given.
		/// </summary>
		public GeoZOrderCmd ZOrderPosition { get; private set; }

		public void ZOrder(GeoZOrderCmd ZOrderCmd)
		{
			ZOrderPosition = ZOrderCmd;
		}

		public void Delete()
		{
			m_Map.Shapes.Remove(this);
		}

		public void Select()
		{
			m_Map.Select(this);
		}
	}

	/// <summary>
	/// A new shape's line: visible, black (an OLE colour), 2 pt.
	/// </summary>
	public class LineFormat
	{
		public int ForeColor { get; set; }
		public int Weight { get; set; } = 2;
	}

	/// <summary>
	/// A new shape's fill: hidden, white (an OLE colour) when shown.
	/// </summary>
	public class FillFormat
	{
		public int ForeColor { get; set; } = 0xFFFFFF;
		public bool Visible { get; set; }
	}
}
