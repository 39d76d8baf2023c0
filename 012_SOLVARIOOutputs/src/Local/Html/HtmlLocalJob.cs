/*
 * Local job that exports a document to HTML, choosing the exporter from the template. Article
 * templates on the Razor engine go through HtmlExporter. Other article templates and every manual
 * template are converted to XML and exported with the .html extension. Image scale, quality and
 * watermark come from the job properties in each case. The job blocks until the export completes
 * and returns the produced files as a package.
 */
using System;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.Job;
using SOLVARIO.Outputs.Local.Xml;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Local.Html
{
	public class HtmlLocalJob : LocalOutputJob<HtmlLocalJobOptions>
	{
		public HtmlLocalJob(HtmlLocalJobOptions properties)
			: base(properties)
		{
		}

		protected override LocalOutputPackage DoJob(object data)
		{
			IHtmlTemplate template = base.Properties.Template;
			DocumentExporter exporter;
			if (template is HtmlArticleTemplate)
			{
				if (template.Engine == TemplateEngine.Razor)
				{
					exporter = new HtmlExporter((DocumentBase)data, new HtmlExporterConfig(template, base.Properties.OutputPath)
					{
						ImageScale = base.Properties.OutputOptions.ImageScale,
						ImageQuality = base.Properties.OutputOptions.ImageQuality,
						HasWatermark = base.Properties.HasWatermark
					});
				}
				else
				{
					exporter = new XmlExporter((DocumentBase)data, new XmlExporterProperties(TemplateConverter.ToXml(template), base.Properties.OutputPath, ".html")
					{
						ImageQuality = base.Properties.OutputOptions.ImageQuality,
						ImageScale = base.Properties.OutputOptions.ImageScale,
						HasWatermark = base.Properties.HasWatermark
					});
				}
			}
			else
			{
				// A template that is neither an article nor a manual template is rejected.
				if (!(template is HtmlManualTemplate))
				{
					throw new NotSupportedException("Unsupported template type " + ((object)template).GetType());
				}
				exporter = new XmlExporter((DocumentBase)data, new XmlExporterProperties(TemplateConverter.ToXml(template), base.Properties.OutputPath, ".html")
				{
					ImageQuality = base.Properties.OutputOptions.ImageQuality,
					ImageScale = base.Properties.OutputOptions.ImageScale,
					HasWatermark = base.Properties.HasWatermark
				});
			}
			var task = exporter.ExportAsync();
			// Unlike the DITA job, this wait takes no cancellation token.
			task.Wait();
			if (task.IsFaulted)
			{
				throw task.Exception;
			}
			return task.Result.ToFilesPackage();
		}
	}
}
