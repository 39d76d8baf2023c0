/*
 * Rebuilds a movie atom for QuickTime export. Each track gets QuickTime component handlers and a
 * data reference pointing at this same file, and a sound track's AAC sample description is
 * rewritten as a version-1 entry holding a wave atom. Other atoms are copied unchanged. Create
 * sends each trak through ConvertTrack, which relies on ConvertAacDescription and Handler, then
 * appends the metadata and rebases the finished atom.
 */
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;



namespace ValteVik.Windows.Project;



internal readonly record struct QuickTimeMetadataWriteSample( ulong Time, string Value );

internal sealed record QuickTimeMetadataTrack( byte[] Identifier, IReadOnlyList<QuickTimeMetadataWriteSample> Samples );

internal static class QuickTimeVideoIndex
{
    internal static byte[] Create( IsoMediaReader reader, IsoMediaBox movie, byte[] metadata )
    {
        // Children keep their original order; only trak atoms are rebuilt, and every other child
        // is copied through ReadBox.
        var children =reader.Children(movie.Payload,movie.End).Select(box=>
            box.Type=="trak"?ConvertTrack(reader,box):IsoMediaRelocation.ReadBox(reader,box))
            .ToArray( );
        var id = IsoMediaAtoms.Atom("moov",[.. children,metadata]);
        IsoMediaRelocation.RebaseMovie(id,movie,reader.CancellationToken);
        return id;
    }

    static byte[] ConvertTrack( IsoMediaReader reader, IsoMediaBox track )
    {
        var media = reader.Require(track,"mdia");
        var handler = reader.Require(media,"hdlr");
        // The handler type sits 8 bytes into the hdlr payload, after the version/flags word and
        // the pre-defined field.
        var kind = reader.FourCC(handler,8);
        if(kind!="vide"&&kind!="soun")throw new InvalidDataException("QuickTime export requires ordinary video or audio tracks.");
        var info = reader.Require(media,"minf");
        reader.RequireLocalDataReference(info);
        var samples = reader.Require(info,"stbl");
        var description = reader.Require(samples,"stsd");
        // Only sound tracks get a new stsd, spliced into a copy of stbl; video keeps its sample
        // table as read.
        var replacementDescription =
            kind=="soun"?IsoMediaRelocation.ReplaceBox(reader,samples,description,ConvertAacDescription(reader,description)):IsoMediaRelocation.ReadBox(reader,samples);
        var handlerData = Handler("dhlr","alis","Data Handler");
        // U32(0,1) is version/flags 0 with an entry count of 1, and the alis entry's flags value 1
        // marks the media as stored in the same file.
        var data = IsoMediaAtoms.Atom("dinf",[
            IsoMediaAtoms.Atom("dref",[IsoMediaAtoms.U32(0,1),IsoMediaAtoms.Atom("alis",[IsoMediaAtoms.U32(1)])])]);
        // The old hdlr, dinf and stbl are dropped here and re-added after the remaining children,
        // in the order data handler, dinf, stbl.
        var retained = reader.Children(info.Payload,info.End).Where(box=>box.Type is not ("hdlr" or "dinf" or "stbl")).Select(box=>
            IsoMediaRelocation.ReadBox(reader,box)).ToArray( );
        var rebuiltInfo = IsoMediaAtoms.Atom("minf",[..retained,handlerData,data,replacementDescription]);
        var rebuiltMedia = IsoMediaAtoms.Atom("mdia",reader.Children(media.Payload,media.End).Select(box=>
            box==handler?Handler("mhlr",kind,kind=="soun"?"Sound Handler":"Video Handler"):
            box==info?rebuiltInfo:IsoMediaRelocation.ReadBox(reader,box)).ToArray( ));
        return IsoMediaRelocation.ReplaceBox(reader,track,media,rebuiltMedia);
    }

    static byte[] ConvertAacDescription( IsoMediaReader reader, IsoMediaBox description )
    {
        var entries = reader.Children(description.Payload+8,description.End).ToArray( );
        if(reader.UInt32(description,4)!=1||entries is not [var entry] || entry.Type!="mp4a" || entry.Length<28)
            throw new InvalidDataException("QuickTime export requires one AAC sample description.");
        // The 16-bit word at entry offset 8 is the sound description version; a version-1 entry
        // followed by a wave atom after its 44-byte fields is already in the target form.
        var qt = (reader.UInt32(entry,8)>>16);
        if(qt==1 && reader.Children(entry.Payload+44,entry.End).Any(box=>box.Type=="wave"))
            return IsoMediaRelocation.ReadBox(reader,description);
        if(qt!=0)throw new InvalidDataException("The encoder supplied an unsupported AAC sample description.");
        var mp4 = reader.Children(entry.Payload+28,entry.End).ToArray( );
        var esds = mp4.SingleOrDefault(box=>box.Type=="esds");
        if(esds == default)
            throw new InvalidDataException("The encoder omitted the AAC decoder configuration.");
        // The first 28 payload bytes are reused, with the version set to 1 and the compression ID
        // set to 0xfffe, which is -2 as a signed 16-bit value.
        var visual = new byte[28];
        reader.Read(entry,0,visual);
        BinaryPrimitives.WriteUInt16BigEndian(visual.AsSpan(8),1);
        BinaryPrimitives.WriteUInt16BigEndian(visual.AsSpan(20),0xfffe);
        var wave = IsoMediaAtoms.Atom("wave",
        [
            IsoMediaAtoms.Atom("frma",["mp4a"u8.ToArray()]),
            IsoMediaAtoms.Atom("mp4a",[IsoMediaAtoms.U32(0)]),
            IsoMediaRelocation.ReadBox(reader,esds),
            IsoMediaAtoms.Atom(0)
        ]);
        var retained = mp4.Where(box=>box != esds).Select(box=>IsoMediaRelocation.ReadBox(reader,box)).ToArray( );
        // U32(1024,0,0,2) supplies the four 32-bit fields version 1 adds: 1024 samples per packet,
        // zero bytes per packet and per frame, and 2 bytes per sample.
        var rebuilt = IsoMediaAtoms.Atom("mp4a",
        [
            visual,IsoMediaAtoms.U32(1024,0,0,2),wave,..retained
        ]);
        return IsoMediaAtoms.Atom("stsd",[IsoMediaAtoms.U32(0,1),rebuilt]);
    }

    static byte[] Handler( string component, string subtype, string name )
    {
        // The name follows six 32-bit words as a string prefixed by a single length byte.
        var bytes = Encoding.ASCII.GetBytes(name);
        return IsoMediaAtoms.Atom("hdlr",
        [
            IsoMediaAtoms.U32(0,IsoMediaAtoms.FourCC(component),IsoMediaAtoms.FourCC(subtype),0,0,0),
            [(byte)bytes.Length,..bytes]
        ]);
    }
}
