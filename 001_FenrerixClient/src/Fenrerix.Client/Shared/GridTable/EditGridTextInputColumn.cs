/*
 * Binds a nullable string row property to free text and accepts every input. Blank or
 * whitespace-only text is stored as null, and other text is stored as typed, without trimming.
 */
namespace GridTable;

public class EditGridTextInputColumn<TRow> : EditGridColumn<TRow>
{
    private readonly Func<TRow, string?> _getter;
    private readonly Action<TRow, string?> _setter;

    public EditGridTextInputColumn(string propertyName, Func<TRow, string?> getter, Action<TRow, string?> setter, string classProperties)
        : base(ColumnType.Text, propertyName, classProperties)
    {
        _getter = getter;
        _setter = setter;
    }

    public override string FormatValue(TRow row) => _getter(row) ?? "";

    public override bool TryUpdateValue(TRow row, string textValue)
    {
        _setter(row, string.IsNullOrWhiteSpace(textValue) ? null : textValue);
        return true;
    }

    public override void Clear(TRow row) => _setter(row, null);
}
