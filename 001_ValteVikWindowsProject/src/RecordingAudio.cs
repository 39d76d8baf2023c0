/*
 * Checks whether a recorded file really holds audio samples, and defines an audio clip range with
 * its validity rules. Verify reads the top-level boxes and finds sound tracks by handler type. It
 * reports Present once a progressive sample table reaches media data, and otherwise scans movie
 * fragments through HasFragmentedSamples, which sizes each run with RunBytes. Read and format
 * errors yield Unverified.
 */
using ValteVik.Windows.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;



namespace ValteVik.Windows.Project;



public readonly record struct RecordingAudioClip(Guid Id, double Start, double End,
    RecordingAudioFade Fade = RecordingAudioFade.Automatic)
{
    public const double MinimumDuration = 0.1;

    public RecordingTimeRange Range => new(Start, End);

    /// <summary>
    /// The duration check has a 1e-6 tolerance: Start 2.0 and End 2.0999995 give 0.0999995, which
    /// passes against 0.099999.
    /// </summary>
    internal bool IsValid =>
        Id != Guid.Empty && double.IsFinite(Start) && double.IsFinite(End) &&
        Start >= 0 && End < TimeSpan.MaxValue.TotalSeconds && End - Start >= MinimumDuration - .000001 &&
        Enum.IsDefined(Fade);
}

public static class RecordingAudioProbe
{
    // True only when some ordinary track records audio.
    public static RecordingAudioStatus Verify(string path,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested( );
        try
        {
            using var stream = new FileStream(path,FileMode.Open,FileAccess.Read,
                FileShare.Read,8192,FileOptions.RandomAccess);
            var reader = new IsoMediaReader(stream,cancellationToken);
            var root = reader.Children(0,stream.Length).ToArray( );
            var movie = root.FirstOrDefault(box=>box.Type=="moov");
            // Without a moov nothing can be concluded, so the result is Unverified rather than
            // Missing.
            if(movie == default) return RecordingAudioStatus.Unverified;
            var media = root.Where(box=>box.Type=="mdat").ToArray( );
            var audioTracks = new HashSet<uint>( );
            foreach(var track in reader.Children(movie.Payload,movie.End).Where(box=>box.Type=="trak"))
            {
                var info = reader.Require(reader.Require(track,"mdia"),"hdlr");
                if(reader.FourCC(info,8)!="soun") continue;
                var trackId = reader.TrackID(track);
                // A zero or repeated sound-track ID throws, and the catch below turns that into
                // Unverified.
                if(trackId == 0 || !audioTracks.Add(trackId))
                    throw new InvalidDataException("The recording contains invalid audio track IDs.");
                var samples = reader.Require(reader.Require(track,"mdia"),"minf");
                var table = reader.Require(samples,"stbl");
                if(reader.HasProgressiveSamples(table,media)) return RecordingAudioStatus.Present;
            }
            // Fragments are scanned only when a sound track exists, matching runs against the
            // collected IDs.
            if(audioTracks.Count > 0 && HasFragmentedSamples(
                reader,movie,root,media,audioTracks))
                return RecordingAudioStatus.Present;
            return RecordingAudioStatus.Missing;
        }
        catch(Exception exception) when(exception is IOException or InvalidDataException or
            UnauthorizedAccessException or OverflowException)
        {
            return RecordingAudioStatus.Unverified;
        }
    }
    internal static bool HasFragmentedSamples(
        IsoMediaReader reader,IsoMediaBox movie,
        IsoMediaBox[] root,IsoMediaBox[] data,
        HashSet<uint> tracks,
        bool verifyAll=false,
        bool checkOtherTracks=false,
        // Fired once for each movie fragment before inspecting its runs.
        Action<IsoMediaBox>? readingFragment=null)
    {
        var extends=reader.Find(movie,"mvex");
        var defaults=new Dictionary<uint,uint>( );
        // Each trex supplies a track's default sample size: the track ID is at payload offset 4
        // and the size at 16. A second trex for the same track is rejected.
        foreach(var item in reader.Children(extends.Payload,extends.End).Where(box=>box.Type=="trex"))
            if(!defaults.TryAdd(reader.UInt32(item,4),reader.UInt32(item,16)))
                throw new InvalidDataException("The recording contains duplicate fragment defaults.");
        var found=false;
        foreach(var moof in root.Where(box=>box.Type=="moof"))
        {
            readingFragment?.Invoke(moof);
            var moofStart=moof.Start;
            foreach(var traf in reader.Children(moof.Payload,moof.End).Where(box=>box.Type=="traf"))
            {
                var tfhd=reader.Require(traf,"tfhd");
                var flags=reader.UInt32(tfhd,0)&0x00ffffff;
                // Flag 0x010000 marks an empty-duration fragment, so there are no samples to
                // check.
                if((flags&0x010000)!=0) continue;
                var id=reader.UInt32(tfhd,4);
                // An explicit base applies when flag 1 is set, and the moof start when 0x020000 is
                // set. Otherwise moofStart is used, which is the moof start for the first traf and
                // then the end of the previous traf's data.
                var offset=(flags&1)!=0?checked((long)reader.UInt64(tfhd,8)):(flags&0x020000)!=0?moof.Start:moofStart;
                // Optional fields follow the track ID; with flags 0x13 the default size is read at
                // 8+8+4=20.
                var at=8+((flags&1)!=0?8:0)+((flags&2)!=0?4:0)+((flags&8)!=0?4:0);
                var defaultSize=(flags&0x10)!=0?reader.UInt32(tfhd,at):
                    defaults.GetValueOrDefault(id);
                var cursor=offset;
                foreach(var run in reader.Children(traf.Payload,traf.End).Where(box=>box.Type=="trun"))
                {
                    var runFlags=reader.UInt32(run,0)&0x00ffffff;
                    // A signed run offset is relative to the fragment base; without one, the run
                    // continues where the previous run ended.
                    var runOffset=(runFlags&1)!=0?checked(offset+unchecked((int)reader.UInt32(run,8))):cursor;
                    var bytes=RunBytes(reader,run,runFlags,defaultSize);
                    cursor=checked(runOffset+bytes);
                    var usable=tracks.Contains(id);
                    if(bytes>0 && (usable || checkOtherTracks))
                    {
                        IsoMediaReader.HasMediaBytes(data,runOffset,bytes);
                        if(usable)
                        {
                            // The first matching run returns at once unless verifyAll or
                            // checkOtherTracks asks for a full pass.
                            if(!verifyAll && !checkOtherTracks) return true;
                            found=true;
                        }
                    }
                }
                moofStart=cursor;
            }
        }
        return found;
    }
    static long RunBytes(IsoMediaReader reader,IsoMediaBox run,uint flags,uint defaultSize)
    {
        // Per-sample records start after version/flags, the sample count, the optional data offset
        // (flag 1) and the first-sample flags (flag 4). Flags 0x100 to 0x800 each add a 4-byte
        // field.
        var at=8+((flags&1)!=0?4:0)+((flags&4)!=0?4:0);
        var duration=(flags&0x100)!=0?4:0;
        var size=(flags&0x200)!=0?4:0;
        var per=duration+size+((flags&0x400)!=0?4:0)+((flags&0x800)!=0?4:0);
        var count=reader.Count(run,4,at,per,4_000_000);
        // Without per-sample sizes every sample uses the default, so 30 samples at 512 bytes give
        // 15360. With flags 0x300, records are 8 bytes and each size sits 4 bytes in.
        if(size==0) return defaultSize*(long)count;
        long total=0;
        for(var i=0; i<count; i++) total=checked(total+reader.UInt32(run,at+duration+(i*per)));
        return total;
    }
}
