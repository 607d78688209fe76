/*
 * Binds a nullable string row property to a choice among fixed Options. Empty text clears the row,
 * and other text is set only when it equals one of the options.
 */
namespace GridTable;

public class EditGridSelectionColumn<TRow> : EditGridColumn<TRow>
{
    private readonly Func<TRow, string?> _getter;
    private readonly Action<TRow, string?> _setter;

    public EditGridSelectionColumn(string propertyName, Func<TRow, string?> getter, Action<TRow, string?> setter,
        IEnumerable<string> options, string classProperties)
        : base(ColumnType.Selection, propertyName, classProperties)
    {
        _getter = getter;
        _setter = setter;
        Options = options;
    }

    /// <summary>
    /// The values the user can choose between.
    /// </summary>
    public IEnumerable<string> Options { get; }

    public override string FormatValue(TRow row) => _getter(row) ?? "";

    public override bool TryUpdateValue(TRow row, string textValue)
    {
        if (string.IsNullOrEmpty(textValue))
        {
            _setter(row, null);
            return true;
        }

        // Contains uses exact, case-sensitive matching, so "ja" does not match an option "Ja".
        // Whitespace-only text reaches this check and fails unless it is itself an option.
        if (!Options.Contains(textValue))
        {
            return false;
        }

        _setter(row, textValue);
        return true;
    }

    public override void Clear(TRow row) => _setter(row, null);
}
