/*
 * Holds one imported geographic point with optional altitude and measure, and checks its latitude
 * and longitude against their ranges on construction. Render draws nothing on the map. Instead it
 * copies the coordinates into the parent collection's attribute row that matches this object's ID.
 * Points adds no behaviour to ImportCollection.
 */
using System.Drawing;
using System.Data;
using MapPoint;

namespace Jalteren.ZalbeRo
{
	internal class Point : ImportObject
	{
		public double Latitude;
		public double Longitude;
		public double Altitude;
		public double Measure;

		/// <summary>
		/// Arguments come longitude first, while PointsValidRange takes latitude first; the bounds
		/// are inclusive, so (180, -90) is accepted and (200, 45) throws ZalbeRoGeneralException.
		/// </summary>
		public Point (double longitude, double latitude) : base(0)
		{
			if (PointsValidRange(latitude, longitude) == true)
			{
				Latitude = latitude;
				Longitude = longitude;
			}
			else
			{
				throw new ZalbeRoGeneralException(Jalteren.ZalbeRo.Properties.Resources.Error_Points_Range_Invalid);
			}
		}

		public Point (int recordIndex, double longitude, double latitude) : base(recordIndex)
		{
			if (PointsValidRange(latitude, longitude) == true)
			{
				Latitude = latitude;
				Longitude = longitude;
			}
			else
			{
				throw new ZalbeRoGeneralException(Jalteren.ZalbeRo.Properties.Resources.Error_Points_Range_Invalid);
			}
		}

		/// <summary>
		/// Chains to the range-checked constructor, so altitude and measure are only stored once
		/// the coordinates have passed.
		/// </summary>
		public Point (int recordIndex, double longitude, double latitude, double altitude, double measure) : this(recordIndex, longitude, latitude)
		{
			Altitude = altitude;
			Measure = measure;
		}

		private bool PointsValidRange(double latitude, double longitude)
		{
			bool areValidPoints = false;

			if (latitude >= -90.0 && latitude <= 90.0 && longitude >= -180.0 && longitude <= 180.0)
			{
				areValidPoints = true;
			}

			return areValidPoints;
		}

		public override void Render(MapPoint.Map map, Color fillColor, Color lineColor, int lineWeight, MapPoint.GeoZOrderCmd zOrderCmd)
		{
			if (ParentCollection.dtAttributes.Rows.Count != 0)
			{
				// Rows.Find looks up by the table's primary key, so dtAttributes needs one; when
				// no row matches, the table is left unchanged.
				DataRow rw = ParentCollection.dtAttributes.Rows.Find(this.ID);
				if (rw != null)
				{
					rw[GlobalValues.FieldNames.Latitude] = Latitude;
					rw[GlobalValues.FieldNames.Longitude] = Longitude;
				}
			}
		}
	}


	// a collection of Point objects
	internal class Points : ImportCollection
	{
		public Points()
		{
		}
	}
}
