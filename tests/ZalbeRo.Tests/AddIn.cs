using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Extensibility;
using Jalteren.ZalbeRo;

namespace ZalbeRo.Tests
{
	/// <summary>
	/// Connects the add-in to a stand-in MapPoint application, as the host does, and drives its
	/// forms: each message box that opens is closed and its text kept in Messages; each other
	/// dialog is handed to OnDialog each time it shows.
	/// </summary>
	internal sealed class AddIn : IDisposable
	{
		public readonly MapPoint.Application Application = new MapPoint.Application();
		public readonly Connect_Internal Connect = new Connect_Internal();
		public readonly List<string> Messages = new List<string>();
		public Action<Form> OnDialog;
		private readonly Timer m_Timer = new Timer { Interval = 50 };
		private readonly HashSet<Form> m_Handed = new HashSet<Form>();

		public AddIn()
		{
			Array custom = new object[0];
			Connect.OnConnection(Application, ext_ConnectMode.ext_cm_Startup, Connect, ref custom);
			m_Timer.Tick += delegate { Tick(); };
			m_Timer.Start();
		}

		public MapPoint.Map Map
		{
			get { return Application.ActiveMap; }
		}

		private void Tick()
		{
			m_Handed.RemoveWhere(form => form.IsDisposed || !form.Visible);
			foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
			{
				if (form.GetType().Name == "MessageBoxForm")
				{
					Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
					form.Close();
				}
				else if (form.Modal && OnDialog != null && m_Handed.Add(form))
				{
					// posted, so that the dialogs it opens get ticks of their own
					Form dialog = form;
					form.BeginInvoke(new MethodInvoker(delegate { OnDialog(dialog); }));
				}
			}
		}

		/// <summary>
		/// Opens ImportForm with the add-in connected, as its command does behind the licence gate.
		/// </summary>
		public ImportForm OpenImportForm()
		{
			ImportForm form = new ImportForm();
			form.Show();
			Get<CheckBox>(form, "chkCloseAfterProcessing").Checked = false;
			return form;
		}

		/// <summary>
		/// Imports the files through a new ImportForm; returns the status text.
		/// </summary>
		public string Import(params string[] fileNames)
		{
			using (ImportForm form = OpenImportForm())
			{
				return Start(form, fileNames);
			}
		}

		/// <summary>
		/// Puts the files in ImportForm's file box and clicks Start; returns the status text.
		/// </summary>
		public static string Start(ImportForm form, params string[] fileNames)
		{
			Get<TextBox>(form, "txtSourceFilename").Text = string.Join("|", fileNames.Select(Data.Path));
			Get<Button>(form, "btnStart").PerformClick();
			return Get<TextBox>(form, "txtStatus").Text;
		}

		public MapPoint.Shape[] Shapes
		{
			get { return Map.Shapes.Cast<MapPoint.Shape>().ToArray(); }
		}

		public MapPoint.DataSet DataSet(string name)
		{
			return Map.DataSets.Cast<MapPoint.DataSet>().Single(dataSet => dataSet.Name == name);
		}

		/// <summary>
		/// Each record of the dataset: its field values by name, and its pushpin.
		/// </summary>
		public static List<Record> Records(MapPoint.DataSet dataSet)
		{
			List<Record> records = new List<Record>();
			MapPoint.Recordset recordset = dataSet.QueryAllRecords();
			for (recordset.MoveFirst(); !recordset.EOF; recordset.MoveNext())
				records.Add(new Record
				{
					Values = recordset.Fields.Cast<MapPoint.Field>().ToDictionary(field => field.Name, field => (string)field.Value),
					Pushpin = recordset.Pushpin
				});
			return records;
		}

		internal class Record
		{
			public Dictionary<string, string> Values;
			public MapPoint.Pushpin Pushpin;

			public string this[string name]
			{
				get { return Values[name]; }
			}
		}

		public static T Get<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		public void Dispose()
		{
			m_Timer.Dispose();
			foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
				form.Dispose();
			Array custom = new object[0];
			Connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		}
	}
}
