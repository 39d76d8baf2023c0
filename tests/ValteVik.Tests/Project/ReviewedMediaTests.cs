using ValteVik.Contracts;
using ValteVik.Windows.Project;
using Xunit;

namespace ValteVik.Tests.Project;

public sealed class ReviewedMediaTests
{
    [Fact]
    public async Task RemovesOnlyUnchangedMediaOfIdleProjects()
    {
        var root = Directory.CreateTempSubdirectory("vv-media-").FullName;
        try
        {
            ProjectLibraryItem Project(string name)
            {
                var directory = Directory.CreateDirectory(Path.Combine(root, name, "images")).Parent!.FullName;
                return new(Guid.NewGuid(), name, default, default, 0, default, default, default, [], [], false, false,
                    Path.Combine(directory, "session.json"), false, "");
            }
            ProjectMediaCleanupItem Item(ProjectLibraryItem project, string file, string text)
            {
                var path = Path.Combine(Path.GetDirectoryName(project.ManifestPath)!, "images", file);
                File.WriteAllText(path, text);
                return new(project, ProjectMediaFolder.Images, file, ProjectMediaVersion.Read(path)!.Value);
            }
            var idle = Project("idle");
            var busy = Project("busy");
            var unused = Item(idle, "unused.png", "12345");
            var changed = Item(idle, "changed.png", "1");
            var held = Item(busy, "held.png", "1");
            // Pause before rewriting so the captured version of changed.png no longer matches the
            // file on disk.
            await Task.Delay(20);
            File.WriteAllText(Path.Combine(root, "idle", "images", "changed.png"), "changed later");
            var review = new ProjectStorageReview(new(0, 2, 0), [unused, changed, held], 1, 0);

            // The busy project's id marks it as in use, so held.png stays even though it is
            // unchanged.
            var result = await new ProjectLibrary(null, root, null).RemoveReviewedMediaAsync(review, new HashSet<Guid> { busy.Id });

            // One file removed, its 5 bytes ("12345") counted, and 2 items kept: changed.png and
            // held.png.
            Assert.Equal(new ProjectMediaCleanupResult(1, 5, 2), result);
            Assert.False(File.Exists(Path.Combine(root, "idle", "images", "unused.png")));
            Assert.True(File.Exists(Path.Combine(root, "idle", "images", "changed.png")));
            Assert.True(File.Exists(Path.Combine(root, "busy", "images", "held.png")));
        }
        finally { Directory.Delete(root, true); }
    }
}
