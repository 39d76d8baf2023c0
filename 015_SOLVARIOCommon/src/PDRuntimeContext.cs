using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SOLVARIO.Common.App;
using Se7enRedLines.IoC;

namespace SOLVARIO.Common
{
	/// <summary>
	/// Services and window of one UI thread: the main (workspace) thread or an article's own thread.
	/// Current is the context of the calling thread, or the main context on any other thread.
	/// </summary>
	public class PDRuntimeContext
	{
		private static readonly List<PDRuntimeContext> Contexts = new List<PDRuntimeContext>();

		private PDRuntimeContext(PDRuntimeContextType type, string path, PdStartupCommand startupCmd)
		{
			Type = type;
			Path = path;
			StartupCmd = startupCmd;
			// ThreadId and Dispatcher come from the thread running the constructor, so InitContext
			// must be called on the thread this context serves.
			ThreadId = Thread.CurrentThread.ManagedThreadId;
			Dispatcher = Dispatcher.CurrentDispatcher;
			IoC = new IoCContainer();
			Properties = new Dictionary<string, object>();
		}

		public PDRuntimeContextType Type { get; private set; }
		public string Path { get; private set; }
		public PdStartupCommand StartupCmd { get; private set; }
		public int ThreadId { get; private set; }
		public Dispatcher Dispatcher { get; private set; }
		public IoCContainer IoC { get; private set; }
		public Dictionary<string, object> Properties { get; private set; }
		/// <summary>
		/// Settable unlike the other members, so the window can be attached after the context
		/// exists.
		/// </summary>
		public Window Window { get; set; }

		public static PDRuntimeContext Current
		{
			get
			{
				int id = Thread.CurrentThread.ManagedThreadId;
				lock (Contexts)
				{
					// A thread without its own context gets the main one. This is null when no
					// main context has been created.
					return Contexts.FirstOrDefault(c => c.ThreadId == id) ?? Contexts.FirstOrDefault(c => c.Type == PDRuntimeContextType.Main);
				}
			}
		}

		public static PDRuntimeContext[] ArticleContexts
		{
			get { lock (Contexts) return Contexts.Where(c => c.Type == PDRuntimeContextType.Article).ToArray(); }
		}

		/// <summary>Creates the context of the calling thread, replacing one it had.</summary>
		public static PDRuntimeContext InitContext(PDRuntimeContextType type, string path, PdStartupCommand startupCmd)
		{
			var context = new PDRuntimeContext(type, path, startupCmd);
			lock (Contexts)
			{
				// Keeps at most one context per thread. A second InitContext on the same thread
				// drops the earlier context and its IoC container.
				Contexts.RemoveAll(c => c.ThreadId == context.ThreadId);
				Contexts.Add(context);
			}
			return context;
		}

		public static PDRuntimeContext GetMainContext()
		{
			lock (Contexts) return Contexts.FirstOrDefault(c => c.Type == PDRuntimeContextType.Main);
		}

		public static PDRuntimeContext FindContextByPath(PDRuntimeContextType type, string path)
		{
			lock (Contexts)
			{
				// Path matches ignoring case. If several match, the first registered wins.
				return Contexts.FirstOrDefault(c => c.Type == type && string.Equals(c.Path, path, StringComparison.OrdinalIgnoreCase));
			}
		}

		public static void RemoveCurrentContext()
		{
			int id = Thread.CurrentThread.ManagedThreadId;
			// Only the calling thread's entry goes. The main context stays unless removed on its
			// own thread.
			lock (Contexts) Contexts.RemoveAll(c => c.ThreadId == id);
		}
	}
}
