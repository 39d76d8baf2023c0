using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using Microsoft.Win32.SafeHandles;

using ValteVik.Kr.Utilitles;

namespace SOLVARIO.Common
{
	public enum RegionType
	{
		ERROR = 0,
		NULLREGION = 1,
		SIMPLEREGION = 2,
		COMPLEXREGION = 3
	}

	public enum PRF
	{
		CHECKVISIBLE = 0x01,
		NONCLIENT = 0x02,
		CLIENT = 0x04,
		ERASEBKGND = 0x08,
		CHILDREN = 0x10,
		OWNED = 0x20
	}

	[Flags]
	public enum ClassStyles : uint
	{
		CS_VREDRAW = 0x0001,
		CS_HREDRAW = 0x0002,
		CS_DBLCLKS = 0x0008,
		CS_OWNDC = 0x0020,
		CS_CLASSDC = 0x0040,
		CS_PARENTDC = 0x0080,
		CS_NOCLOSE = 0x0200,
		CS_SAVEBITS = 0x0800,
		CS_BYTEALIGNCLIENT = 0x1000,
		CS_BYTEALIGNWINDOW = 0x2000,
		CS_GLOBALCLASS = 0x4000,
		CS_IME = 0x00010000,
		CS_DROPSHADOW = 0x00020000
	}

	/// <summary>
	/// The long base lets 0x80070057 fit. A native HRESULT arrives as int: E_INVALIDARG as int is
	/// -2147024809, which cast to long is not 2147942487. Convert through uint before comparing.
	/// </summary>
	public enum HRESULT : long
	{
		S_FALSE = 0x0001,
		S_OK = 0x0000,
		E_INVALIDARG = 0x80070057,
		E_OUTOFMEMORY = 0x8007000E
	}

	/// <summary>
	/// Sequential layout: field order and types must match the native structure. The two bools
	/// marshal as 4-byte BOOL.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct DWM_THUMBNAIL_PROPERTIES
	{
		public int dwFlags;
		public RECT rcDestination;
		public RECT rcSource;
		public byte opacity;
		[MarshalAs( UnmanagedType.Bool )]
		public bool fVisible;
		[MarshalAs( UnmanagedType.Bool )]
		public bool fSourceClientAreaOnly;
	}

	// Options for controlling non-client frame rendering
	[Flags]
	public enum DwmNCRenderingPolicy
	{
		UseWindowStyle = 0, // Enable/disable non-client rendering based on window style
		Disabled = 1,   // Disabled non-client rendering; window style is ignored
		Enabled = 2,    // Enabled non-client rendering; window style is ignored
		/// <summary>
		/// Last counts the policies; it is not a policy itself.
		/// </summary>
		Last = 3    // Last = 0x3
	}

	/// <summary>
	/// Flags used by the DWM_BLURBEHIND structure to indicate
	/// which of its members contain valid information.
	/// </summary>
	[Flags]
	public enum DWM_BB
	{
		/// <summary>
		/// A value for the fEnable member has been specified.
		/// </summary>
		Enable = 1,

		/// <summary>
		/// A value for the hRgnBlur member has been specified.
		/// </summary>
		BlurRegion = 2,

		TransitionMaximized = 4
	}

	/// <summary>
	/// Структура описывает характеристики размытия, которые применятся к области композиции
	/// </summary>
	public struct DWM_BLURBEHIND
	{
		/// <summary>
		/// Битовый флаг определяющий валидные члены структуры
		/// </summary>
		public DWM_BB dwFlags;

		/// <summary>
		/// Включить или выключить композицию области
		/// </summary>
		public bool fEnable;

		/// <summary>
		/// Область, для выполнения композиции размытия
		/// </summary>
		public IntPtr hRgnBlur;

		/// <summary>
		/// Размытие плавно возникает при смене состояния свернуто/развернуто
		/// </summary>
		public bool fTransitionOnMaximized;
	};


	/// <summary>
	/// Margin Structure - controls how much diwm should "shave off" the
	/// top, left, right and bottom of the application window
	/// </summary>
	public struct MARGINS
	{
		/// <summary>
		/// Field order is left, right, top, bottom, matching the native MARGINS, so don't reorder.
		/// </summary>
		public int leftWidth;       // Left Margin
		public int rightWidth;      // Right Margin
		public int topHeight;       // Top Margin
		public int bottomHeight;        // Bottom Margin
	};

	public struct BLENDFUNCTION
	{
		public byte BlendOp;
		public byte BlendFlags;
		public byte SourceConstantAlpha;
		public byte AlphaFormat;
	}

	/// <summary>
	/// Retrieves information for the specified global cursor.
	/// </summary>
	public struct CursorInfo
	{
		/// <summary>
		/// The size of the structure, in bytes.
		/// </summary>
		public int cbSize;

