using System.Collections;

namespace ValteVik.Intelligence;

/// <summary>Identifies one reviewable change; document-wide changes have no step.</summary>
public readonly record struct DocumentChangeID(DocumentChangeKind Kind, Guid? StepID = null);

/// <summary>One difference between a reviewed and a proposed manifest.</summary>
public sealed record DocumentChange
{
    public required DocumentChangeID Id { get; init; }
    public required DocumentChangeKind Kind { get; init; }
    public Guid? StepID { get; init; }
    /// <summary>1-based position in the original manifest.</summary>
    public int? StepNumber { get; init; }
    public DocumentChangeText Before { get; init; } = DocumentChangeText.Empty;
    public DocumentChangeText After { get; init; } = DocumentChangeText.Empty;
    public bool? BeforeIsSkipped { get; init; }
    public bool? AfterIsSkipped { get; init; }
}

/// <summary>
/// A change's value as the review lists it: one text (a name, title or caption) or the step
/// titles of an order.
/// </summary>
public sealed class DocumentChangeText : IReadOnlyList<string>
{
    public static readonly DocumentChangeText Empty = new([]);
    private readonly string[] _values;

    private DocumentChangeText(string[] values) => _values = values;

    public static implicit operator DocumentChangeText(string? value) => new(value is null ? [] : [value]);
    public static implicit operator DocumentChangeText(List<string> values) => new([.. values]);

    public int Count => _values.Length;
    public string this[int index] => _values[index];
    public IEnumerator<string> GetEnumerator() => ((IEnumerable<string>)_values).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _values.GetEnumerator();
    public override string ToString() => string.Join(" → ", _values);
}
