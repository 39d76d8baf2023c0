/*
 * Tells the WinRT interop layer which COM interfaces to expose when a managed object of certain
 * types is wrapped through ComWrappers. A module initializer registers two callbacks with
 * ComWrappersSupport. Each callback takes a Type, compares its ToString() text against fixed
 * lists, and returns either interface entries (IID plus vtable) or a runtime class name, with null
 * for anything unlisted. The types fall into three groups: list-like types get non-generic IList
 * and IEnumerable, dictionary and set types get IEnumerable only, and disposable types get
 * IDisposable. The second namespace holds detail classes, each returning its own fixed interface
 * set.
 */
namespace WinRT.ValteVikGenericHelpers
{
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Contracts")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Intelligence")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Capture")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Export")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Integrations")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Licensing")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Project")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.RegionPicker")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Settings")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Storage")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.Update")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows.VideoCompositing")]
    [global::System.Runtime.CompilerServices.EagerStaticClassConstruction]
    internal static class GlobalVtableLookup
    {
        // Runs at module load, so both lookups are registered before other code in this module
        // runs.
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            // The two callbacks must agree: for each listed type, the class name from
            // LookupRuntimeClassName pairs with the entries from LookupVtableEntries
            // (IBindableVector with IList, IBindableIterable with IEnumerable, IClosable with
            // IDisposable).
            global::WinRT.ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(GlobalVtableLookup.LookupVtableEntries);
            global::WinRT.ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(GlobalVtableLookup.LookupRuntimeClassName);
        }

        // Each matching case builds a new array on every call; null for an unlisted type means
        // this lookup supplies nothing for it.
        private static global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] LookupVtableEntries(global::System.Type type)
        {
            // Matching uses Type.ToString() in an ordinal string switch. The text must match
            // exactly, including namespace, backtick arity such as `2, and bracketed generic
            // arguments in order; a renamed type or reordered arguments fall to default.
            string name = type.ToString();
            switch (name)
            {
                // "TRow[]" is the text for an array of an open generic parameter named TRow, not a
                // concrete row type.
                case "TRow[]":
                case "ValteVik.Windows.Project.RecordingVideoSegment[]":
                case "System.Collections.Specialized.SingleItemReadOnlyList":
                case "ValteVik.Windows.Project.RecordingTimeRange[]":
                case "System.Collections.Specialized.ReadOnlyList":
                case "ValteVik.Windows.Services.NotificationMenuItem[]":
                    // List-like group: two entries, non-generic IList first, then IEnumerable.
                    return
                    [
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            // IID and Vtable come from the same ABI helper class, so each entry's
                            // identifier and function table belong to the same interface.
                            IID = global::ABI.System.Collections.IListMethods.IID,
                            Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr
                        },
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                            Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                        }
                    ];
                // Dictionary, read-only dictionary, ConstantSplittableMap and HashSet
                // constructions get a single IEnumerable entry and no IList entry.
                case "System.Collections.Generic.Dictionary`2[System.Guid,System.Func`1[System.Boolean]]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.Guid,ValteVik.Windows.Project.ProjectStepTextDraft]":
                case "System.Collections.Generic.HashSet`1[ValteVik.Windows.Settings.ScreenshotShortcut]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[ValteVik.Windows.Settings.SettingsSection,Microsoft.UI.Xaml.Controls.StackPanel]":
                case "System.Collections.Generic.Dictionary`2[ValteVik.Windows.Settings.SettingsSection,Microsoft.UI.Xaml.Controls.StackPanel]":
                case "System.Collections.Generic.Dictionary`2[System.Guid,ValteVik.Windows.Project.ProjectStepTextDraft]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.Guid,ValteVik.Windows.Project.ProjectStepTextDraft]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.Guid,System.Func`1[System.Boolean]]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[ValteVik.Windows.Settings.SettingsSection,Microsoft.UI.Xaml.Controls.StackPanel]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.Guid,System.Func`1[System.Boolean]]":
                    return
                    [
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            // Same IEnumerable entry as the second one in the list-like group.
                            IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                            Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr
                        }
                    ];
                // These types are exposed only as IDisposable. The two Task`1 cases differ only in
                // whether the tuple element names Source and Error appear in the text, and each
                // spelling needs its own case.
                case "System.Threading.Tasks.Task`1[(ValteVik.Windows.Project.ProjectFileOpenSource, System.Runtime.ExceptionServices.ExceptionDispatchInfo)`2[ValteVik.Windows.Project.ProjectFileOpenSource,System.Runtime.ExceptionServices.ExceptionDispatchInfo]]":
                case "System.Threading.Tasks.Task":
                case "System.IO.FileStream":
                case "System.Threading.Tasks.Task`1[(ValteVik.Windows.Project.ProjectFileOpenSource Source, System.Runtime.ExceptionServices.ExceptionDispatchInfo Error)`2[ValteVik.Windows.Project.ProjectFileOpenSource,System.Runtime.ExceptionServices.ExceptionDispatchInfo]]":
                case "ValteVik.Windows.Export.TutorialWebShareAttachment":
                    return
                    [
                        new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                        {
                            // A single IDisposable entry; its class name in the other switch is
                            // Windows.Foundation.IClosable.
                            IID = global::ABI.System.IDisposableMethods.IID,
                            Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr
                        }
                    ];
                // Other constructions of the same generic types also land here; for example,
                // Dictionary`2[System.Guid,System.String] returns null.
                default:
                    return null;
            }
        }

        // Mirrors LookupVtableEntries case for case. A type added to one switch must go into the
        // matching group of the other, or it gets entries with a mismatched or null class name.
        private static string LookupRuntimeClassName(global::System.Type type)
        {
            // Uses the same exact ToString() key as LookupVtableEntries, so spelling rules and the
            // TRow[] case apply here unchanged.
            string name = type.ToString();
            switch (name)
            {
                case "TRow[]":
                case "ValteVik.Windows.Project.RecordingVideoSegment[]":
                case "System.Collections.Specialized.SingleItemReadOnlyList":
                case "ValteVik.Windows.Project.RecordingTimeRange[]":
                case "System.Collections.Specialized.ReadOnlyList":
                case "ValteVik.Windows.Services.NotificationMenuItem[]":
                    // Returned for the list-like group, whose entries are IList then IEnumerable.
                    return
                        "Microsoft.UI.Xaml.Interop.IBindableVector";
                case "System.Collections.Generic.Dictionary`2[System.Guid,System.Func`1[System.Boolean]]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.Guid,ValteVik.Windows.Project.ProjectStepTextDraft]":
                case "System.Collections.Generic.HashSet`1[ValteVik.Windows.Settings.ScreenshotShortcut]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[ValteVik.Windows.Settings.SettingsSection,Microsoft.UI.Xaml.Controls.StackPanel]":
                case "System.Collections.Generic.Dictionary`2[ValteVik.Windows.Settings.SettingsSection,Microsoft.UI.Xaml.Controls.StackPanel]":
                case "System.Collections.Generic.Dictionary`2[System.Guid,ValteVik.Windows.Project.ProjectStepTextDraft]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.Guid,ValteVik.Windows.Project.ProjectStepTextDraft]":
                case "System.Collections.ObjectModel.ReadOnlyDictionary`2[System.Guid,System.Func`1[System.Boolean]]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[ValteVik.Windows.Settings.SettingsSection,Microsoft.UI.Xaml.Controls.StackPanel]":
                case "ABI.System.Collections.Generic.ConstantSplittableMap`2[System.Guid,System.Func`1[System.Boolean]]":
                    // Returned for the dictionary and set group, whose only entry is IEnumerable.
                    return
                        "Microsoft.UI.Xaml.Interop.IBindableIterable";
                case "System.Threading.Tasks.Task`1[(ValteVik.Windows.Project.ProjectFileOpenSource, System.Runtime.ExceptionServices.ExceptionDispatchInfo)`2[ValteVik.Windows.Project.ProjectFileOpenSource,System.Runtime.ExceptionServices.ExceptionDispatchInfo]]":
                case "System.Threading.Tasks.Task":
                case "System.IO.FileStream":
                case "System.Threading.Tasks.Task`1[(ValteVik.Windows.Project.ProjectFileOpenSource Source, System.Runtime.ExceptionServices.ExceptionDispatchInfo Error)`2[ValteVik.Windows.Project.ProjectFileOpenSource,System.Runtime.ExceptionServices.ExceptionDispatchInfo]]":
                case "ValteVik.Windows.Export.TutorialWebShareAttachment":
                    // Returned for the disposable group, whose only entry is IDisposable.
                    return
                        "Windows.Foundation.IClosable";
                // Unlisted types get no runtime class name from this lookup.
                default:
                    return null;
            }
        }
    }
}
namespace WinRT.ValteVikVtableClasses
{
    /// <summary>
    /// Each class below implements IWinRTExposedTypeDetails with a fixed list. Unlike the lookups
    /// above, the interface set belongs to the class itself rather than to a ToString() match.
    /// </summary>
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    internal sealed class ValteVik_Windows_RecordingMp4CompositionWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        /// <summary>
        /// Returns a new one-element array exposing IDisposable through its ABI vtable.
        /// </summary>
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return
            [
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // The same IDisposable entry the disposable group above uses.
                    IID = global::ABI.System.IDisposableMethods.IID,
                    Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr
                },
            ];
        }
    }

    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    internal sealed class ValteVik_Windows_MainWindowWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        /// <summary>
        /// Returns a one-element array exposing only the XAML markup IComponentConnector interface.
        /// </summary>
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return
            [
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // IID and Vtable come from the same IComponentConnectorMethods helper, keeping
                    // the pair consistent.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
                },
            ];
        }
    }

    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    internal sealed class ValteVik_Windows_ValteVik_Windows_App_XamlTypeInfo_XamlSystemBaseTypeWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        /// <summary>
        /// Returns a one-element array exposing only IXamlType.
        /// </summary>
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return
            [
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // IID and vtable both come from IXamlTypeMethods.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlTypeMethods.AbiToProjectionVftablePtr
                },
            ];
        }
    }

    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    internal sealed class ValteVik_Windows_ValteVik_Windows_App_XamlTypeInfo_XamlMemberWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        /// <summary>
        /// Returns a one-element array exposing only IXamlMember.
        /// </summary>
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return
            [
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // IID and vtable both come from IXamlMemberMethods.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMemberMethods.AbiToProjectionVftablePtr
                },
            ];
        }
    }

    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    internal sealed class ValteVik_Windows_ValteVik_Windows_App_XamlTypeInfo_XamlMetaDataProviderWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        /// <summary>
        /// Returns a one-element array exposing only IXamlMetadataProvider.
        /// </summary>
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return
            [
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // The same IXamlMetadataProvider entry appears again as the second entry of
                    // the App details below.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr
                },
            ];
        }
    }

    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("WinRT.Runtime")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("ValteVik.Windows")]
    [global::System.Runtime.CompilerServices.Ignores_Access_Checks_To("Microsoft.Windows.SDK.NET")]
    internal sealed class ValteVik_Windows_AppWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        /// <summary>
        /// The only details class here with two entries: IApplicationOverrides first, then
        /// IXamlMetadataProvider.
        /// </summary>
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return
            [
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // IApplicationOverrides is the Microsoft.UI.Xaml interface through which
                    // Application overrides such as OnLaunched are reached.
                    IID = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.AbiToProjectionVftablePtr
                },
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // Listed after IApplicationOverrides; both entries come from their own ABI
                    // helper classes.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr
                },
            ];
        }
    }
}
