using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace ValteVik.Windows;

/// <summary>
/// Loads a window's embedded .xaml at run time (the XAML compiler does not run in this build).
/// A Window or Application root is reduced to its content, x:Class goes, and each event attribute
/// (Click="Handler") is removed and wired to the owner's method instead.
/// </summary>
internal static class XamlMarkup
{
    static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static object Load(object owner, string file)
    {
        using var stream = typeof(XamlMarkup).Assembly.GetManifestResourceStream("ValteVik.Windows." + file)
            ?? throw new FileNotFoundException(file);
        var root = XDocument.Load(stream).Root!;
        if (root.Name.LocalName is "Window" or "Application")
        {
            var content = root.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.'))
                ?? root.Elements().First().Elements().First();
            foreach (var ns in root.Attributes().Where(a => a.IsNamespaceDeclaration))
                content.SetAttributeValue(ns.Name, ns.Value);
            content.Remove();
            root = content;
        }
        root.Attribute(X + "Class")?.Remove();
        var events = new List<(string Element, string Event, string Handler, string? List)>();
        foreach (var element in root.DescendantsAndSelf().ToList())
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None
                && !a.Name.LocalName.Contains('.') && Handler(owner, a.Value) is not null).ToList())
            {
                var name = (string?)element.Attribute(X + "Name") ?? "__event" + events.Count;
                element.SetAttributeValue(X + "Name", name);
                var list = element.Ancestors().FirstOrDefault(a => a.Name.LocalName.EndsWith(".ItemTemplate"))?.Parent;
                if (list is not null && list.Attribute(X + "Name") is null)
                    list.SetAttributeValue(X + "Name", "__list" + events.Count);
                events.Add((name, attribute.Name.LocalName, attribute.Value, (string?)list?.Attribute(X + "Name")));
                attribute.Remove();
            }
        }
        var loaded = XamlReader.Load(root.ToString());
        if (loaded is FrameworkElement tree)
        {
            foreach (var group in events.GroupBy(e => e.List))
            {
                if (group.Key is null)
                {
                    foreach (var e in group) Attach(owner, tree.FindName(e.Element), e.Event, e.Handler);
                    continue;
                }
                ForEachNewRow((ListViewBase)tree.FindName(group.Key), item =>
                {
                    foreach (var e in group) Attach(owner, item.FindName(e.Element), e.Event, e.Handler);
                });
            }
        }
        return loaded;
    }

    /// <summary>
    /// Runs connect once for the root of each row the list builds; a recycled row keeps what it
    /// was given, so nothing is subscribed twice.
    /// </summary>
    internal static void ForEachNewRow(ListViewBase list, Action<FrameworkElement> connect)
    {
        var wired = new ConditionalWeakTable<object, object>();
        list.ContainerContentChanging += (sender, args) =>
        {
            if (args.InRecycleQueue || args.ItemContainer.ContentTemplateRoot is not FrameworkElement item
                || wired.TryGetValue(item, out _)) return;
            wired.Add(item, item);
            connect(item);
        };
    }

    /// <summary>Copies each named element into the owner's field of the same name and type.</summary>
    internal static void FillNamedFields(object owner, FrameworkElement root)
    {
        foreach (var field in owner.GetType().GetFields(Members))
        {
            if (typeof(DependencyObject).IsAssignableFrom(field.FieldType) && root.FindName(field.Name) is { } element
                && field.FieldType.IsInstanceOfType(element))
                field.SetValue(owner, element);
        }
    }

    static void Attach(object owner, object? element, string eventName, string handler)
    {
        if (element?.GetType().GetEvent(eventName) is not { } info) return;
        info.AddEventHandler(element, Delegate.CreateDelegate(info.EventHandlerType!, owner, Handler(owner, handler)!));
    }

    static MethodInfo? Handler(object owner, string name) =>
        owner.GetType().GetMethods(Members).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 2);
}
