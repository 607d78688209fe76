namespace GridTable;

/// <summary>
/// Decides how GridCell renders and edits a column, and how EditGrid moves through it.
/// </summary>
public enum ColumnType
{
    Selection,
    /// <summary>
    /// Read-only computed values; the user cannot edit them.
    /// </summary>
    Display,
    Integer,
    Decimal,
    Year,
    Text
}
