/*
 * Builds a wkhtmltopdf command line from the global switches followed by each page's switches in
 * list order, then runs the bundled executable and blocks until it exits. Pages live in a private
 * list filled by the constructor or by Add and Remove, which return the converter so calls can be
 * chained.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SOLVARIO.Outputs.Html2Pdf
{
	public class Html2PdfConverter
	{
		private List<HtmlPage> _pages;

		public Html2PdfConverter(string outputPath, GlobalOptions globalOptions, IEnumerable<HtmlPage> pages)
		{
			OutputPath = outputPath;
			GlobalOptions = globalOptions;
			_pages = pages.ToList();
		}

		public Html2PdfConverter(string outputPath, GlobalOptions globalOptions)
			: this(outputPath, globalOptions, new List<HtmlPage>())
		{
		}

		public Html2PdfConverter(string outputPath)
			: this(outputPath, new GlobalOptions())
		{
		}

		public string OutputPath { get; protected set; }

		public GlobalOptions GlobalOptions { get; protected set; }

		public HtmlPage Pages { get; protected set; }

		public Html2PdfConverter Add(HtmlPage page)
		{
			_pages.Add(page);
			return this;
		}

		public Html2PdfConverter Remove(HtmlPage page)
		{
			_pages.Remove(page);
			return this;
		}

		public void Convert()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(GlobalOptions.ToSwitches());
			foreach (HtmlPage page in _pages)
			{
				stringBuilder.Append(page.ToSwitches());
			}
			// The executable is resolved under externals\html2pdf in the application's startup
			// folder. The quoted output path goes last on the command line.
			ProcessStartInfo startInfo = new ProcessStartInfo
			{
				FileName = Path.Combine(Application.StartupPath, "externals\\html2pdf\\wkhtmltopdf.exe"),
			    Arguments =  $"{stringBuilder} \"{OutputPath}\"",
				CreateNoWindow = true,
				UseShellExecute = true,
				WindowStyle = ProcessWindowStyle.Hidden
			};
			using (Process process = new Process
			{
				StartInfo = startInfo
			})
			{
				process.Start();
				// Blocks the calling thread with no timeout.
				process.WaitForExit();
				// Exit codes 0 and 2 are accepted, and any other code throws.
				switch (process.ExitCode)
				{
				case 0:
				case 2:
					break;
				default:
					throw new InvalidOperationException("Html2Pdf conversion failed.");
				}
				process.Close();
			}
		}
	}
}
