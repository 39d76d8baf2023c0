/*
 * Reads and writes the JSON sidecar that stores a recording's edits: trim, canvas, clips, camera
 * scenes, focus, music, media library, placements and captions. Loading turns the sidecar into a
 * RecordingTrimState, and an optional section that cannot be parsed is left null. Each save method
 * checks its request, then hands a callback to UpdateAsync. Under one process-wide gate,
 * UpdateAsync re-reads the sidecar, lets the callback compare it with the caller's expected state
 * and build new JSON, and writes that JSON to a temporary file. It then moves staged media into
 * place, re-verifies captured media and renames the temporary file over the sidecar, deleting
 * leftovers if the commit does not happen.
 */
using System.Diagnostics;
using System.IO.Hashing;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ValteVik.Windows.Project;

public static class RecordingTrimStore
{
    /// <summary>
    /// Lets only one UpdateAsync in this process run at a time. Writers in other processes are
    /// caught by the re-read comparison inside UpdateAsync.
    /// </summary>
    private static readonly SemaphoreSlim WriteGate = new(1);

    /// <summary>
    /// Returns a default state when no sidecar exists. Throws when the sidecar path is a link or a
    /// directory, or when the sidecar lacks a style object or a zooms array.
    /// </summary>
    public static RecordingTrimState Load(string recordingPath,bool browserRecording=false,
        bool useStandardCanvasWhenUnsaved=false)
    {
        using var existing=ReadExistingSidecar(recordingPath);
        return ReadState(existing?.RootElement,browserRecording,useStandardCanvasWhenUnsaved);
    }

    /// <summary>Ordinal comparison of two edit summaries.</summary>
    public static bool SameText(string? left,string? right)=>string.Equals(left,right,StringComparison.Ordinal);

    private static RecordingTrimState ReadState(JsonElement? value,bool browserRecording=false,
        bool useStandardCanvasWhenUnsaved=false)
    {
        // With no sidecar, the trim is default. When requested, a wide canvas is marked as
        // unsaved-standard so that a later SaveStateAsync writes it to the new sidecar.
        if(value is not{} root)
        {
            return useStandardCanvasWhenUnsaved
                ? new(default,false){
                    Canvas=new(RecordingAspect.Wide),UsesUnsavedStandardCanvas=true}
                : new(default,false);
        }
        var trim=RecordingTrim.Read(root);
        bool savedMusic=root.TryGetProperty("music",out var music)&&
            music.ValueKind!=JsonValueKind.Null;
        // Music counts as browser narration only when its shape passes IsBrowserNarration and
        // either the caller flags a browser recording or the sidecar holds a manualCaptions
        // object. Narration is kept as raw serialized JSON and is never parsed as background
        // audio.
        bool browserNarration=savedMusic&&IsBrowserNarration(music)&&(browserRecording||
            root.TryGetProperty("manualCaptions",out var manual)&&
            manual.ValueKind==JsonValueKind.Object);
        RecordingBackgroundAudio? audio=null;
        // A parse failure leaves audio null, which is what sets HasUnreadableMusic below.
        if(savedMusic&&!browserNarration)
            try{audio=RecordingBackgroundAudio.Read(music);}catch(InvalidDataException){}
        RecordingManualCaptions? manualCaptions=null;
        RecordingCaptionCorrections? corrections=null;
        RecordingFocusClips? focus=null;
        RecordingMediaLibrary? library=null;
        RecordingMediaPlacements? placements=null;
        // Library is read before placements because placements are read against it, even when it
        // is null. A section that fails to parse stays null, and the save and export checks treat
        // null as not editable.
        try{library=RecordingMediaLibrary.Read(root);}catch(InvalidDataException){}
        try{placements=RecordingMediaPlacements.Read(root,library);}catch(InvalidDataException){}
        try{focus=RecordingFocusClips.Read(root);}catch(InvalidDataException){}
        // Caption reading also swallows JsonException.
        try{manualCaptions=RecordingManualCaptions.Read(root,double.PositiveInfinity);}
        catch(Exception exception)
            when(exception is InvalidDataException or JsonException){}
        // Corrections also swallow InvalidOperationException, so malformed correction data only
        // leaves this section null.
        try{corrections=RecordingCaptionCorrections.Read(root);}
        catch(Exception exception)
            when(exception is InvalidDataException or JsonException or
                InvalidOperationException){}
        // Canvas, clips and camera scenes are read without a try block, so their exceptions reach
        // the caller.
        return new(trim,browserNarration)
        {Canvas=RecordingCanvas.Read(root),Clips=RecordingVideoClips.Read(root),
         CameraScenes=RecordingCameraScenes.Read(root),Focus=focus,Music=audio,
         BrowserNarration=browserNarration?
             JsonSerializer.Serialize(music):null,
         BrowserNarrationName=browserNarration?ReadNarrationName(music):null,
         HasUnreadableMusic=savedMusic&&!browserNarration&&audio==null,
         MediaLibrary=library,Placements=placements,
         ManualCaptions=manualCaptions,CaptionCorrections=corrections};
    }


