/*
 * Shared state for all templates: a freshly generated identifier, name, version and preview path,
 * plus two settable location properties that no constructor fills, so they stay null until
 * assigned.
 */
namespace SOLVARIO.Common.Data.Template
{
	using System;

	public abstract class TemplateBase : ITemplate
	{
		protected TemplateBase(String name, Version version, String preview)
		{
			// A new Guid per instance, so two templates built from identical data, or a template
			// and its TemplateConverter result, get different Ids.
			this.Id = Guid.NewGuid();
			this.Name = name;
			this.Version = version;
			this.Preview = preview;
		}

		[Obsolete]
		protected TemplateBase(String name, TemplateEngine engine, Version version, String preview)
		{
			this.Id = Guid.NewGuid();
			this.Name = name;
			this.Engine = engine;
			this.Version = version;
			this.Preview = preview;
		}

		public Guid Id { get; protected set; }

		public String Name { get; protected set; }

		[Obsolete]
		public TemplateEngine Engine { get; protected set; }

		public Version Version { get; protected set; }

		public String Preview { get; protected set; }

		public String OriginalFilePath { get; set; }

		public string RootDir { get; set; }
	}
}
