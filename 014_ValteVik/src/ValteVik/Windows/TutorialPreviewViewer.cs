/*
 * Shows an in-memory PDF as a zoomable, vertical stack of page images. LoadAsync copies the bytes
 * into a random-access stream, opens it as a PdfDocument, checks the page count and builds the
 * viewer. The constructor measures page 0 and puts an ItemsRepeater, whose items are page indices,
 * inside a ScrollViewer. As the repeater realizes and recycles Image elements, per-image render
 * requests are started or cancelled. Dispose cancels them and releases the stream only when
 * _pending is zero.
 */
using System.Numerics;
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Microsoft.UI.Xaml.Shapes;
using Windows.Data.Pdf;
using Windows.Storage.Streams;
using ValteVik.Windows.Export;

namespace ValteVik.Windows;
internal sealed partial class TutorialPreviewViewer : IDisposable
{
    const double PageSpacing=12;
    readonly IRandomAccessStream _input;
    readonly PdfDocument _document;
    readonly ItemsRepeater _repeater;
    readonly double _width;
    readonly double _height;
    readonly uint _pixelWidth;
    readonly Func<string,object[],string> _text;
    readonly Action<TutorialPreviewViewer,Exception> _pageFailed;
    bool _disposed;
    bool _inputReleased;
    int _pending;
    /// <summary>
    /// Single-slot semaphore, disposed together with the stream in ReleaseInput.
    /// </summary>
    readonly SemaphoreSlim _pageGate=new(1);
    /// <summary>
    /// Maps each realized image to the cancellation source of its current render.
    /// </summary>
    readonly Dictionary<Image,CancellationTokenSource> _requests=[];
    /// <summary>
    /// Fit zoom from the last FitToWidth call, so the next fit can keep the user's extra zoom.
    /// </summary>
    float _fitZoom=1;
    TutorialPreviewViewer(IRandomAccessStream input,PdfDocument document,double scale,Func<string,object[],string> text,Action<TutorialPreviewViewer,Exception> pageFailed)
    {
        _input=input;
        _document=document;
        _text=text;
        _pageFailed=pageFailed;
        using(var page=document.GetPage(0))
        {
            _width=page.Size.Width;_height=page.Size.Height;
            // Render width is the point width times at least 2, limited to 1..2048 pixels: 612
            // points at scale 1 gives 1224, and at scale 3 gives 2754, which is clamped to 2048.
            _pixelWidth=(uint)Math.Clamp(Math.Ceiling(_width*Math.Max(2,scale*1.5)),1,2048);
            _repeater=new(){Layout=new StackLayout{Spacing=PageSpacing},ItemTemplate=(DataTemplate)XamlReader.Load(
                "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">\n    <Image HorizontalAlignment=\"Center\" Stretch=\"Uniform\" />\n</DataTemplate>")};
            _repeater.ElementPrepared+=OnElementPrepared;
            _repeater.ElementClearing+=OnElementClearing;
            View=new ScrollViewer{Content=_repeater,IsTabStop=true,ZoomMode=ZoomMode.Enabled,MinZoomFactor=0.1f,MaxZoomFactor=3,HorizontalScrollBarVisibility=ScrollBarVisibility.Auto,VerticalScrollBarVisibility=ScrollBarVisibility.Auto};
            // The checked cast throws OverflowException rather than wrapping if the page count
            // exceeds int.MaxValue.
            _repeater.ItemsSource=Enumerable.Range(0,checked((int)document.PageCount)).ToArray();
        }
    }

    internal ScrollViewer View { get; }

    internal int CurrentPageIndex
    {
        get
        {
            // Within one pixel of the bottom, the last page is reported, because a short last page
            // may never reach the viewport middle.
            if(View.ScrollableHeight>0&&View.VerticalOffset>=View.ScrollableHeight-1)return(int)_document.PageCount-1;
            // Divides the viewport middle by zoom and by one page pitch, assuming every page is as
            // tall as page 0: height 792 gives pitch 804, and offset 1000 with viewport 600 at
            // zoom 1 gives 1300/804, which is page 1.
            return Math.Clamp((int)((View.VerticalOffset+View.ViewportHeight/2)/View.ZoomFactor/(_height+PageSpacing)),0,(int)_document.PageCount-1);
        }
    }
    internal void FitToWidth(double width,int page)
    {
        float zoom=TutorialPreviewLayout.FitZoom(width,_width);
        // Keeps the user's zoom relative to the old fit: an old fit of 0.5, a current zoom of 1.0
        // and a new fit of 0.8 give 1.6, clamped to 0.1..3.
        float adjusted=Math.Clamp(zoom*View.ZoomFactor/_fitZoom,View.MinZoomFactor,View.MaxZoomFactor);
        _fitZoom=zoom;View.UpdateLayout();
        // Top of the requested page at the new zoom; ChangeView jumps there without animation.
        double vertical=page*(_height+PageSpacing)*adjusted;
        View.ChangeView(null,vertical,adjusted,true);
    }

    internal static async Task<TutorialPreviewViewer> LoadAsync(MemoryStream data,int pages,double scale,Func<string,object[],string> text,Action<TutorialPreviewViewer,Exception> pageFailed)
    {
        data.Position=0;
        var source=new InMemoryRandomAccessStream();
        try
        {
            using(IInputStream input=data.AsInputStream())
            {
                ulong copied=await RandomAccessStream.CopyAsync(input,source);
                // A short copy would give PdfDocument a truncated file, so it is rejected.
                if((long)copied!=data.Length)throw new IOException("The PDF preview could not be loaded into memory.");
            }
            source.Seek(0);
            PdfDocument document=await PdfDocument.LoadFromStreamAsync(source);
            if(pages==0||document.PageCount!=pages)throw new InvalidDataException("The PDF preview page count could not be read.");
            // On success the viewer owns the stream; the catch disposes it only on failure.
            return new TutorialPreviewViewer(source,document,scale,text,pageFailed);
        }
        catch{source.Dispose();throw;}
    }

    void OnElementPrepared(ItemsRepeater sender,ItemsRepeaterElementPreparedEventArgs args)
    {
        if(_disposed||args.Element is not Image image)return;
        // A recycled image may still have a render running for its previous page; cancelling it
        // stops that render from overwriting the new one.
        if(_requests.Remove(image,out CancellationTokenSource? previous))previous.Cancel();
        // Sizing the image to the page before rendering lets the layout reserve space.
        image.Width=_width;image.Height=_height;
        RenderPageAsync(image,args.Index);
    }
    void OnElementClearing(ItemsRepeater sender,ItemsRepeaterElementClearingEventArgs args)
    {
        if(args.Element is not Image image)return;
        if(_requests.Remove(image,out CancellationTokenSource? request))request.Cancel();
        // Clears the picture and accessibility name so a recycled element does not show its old
        // page.
        image.Source=null;AutomationProperties.SetName(image,string.Empty);AutomationProperties.SetAutomationId(image,string.Empty);
    }

    public void Dispose()
    {
        if(_disposed)return;_disposed=true;
        foreach(var request in _requests.Values.ToArray())request.Cancel();
        _repeater.ItemsSource=null;
        _repeater.ElementPrepared-=OnElementPrepared;_repeater.ElementClearing-=OnElementClearing;
        // While renders are pending, the stream stays open here.
        if(_pending==0)ReleaseInput();
    }

    void ReleaseInput()
    {
        // Makes sure the stream and the gate are disposed only once.
        if(_inputReleased)return;
        _inputReleased=true;
        _input.Dispose();
        _pageGate.Dispose();
    }
}
