namespace BelreVia.Metro.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("BelreVia.Metro.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string App_OnUnhandledException_Application_level_error_message
        {
            get { return ResourceManager.GetString("App_OnUnhandledException_Application_level_error_message", resourceCulture); }
        }

        public static string App_OnUnhandledException_Application_level_error_title
        {
            get { return ResourceManager.GetString("App_OnUnhandledException_Application_level_error_title", resourceCulture); }
        }

        public static string CursorButtonTooltip
        {
            get { return ResourceManager.GetString("CursorButtonTooltip", resourceCulture); }
        }

        public static string Document_SavedSuccessfully
        {
            get { return ResourceManager.GetString("Document_SavedSuccessfully", resourceCulture); }
        }

        public static string Document_Section_Title_AutoTitle
        {
            get { return ResourceManager.GetString("Document_Section_Title_AutoTitle", resourceCulture); }
        }

        public static string Document_Section_Title_DefaultTitle
        {
            get { return ResourceManager.GetString("Document_Section_Title_DefaultTitle", resourceCulture); }
        }

        public static string Image_was_copied_to_clipboard
        {
            get { return ResourceManager.GetString("Image_was_copied_to_clipboard", resourceCulture); }
        }

        public static string Image_was_successfully_saved__Path_was_copied_to_clipboard_
        {
            get { return ResourceManager.GetString("Image_was_successfully_saved__Path_was_copied_to_clipboard_", resourceCulture); }
        }

        public static string Image_was_successfully_uploaded__Link_was_copied_to_clipboard_
        {
            get { return ResourceManager.GetString("Image_was_successfully_uploaded__Link_was_copied_to_clipboard_", resourceCulture); }
        }

        public static string MainPage_StatusBar_SelectedSlide_0_1
        {
            get { return ResourceManager.GetString("MainPage_StatusBar_SelectedSlide_0_1", resourceCulture); }
        }

        public static string MainPageViewModel_DoInsertFromClip_Image_on_slide_replaced
        {
            get { return ResourceManager.GetString("MainPageViewModel_DoInsertFromClip_Image_on_slide_replaced", resourceCulture); }
        }

        public static string SlidesExplorerViewModel_DoDeleteSlide_Successfully_removed_0_slides
        {
            get { return ResourceManager.GetString("SlidesExplorerViewModel_DoDeleteSlide_Successfully_removed_0_slides", resourceCulture); }
        }

        public static string SlidesExplorerViewModel_DoDeleteSlide_sure_delete_0_selected_slides
        {
            get { return ResourceManager.GetString("SlidesExplorerViewModel_DoDeleteSlide_sure_delete_0_selected_slides", resourceCulture); }
        }
    }
}
