/*
 * Shows a computed decimal per row, formatted with the column's format string in da-DK. It cannot
 * be edited, so TryUpdateValue always rejects text and Clear does nothing.
 */
namespace GridTable;

/// <summary>
/// A read-only, computed column.
/// </summary>
public class EditGridDisplayColumn<TRow> : EditGridColumn<TRow>
{
    private readonly Func<TRow, decimal> _getter;
    private readonly string _format;

    public EditGridDisplayColumn(string propertyName, Func<TRow, decimal> getter, string format, string classProperties)
        : base(ColumnType.Display, propertyName, classProperties)
    {
        _getter = getter;
        _format = format;
    }

    public override string FormatValue(TRow row) => _getter(row).ToString(_format, Danish);

    public override bool TryUpdateValue(TRow row, string textValue) => false;

    public override void Clear(TRow row)
    {
    }
}
