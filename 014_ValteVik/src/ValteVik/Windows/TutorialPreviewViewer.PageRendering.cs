using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Data.Pdf;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

internal sealed partial class TutorialPreviewViewer
{
    /// <summary>Renders one page under the gate; a recycled or cleared image cancels its render.</summary>
    async void RenderPageAsync(Image image,int index)
    {
        var request=new CancellationTokenSource();
        // This replaces any earlier request for the same image. Cancelling through _requests is
        // how a recycled or cleared image stops its older render.
        _requests[image]=request;
        _pending++;
        try
        {
            await _pageGate.WaitAsync(request.Token);
            try
            {
                // Checked after the gate is taken, so disposal during the wait renders nothing.
                if(_disposed)return;
                using var page=_document.GetPage((uint)index);
                using var output=new InMemoryRandomAccessStream();
                await page.RenderToStreamAsync(output,new PdfPageRenderOptions{DestinationWidth=_pixelWidth}).AsTask(request.Token);
                output.Seek(0);
                var bitmap=new BitmapImage();
                await bitmap.SetSourceAsync(output).AsTask(request.Token);
                // Checked again so a bitmap that finished after cancellation is never put on a
                // recycled image.
                request.Token.ThrowIfCancellationRequested();
                image.Source=bitmap;
                AutomationProperties.SetName(image,_text("TutorialPreviewPageName",[index+1,(int)_document.PageCount]));
                AutomationProperties.SetAutomationId(image,$"TutorialPreviewPage{index+1}");
            }
            finally{_pageGate.Release();}
        }
        catch(OperationCanceledException)when(request.IsCancellationRequested){}
        catch(Exception error){if(!_disposed)_pageFailed(this,error);}
        finally
        {
            // The entry is removed only if it is still this request. A newer render for the same
            // image may have replaced it.
            if(_requests.TryGetValue(image,out var current)&&current==request)_requests.Remove(image);
            request.Dispose();
            // The last render to finish after disposal releases the input.
            if(--_pending==0&&_disposed)ReleaseInput();
        }
    }
}
