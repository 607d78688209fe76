/*
 * Binds a nullable decimal row property to a grid column through getter and setter delegates.
 * Values show with two decimals in da-DK, and typed text is parsed back the same way.
 */
using System.Globalization;

namespace GridTable;

public class EditGridDecimalInputColumn<TRow> : EditGridColumn<TRow>
{
    private readonly Func<TRow, decimal?> _getter;
    private readonly Action<TRow, decimal?> _setter;

    public EditGridDecimalInputColumn(string propertyName, Func<TRow, decimal?> getter, Action<TRow, decimal?> setter, string classProperties)
        : base(ColumnType.Decimal, propertyName, classProperties)
    {
        _getter = getter;
        _setter = setter;
    }

    /// <summary>
    /// For example "1.234,50". GridCell removes the '.' when the cell enters edit mode.
    /// </summary>
    public override string FormatValue(TRow row) => _getter(row)?.ToString("N2", Danish) ?? "";

    public override bool TryUpdateValue(TRow row, string textValue)
    {
        if (string.IsNullOrWhiteSpace(textValue))
        {
            _setter(row, null);
            return true;
        }

        // NumberStyles.Number with da-DK takes an optional sign, '.' thousands groups and a comma
        // decimal, so "1.234,5" sets 1234.5. Any other text fails and leaves the row unchanged.
        if (!decimal.TryParse(textValue.Trim(), NumberStyles.Number, Danish, out var value))
        {
            return false;
        }

        _setter(row, value);
        return true;
    }

    public override void Clear(TRow row) => _setter(row, null);
}