    /// <summary>
    /// Returns null when the music element has no valid media reference, so narration loads without
    /// a name.
    /// </summary>
    private static string? ReadNarrationName(JsonElement music)
    {
        try
        {
            var (id,extension)=RecordingEditMedia.MediaReference(music,8);
            return RecordingEditMedia.AudioName(id,extension);
        }
        catch(InvalidDataException){return null;}
    }

    /// <summary>
    /// Loads state for export and rejects a state that the requested kind of export cannot render.
    /// </summary>
    internal static RecordingTrimState LoadForExport(string recordingPath,bool checkVisualEdits,
        bool includeCaptions,bool allowUnedited=false,bool useStandardCanvasWhenUnsaved=false)
    {
        using var existing=ReadExistingSidecar(recordingPath);
        // A missing sidecar is allowed only with allowUnedited.
        if(existing==null&&!allowUnedited)
            throw new InvalidDataException("The recording has no saved edits.");
        // browserRecording is not passed here, so narration is recognised only when the sidecar
        // has a manualCaptions object.
        var state=ReadState(existing?.RootElement,
            useStandardCanvasWhenUnsaved:useStandardCanvasWhenUnsaved);
        // UsesUnsavedStandardCanvas is only set when no sidecar exists. If one appeared after the
        // caller decided on the standard canvas, the source is treated as changed.
        if(useStandardCanvasWhenUnsaved&&!state.UsesUnsavedStandardCanvas)
            throw new RecordingExportSourceChangedException();
        // Caption export needs readable captions, corrections and placements. When clips exist, it
        // also needs no browser tutorial and no unreadable music.
        if(includeCaptions&&(state.ManualCaptions==null||
            state.CaptionCorrections==null||state.Placements==null||
            (state.Clips!=null&&(state.HasBrowserTutorial||state.HasUnreadableMusic))))
            throw new NotSupportedException("Edited export requires compatible subtitle edits "
                +"and source ranges.");
        if(checkVisualEdits&&(state.Focus==null||state.HasBrowserTutorial||
            state.HasUnreadableMusic||state.Placements==null))
            throw new NotSupportedException("Trimmed MP4 export requires a supported canvas "
                +"and source tracks.");
        // Rejects a state in which every edit is at its default, so an export of an untouched
        // recording fails unless allowUnedited is set.
        if(!allowUnedited&&!state.Trim.IsActive&&state.Canvas.IsOriginal&&state.Clips==null&&
            state.CameraScenes==null&&
            state.Focus?.HasClips!=true&&state.Music==null&&
            state.Placements?.HasItems!=true&&!state.HasCaptionEdits)
            throw new InvalidDataException("The recording has no saved edits.");
        return state;
    }

