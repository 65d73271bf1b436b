/*
 * Stand-in for Jet's dBASE driver behind System.Data.OleDb.OleDbDataAdapter (Mono's OleDb
 * throws NotImplementedException): for a "Data Source=<folder>" connection string and
 * "SELECT * FROM [<file>]", Fill reads that dBASE III file into a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public class OleDbDataAdapter
	{
		private string m_SelectCommandText;
		private string m_ConnectionString;

		private class Field
		{
			public string Name;
			public char Type;
			public int Offset;
			public int Length;
			public int Decimals;
		}

		public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
		{
			m_SelectCommandText = selectCommandText;
			m_ConnectionString = selectConnectionString;
		}

		/// <summary>
		/// Appends a row per live record, adding the columns the table lacks, and returns the
		/// number of rows added.
		/// </summary>
		public int Fill(DataTable dataTable)
		{
			// Only Data Source is read, so any folder is read as dBASE: Provider and Extended
			// Properties are ignored, whereas Jet uses them to choose its driver.
			Match source = Regex.Match(m_ConnectionString, "Data Source\\s*=\\s*(?:\"([^\"]*)\"|([^;]*))", RegexOptions.IgnoreCase);
			// Only the file named in the FROM clause is read, and the select list and any WHERE or
			// ORDER BY are ignored, whereas Jet runs the whole query.
			Match table = Regex.Match(m_SelectCommandText, "FROM\\s*\\[((?:[^\\]]|\\]\\])*)\\]", RegexOptions.IgnoreCase);
			if (!source.Success || !table.Success)
				throw new ArgumentException("Unsupported connection string or query.");

			string folder = source.Groups[1].Success ? source.Groups[1].Value : source.Groups[2].Value.Trim();
			string file = table.Groups[1].Value.Replace("]]", "]");
			byte[] data = File.ReadAllBytes(Path.Combine(folder, file));

			int recordCount = BitConverter.ToInt32(data, 4);
			int headerLength = BitConverter.ToUInt16(data, 8);
			int recordLength = BitConverter.ToUInt16(data, 10);
			Encoding encoding = GetEncoding(data[29]);

			Field[] fields = ReadFields(data, headerLength);
			DataColumn[] columns = new DataColumn[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				columns[i] = dataTable.Columns[fields[i].Name];
				if (columns[i] == null)
					columns[i] = dataTable.Columns.Add(fields[i].Name, GetColumnType(fields[i]));
			}

			int added = 0;
			for (int r = 0; r < recordCount; r++)
			{
				int start = headerLength + r * recordLength;
				if (start + recordLength > data.Length || data[start] == 0x1A)
					break;
				if (data[start] == (byte)'*')
					continue;

				DataRow row = dataTable.NewRow();
				for (int i = 0; i < fields.Length; i++)
				{
					string text = encoding.GetString(data, start + fields[i].Offset, fields[i].Length);
					row[columns[i]] = GetValue(fields[i], text);
				}
				dataTable.Rows.Add(row);
				row.AcceptChanges();
				added++;
			}
			return added;
		}

		private static Field[] ReadFields(byte[] data, int headerLength)
		{
			List<Field> fields = new List<Field>();
			int offset = 1;		// after the deletion flag

			for (int pos = 32; pos + 32 <= headerLength && data[pos] != 0x0D; pos += 32)
			{
				Field field = new Field();
				field.Name = Encoding.ASCII.GetString(data, pos, 11).Split('\0')[0].Trim();
				field.Type = char.ToUpperInvariant((char)data[pos + 11]);
				field.Length = data[pos + 16];
				field.Decimals = data[pos + 17];
				field.Offset = offset;
				offset += field.Length;
				fields.Add(field);
			}
			return fields.ToArray();
		}

		private static Encoding GetEncoding(byte languageDriver)
		{
			switch (languageDriver)
			{
				case 0x01: return Encoding.GetEncoding(437);
				case 0x02: return Encoding.GetEncoding(850);
				case 0xC8: return Encoding.GetEncoding(1250);
				case 0xC9: return Encoding.GetEncoding(1251);
				default: return Encoding.GetEncoding(1252);
			}
		}

		private static Type GetColumnType(Field field)
		{
			switch (field.Type)
			{
				case 'N':
				case 'F':
					return field.Decimals == 0 && field.Length < 10 ? typeof(int) : typeof(double);
				case 'L':
					return typeof(bool);
				case 'D':
					return typeof(DateTime);
				default:
					return typeof(string);
			}
		}

		private static object GetValue(Field field, string text)
		{
			string value = text.Trim(' ', '\0');

			switch (field.Type)
			{
				case 'N':
				case 'F':
					if (field.Decimals == 0 && field.Length < 10)
					{
						int number;
						if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
							return number;
					}
					else
					{
						double number;
						if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
							return number;
					}
					return DBNull.Value;
				case 'L':
					if (value.Length == 1 && "TtYy".IndexOf(value[0]) >= 0)
						return true;
					if (value.Length == 1 && "FfNn".IndexOf(value[0]) >= 0)
						return false;
					return DBNull.Value;
				case 'D':
					DateTime date;
					if (DateTime.TryParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
						return date;
					return DBNull.Value;
				// A memo field ('M') lands here and gives the memo's block number, as stored in
				// the record, whereas Jet returns the memo's text.
				default:
					return text.TrimEnd(' ', '\0');
			}
		}
	}
}
