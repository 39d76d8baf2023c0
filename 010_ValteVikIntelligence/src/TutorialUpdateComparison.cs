/*
 * Compares two tutorial manifests step by step and lists what changed between them. Compare
 * validates both inputs, serializes them to JSON snapshots, reads the snapshots back and builds
 * one ComparisonStep per step, with optional image bytes looked up by step ID. It then aligns the
 * two step lists in order, pairs further out-of-order steps by unique identity, and turns the
 * pairs into TutorialChange records. The stored snapshots let MatchesSources later check whether
 * two manifests are the ones this result was built from. The image helpers treat images as buffers
 * of 4-byte pixels and compare only the first three bytes of each.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Text.Json;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

/// <summary>Deterministic comparison between two complete tutorials.</summary>
public sealed class TutorialUpdateComparison
{
    /// <summary>
    /// ChangedBounds only accepts buffers of exactly 64 × 64 × 4 = 16384 bytes.
    /// </summary>
    public const int SignatureSize = 64;
    /// <summary>
    /// Cost of leaving one step unpaired in Align, both in the edge rows and in each cell.
    /// </summary>
    private const double GapPenalty = 0.4;
    /// <summary>
    /// A pair scoring below this counts as -1.2 in Align, which is worse than two gaps (-0.8), so
    /// such steps end up as a removal plus an addition.
    /// </summary>
    private const double MatchThreshold = 0.45;
    /// <summary>
    /// Images count as similar while fewer than 8% of their pixels differ.
    /// </summary>
    private const double SimilarImageThreshold = 0.08;
    /// <summary>
    /// A screenshot change is reported only when more than 0.5% of pixels differ, or when the ratio
    /// cannot be computed.
    /// </summary>
    private const double ChangedImageThreshold = 0.005;

    /// <summary>
    /// Serialized forms of the inputs, kept only for MatchesSources.
    /// </summary>
    private readonly string _originalSnapshot;
    private readonly string _revisionSnapshot;

    private TutorialUpdateComparison(Dictionary<int, int> pairs, List<TutorialChange> changes,
        string originalSnapshot, string revisionSnapshot)
    {
        Pairs = new ReadOnlyDictionary<int, int>(pairs);
        Changes = changes.AsReadOnly();
        _originalSnapshot = originalSnapshot;
        _revisionSnapshot = revisionSnapshot;
    }

    public IReadOnlyDictionary<int, int> Pairs { get; }
    public IReadOnlyList<TutorialChange> Changes { get; }

    /// <summary>
    /// The revision is compared with UpdatedAt cleared, so a revision that differs only in that
    /// field still matches.
    /// </summary>
    public bool MatchesSources(SessionManifest original, SessionManifest revision) =>
        Snapshot(original) == _originalSnapshot && RevisionSnapshot(revision) == _revisionSnapshot;

    public static TutorialUpdateComparison Compare(
        SessionManifest original,
        SessionManifest revision,
        IReadOnlyDictionary<Guid, byte[]>? oldImages = null,
        IReadOnlyDictionary<Guid, byte[]>? newImages = null,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        Validate(original);
        Validate(revision);

        var originalSnapshot = Snapshot(original);
        var revisionSnapshot = RevisionSnapshot(revision);
        // Steps are described from the manifests read back from the snapshots, so the comparison
        // uses exactly the content the snapshots hold.
        var before = Describe(ManifestJson.Read(originalSnapshot), oldImages);
        var after = Describe(ManifestJson.Read(revisionSnapshot), newImages);
        var pairs = Align(before, after, token);
        // Must run after Align, because it only considers steps that Align left unpaired.
        MatchMovedSteps(before, after, pairs);
        return new(pairs, GetChanges(before, after, pairs), originalSnapshot, revisionSnapshot);
    }

    private static string Snapshot(SessionManifest manifest) =>
        JsonSerializer.Serialize(manifest, ManifestJson.Options);

    private static string RevisionSnapshot(SessionManifest manifest) =>
        Snapshot(manifest with { UpdatedAt = default });

    /// <summary>
    /// Throws ArgumentNullException for null, and InvalidDataException for duplicate step IDs or
    /// more than 1000 steps. The step limit keeps Align's (n+1)×(m+1) tables at no more than about
    /// a million cells.
    /// </summary>
    public static void Validate(SessionManifest manifest)
    {
        ArgumentNullException.ThrowIfNull(manifest);
        if (manifest.Steps.Count > 1000 ||
            manifest.Steps.Select(step => step.Id).Distinct().Count() != manifest.Steps.Count)
            throw new InvalidDataException("Tutorial comparison requires unique step IDs and at most 1000 steps per tutorial.");
    }

    private static ComparisonStep[] Describe(SessionManifest manifest, IReadOnlyDictionary<Guid, byte[]>? images) =>
        manifest.Steps.Select(step =>
        {
            var app = step.Target.BundleID?.Normalize();
            // Identifier is preferred over Label. When both are empty the identity is null, so the
            // step can never be matched by identity, either in Similarity or in MatchMovedSteps.
            var control = string.IsNullOrEmpty(step.Target.Identifier)
                ? step.Target.Label
                : step.Target.Identifier;
            StepIdentity? identity = string.IsNullOrEmpty(control)
                ? null
                : new(app ?? "", step.Kind, control.Normalize());
            var title = step.Title.Normalize();
            // Note and Section steps are not captured, and Similarity gives 0 when only one side
            // is captured.
            var captured = step.Kind is not (ActionKind.Note or ActionKind.Section);
            return new ComparisonStep(step, app, captured, identity, title,
                step.Caption.Normalize(), Words(title), images?.GetValueOrDefault(step.Id));
        }).ToArray();

    /// <summary>
    /// Splits the title at whitespace and punctuation runes and lowercases each word with the
    /// invariant culture. For example, "Open the File, then save." gives {open, the, file, then,
    /// save}.
    /// </summary>
    private static HashSet<string> Words(string title)
    {
        var words = new HashSet<string>(StringComparer.Ordinal);
        int start = 0, index = 0;
        foreach (Rune rune in title.EnumerateRunes())
        {
            if (Rune.IsWhiteSpace(rune) || Rune.IsPunctuation(rune))
            {
                if (start < index) words.Add(title[start..index].ToLowerInvariant());
                // index counts UTF-16 units rather than runes, so slicing stays correct for
                // characters outside the Basic Multilingual Plane.
                start = index + rune.Utf16SequenceLength;
            }
            index += rune.Utf16SequenceLength;
        }
        if (start < index) words.Add(title[start..].ToLowerInvariant());
        return words;
    }

    /// <summary>
    /// Global sequence alignment over a flat table: row i stands for the first i old steps, column
    /// j for the first j new steps, and width is the row stride.
    /// </summary>
    private static Dictionary<int, int> Align(ComparisonStep[] before, ComparisonStep[] after,
        CancellationToken token)
    {
        var width = after.Length + 1;
        var scores = new double[(before.Length + 1) * width];
        var moves = new Alignment[scores.Length];
        for (int i = 1; i <= before.Length; i++)
        {
            // The first column and first row are all-removed and all-added prefixes, costing 0.4
            // per step.
            scores[i * width] = -i * GapPenalty;
            moves[i * width] = Alignment.Removed;
        }
        for (int j = 1; j <= after.Length; j++)
        {
            scores[j] = -j * GapPenalty;
            moves[j] = Alignment.Added;
        }
        for (int i = 1; i <= before.Length; i++)
        {
            token.ThrowIfCancellationRequested();
            for (int j = 1; j <= after.Length; j++)
            {
                int slot = i * width + j;
                var similarity = Similarity(before[i - 1], after[j - 1]);
                var paired = scores[slot - width - 1] + (similarity >= MatchThreshold ? similarity : -1.2);
                var removed = scores[slot - width] - GapPenalty;
                var added = scores[slot - 1] - GapPenalty;
                // On ties, Paired wins first, then Removed.
                if (paired >= removed && paired >= added)
                {
                    scores[slot] = paired;
                    moves[slot] = Alignment.Paired;
                }
                else if (removed >= added)
                {
                    scores[slot] = removed;
                    moves[slot] = Alignment.Removed;
                }
                else
                {
                    scores[slot] = added;
                    moves[slot] = Alignment.Added;
                }
            }
        }

        // Traces back from the bottom-right cell. Because pairs found this way rise in both
        // indices, this step alone never produces a reordering.
        var pairs = new Dictionary<int, int>();
        int left = before.Length, right = after.Length;
        while (left > 0 || right > 0)
        {
            switch (moves[left * width + right])
            {
                case Alignment.Paired:
                    pairs.Add(--left, --right);
                    break;
                case Alignment.Removed: left--; break;
                case Alignment.Added: right--; break;
            }
        }
        return pairs;
    }

    /// <summary>
    /// Checks cases in order, and the first one that applies decides the score. Word overlap is a
    /// Jaccard ratio scaled by 0.6. For example, {open, file} against {open, folder} shares 1 word
    /// out of 3, giving 0.2, which is below MatchThreshold.
    /// </summary>
    private static double Similarity(ComparisonStep before, ComparisonStep after)
    {
        if (before.Step.Id == after.Step.Id) return 1;
        if (before.IsCaptured != after.IsCaptured) return 0;
        // A missing app on either side does not block a match.
        if (before.App is not null && after.App is not null && before.App != after.App) return 0;
        if (before.Identity is { } left && left == after.Identity) return 1;
        if (before.Title.Length > 0 && before.Title == after.Title) return 0.8;
        if (AreSimilarImages(before.Image, after.Image)) return 0.65;
        if (before.TitleWords.Count == 0 || after.TitleWords.Count == 0) return 0;
        int common = 0;
        foreach (var word in before.TitleWords) if (after.TitleWords.Contains(word)) common++;
        return (double)common / (before.TitleWords.Count + after.TitleWords.Count - common) * 0.6;
    }

    /// <summary>
    /// Among the still-unpaired steps, pairs an identity that occurs exactly once on each side. An
    /// identity seen twice on one side is marked -1 and skipped. The added pairs may point
    /// backwards, which GetChanges reports as an Order change.
    /// </summary>
    private static void MatchMovedSteps(ComparisonStep[] before, ComparisonStep[] after,
        Dictionary<int, int> pairs)
    {
        Dictionary<StepIdentity, int> Unmatched(ComparisonStep[] steps, IEnumerable<int> matched)
        {
            var used = matched.ToHashSet();
            var result = new Dictionary<StepIdentity, int>();
            for (int i = 0; i < steps.Length; i++)
            {
                if (used.Contains(i) || steps[i].Identity is not { } identity) continue;
                if (!result.TryAdd(identity, i)) result[identity] = -1;
            }
            return result;
        }
        var oldItems = Unmatched(before, pairs.Keys);
        var newItems = Unmatched(after, pairs.Values);
        foreach (var (identity, oldIndex) in oldItems)
            if (oldIndex >= 0 && newItems.TryGetValue(identity, out var newIndex) && newIndex >= 0)
                pairs.Add(oldIndex, newIndex);
    }

    /// <summary>
    /// Walks old steps in index order. Unpaired old steps become Removed and unpaired new steps
    /// become Added. Each pair can yield Title, Caption, Visibility and Screenshot entries, with
    /// IDs of the form "kind:old:new" and "-" for a missing index.
    /// </summary>
    private static List<TutorialChange> GetChanges(ComparisonStep[] before, ComparisonStep[] after,
        Dictionary<int, int> pairs)
    {
        var changes = new List<TutorialChange>();
        var previousNew = -1;
        bool reordered = false;
        void Add(TutorialChangeKind kind, int? a, int? b, double? ratio = null,
            LogicalRect? region = null) =>
            changes.Add(new(string.Join(':',
                kind.ToString().ToLowerInvariant(), a?.ToString(CultureInfo.InvariantCulture) ?? "-",
                b?.ToString(CultureInfo.InvariantCulture) ?? "-"), kind, a, b, ratio, region));
        for (int oldIndex = 0; oldIndex < before.Length; oldIndex++)
        {
            if (!pairs.TryGetValue(oldIndex, out var newIndex))
            {
                Add(TutorialChangeKind.Removed, oldIndex, null);
                continue;
            }
            // For example, pairs 0→0, 1→3 and 2→1 set the flag at old step 2, because 1 is less
            // than 3.
            reordered |= newIndex < previousNew;
            previousNew = newIndex;
            var left = before[oldIndex];
            var right = after[newIndex];
            var ratio = PixelDifference(left.Image, right.Image);
            // The region is computed only for a positive ratio. A null ratio, meaning the images
            // are not comparable, gives no region.
            LogicalRect? region = ratio > 0 ? ChangedBounds(left.Image, right.Image) : null;
            if (left.Title != right.Title)
                Add(TutorialChangeKind.Title, oldIndex, newIndex, region: region);
            if (left.Caption != right.Caption)
                Add(TutorialChangeKind.Caption, oldIndex, newIndex, region: region);
            if (left.Step.IsSkipped != right.Step.IsSkipped)
                Add(TutorialChangeKind.Visibility, oldIndex, newIndex, region: region);
            if (left.Step.ScreenshotFile is not null || right.Step.ScreenshotFile is not null)
            {
                // A null ratio fails this pattern, so missing or incomparable images are reported
                // as a Screenshot change with a null ratio.
                if (ratio is <= ChangedImageThreshold) continue;
                Add(TutorialChangeKind.Screenshot, oldIndex, newIndex, ratio, region);
            }
        }
        var matchedAfter = pairs.Values.ToHashSet();
        for (int i = 0; i < after.Length; i++)
            if (!matchedAfter.Contains(i)) Add(TutorialChangeKind.Added, null, i);
        if (reordered) Add(TutorialChangeKind.Order, null, null);
        return changes;
    }

    /// <summary>
    /// Both buffers must be non-empty, of equal length, and a whole number of 4-byte pixels.
    /// </summary>
    private static bool IsComparable(byte[]? before, byte[]? after) =>
        before is { Length: > 0 } && after?.Length == before.Length && before.Length % 4 == 0;

    /// <summary>
    /// A pixel counts as changed when any of its first three bytes differs by more than 24. The
    /// fourth byte is ignored.
    /// </summary>
    private static bool ChangedPixel(byte[] before, byte[] after, int offset) =>
        Math.Abs(before[offset] - after[offset]) > 24 ||
        Math.Abs(before[offset + 1] - after[offset + 1]) > 24 ||
        Math.Abs(before[offset + 2] - after[offset + 2]) > 24;

    private static bool AreSimilarImages(byte[]? before, byte[]? after)
    {
        if (!IsComparable(before, after)) return false;
        if (before!.AsSpan().SequenceEqual(after)) return true;
        // For example, with 4096 pixels the limit is 327.68, so the method returns false as soon
        // as the 328th changed pixel is counted.
        var allowedChanges = before.Length / 4 * SimilarImageThreshold;
        int changes = 0;
        for (int offset = 0; offset < before.Length; offset += 4)
            if (ChangedPixel(before, after!, offset) && ++changes >= allowedChanges)
                return false;
        return true;
    }

    /// <summary>
    /// Returns the fraction of changed pixels, 0 for identical buffers, or null when the buffers
    /// are not comparable.
    /// </summary>
    public static double? PixelDifference(byte[]? before, byte[]? after)
    {
        if (!IsComparable(before, after)) return null;
        if (before!.AsSpan().SequenceEqual(after)) return 0;
        int changed = 0;
        for (int offset = 0; offset < before.Length; offset += 4)
            if (ChangedPixel(before, after!, offset)) changed++;
        return (double)changed / (before.Length / 4);
    }

    /// <summary>
    /// Returns the bounding box of changed pixels as fractions of the 64-pixel side, or null when
    /// the sizes are wrong or nothing changed. For example, changes at x 16–31 and y 0–7 give
    /// (0.25, 0, 0.25, 0.125).
    /// </summary>
    public static LogicalRect? ChangedBounds(byte[]? before, byte[]? after)
    {
        if (before?.Length != SignatureSize * SignatureSize * 4 ||
            after?.Length != before.Length) return null;
        int left = SignatureSize, top = SignatureSize, right = -1, bottom = -1;
        for (int y = 0; y < SignatureSize; y++)
            for (int x = 0; x < SignatureSize; x++)
                if (ChangedPixel(before, after, (y * SignatureSize + x) * 4))
                {
                    left = Math.Min(left, x);
                    top = Math.Min(top, y);
                    right = Math.Max(right, x);
                    bottom = Math.Max(bottom, y);
                }
        if (right < left) return null;
        return new((double)left / SignatureSize, (double)top / SignatureSize,
            (double)(right - left + 1) / SignatureSize, (double)(bottom - top + 1) / SignatureSize);
    }

    private enum Alignment : byte { Paired, Removed, Added }
    /// <summary>
    /// As a record struct it compares by value, so it works as a dictionary key in MatchMovedSteps
    /// and with == in Similarity.
    /// </summary>
    private readonly record struct StepIdentity(string App, ActionKind Kind, string Control);
    private sealed record ComparisonStep(CaptureStep Step, string? App, bool IsCaptured,
        StepIdentity? Identity, string Title, string Caption, HashSet<string> TitleWords, byte[]? Image);
}