		/// <summary>
		/// The cursor state. This parameter can be one of the following values:
		/// CURSOR_CLIPPED (0x00000002), CURSOR_HIDDEN (0x00000000), CURSOR_SHOWING (0x00000001), 
		/// CURSOR_SUPPRESSED (0x00000004)
		/// It existed on Windows XP+, but it's not existed on Windows Server 2003.
		/// </summary>
		public int flags;

		/// <summary>
		/// A handle to the cursor.
		/// </summary>
		public IntPtr hCursor;

		/// <summary>
		/// A POINTAPI structure that receives the screen coordinates of the cursor.
		/// </summary>
		public POINT ptScreenPos;
	}

	public struct IconInfo
	{
		/// <summary>
		/// By default, bool fields in these structs marshal as a 4-byte Win32 BOOL, which keeps the
		/// offsets right. GetIconInfo creates both bitmaps, and the caller must delete them.
		/// </summary>
		public bool fIcon;
		public int xHotspot;
		public int yHotspot;
		public IntPtr hbmMask;
		public IntPtr hbmColor;
	}

	/// <summary>
	/// Contains information about the placement of a window on the screen.
	/// </summary>
	public struct WINDOWPLACEMENT
	{
		/// <summary>
		/// Set length to Marshal.SizeOf(typeof(WINDOWPLACEMENT)) before calling GetWindowPlacement
		/// or SetWindowPlacement.
		/// </summary>
		public int length;
		public int flags;
		public WindowShowStyle showCmd;
		public POINT ptMinPosition;
		public POINT ptMaxPosition;
		public RECT rcNormalPosition;
	}

	public enum WindowPlacementFlags : uint
	{
		WPF_SETMINPOSITION = 0x0001,
		WPF_RESTORETOMAXIMIZED = 0x0002,
		WPF_ASYNCWINDOWPLACEMENT = 0x0004
	}

	/// <summary>
	/// Defines how the mouse is captured.
	/// </summary>
	public enum CaptureMouseModifierType
	{
		CaptureAlways = 0,
		CaptureWhenKeyPressed = 1,
		NotCaptureWhenKeyPressed = 2
	}

	public enum SpecialWindowHandles
	{
		// ReSharper disable InconsistentNaming
		HWND_TOP = 0,
		/// <summary>
		/// Cast to IntPtr for the insert-after handle; HWND_TOPMOST -1 becomes an all-ones pointer.
		/// </summary>
		HWND_BOTTOM = 1,
		HWND_TOPMOST = -1,
		HWND_NOTOPMOST = -2
		// ReSharper restore InconsistentNaming
	}

	/// <summary>
	/// long matches the value type of the GDI+ Encoder.Quality parameter, whose range is 0 to 100.
	/// None lies outside that range.
	/// </summary>
	public enum ImageQuality : long
	{
		None = -1,
		Low = 25,
		Average = 50,
		High = 75,
		Best = 100
	}

	/// <summary>
	/// compression type
	/// </summary>
	public enum BitmapCompressionMode : uint
	{
		/// <summary>
		/// Specifies that the bitmap is not compressed. 
		/// </summary>
		BI_RGB = 0,
		/// <summary>
		/// Specifies a run-length encoded format for bitmaps with 8 bits per pixel. 
		/// The compression format is a 2-byte format consisting of a count byte 
		/// followed by a byte containing a color index.
		/// </summary>
		BI_RLE8 = 1,
		/// <summary>
		/// Specifies a run-length encoded format for bitmaps with 4 bits per pixel.
		/// The compression format is a 2-byte format consisting of a count byte 
		/// followed by two word-length color indices.
		/// </summary>
		BI_RLE4 = 2,
		/// <summary>
		/// Specifies that the bitmap is not compressed and that the color table consists 
		/// of three DWORD color masks that specify the red, green, and blue components, 
		/// respectively, of each pixel. This is valid when used with 16- and 32-bits-per-pixel bitmaps.
		/// </summary>
		BI_BITFIELDS = 3,
		/// <summary>
		/// Windows 98/Me, Windows 2000/XP: Indicates that the image is a JPEG image.
		/// </summary>
		BI_JPEG = 4,
		/// <summary>
		/// Windows 98/Me, Windows 2000/XP: Indicates that the image is a PNG image.
		/// </summary>
		BI_PNG = 5
	}

	public enum TaskBarEdge
	{
		Bottom = 0,
		Top = 1,
		Left = 2,
		Right = 3
	}

	/// <summary>
	/// Numbers differ from TaskBarEdge: Bottom is 0 there but ABE_BOTTOM is 3, Left is 2 versus 0,
	/// Right is 3 versus 2. Convert by name, never by cast.
	/// </summary>
	public enum ABEdge
	{
		ABE_LEFT = 0,
		ABE_TOP = 1,
		ABE_RIGHT = 2,
		ABE_BOTTOM = 3
	}

