using ValteVik.Windows.Storage;

namespace ValteVik.Tests.Storage;

public sealed class CaptureProjectLocationTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("vv-location-").FullName;
    private string Folder(string name) => Directory.CreateDirectory(Path.Combine(_root, name)).FullName;

    public void Dispose() => Directory.Delete(_root, true);

    [Fact]
    public void ValidateAcceptsTheStandardOrAnOwnFolder()
    {
        var standard = Folder("Sessions");
        var own = Folder("Mine");
        // A trailing separator still names the standard folder, so no custom folder is kept.
        Assert.Null(CaptureProjectLocation.Validate(standard + Path.DirectorySeparatorChar, standard, []).CustomFolder);
        var location = CaptureProjectLocation.Validate(own, standard, [Folder("Imported")]);
        Assert.Equal(own, location.CustomFolder);
        Assert.Equal(own, location.EffectiveFolder(standard));
    }

    [Fact]
    public void ValidateRefusesFoldersOverlappingAppFoldersOrMissing()
    {
        var standard = Folder("Sessions");
        var imported = Folder("Imported");
        Assert.Throws<ArgumentException>(() => CaptureProjectLocation.Validate(Folder("Sessions/Inner"), standard, [imported]));
        Assert.Throws<ArgumentException>(() => CaptureProjectLocation.Validate(Folder("Imported/Inner"), standard, [imported]));
        Assert.Throws<ArgumentException>(() => CaptureProjectLocation.Validate(imported, standard, [imported]));
        // The temp root contains the standard folder, so a parent of an app folder overlaps too.
        Assert.Throws<ArgumentException>(() => CaptureProjectLocation.Validate(_root, standard, [imported]));
        // A missing folder gets its own exception type rather than an ArgumentException.
        Assert.Throws<CaptureFolderUnavailableException>(() => CaptureProjectLocation.Validate(Path.Combine(_root, "Gone"), standard, [imported]));
        // SessionsOld shares a name prefix with Sessions but lies outside it, so it is accepted.
        Assert.Null(Record.Exception(() => CaptureProjectLocation.Validate(Folder("SessionsOld"), standard, [imported])));
    }
}