    /// <summary>
    /// Recognises the narration shape. Purpose "background" rules it out. Otherwise it needs
    /// extension "m4a", a volume of exactly 1, and segments and fades arrays with twice as many
    /// fades as segments, where every odd-index fade is "none". Example: 3 segments need 6 fades,
    /// and indices 1, 3 and 5 must be "none".
    /// </summary>
    private static bool IsBrowserNarration(JsonElement music)
    {
        if(music.ValueKind!=JsonValueKind.Object)return false;
        if(music.TryGetProperty("purpose",out var purpose)&&
            purpose.ValueKind==JsonValueKind.String&&
            purpose.GetString()=="background")return false;
        return music.TryGetProperty("fileExtension",out var extension)&&
            extension.ValueKind==JsonValueKind.String&&extension.GetString()=="m4a"&&
            music.TryGetProperty("volume",out var volume)&&
            volume.ValueKind==JsonValueKind.Number&&volume.TryGetDouble(out var level)&&
            level==1&&music.TryGetProperty("segments",out var segments)&&
            segments.ValueKind==JsonValueKind.Array&&
            music.TryGetProperty("fades",out var fades)&&
            fades.ValueKind==JsonValueKind.Array&&
            fades.GetArrayLength()==2*segments.GetArrayLength()&&
            fades.EnumerateArray().Where((_,index)=>index%2==1)
                .All(fade=>fade.ValueKind==JsonValueKind.String&&
                    fade.GetString()=="none");
    }

    /// <summary>
    /// Saves only the trim. It is a compare-and-swap against expected, performed inside the write
    /// gate.
    /// </summary>
    public static async Task SaveAsync(string recordingPath,double sourceDuration,
        RecordingTrim expected,RecordingTrim updated,Func<bool> canEdit,
        CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(canEdit);
        cancellationToken.ThrowIfCancellationRequested();
        RequireEditing(canEdit);
        // Rejects a duration that is not finite or not positive, an invalid trim, a boundary past
        // the duration, and an active trim that resolves to the whole recording. Example: with a
        // duration of 10, a trim that resolves to 0..10 is refused.
        if(!double.IsFinite(sourceDuration)||sourceDuration<=0||!updated.IsValid||
            updated.Start>sourceDuration||updated.End>sourceDuration||
            (updated.IsActive&&updated.Resolve(sourceDuration)==new RecordingTimeRange(0,sourceDuration)))
            throw new InvalidDataException("The recording cannot use the requested trim boundaries.");
        var retainedMedia=new List<RecordingMediaFile>();
        await UpdateAsync(recordingPath,canEdit,existing=>
        {
            // With no sidecar, the current trim is default, so expected must also be default.
            RecordingTrim current=existing==null?default:RecordingTrim.Read(existing.RootElement);
            if(current!=expected)throw new IOException("The recording edits changed before saving.");
            // A null result tells UpdateAsync to write nothing.
            if(current==updated)return null;
            // Only an active trim on an existing sidecar is checked for leaving something visible.
            // The files found are collected for verification at commit.
            if(existing!=null&&updated.IsActive)RequireRetainedPreview(recordingPath,sourceDuration,
                ReadState(existing.RootElement) with{Trim=updated},cancellationToken,retainedMedia);
            var root=EditableCopy(existing);
            SetBoundary(root,"trimStart",updated.Start);
            SetBoundary(root,"trimEnd",updated.End);
            return root;
        },cancellationToken,mediaToVerify:retainedMedia).ConfigureAwait(false);
    }

