// Stand-in for the outside RazorEngine library (Razor.Parse only): the template is turned into C# by
// Microsoft.AspNet.Razor, compiled in memory with CodeDom and run against the model. Values written
// with @ are HTML-encoded; @Raw(...) writes as is.
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Razor;
using Microsoft.CSharp;
using RazorEngine.Templating;

namespace RazorEngine
{
    public static class Razor
    {
        private static readonly ConcurrentDictionary<string, Type> Compiled = new ConcurrentDictionary<string, Type>();

        public static string Parse(string razorTemplate)
        {
            return Run(razorTemplate, typeof(object), null);
        }

        public static string Parse(string razorTemplate, object model)
        {
            return Run(razorTemplate, model == null ? typeof(object) : model.GetType(), model);
        }

        public static string Parse<T>(string razorTemplate, T model)
        {
            return Run(razorTemplate, typeof(T), model);
        }

        private static string Run(string template, Type modelType, object model)
        {
            var type = Compiled.GetOrAdd(modelType.AssemblyQualifiedName + "\n" + template, k => Compile(template, modelType));
            var instance = (ITemplate)Activator.CreateInstance(type);
            instance.SetModel(model);
            return instance.Run();
        }

        private static Type Compile(string template, Type modelType)
        {
            var className = "Template_" + Guid.NewGuid().ToString("N");
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultBaseClass = "RazorEngine.Templating.TemplateBase<" + TypeName(modelType) + ">",
                DefaultClassName = className,
                DefaultNamespace = "RazorEngine.Dynamic"
            };
            foreach (var ns in new[] { "System", "System.Collections.Generic", "System.Linq", "System.Text" })
                host.NamespaceImports.Add(ns);

            GeneratorResults generated;
            using (var reader = new StringReader(template))
                generated = new RazorTemplateEngine(host).GenerateCode(reader);
            if (!generated.Success)
                throw new TemplateCompilationException(string.Join(Environment.NewLine, generated.ParserErrors.Select(e => e.ToString())));

            var parameters = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false };
            foreach (var location in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
                         .Select(a => a.Location).Concat(new[] { typeof(Razor).Assembly.Location, modelType.Assembly.Location, typeof(System.Linq.Enumerable).Assembly.Location })
                         .Distinct(StringComparer.OrdinalIgnoreCase))
                parameters.ReferencedAssemblies.Add(location);

            using (var provider = new CSharpCodeProvider())
            {
                var results = provider.CompileAssemblyFromDom(parameters, generated.GeneratedCode);
                if (results.Errors.HasErrors)
                    throw new TemplateCompilationException(string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ErrorText)));
                return results.CompiledAssembly.GetType("RazorEngine.Dynamic." + className, true);
            }
        }

        private static string TypeName(Type type)
        {
            if (!type.IsGenericType)
                return "global::" + type.FullName.Replace('+', '.');
            var name = type.GetGenericTypeDefinition().FullName;
            return "global::" + name.Substring(0, name.IndexOf('`')).Replace('+', '.') + "<" + string.Join(", ", type.GetGenericArguments().Select(TypeName)) + ">";
        }
    }

    public class TemplateCompilationException : Exception
    {
        public TemplateCompilationException(string message) : base(message) { }
    }
}

namespace RazorEngine.Templating
{
    public interface ITemplate
    {
        void SetModel(object model);
        string Run();
    }

    /// <summary>Base class of every compiled template.</summary>
    public abstract class TemplateBase<T> : ITemplate
    {
        private readonly StringBuilder _builder = new StringBuilder();

        public T Model { get; set; }

        void ITemplate.SetModel(object model) { Model = (T)model; }

        string ITemplate.Run()
        {
            _builder.Clear();
            Execute();
            return _builder.ToString();
        }

        /// <summary>
        /// There is no ViewBag, Layout, section or Include support here, so templates that use them
        /// fail to compile in this stub, while RazorEngine's TemplateBase supplies them.
        /// </summary>
        public abstract void Execute();

        public RawString Raw(object value) { return new RawString(value == null ? null : value.ToString()); }

        public void Write(object value) { WriteTo(new StringWriter(_builder), value); }

        public void WriteLiteral(string literal) { _builder.Append(literal); }

        public static void WriteTo(TextWriter writer, object value)
        {
            if (value == null) return;
            var raw = value as RawString;
            writer.Write(raw != null ? raw.Value : WebUtility.HtmlEncode(value.ToString()));
        }

        public static void WriteLiteralTo(TextWriter writer, string literal) { writer.Write(literal); }

        public void WriteAttribute(string name, PositionTagged<string> prefix, PositionTagged<string> suffix, params AttributeValue[] values)
        {
            WriteLiteral(prefix.Value);
            foreach (var value in values)
            {
                WriteLiteral(value.Prefix.Value);
                if (value.Literal) WriteLiteral(value.Value.Value as string);
                else Write(value.Value.Value);
            }
            WriteLiteral(suffix.Value);
        }
    }

    public class RawString
    {
        public RawString(string value) { Value = value; }
        public string Value { get; private set; }
        public override string ToString() { return Value; }
    }

    public class PositionTagged<T>
    {
        public PositionTagged(T value, int position) { Value = value; Position = position; }
        public T Value { get; private set; }
        public int Position { get; private set; }
        public static implicit operator PositionTagged<T>(Tuple<T, int> value) { return new PositionTagged<T>(value.Item1, value.Item2); }
    }

    public class AttributeValue
    {
        public AttributeValue(PositionTagged<string> prefix, PositionTagged<object> value, bool literal) { Prefix = prefix; Value = value; Literal = literal; }
        public PositionTagged<string> Prefix { get; private set; }
        public PositionTagged<object> Value { get; private set; }
        public bool Literal { get; private set; }

        public static implicit operator AttributeValue(Tuple<Tuple<string, int>, Tuple<object, int>, bool> value)
        {
            return new AttributeValue(value.Item1, new PositionTagged<object>(value.Item2.Item1, value.Item2.Item2), value.Item3);
        }

        public static implicit operator AttributeValue(Tuple<Tuple<string, int>, Tuple<string, int>, bool> value)
        {
            return new AttributeValue(value.Item1, new PositionTagged<object>(value.Item2.Item1, value.Item2.Item2), value.Item3);
        }
    }
}
