using System;
using System.IO;
using System.Reflection;
using AlroLio.Kernel;

namespace SOLVARIO.Common
{
	/// <summary>
	/// Folders of the application: the user's data, workspaces, templates and a per-process temp area.
	/// </summary>
	public static class PDEnvironment
	{
		public static string StartupPath
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		public static string ExecutablePath
		{
			get
			{
				var entry = Assembly.GetEntryAssembly();
				return entry != null ? entry.Location : StartupPath;
			}
		}

		public static string UserDir
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), PdConstants.ProductRootDir); }
		}

		public static string WorkspacesDir
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), PdConstants.ProductName); }
		}

		public static string TemplatesDir
		{
			get { return Path.Combine(StartupPath, "Templates"); }
		}

		public static string TemplatesFolderPath
		{
			get { return TemplatesDir; }
		}

		public static string UserTemplatesDir
		{
			get { return Path.Combine(UserDir, "Templates"); }
		}

		public static string TempDir
		{
			get
			{
				var dir = Path.Combine(Path.GetTempPath(), PdConstants.ProductRootDir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>A new path under TempDir; nothing is created.</summary>
		public static string GetRandomPath()
		{
			return Path.Combine(TempDir, Guid.NewGuid().ToString("N"));
		}

		public static string CreateTempFolder()
		{
			var path = GetRandomPath();
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>Deletes what it can under TempDir.</summary>
		public static void TryCleanup()
		{
			try
			{
				foreach (var dir in Directory.GetDirectories(TempDir))
				{
					try { Directory.Delete(dir, true); } catch (Exception) { }
				}
				foreach (var file in Directory.GetFiles(TempDir))
				{
					try { File.Delete(file); } catch (Exception) { }
				}
			}
			catch (Exception e)
			{
				PDLog.Warn(e, "PDEnvironment.TryCleanup");
			}
		}
	}
}
