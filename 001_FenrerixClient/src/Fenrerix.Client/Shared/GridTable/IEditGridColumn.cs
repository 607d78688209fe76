namespace GridTable;

/// <summary>
/// One column of an EditGrid: its header and how a row's value is shown and updated from the cell text.
/// </summary>
public interface IEditGridColumn<TRow>
{
    /// <summary>
    /// Decides how GridCell renders the cell. Selection columns must be EditGridSelectionColumn,
    /// because GridCell casts to that type.
    /// </summary>
    ColumnType ColumnType { get; }

    /// <summary>
    /// The column header.
    /// </summary>
    string PropertyName { get; }

    /// <summary>
    /// CSS class of the header cell.
    /// </summary>
    string ClassProperties { get; }

    /// <summary>
    /// The row's value as shown in the cell (da-DK).
    /// </summary>
    string FormatValue(TRow row);

    /// <summary>
    /// Parses the cell text (da-DK) into the row; blank text clears the value.
    /// Returns false, leaving the row unchanged, when the text is not valid for the column.
    /// </summary>
    bool TryUpdateValue(TRow row, string textValue);

    /// <summary>
    /// Clears the row's value.
    /// </summary>
    void Clear(TRow row);
}
