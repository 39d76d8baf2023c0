using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.XamlTypeInfo;

namespace ValteVik.Windows;

// App.xaml is loaded at run time (see XamlMarkup); WinUI's own controls get their XAML type
// information from the provider the XAML compiler would otherwise have generated.
public partial class App : IXamlMetadataProvider
{
    private XamlControlsXamlMetaDataProvider? _controlsMetadata;
    private XamlControlsXamlMetaDataProvider ControlsMetadata => _controlsMetadata ??= new();

    private void InitializeComponent()
    {
        var resources = (ResourceDictionary)XamlMarkup.Load(this, "App.xaml");
        resources.MergedDictionaries.Insert(0, new XamlControlsResources());
        Resources = resources;
    }

    public IXamlType GetXamlType(Type type) => ControlsMetadata.GetXamlType(type);

    public IXamlType GetXamlType(string fullName) => ControlsMetadata.GetXamlType(fullName);

    public XmlnsDefinition[] GetXmlnsDefinitions() => ControlsMetadata.GetXmlnsDefinitions();
}
