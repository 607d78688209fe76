namespace GridTable;

/// <summary>
/// Whether a grid cell is displayed (navigation) or being edited.
/// </summary>
public enum GridMode
{
    /// <summary>
    /// Shows a focusable div; a double click switches the cell to Edit.
    /// </summary>
    Navigation,
    Edit
}