    public static async Task SaveCanvasAsync(string recordingPath,RecordingCanvas expected,
        RecordingCanvas updated,Func<bool> canEdit,CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(canEdit);
        cancellationToken.ThrowIfCancellationRequested();
        RequireEditing(canEdit);
        if(!updated.IsValid)throw new InvalidDataException(
            "The recording cannot use the requested canvas style.");
        await UpdateAsync(recordingPath,canEdit,existing=>
        {
            var current=existing==null?default:RecordingCanvas.Read(existing.RootElement);
            if(current!=expected)throw new IOException("The recording canvas changed before saving.");
            if(current==updated)return null;
            var root=EditableCopy(existing);
            // The style object always exists here, because ReadExistingSidecar requires it and
            // CreateOriginalEdits supplies it.
            updated.Write(root["style"]!.AsObject());
            return root;
        },cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Saves the clip ranges. No unchanged shortcut exists, so a request matching the current clips
    /// still rewrites the sidecar.
    /// </summary>
    public static async Task SaveVideoClipsAsync(string recordingPath,double sourceDuration,
        RecordingVideoClips expected,RecordingVideoClips updated,Func<bool> canEdit,
        CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(updated);
        ArgumentNullException.ThrowIfNull(canEdit);
        cancellationToken.ThrowIfCancellationRequested();
        RequireEditing(canEdit);
        if(!updated.MatchesDuration(sourceDuration))
            throw new InvalidDataException("The requested clips do not match the recording duration.");
        var retainedMedia=new List<RecordingMediaFile>();
        await UpdateAsync(recordingPath,canEdit,existing=>
        {
            // The full state is read so the retained-preview check also accounts for the trim,
            // camera scenes and placements.
            var visual=ReadState(existing?.RootElement);
            if(!RecordingVideoClips.SameRanges(visual.Clips,expected))
                throw new IOException("The video clips changed before saving.");
            RequireRetainedPreview(recordingPath,sourceDuration,visual with{Clips=updated},
                cancellationToken,retainedMedia);
            var root=EditableCopy(existing);
            root["videoClips"]=updated.Write(root["videoClips"] as JsonArray);
            return root;
        },cancellationToken,mediaToVerify:retainedMedia).ConfigureAwait(false);
    }

    /// <summary>
    /// Saves a whole edited state. Checks that need no file lock run first. Inside the gate, the
    /// current sidecar must match expected, and only the sections that differ are rewritten.
    /// </summary>
    public static async Task SaveStateAsync(string recordingPath,double sourceDuration,
        RecordingTrimState expected,RecordingTrimState updated,Func<bool> canEdit,
        CancellationToken cancellationToken=default,string? stagedMusic=null,
        IReadOnlyDictionary<Guid,string>? stagedAssets=null,Action? authorizePublish=null)
    {
        ArgumentNullException.ThrowIfNull(canEdit);
        cancellationToken.ThrowIfCancellationRequested();
        RequireEditing(canEdit);
        // The browser-tutorial flag cannot change through a save.
        if(!updated.Canvas.IsValid||!updated.Trim.IsValid||
            expected.HasBrowserTutorial!=updated.HasBrowserTutorial)
            throw new InvalidDataException("The video edit state is invalid.");
        bool trimChanged=expected.Trim!=updated.Trim;
        bool clipsChanged=!RecordingVideoClips.SameRanges(expected.Clips,updated.Clips);
        bool cameraChanged=!RecordingCameraScenes.SameScenes(
            expected.CameraScenes,updated.CameraScenes);
        bool focusChanged=!RecordingFocusClips.Same(expected.Focus,updated.Focus);
        // Staged music becomes an attachment only when the music changed and the updated state
        // still has music. Its destination is the music's path beside the recording.
        bool musicChanged=!RecordingBackgroundAudio.Same(expected.Music,updated.Music);
        (string Source,string Destination)? musicAttachment=stagedMusic!=null&&musicChanged
            ? updated.Music is{}replacement
                ?(stagedMusic,replacement.PathBeside(recordingPath))
                :null
        :null;
        bool libraryChanged=!RecordingMediaLibrary.Same(
            expected.MediaLibrary,updated.MediaLibrary);
        bool placementsChanged=!RecordingMediaPlacements.Same(
            expected.Placements,updated.Placements);
        var mediaToVerify=new List<RecordingMediaFile>();
        // Placements that changed, or a library change while placements exist, need readable
        // original placements and updated placements that fit the updated library and the
        // duration.
        if((placementsChanged||(libraryChanged&&updated.Placements?.HasItems==true))&&
            (expected.Placements==null||
            updated.Placements?.Fits(updated.MediaLibrary,sourceDuration)!=true))
            throw new InvalidDataException("The updated media placements are invalid.");
        // Each newly added placement's file is captured from its staging path when one is given,
        // otherwise from the asset's path beside the recording, so it can be re-verified at
        // commit.
        if(placementsChanged)foreach(var item in updated.Placements!.Items
            .Except(expected.Placements!.Items))mediaToVerify.Add(
            RecordingMediaFile.Capture(stagedAssets?.GetValueOrDefault(item.AssetId)
                ?? updated.MediaLibrary!.Assets.First(asset=>asset.Id==item.AssetId)
                    .PathBeside(recordingPath)));
        var attachments=new List<(string Source,string Destination)>();
        if(musicAttachment is{} attached)attachments.Add(attached);
        // Library edits and staged assets both need readable original and updated libraries. Added
        // assets are those in updated that are not in expected.
        if(libraryChanged||stagedAssets?.Count>0)
        {
            if(expected.MediaLibrary==null||updated.MediaLibrary==null)
                throw new InvalidDataException(
                    "The recording cannot use the requested media library.");
            var added=updated.MediaLibrary.Assets.Except(
                expected.MediaLibrary.Assets).ToArray();
            // Every staged file must belong to a newly added asset. A staged id for an asset that
            // already exists is refused.
            if(stagedAssets!=null&&stagedAssets.Keys.Except(added.Select(asset=>asset.Id)).Any())
                throw new InvalidDataException(
                    "The staging files must belong to newly added media assets.");
            // Each added asset is captured from its staged source or its final path. Only staged
            // ones are moved at commit.
            foreach(var asset in added)
            {
                string destination=asset.PathBeside(recordingPath);
                var source=stagedAssets?.GetValueOrDefault(asset.Id);
                mediaToVerify.Add(RecordingMediaFile.Capture(source??destination));
                if(source!=null)attachments.Add((source,destination));
            }
        }
        // Rejects staged music that will not be attached (music unchanged or removed), a change in
        // the unreadable flag, and any music change when the original music is browser narration
        // or unreadable.
        if((stagedMusic!=null&&musicAttachment==null)
            || expected.HasUnreadableMusic!=updated.HasUnreadableMusic||
            (musicChanged&&(expected.HasBrowserTutorial||expected.HasUnreadableMusic)))
            throw new InvalidDataException("The background audio cannot be replaced in this recording.");
        // New music must fit the duration. Its file is validated and captured from the staged
        // source, or from the existing path when nothing is staged.
        if(musicChanged&&updated.Music is{} music)
        {
            if(!music.Fits(sourceDuration))
                throw new InvalidDataException("The background audio clips exceed the recording.");
            string asset=musicAttachment?.Source??music.PathBeside(recordingPath);
            RecordingBackgroundAudio.ValidateAsset(asset);
            mediaToVerify.Add(RecordingMediaFile.Capture(asset));
        }

        bool captionsChanged=!RecordingManualCaptions.Same(
            expected.ManualCaptions,updated.ManualCaptions);
        bool correctionsChanged=!RecordingCaptionCorrections.Same(
            expected.CaptionCorrections,updated.CaptionCorrections);
        // Corrections can change only when both sides were readable.
        if(correctionsChanged&&(expected.CaptionCorrections==null||
            updated.CaptionCorrections==null))
            throw new InvalidDataException(
                "The recording cannot use the requested speech caption corrections.");
        // Caption edits need readable original captions, and the updated captions must be writable
        // for this duration.
        if(captionsChanged&&(expected.ManualCaptions==null||
            updated.ManualCaptions?.CanWrite(sourceDuration)!=true))
            throw new InvalidDataException(
                "The recording cannot use the requested caption edits.");
        // Only new non-null scenes are range-checked. Removing the scenes needs no check.
        if(cameraChanged&&updated.CameraScenes is{} scenes&&
            !scenes.MatchesDuration(sourceDuration))
            throw new InvalidDataException(
                "The camera scenes extend outside the recording.");
        if(focusChanged&&(expected.Focus==null||
            updated.Focus?.Fits(sourceDuration)!=true))
            throw new InvalidDataException(
                "The recording cannot use the requested focus clips.");
        // The same trim rules as SaveAsync, applied only when the trim changed.
        if(trimChanged&&(updated.Trim.Start>sourceDuration||updated.Trim.End>sourceDuration||
            (updated.Trim.IsActive&&updated.Trim.Resolve(sourceDuration)==
                new RecordingTimeRange(0,sourceDuration))))
            throw new InvalidDataException(
                "The recording cannot use the requested trim boundaries.");
        // Only changes that affect what stays on screen are checked for leaving visible media.
        // This check runs before the gate, against the updated state and the staged assets.
        if(trimChanged||clipsChanged||cameraChanged||placementsChanged)
            RequireRetainedPreview(recordingPath,sourceDuration,updated,cancellationToken,mediaToVerify,
                stagedAssets);
        await UpdateAsync(recordingPath,canEdit,existing=>
        {
            // Re-reads using expected's flags so narration detection and the unsaved canvas match
            // how expected was loaded.
            var current=ReadState(existing?.RootElement,expected.HasBrowserTutorial,
                expected.UsesUnsavedStandardCanvas);
            if(current.HasBrowserTutorial!=expected.HasBrowserTutorial||
                current.UsesUnsavedStandardCanvas!=expected.UsesUnsavedStandardCanvas||
                !current.HasSameEdits(expected))
                throw new IOException("The recording edits changed before saving.");
            bool canvasChanged=expected.Canvas!=updated.Canvas;
            // When nothing differs, nothing is written, even for an unsaved standard canvas.
            if(!trimChanged&&!clipsChanged&&!canvasChanged&&!cameraChanged&&!focusChanged&&
                !musicChanged&&!captionsChanged&&!correctionsChanged&&!libraryChanged&&
                !placementsChanged)
                return null;
            var root=EditableCopy(existing);
            if(trimChanged)
            {
                SetBoundary(root,"trimStart",updated.Trim.Start);
                SetBoundary(root,"trimEnd",updated.Trim.End);
            }
            // An unsaved standard canvas is written even when unchanged, because a new sidecar
            // would otherwise keep the "source" style from CreateOriginalEdits.
            if(canvasChanged||expected.UsesUnsavedStandardCanvas)
                updated.Canvas.Write(root["style"]!.AsObject());
            if(focusChanged)root["zooms"]=updated.Focus!.Write(root["zooms"] as JsonArray);
            if(musicChanged)
            {
                if(updated.Music is{} music)root["music"]=music.Write();
                else root.Remove("music");
            }
            if(libraryChanged)
            {
                // An empty library removes its key instead of storing an empty array.
                if(updated.MediaLibrary!.Assets.Count==0)root.Remove("mediaLibrary");
                else root["mediaLibrary"]=updated.MediaLibrary.Write(
                    root["mediaLibrary"] as JsonArray);
            }
            if(placementsChanged)
            {
                if(updated.Placements!.HasItems)root["placedMedia"]=updated.Placements.Write(
                    root["placedMedia"] as JsonArray);
                else root.Remove("placedMedia");
            }
            if(clipsChanged)
            {
                if(updated.Clips is{} clips)root["videoClips"]=clips.Write(
                    root["videoClips"] as JsonArray);
                else root.Remove("videoClips");
            }
            if(cameraChanged)
            {
                if(updated.CameraScenes is{} scenes)root["cameraScenes"]=scenes.Write(
                    root["cameraScenes"] as JsonArray);
                else root.Remove("cameraScenes");
            }
            // Null updated captions leave the stored captions untouched. Empty captions are
            // removed, except for a browser tutorial, which keeps an object.
            if(captionsChanged&&updated.ManualCaptions is{} manualCaptions)
            {
                if(manualCaptions.Items.Count==0&&!updated.HasBrowserTutorial)
                    root.Remove("manualCaptions");
                else manualCaptions.Write(
                    root["manualCaptions"] as JsonObject??
                    (JsonObject)(root["manualCaptions"]=new JsonObject()));
            }
            if(correctionsChanged&&updated.CaptionCorrections is{} corrections)
            {
                // Empty corrections remove the key.
                if(corrections.IsEmpty)root.Remove("captionCorrections");
                else root["captionCorrections"]=corrections.Write();
            }
            return root;
        },cancellationToken,attachments,authorizePublish,mediaToVerify).ConfigureAwait(false);
    }

    /// <summary>
    /// Reparsing the raw text gives a mutable copy that keeps every property, including ones this
    /// class never reads.
    /// </summary>
    private static JsonObject EditableCopy(JsonDocument? existing)=>
        existing!=null
            ?JsonNode.Parse(existing.RootElement.GetRawText())!.AsObject()
            :CreateOriginalEdits();

    /// <summary>
    /// Performs the locked read-modify-write. The callback decides the new JSON, attachments are
    /// moved next to the recording, and the sidecar is replaced by one rename at the end.
    /// </summary>
    private static async Task UpdateAsync(string recordingPath,Func<bool> canEdit,
        Func<JsonDocument?,JsonObject?> update,CancellationToken cancellationToken,
        IReadOnlyList<(string Source,string Destination)>? attachments=null,
        Action? authorizePublish=null,
        IReadOnlyList<RecordingMediaFile>? mediaToVerify=null)
    {
        // Uses the full path so the sidecar path and later checks do not depend on the working
        // directory.
        string source=Path.GetFullPath(recordingPath);
        ProjectPackageExporter.ValidateSourceFile(source);
        string sidecar=RecordingEditMedia.SidecarPath(source);
        // The gate is taken before the try block, so a cancelled wait never reaches the Release in
        // finally.
        await WriteGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // A unique temporary name beside the sidecar keeps the final move a rename within the same
        // directory.
        string temporary=sidecar+"."+Guid.NewGuid().ToString("N")+".saving";
        var staged=new List<string>();
        bool committed=false;
        try
        {
            // Editing permission is checked again now that the gate is held.
            RequireEditing(canEdit);
            using var existing=ReadExistingSidecar(source);
            string? currentJson=existing?.RootElement.GetRawText();
            // The callback sees this snapshot, and its null result means no change.
            var root=update(existing);
            if(root==null)return;
            // CreateNew fails if the name already exists. WriteThrough and the disk flush below
            // make the data durable before the rename.
            await using(var output=new FileStream(temporary,FileMode.CreateNew,
                FileAccess.Write,FileShare.None,8192,FileOptions.Asynchronous|
                    FileOptions.WriteThrough))
            {
                await JsonSerializer.SerializeAsync(output,root,
                    cancellationToken:cancellationToken).ConfigureAwait(false);
                await output.FlushAsync(cancellationToken).ConfigureAwait(false);
                // The 8 MiB limit is checked after writing. A throw here leaves the temporary file
                // for the finally block to delete.
                if(output.Length>8*1024*1024)throw new InvalidDataException(
                    "The updated recording edits exceed the project format limit.");
                output.Flush(flushToDisk:true);
            }

            cancellationToken.ThrowIfCancellationRequested();
            // Compares the raw text with the snapshot to catch writers that the in-process gate
            // does not cover.
            using var latest=ReadExistingSidecar(source);
            if(!string.Equals(latest?.RootElement.GetRawText(),currentJson,StringComparison.Ordinal))
                throw new IOException("The recording edits changed while saving.");
            RequireEditing(canEdit);
            cancellationToken.ThrowIfCancellationRequested();
            // Re-verify immediately before each atomic sibling rename.
            foreach(var attachment in attachments??Array.Empty<(string,string)>())
            {
                // Each staged file is verified against its captured state right before it is
                // moved.
                foreach(var media in (mediaToVerify??Array.Empty<RecordingMediaFile>())
                    .Where(media=>media.Path==attachment.Source))
                    media.RequireCurrent();
                // Each moved destination is recorded so it can be deleted if the commit fails.
                File.Move(attachment.Source,attachment.Destination);
                staged.Add(attachment.Destination);
                RequireEditing(canEdit);
                cancellationToken.ThrowIfCancellationRequested();
            }
            // Runs after the attachments are moved. If it throws, the moved files are deleted and
            // the sidecar stays as it was.
            authorizePublish?.Invoke();
            // Media that was moved is verified at its destination, and all other media at its
            // captured path.
            foreach(var media in mediaToVerify??Array.Empty<RecordingMediaFile>())
            {
                var attachment=attachments?.FirstOrDefault(candidate=>
                    candidate.Source==media.Path);
                (attachment?.Destination is{} destination?media with{Path=destination}:media)
                    .RequireCurrent();
            }
            cancellationToken.ThrowIfCancellationRequested();
            // After this rename succeeds, committed is set, so the moved media is kept.
            File.Move(temporary,sidecar,overwrite:true);
            committed=true;
        }
        finally
        {
            try
            {
                // Runs on success too. By then the temporary file has been renamed away, and
                // File.Delete does not throw for a missing file.
                DeleteUncommittedFile(temporary);
                if(!committed)foreach(var path in staged)DeleteUncommittedFile(path);
            }
            finally{WriteGate.Release();}
        }
    }

    /// <summary>
    /// A failed delete only logs a warning, so cleanup never hides the original exception.
    /// </summary>
    private static void DeleteUncommittedFile(string path)
    {
        try{File.Delete(path);}
        catch(Exception exception)
            when(exception is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning(
                "Could not remove an uncommitted recording edit: {0}",exception.Message);
        }
    }

    /// <summary>
    /// Returns null when no sidecar exists. Throws for a link, a directory, an unreadable document,
    /// or a root without a style object and a zooms array, and disposes a rejected document before
    /// throwing.
    /// </summary>
    private static JsonDocument? ReadExistingSidecar(string recordingPath)
    {
        var file=new FileInfo(RecordingEditMedia.SidecarPath(recordingPath));
        if(file.LinkTarget!=null||Directory.Exists(file.FullName))
            throw new IOException("Recording edits must be a regular project file.");
        if(!file.Exists)return null;
        var document=RecordingEditMedia.ReadSidecar(recordingPath);
        if(document!=null)
        {
            var root=document.RootElement;
            if(root.TryGetProperty("style",out var style)&&style.ValueKind==JsonValueKind.Object&&
                root.TryGetProperty("zooms",out var zooms)&&zooms.ValueKind==JsonValueKind.Array)
                return document;
            document.Dispose();
        }
        throw new InvalidDataException("The existing recording edits could not be read.");
    }

    /// <summary>
    /// Provides the default edits used when a save creates the first sidecar.
    /// </summary>
    private static JsonObject CreateOriginalEdits()=>new()
    {
        ["version"]=1,
        ["style"]=new JsonObject{
            ["aspect"]="source",["fillsCanvas"]=false,["background"]="black",
            ["inset"]=0,["cornerRadius"]=0,["shadow"]=0},
        ["zooms"]=new JsonArray()
    };

    /// <summary>
    /// A null boundary removes the key, which reads back as no trim on that side.
    /// </summary>
    private static void SetBoundary(JsonObject edits,string key,double? boundary)
    {
        if(boundary is{} value)edits[key]=value;
        else edits.Remove(key);
    }

    /// <summary>
    /// Throws unless the state still shows something. It tries screen segments first, then camera
    /// segments (skipped for a browser tutorial), then rendered placed media. Camera and placement
    /// files are added to retainedMedia for verification at commit, while the screen case adds
    /// nothing.
    /// </summary>
    private static void RequireRetainedPreview(string original,double duration,
        RecordingTrimState state,CancellationToken token,List<RecordingMediaFile> retainedMedia,
        IReadOnlyDictionary<Guid,string>? stagedAssets=null)
    {
        var clips=state.Clips??RecordingVideoClips.Original(duration);
        var visualTimeline=clips.Timeline(duration,state.Trim);
        if(visualTimeline.Segments.Count>0)return;
        var camera=state.HasBrowserTutorial?null:RecordingCameraPreview.Load(original,token);
        if(camera!=null&&clips.Timeline(duration,state.Trim,
            state.CameraScenes,camera.TrackEnd).Segments.Count>0)
        {
            retainedMedia.Add(camera.File);
            return;
        }
        var placements=state.Placements;
        if(placements?.HasItems==true)
        {
            // Placements are kept only within the screen timeline and the resolved trim, and files
            // that are unavailable are not reported.
            var placed=placements.RetainIn(visualTimeline,state.Trim.Resolve(duration));
            var items=placements.RenderItems(
                state.MediaLibrary,original,placed,token,stagedAssets,reportUnavailable:false);
            if(items.Count>0)
            {
                retainedMedia.AddRange(items.Select(item=>item.File).Distinct());
                return;
            }
        }
        throw new InvalidDataException(
            "The requested edit leaves no retained screen, camera, or placed media.");
    }

    /// <summary>
    /// Throws RecordingEditAccessException whenever the caller's permission check fails.
    /// </summary>
    private static void RequireEditing(Func<bool> canEdit)
    {
        if(!canEdit())throw new RecordingEditAccessException();
    }

}
