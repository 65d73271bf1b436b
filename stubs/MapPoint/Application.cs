/*
 * Stand-in for MapPoint's Application object (the host program can't be had here): the active map,
 * the caption, the mouse pointer, the commands add-ins put in the Tools menu, and the application's
 * events. Plain .NET objects, not COM objects.
 */
using System;
using System.Collections.Generic;

namespace MapPoint
{
	public delegate void ApplicationEvents_BeforeCloseEventHandler(out bool Cancel);
	public delegate void ApplicationEvents_NewEventHandler();
	public delegate void ApplicationEvents_OpenEventHandler();

	public enum GeoPointer
	{
		geoPointerDefault,
		geoPointerHourglass,
		geoPointerWait
	}

	public class Application
	{
		private Map m_ActiveMap = new Map();
		private List<Command> m_Commands = new List<Command>();

		public event ApplicationEvents_BeforeCloseEventHandler BeforeClose;
		public event ApplicationEvents_NewEventHandler New;
		public event ApplicationEvents_OpenEventHandler Open;

		public Map ActiveMap
		{
			get { return m_ActiveMap; }
		}

		public string Caption { get; set; } = "Map - MapPoint";

		public GeoPointer MousePointer { get; set; }

		/// <summary>
		/// The commands added with AddCommand, in order; the host shows them in its Tools menu.
		/// </summary>
		public IList<Command> Commands
		{
			get { return m_Commands; }
		}

		public void AddCommand(string DisplayName, string MethodName, object Target)
		{
			m_Commands.Add(new Command(DisplayName, MethodName, Target));
		}

		/// <summary>
		/// Raised by the host when its window closes; returns true when a handler cancels.
		/// </summary>
		public bool RaiseBeforeClose()
		{
			bool cancel = false;
			if (BeforeClose != null)
			{
				foreach (ApplicationEvents_BeforeCloseEventHandler handler in BeforeClose.GetInvocationList())
				{
					bool handlerCancel;
					handler(out handlerCancel);
					cancel |= handlerCancel;
				}
			}
			return cancel;
		}
	}

	/// <summary>
	/// A command added to the Tools menu: choosing it invokes the named public method on the target.
	/// </summary>
	public class Command
	{
		public Command(string displayName, string methodName, object target)
		{
			DisplayName = displayName;
			MethodName = methodName;
			Target = target;
		}

		public string DisplayName { get; private set; }
		public string MethodName { get; private set; }
		public object Target { get; private set; }

		public void Invoke()
		{
			Target.GetType().GetMethod(MethodName).Invoke(Target, null);
		}
	}
}