	/// <summary>
	/// ABS_AUTOHIDEANDONTOP 3 equals ABS_AUTOHIDE | ABS_ALWAYSONTOP.
	/// </summary>
	public enum ABState
	{
		ABS_MANUAL = 0,
		ABS_AUTOHIDE = 1,
		ABS_ALWAYSONTOP = 2,
		ABS_AUTOHIDEANDONTOP = 3,
	}

	/// <summary>
	/// Screen capturing type.
	/// </summary>
	public enum CaptureType
	{
		Fullscreen = 0,
		Monitor = 1,
		ActiveMonitor = 2,
		Window = 3,
		ActiveWindow = 4,
		Region = 5,
		// BelreVia's window and messages: none chosen yet, the standalone default type, click capturing.
		Invalid = -1,
		Single = 6,
		ClickCapturing = 7
	}

	/// <summary>
	/// Style of mouse highlighting for captured video.
	/// </summary>
	public enum HighlightCursorStyle
	{
		YellowCircle = 0,
		RedBorder = 1
	}

	/// <summary>
	/// Processors for mouse highlighting.
	/// </summary>
	[DataContract]
	public enum MouseProcessorTypes
	{
		MouseAndScreen = 0,
		MouseAndActiveWindow = 1,
		NotSet = 2,
		MouseAndRegion = 3
	}

	public enum DeviceCap
	{
		VERTRES = 10,
		DESKTOPVERTRES = 117
	}

	/// <summary>
	/// Despite [Flags], GA_ROOTOWNER is 3, the same bits as GA_PARENT | GA_ROOT, so pass exactly
	/// one value.
	/// </summary>
	[Flags]
	public enum GetAncestorFlags
	{
		GA_PARENT = 1,
		GA_ROOT = 2,
		GA_ROOTOWNER = 3
	}

	/// <summary>
	/// GW_MAX shares 6 with GW_ENABLEDPOPUP, so converting 6 to a name may give either.
	/// </summary>
	public enum GetWindowConstants : uint
	{
		GW_HWNDFIRST = 0,
		GW_HWNDLAST = 1,
		GW_HWNDNEXT = 2,
		GW_HWNDPREV = 3,
		GW_OWNER = 4,
		GW_CHILD = 5,
		GW_ENABLEDPOPUP = 6,
		GW_MAX = 6
	}

	public enum KeyEvent
	{
		WM_KEYDOWN = 0x0100,
		WM_KEYUP = 0x0101,
		WM_SYSKEYUP = 0x0105,
		WM_SYSKEYDOWN = 0x0104
	}

	public enum MONITOR_DPI_TYPE
	{
		MDT_EFFECTIVE_DPI = 0,
		MDT_ANGULAR_DPI = 1,
		MDT_RAW_DPI = 2,
		MDT_DEFAULT = MDT_EFFECTIVE_DPI
	}

	/// <summary>
	/// Bits match the RegisterHotKey modifier values; Control | Shift is 6.
	/// </summary>
	[Flags]
	public enum Modifiers
	{
		None = 0,
		Alt = 1,
		Control = 2,
		Shift = 4,
		Win = 8
	}

	/// <summary>
	/// Read and ShareCompat are both 0, so HasFlag(Read) is always true. Access sits in bits 0x3
	/// and sharing in 0x70. Compare those masked values, since ShareDenyRead 0x30 also contains the
	/// ShareExclusive and ShareDenyWrite bits.
	/// </summary>
	[Flags]
	public enum OpenFileMode
	{
		Read = 0x0000,
		Write = 0x0001,
		ReadWrite = 0x0002,
		ShareCompat = 0x0000,
		ShareExclusive = 0x0010,
		ShareDenyWrite = 0x0020,
		ShareDenyRead = 0x0030,
		ShareDenyNone = 0x0040,
		Parse = 0x0100,
		Delete = 0x0200,
		Verify = 0x0400,
		Cancel = 0x0800,
		Create = 0x1000,
		Prompt = 0x2000,
		Exist = 0x4000,
		Reopen = 0x8000
	}

	[Flags]
	public enum SendMessageTimeoutFlags : uint
	{
		/// <summary>
		/// SMTO_NORMAL is 0, so HasFlag(SMTO_NORMAL) is always true. Check for it by comparing the
		/// whole value with 0.
		/// </summary>
		SMTO_NORMAL = 0x0000,
		SMTO_BLOCK = 0x0001,
		SMTO_ABORTIFHUNG = 0x0002,
		SMTO_NOTIMEOUTIFNOTHUNG = 0x0008
	}
}
