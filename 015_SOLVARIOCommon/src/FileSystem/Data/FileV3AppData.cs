/*
 * Defines the XML shapes for two stored documents: a manual, whose chapters list article
 * references, and the application data file, which holds app info, workspace references and the
 * full options tree under one element. The options branch splits into general, capturing, hotkey,
 * editor and UI settings. The editor settings in turn hold export and publish parameters for
 * single articles and for each manual. Every class pairs a constructor that code uses to build a
 * complete instance with a parameterless one that XmlSerializer needs for reading, and TimeSpan
 * settings reach the XML only through millisecond proxy properties that convert on each get and
 * set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using SOLVARIO.Common.PDSettings;

namespace SOLVARIO.Common.FileSystem.Data
{
    /// <summary>
    /// Manual document written under the root element name "document"; metadata and rootDir are
    /// handed to FileV3Base, and this class adds title, description, author and chapters.
    /// </summary>
    [XmlType("manualV3")]
    [XmlRoot("document")]
    public class DocumentFileV3Manual : FileV3Base
    {
        /// <summary>
        /// The error flag on Obsolete makes any direct call from code fail to compile, so code must
        /// use the full constructor. XmlSerializer needs this parameterless form to create the
        /// object before it fills the properties from the XML, and until then every property is
        /// null or default.
        /// </summary>
        [Obsolete("You don't look like a serializer", true)]
        public DocumentFileV3Manual()
        {
        }

        /// <summary>
        /// Stores each argument as given with no checks, so a null title, description or author is
        /// simply left out when written.
        /// </summary>
        public DocumentFileV3Manual(
            string title,
            string description,
            DocumentFile3Author author,
            DocumentFileV3ManualChapter[] chapters,
            FileV3Metadata metadata,
            string rootDir)
            : base(metadata, rootDir)
        {
            Title = title;
            Description = description;
            Author = author;
            Chapters = chapters;
        }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("author")]
        public DocumentFile3Author Author
        {
            get;
            set;
        }

        /// <summary>
        /// Chapters are written inside a "chapters" wrapper with one "chapter" element each, in
        /// array order; a null array leaves the wrapper out.
        /// </summary>
        [XmlArray("chapters"), XmlArrayItem("chapter")]
        public DocumentFileV3ManualChapter[] Chapters { get; set; }
    }

    /// <summary>
    /// One chapter of a manual: a Guid id attribute, a title element and the list of article
    /// references it contains, kept in array order.
    /// </summary>
    public class DocumentFileV3ManualChapter
    {
        [Obsolete("You don't look like a serializer", true)]
        public DocumentFileV3ManualChapter()
        {
        }

        public DocumentFileV3ManualChapter(Guid id, string title, DocumentFile3ArticleReference[] articles)
        {
            Id = id;
            Title = title;
            Articles = articles;
        }

        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlArray("articles"), XmlArrayItem("article")]
        public DocumentFile3ArticleReference[] Articles { get; set; }
    }

    /// <summary>
    /// Points to an article by path instead of embedding it; title, path, modification time and
    /// draft flag all sit as attributes on a single "article" element.
    /// </summary>
    public class DocumentFile3ArticleReference
    {
        [Obsolete("You don't look like a serializer", true)]
        public DocumentFile3ArticleReference()
        {
        }

        public DocumentFile3ArticleReference(string title, string path, DateTime modifiedAt, bool isDraft)
        {
            Title = title;
            Path = path;
            ModifiedAt = modifiedAt;
            IsDraft = isDraft;
        }

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }
        
        /// <summary>
        /// XmlSerializer writes DateTime attributes as xs:dateTime text, so the value's Kind
        /// decides whether a Z, an offset or nothing follows the time.
        /// </summary>
        [XmlAttribute("modifiedAt")]
        public DateTime ModifiedAt { get; set; }

        [XmlAttribute("isDraft")]
        public bool IsDraft { get; set; }
    }

    /// <summary>
    /// Application data file: app info, the list of known workspaces and the whole options tree,
    /// plus the metadata and root directory handled by FileV3Base.
    /// </summary>
    [XmlType("appDataV3")]
    public class FileV3AppData : FileV3Base
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3AppData()
        {
        }

        public FileV3AppData(
            FileV3AppDataInfo info,
            FileV3WorkspaceReference[] workspaces,
            FileV3Options options,
            FileV3Metadata metadata,
            string rootDir)
            : base(metadata, rootDir)
        {
            Info = info;
            Workspaces = workspaces;
            Options = options;
        }

        [XmlElement("info")]
        public FileV3AppDataInfo Info { get; set; }

        /// <summary>
        /// Each entry refers to a workspace file by relative path and carries an IsCurrent flag;
        /// this class does not check how many entries are flagged.
        /// </summary>
        [XmlArray("workspaces"), XmlArrayItem("workspace")]
        public FileV3WorkspaceReference[] Workspaces { get; set; }

        [XmlElement("options")]
        public FileV3Options Options { get; set; }
    }

    /// <summary>
    /// Groups the five settings sections, each written as its own child element; the constructor
    /// stores them as given.
    /// </summary>
    public class FileV3Options
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3Options()
        {
        }

        public FileV3Options(
            FileV3OptionsGeneral general,
            FileV3OptionsCapturing capturing,
            FileV3OptionsHotkeys hotkeys,
            FileV3OptionsEditor editor,
            FileV3OptionsUI ui)
        {
            General = general;
            Capturing = capturing;
            Hotkeys = hotkeys;
            Editor = editor;
            UI = ui;
        }

        [XmlElement("general")]
        public FileV3OptionsGeneral General { get; set; }

        [XmlElement("capturing")]
        public FileV3OptionsCapturing Capturing { get; set; }

        [XmlElement("hotkeys")]
        public FileV3OptionsHotkeys Hotkeys { get; set; }

        [XmlElement("editor")]
        public FileV3OptionsEditor Editor { get; set; }

        [XmlElement("ui")]
        public FileV3OptionsUI UI { get; set; }
    }

    /// <summary>
    /// General settings hold a single flag, written as the "playSound" attribute.
    /// </summary>
    public class FileV3OptionsGeneral
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsGeneral()
        {
        }

        public FileV3OptionsGeneral(bool playSound)
        {
            PlaySound = playSound;
        }

        [XmlAttribute("playSound")]
        public bool PlaySound { get; set; }
    }

    /// <summary>
    /// Capture settings. Several values use FileV3OptionEntry so that a checkbox state travels with
    /// its value, and the click delays and mouse-up timeout are kept as TimeSpan but stored as
    /// milliseconds.
    /// </summary>
    public class FileV3OptionsCapturing
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsCapturing()
        {
        }

        public FileV3OptionsCapturing(
            FileV3CaptureType recordingCaptureType,
            FileV3CaptureType standaloneCaptureType,
            FileV3OptionEntry<int> edgeOffset, 
            bool blurEdge,
            FileV3OptionEntry<TimeSpan> captureOnMouseUpAfterTimeout, 
            FileV3OptionEntry<FileV3CaptureMouseModifierType, Key> captureMouseWithKey, 
            TimeSpan leftClickCaptureDelay,
            TimeSpan rightClickCaptureDelay, 
            FileMediaSize regionAroundCursor,
            FileMediaRect regionBounds,
            bool regionFollow,
            bool bindRegionToForegroundWindow,
            bool hightlightCursor,
            HighlightCursorStyle highlightCursorStyle, 
            FileV3OptionEntry<string> captureMetadata,
            bool smartCapturing,
            bool metadataIncludeWindowName,
            bool metadataOnlyInDescription)
        {
            RecordingCaptureType = recordingCaptureType;
            StandaloneCaptureType = standaloneCaptureType;
            EdgeOffset = edgeOffset;
            BlurEdge = blurEdge;
            CaptureOnMouseUpAfterTimeout = captureOnMouseUpAfterTimeout;
            CaptureMouseWithKey = captureMouseWithKey;
            LeftClickCaptureDelay = leftClickCaptureDelay;
            RightClickCaptureDelay = rightClickCaptureDelay;
            RegionAroundCursor = regionAroundCursor;
            RegionBounds = regionBounds;
            RegionFollow = regionFollow;
            BindRegionToForegroundWindow = bindRegionToForegroundWindow;
            HightlightCursor = hightlightCursor;
            HighlightCursorStyle = highlightCursorStyle;
            CaptureMetadata = captureMetadata;
            SmartCapturing = smartCapturing;
            MetadataIncludeWindowName = metadataIncludeWindowName;
            MetadataOnlyInDescription = metadataOnlyInDescription;
        }

        [XmlElement("recordingType")]
        public FileV3CaptureType RecordingCaptureType { get; set; }

        [XmlElement("standaloneType")]
        public FileV3CaptureType StandaloneCaptureType { get; set; }

        [XmlElement("edgeOffset")]
        public FileV3OptionEntry<int> EdgeOffset { get; set; }

        [XmlElement("blurEdge")]
        public bool BlurEdge { get; set; }

        /// <summary>
        /// Kept out of the XML; its value is written and read through
        /// CaptureOnMouseUpAfterTimeoutMs below.
        /// </summary>
        [XmlIgnore]
        public FileV3OptionEntry<TimeSpan> CaptureOnMouseUpAfterTimeout { get; set; }

        /// <summary>
        /// Serializer-facing proxy, hidden from designers and IntelliSense by the Browsable and
        /// EditorBrowsable attributes. Each get builds a new entry, so changing the returned object
        /// does not change the setting; assign the property instead.
        /// </summary>
        [XmlElement("captureOnMouseUpTimeout"), System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public FileV3OptionEntry<double> CaptureOnMouseUpAfterTimeoutMs
        {
            // Example: a checked entry holding 2.5 seconds is written as checked true with value
            // 2500.
            get { return new FileV3OptionEntry<double>(CaptureOnMouseUpAfterTimeout.IsChecked, CaptureOnMouseUpAfterTimeout.Value.TotalMilliseconds); }
            // Reading turns the millisecond double back into a TimeSpan and replaces the whole
            // entry, keeping the checked flag as read.
            set { CaptureOnMouseUpAfterTimeout = new FileV3OptionEntry<TimeSpan>(value.IsChecked, TimeSpan.FromMilliseconds(value.Value)); }
        }

        [XmlElement("captureMouseWithKey")]
        public FileV3OptionEntry<FileV3CaptureMouseModifierType, Key> CaptureMouseWithKey { get; set; }

        [XmlIgnore]
        public TimeSpan LeftClickCaptureDelay { get; set; }

        [XmlElement("leftClickCaptureDelay"), System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public double LeftCLickCaptureDelayMs
        {
            // Example: a 300 ms delay is written as 300, and reading 300 through the setter builds
            // a TimeSpan of the same length.
            get { return LeftClickCaptureDelay.TotalMilliseconds; }
            set { LeftClickCaptureDelay = TimeSpan.FromMilliseconds(value); }
        }

        [XmlIgnore]
        public TimeSpan RightClickCaptureDelay { get; set; }

        [XmlElement("rightClickCaptureDelay"), System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public double RightClickCaptureDelayMs
        {
            get { return RightClickCaptureDelay.TotalMilliseconds; }
            set { RightClickCaptureDelay = TimeSpan.FromMilliseconds(value); }
        }

        [XmlElement("regionAroundCursor")]
        public FileMediaSize RegionAroundCursor { get; set; }

        [XmlElement("regionBounds")]
        public FileMediaRect RegionBounds { get; set; }

        [XmlElement("regionFollow")]
        public bool RegionFollow { get; set; }

        [XmlElement("bindRegionToForegroundWindow")]
        public bool BindRegionToForegroundWindow { get; set; }

        [XmlElement("highlightCursor")]
        public bool HightlightCursor { get; set; }

        [XmlElement("highlightCursorStyle")]
        public HighlightCursorStyle HighlightCursorStyle { get; set; }

        /// <summary>
        /// IsNullable makes a null entry appear as an element marked xsi:nil instead of being left
        /// out, and such an element reads back as null.
        /// </summary>
        [XmlElement("captureMetadata", IsNullable = true)]
        public FileV3OptionEntry<string> CaptureMetadata { get; set; }

        /// <summary>
        /// The nullable bools follow the same nil rule, although the constructor takes plain bools
        /// and so always stores true or false.
        /// </summary>
        [XmlElement("MetadataIncludeWindowName", IsNullable = true)]
        public bool? MetadataIncludeWindowName { get; set; }

        [XmlElement("metadataOnlyInDescription", IsNullable = true)]
        public bool? MetadataOnlyInDescription { get; set; }

        [XmlElement("smartCapturing")]
        public bool SmartCapturing { get; set; }
    }

    /// <summary>
    /// Editor settings: two font sizes as attributes, parameters for single articles, and one
    /// parameter set per manual.
    /// </summary>
    public class FileV3OptionsEditor
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsEditor()
        {
        }

        public FileV3OptionsEditor(
            int titleFontSize, 
            int descriptionFontSize, 
            FileV3OptionsSingleParameters singleParameters,
            FileV3OptionsManualParameters[] manualParameters)
        {
            TitleFontSize = titleFontSize;
            DescriptionFontSize = descriptionFontSize;
            SingleParameters = singleParameters;
            ManualParameters = manualParameters;
        }

        [XmlAttribute("titleSize")]
        public int TitleFontSize { get; set; }

        [XmlAttribute("descriptionSize")]
        public int DescriptionFontSize { get; set; }

        [XmlElement("singleParams")]
        public FileV3OptionsSingleParameters SingleParameters { get; set; }

        /// <summary>
        /// One entry per manual, each naming its manual through ManualPath; nothing here stops two
        /// entries from sharing a path.
        /// </summary>
        [XmlArray("manualsParams"), XmlArrayItem("manualParams")]
        public FileV3OptionsManualParameters[] ManualParameters { get; set; }
    }

    /// <summary>
    /// Export and publish targets for single articles, each kept as a list so several exporters or
    /// publishers can be configured side by side.
    /// </summary>
    public class FileV3OptionsSingleParameters
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsSingleParameters()
        {
        }

        public FileV3OptionsSingleParameters(
            FileV3OptionsExportParameters[] export,
            FileV3OptionsPublishParameters[] publish)
        {
            Export = export;
            Publish = publish;
        }

        [XmlArray("exports"), XmlArrayItem("export")]
        public FileV3OptionsExportParameters[] Export { get; set; }

        [XmlArray("publishs"), XmlArrayItem("publish")]
        public FileV3OptionsPublishParameters[] Publish { get; set; }
    }

    /// <summary>
    /// Same export and publish lists as FileV3OptionsSingleParameters, tied to one manual by its
    /// path attribute.
    /// </summary>
    public class FileV3OptionsManualParameters
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsManualParameters()
        {
        }

        public FileV3OptionsManualParameters(
            string manualPath,
            FileV3OptionsExportParameters[] export, 
            FileV3OptionsPublishParameters[] publish)
        {
            ManualPath = manualPath;
            Export = export;
            Publish = publish;
        }

        [XmlAttribute("manualPath")]
        public string ManualPath { get; set; }

        [XmlArray("exports"), XmlArrayItem("export")]
        public FileV3OptionsExportParameters[] Export { get; set; }

        [XmlArray("publishs"), XmlArrayItem("publish")]
        public FileV3OptionsPublishParameters[] Publish { get; set; }
    }

    /// <summary>
    /// One export target: exporter type and template name are plain strings, with image quality and
    /// scale beside them as attributes.
    /// </summary>
    public class FileV3OptionsExportParameters
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsExportParameters()
        {
        }

        public FileV3OptionsExportParameters(string exporterType, string templateName, FileV3ImageQuality imageQuality, double imageScale)
        {
            ExporterType = exporterType;
            TemplateName = templateName;
            ImageQuality = imageQuality;
            ImageScale = imageScale;
        }

        [XmlAttribute("exporterType")]
        public string ExporterType { get; set; }

        [XmlAttribute("template")]
        public string TemplateName { get; set; }

        [XmlAttribute("imageQuality")]
        public FileV3ImageQuality ImageQuality { get; set; }

        /// <summary>
        /// Stored as given; no range is enforced here.
        /// </summary>
        [XmlAttribute("imageScale")]
        public double ImageScale { get; set; }
    }

    /// <summary>
    /// Publish target: like an export target, but it also records the Guid of an account next to
    /// the publisher type.
    /// </summary>
    public class FileV3OptionsPublishParameters
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsPublishParameters()
        {
        }

        public FileV3OptionsPublishParameters(string publisherType, Guid accountId, string templateName, FileV3ImageQuality imageQuality, double imageScale)
        {
            PublisherType = publisherType;
            AccountId = accountId;
            TemplateName = templateName;
            ImageQuality = imageQuality;
            ImageScale = imageScale;
        }

        [XmlAttribute("publisherType")]
        public string PublisherType { get; set; }

        [XmlAttribute("accountId")]
        public Guid AccountId { get; set; }

        [XmlAttribute("template")]
        public string TemplateName { get; set; }

        [XmlAttribute("imageQuality")]
        public FileV3ImageQuality ImageQuality { get; set; }

        [XmlAttribute("imageScale")]
        public double ImageScale { get; set; }
    }

    /// <summary>
    /// Hotkey settings: a wrapper around the list of hotkey definitions.
    /// </summary>
    public class FileV3OptionsHotkeys
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsHotkeys()
        {
        }

        public FileV3OptionsHotkeys(
            FileV3HotkeyInfo[] hotkeys)
        {
            Hotkeys = hotkeys;
        }

        /// <summary>
        /// The wrapper element name "hotkets" is part of the stored format: a file whose list sits
        /// under another name reads back with Hotkeys left null.
        /// </summary>
        [XmlArray("hotkets"), XmlArrayItem("hotkey")]
        public FileV3HotkeyInfo[] Hotkeys { get; set; }
    }

    /// <summary>
    /// One hotkey: its type, a name, the key code as an int and four modifier flags, all written as
    /// attributes.
    /// </summary>
    public class FileV3HotkeyInfo
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3HotkeyInfo()
        {
        }

        public FileV3HotkeyInfo(FileV3HotkeyType type, string name, int key, bool alt, bool ctrl, bool shift, bool win)
        {
            Type = type;
            Name = name;
            Key = key;
            Alt = alt;
            Ctrl = ctrl;
            Shift = shift;
            Win = win;
        }

        [XmlAttribute("type")]
        public FileV3HotkeyType Type { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Held as an int, not as the System.Windows.Input.Key enum used elsewhere in this file, so
        /// it is written as a number.
        /// </summary>
        [XmlAttribute("key")]
        public int Key { get; set; }

        [XmlAttribute("alt")]
        public bool Alt { get; set; }

        [XmlAttribute("ctrl")]
        public bool Ctrl { get; set; }

        [XmlAttribute("shift")]
        public bool Shift { get; set; }

        [XmlAttribute("win")]
        public bool Win { get; set; }
    }

    /// <summary>
    /// Window and layout settings: saved parameters for three windows plus the notes panel height
    /// and visibility and the outline width.
    /// </summary>
    public class FileV3OptionsUI
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionsUI()
        {
        }

        public FileV3OptionsUI(
            FileV3UIWindowParameters workspaceWindow,
            FileV3UIWindowParameters articleWindow,
            FileV3UIWindowParameters recordingWindow,
            int notesHeight,
            bool notesShow,
            int outlineWidth)
        {
            WorkspaceWindow = workspaceWindow;
            ArticleWindow = articleWindow;
            RecordingWindow = recordingWindow;
            NotesHeight = notesHeight;
            NotesShow = notesShow;
            OutlineWidth = outlineWidth;
        }

        [XmlElement("workspace")]
        public FileV3UIWindowParameters WorkspaceWindow { get; set; }

        [XmlElement("article")]
        public FileV3UIWindowParameters ArticleWindow { get; set; }

        [XmlElement("recording")]
        public FileV3UIWindowParameters RecordingWindow { get; set; }

        [XmlElement("notesHeight")]
        public int NotesHeight { get; set; }

        [XmlElement("notesShow")]
        public bool NotesShow { get; set; }

        [XmlElement("outlineWidth")]
        public int OutlineWidth { get; set; }
    }

    /// <summary>
    /// Size, state and location of one window; WindowState is the WPF enum and is written by name.
    /// </summary>
    public class FileV3UIWindowParameters
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3UIWindowParameters()
        {
        }

        public FileV3UIWindowParameters(FileMediaSize size, WindowState windowState, FileMediaPoint location)
        {
            Size = size;
            WindowState = windowState;
            Location = location;
        }

        [XmlElement("size")]
        public FileMediaSize Size { get; set; }

        [XmlElement("windowState")]
        public WindowState WindowState { get; set; }

        [XmlElement("location")]
        public FileMediaPoint Location { get; set; }
    }

    /// <summary>
    /// Pairs a checkbox state with one value. Both are attributes, so T must be something
    /// XmlSerializer can write as attribute text, such as a number, string or enum.
    /// </summary>
    public class FileV3OptionEntry<T>
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionEntry()
        {
        }

        public FileV3OptionEntry(bool isChecked, T value)
        {
            IsChecked = isChecked;
            Value = value;
        }

        [XmlAttribute("checked")]
        public bool IsChecked { get; set; }

        /// <summary>
        /// For T = string a null Value leaves the attribute out.
        /// </summary>
        [XmlAttribute("value")]
        public T Value { get; set; }
    }

    /// <summary>
    /// Two-value variant of the entry; in this file it pairs a modifier type with a WPF Key, both
    /// enums written by name.
    /// </summary>
    public class FileV3OptionEntry<T1, T2>
    {
        [Obsolete("You don't look like a serializer", true)]
        public FileV3OptionEntry()
        {
        }

        public FileV3OptionEntry(bool isChecked, T1 value1, T2 value2)
        {
            IsChecked = isChecked;
            Value1 = value1;
            Value2 = value2;
        }

        [XmlAttribute("checked")]
        public bool IsChecked { get; set; }

        [XmlAttribute("value1")]
        public T1 Value1 { get; set; }

        [XmlAttribute("value2")]
        public T2 Value2 { get; set; }
    }
}
