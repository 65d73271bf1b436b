using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ZalbeRo.Tests
{
	/// <summary>
	/// Puts a desktop handler first on the PATH that writes down what the shell asks it to open,
	/// instead of opening it.
	/// </summary>
	internal sealed class Shell : IDisposable
	{
		private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "ZalbeRo.Tests.shell." + Guid.NewGuid());
		private readonly string m_Path = Environment.GetEnvironmentVariable("PATH");

		public Shell()
		{
			Directory.CreateDirectory(m_Folder);
			string handler = Path.Combine(m_Folder, "xdg-open");
			File.WriteAllText(handler, "#!/bin/sh\necho \"$1\" > \"$0.opened\"\n");
			Process.Start("chmod", "+x \"" + handler + "\"").WaitForExit();
			Environment.SetEnvironmentVariable("PATH", m_Folder + ":" + m_Path);
		}

		/// <summary>
		/// What was opened, once the handler has run (it runs detached); null after 10 s.
		/// </summary>
		public string Opened()
		{
			string opened = Path.Combine(m_Folder, "xdg-open.opened");
			for (int i = 0; i < 200 && !File.Exists(opened); i++)
				Thread.Sleep(50);
			Thread.Sleep(50);
			return File.Exists(opened) ? File.ReadAllText(opened).Trim() : null;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("PATH", m_Path);
			Directory.Delete(m_Folder, true);
		}
	}
}
