using System.Globalization;

namespace GridTable;

/// <summary>
/// Common part of the column classes.
/// </summary>
public abstract class EditGridColumn<TRow> : IEditGridColumn<TRow>
{
    /// <summary>
    /// Grid values are shown and typed the Danish way: comma as decimal separator and '.' between thousands.
    /// </summary>
    protected static readonly CultureInfo Danish = CultureInfo.GetCultureInfo("da-DK");

    protected EditGridColumn(ColumnType columnType, string propertyName, string classProperties)
    {
        ColumnType = columnType;
        PropertyName = propertyName;
        ClassProperties = classProperties;
    }

    public ColumnType ColumnType { get; }

    public string PropertyName { get; }

    public string ClassProperties { get; }

    /// <summary>
    /// Text shown in the cell. The shown subclasses return "" when there is no value.
    /// </summary>
    public abstract string FormatValue(TRow row);

    /// <summary>
    /// Returns false when the text is rejected, leaving the row unchanged. Blank text clears the
    /// value in every shown subclass except the display column.
    /// </summary>
    public abstract bool TryUpdateValue(TRow row, string textValue);

    public abstract void Clear(TRow row);
}
