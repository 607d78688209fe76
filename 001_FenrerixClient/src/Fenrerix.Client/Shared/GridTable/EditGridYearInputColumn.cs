/*
 * Binds a nullable int year to the grid. Years are shown and parsed with the invariant culture, so
 * no thousands separator appears.
 */
using System.Globalization;

namespace GridTable;

public class EditGridYearInputColumn<TRow> : EditGridColumn<TRow>
{
    private readonly Func<TRow, int?> _getter;
    private readonly Action<TRow, int?> _setter;

    public EditGridYearInputColumn(string propertyName, Func<TRow, int?> getter, Action<TRow, int?> setter, string classProperties)
        : base(ColumnType.Year, propertyName, classProperties)
    {
        _getter = getter;
        _setter = setter;
    }

    /// <summary>
    /// A year is shown without thousands separator, for example "1998".
    /// </summary>
    public override string FormatValue(TRow row) => _getter(row)?.ToString(CultureInfo.InvariantCulture) ?? "";

    public override bool TryUpdateValue(TRow row, string textValue)
    {
        if (string.IsNullOrWhiteSpace(textValue))
        {
            _setter(row, null);
            return true;
        }

        // NumberStyles.None allows digits only after the Trim, so "-1998", "+1998" and "1.998"
        // fail. The range check then keeps four-digit years, rejecting "999" and "10000" and
        // leaving the row unchanged.
        if (!int.TryParse(textValue.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var year) || year < 1000 || year > 9999)
        {
            return false;
        }

        _setter(row, year);
        return true;
    }

    public override void Clear(TRow row) => _setter(row, null);
}
