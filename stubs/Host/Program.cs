/*
 * Host example: stands in for MapPoint's part of loading an add-in, and no more. It creates the
 * stand-in MapPoint.Application, loads the add-in assembly named on the command line, connects its
 * IDTExtensibility2 class, and shows a window with a Tools menu of the add-in's commands and a list
 * of the active map's shapes and pushpins; choosing an entry selects that object on the map.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Extensibility;

namespace MapPointHost
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: MapPointHost.exe <add-in assembly>");
				Environment.Exit(2);
			}

			System.Windows.Forms.Application.EnableVisualStyles();
			MapPoint.Application application = new MapPoint.Application();
			// The stub takes the first exported, non-abstract IDTExtensibility2 type in the
			// assembly named on the command line, whereas MapPoint finds its COM add-ins through
			// their registration.
			Type addInType = Assembly.LoadFrom(args[0]).GetExportedTypes()
				.First(type => typeof(IDTExtensibility2).IsAssignableFrom(type) && !type.IsAbstract);
			IDTExtensibility2 addIn = (IDTExtensibility2)Activator.CreateInstance(addInType);
			Array custom = new object[0];
			addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, addIn, ref custom);
			addIn.OnStartupComplete(ref custom);

			System.Windows.Forms.Application.Run(new HostForm(application, addIn));
		}
	}

	internal class HostForm : Form
	{
		private MapPoint.Application m_Application;
		private IDTExtensibility2 m_AddIn;
		private ListBox lstObjects = new ListBox();

		public HostForm(MapPoint.Application application, IDTExtensibility2 addIn)
		{
			m_Application = application;
			m_AddIn = addIn;
			Text = application.Caption;
			ClientSize = new System.Drawing.Size(640, 400);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
			foreach (MapPoint.Command command in application.Commands)
			{
				MapPoint.Command chosen = command;
				tools.DropDownItems.Add(command.DisplayName, null, delegate { Run(chosen); });
			}
			menu.Items.Add(tools);

			lstObjects.Dock = DockStyle.Fill;
			lstObjects.HorizontalScrollbar = true;
			lstObjects.SelectedIndexChanged += delegate { SelectObject(); };
			Controls.Add(lstObjects);
			Controls.Add(menu);
			MainMenuStrip = menu;
		}

		private void Run(MapPoint.Command command)
		{
			try
			{
				command.Invoke();
			}
			catch (TargetInvocationException ex)
			{
				MessageBox.Show(ex.InnerException.ToString(), Text);
			}
			RefreshObjects();
		}

		/// <summary>
		/// Lists the active map's shapes (name and points) and pushpins (dataset, name, location).
		/// </summary>
		private void RefreshObjects()
		{
			MapPoint.Map map = m_Application.ActiveMap;
			lstObjects.BeginUpdate();
			lstObjects.Items.Clear();
			foreach (MapPoint.Shape shape in map.Shapes)
				lstObjects.Items.Add(new Entry(shape, "Shape " + shape.Name + ": " + string.Join(" ", shape.Vertices.Select(Format))));
			foreach (MapPoint.DataSet dataSet in map.DataSets)
			{
				MapPoint.Recordset records = dataSet.QueryAllRecords();
				for (records.MoveFirst(); !records.EOF; records.MoveNext())
				{
					MapPoint.Pushpin pushpin = records.Pushpin;
					if (pushpin != null)
						lstObjects.Items.Add(new Entry(pushpin, "Pushpin " + dataSet.Name + "/" + pushpin.Name + ": " + Format(pushpin.Location)));
				}
			}
			lstObjects.EndUpdate();
		}

		private static string Format(MapPoint.Location location)
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:0.######}, {1:0.######})", location.Latitude, location.Longitude);
		}

		private void SelectObject()
		{
			Entry entry = lstObjects.SelectedItem as Entry;
			if (entry == null)
				return;
			MapPoint.Shape shape = entry.Object as MapPoint.Shape;
			if (shape != null)
				shape.Select();
			else
				((MapPoint.Pushpin)entry.Object).Select();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			e.Cancel = m_Application.RaiseBeforeClose();
			if (!e.Cancel)
			{
				Array custom = new object[0];
				m_AddIn.OnBeginShutdown(ref custom);
				m_AddIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			}
			base.OnFormClosing(e);
		}

		private class Entry
		{
			public Entry(object obj, string text)
			{
				Object = obj;
				m_Text = text;
			}

			public object Object { get; private set; }
			private string m_Text;

			public override string ToString()
			{
				return m_Text;
			}
		}
	}
}
