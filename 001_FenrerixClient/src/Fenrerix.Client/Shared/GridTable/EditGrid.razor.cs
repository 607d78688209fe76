/*
 * Renders an editable table of TRow rows with one header per column and, unless IsReadOnly, an
 * extra blank row at the bottom where typing creates a new row. The grid passes itself to every
 * GridCell as a cascading value. It keeps a Cells matrix, sized Rows.Count + 1 by Columns.Count,
 * that is rebuilt whenever parameters are set. CurrentCell reads the slot at RowIndex and
 * ColumnIndex, so that slot is null until something fills it. Key handlers on the wrapping div
 * move focus, switch cells between navigation and edit mode, and decide whether to suppress the
 * browser's default key handling. SetValue writes text into a row through its column, appends a
 * row when the blank one gets text, then raises ItemsChanged and prunes rows that RowIsDeletable
 * reports.
 */
using GridTable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Fenrerix.Client.Shared.GridTable;

public class EditGrid<TRow> : ComponentBase where TRow : new()
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute<KeyboardEventArgs>(1, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, new Func<KeyboardEventArgs, Task>(OnKeyDown)));
        __builder.AddAttribute<KeyboardEventArgs>(2, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>((object)this, new Func<KeyboardEventArgs, Task>(OnKeypress)));
        // The preventDefault flags are read each time the tree is built, and the browser sees a
        // changed value only after the re-render that follows a handler. So a decision made while
        // handling one key governs the keys that come after it, not that key itself.
        WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 3, "onkeypress", PreventKeyPress);
        WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 4, "onkeydown", PreventKeyDown);
        __builder.AddAttribute(5, "class", "grid-table-div");
        __builder.AddAttribute(6, "b-tbwyb42v6t");
        __builder.OpenElement(7, "table");
        __builder.AddAttribute(8, "class", "table grid-table");
        __builder.AddAttribute(9, "b-tbwyb42v6t");
        __builder.OpenElement(10, "thead");
        __builder.AddAttribute(11, "b-tbwyb42v6t");
        __builder.OpenElement(12, "tr");
        __builder.AddAttribute(13, "b-tbwyb42v6t");
        // Adds one header cell per column, labelled with the column's PropertyName and styled by
        // its ClassProperties.
        foreach (IEditGridColumn<TRow> c in Columns) {
            __builder.OpenElement(14, "th");
            __builder.AddAttribute(15, "class", c.ClassProperties);
            __builder.AddAttribute(16, "b-tbwyb42v6t");
            __builder.AddContent(17, c.PropertyName);
            __builder.CloseElement();
        }


        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(18, "\r\n        ");
        __builder.OpenElement(19, "tbody");
        __builder.AddAttribute(20, "b-tbwyb42v6t");
        // Cascades this grid to every GridCell below, so each cell can reach the grid's state and
        // methods.
        __builder.OpenComponent<CascadingValue<EditGrid<TRow>>>(21);
        __builder.AddComponentParameter(22, "Value", this);
        __builder.AddComponentParameter(23, "ChildContent", (RenderFragment)((__builder2) =>
        {
            // Renders Rows.Count + 1 rows when editable; the last row has no backing TRow and is
            // the entry row for new data. With 3 rows, i runs 0..3 and row 3 is blank.
            for (int i = 0; i < Rows.Count + (!IsReadOnly ? 1 : 0); i++) {
                __builder2.OpenElement(24, "tr");
                __builder2.AddAttribute(25, "b-tbwyb42v6t");
                for (int j = 0; j < Columns.Count; j++) {
                    __builder2.OpenElement(26, "td");
                    __builder2.AddAttribute(27, "b-tbwyb42v6t");
                    __builder2.OpenComponent<GridCell<TRow>>(28);
                    __builder2.AddComponentParameter(29, "RowIndex", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(i));
                    __builder2.AddComponentParameter(30, "ColIndex", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(j));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }

                __builder2.CloseElement();
            }
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

    }
    /// <summary>
    /// Indexed [row][column], with one array per row plus one for the entry row, each Columns.Count
    /// long; every slot starts null.
    /// </summary>
    public IList<GridCell<TRow>[]> Cells = new List<GridCell<TRow>[]>();

    [Parameter]
    public IList<TRow> Rows { get; set; } = new List<TRow>();

    [Parameter]
    public EventCallback ItemsChanged { get; set; }
    [Parameter]
    public IList<IEditGridColumn<TRow>> Columns { get; set; }

    [Parameter]
    public Func<TRow, bool> RowIsDeletable { get; set; } = (row => false); // default rows cannot be deleted.

    [Parameter]
    public Func<TRow, bool> RowIsReadOnly { get; set; } = (row => false);  // default rows are read/write

    [Parameter]
    public bool IsReadOnly { get; set; }

    /// <summary>
    /// Throws if RowIndex or ColumnIndex is outside Cells, and yields null when that slot has not
    /// been filled.
    /// </summary>
    internal GridCell<TRow> CurrentCell => Cells[RowIndex][ColumnIndex];

    public int RowIndex { get; set; }
    public int ColumnIndex { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        // Replacing the matrix on every parameter set drops all previously stored cell references;
        // Columns must be non-null here.
        Cells = new List<GridCell<TRow>[]>();
        // Create one more row than there are rows, to be able to add more rows.
        for (int i = 0; i < Rows.Count + 1; i++) {
            Cells.Add(new GridCell<TRow>[Columns.Count]);
        }
        await base.OnParametersSetAsync();
    }

    void Log(string msg)
    {
    }

    async Task OnKeyDown(KeyboardEventArgs kb)
    {
        // Reset on every key so that a previous key's suppression does not carry over.
        PreventKeyDown = false;

        // A bare Shift press returns right after the reset, so it never moves focus or changes
        // mode.
        if (kb.Key == "Shift") return;
        Log($"OnKeyDown Key={kb.Key}");

        if (CurrentCell is null) return;

        switch (kb.Key) {
            case "ArrowDown":
                // Vertical moves happen only outside edit mode, leaving the arrows to the editor
                // while editing. The clamp's upper bound is Rows.Count, the entry row: with 3
                // rows, ArrowDown from row 3 stays on row 3.
                if (CurrentCell.Mode != GridMode.Edit) {
                    await SetFocusedCellAsync(Math.Clamp(RowIndex + 1, 0, Rows.Count), ColumnIndex);
                    PreventKeyDown = true;
                }
                break;

            case "ArrowUp":
                if (CurrentCell.Mode != GridMode.Edit) {
                    await SetFocusedCellAsync(Math.Clamp(RowIndex - 1, 0, Rows.Count), ColumnIndex);
                    PreventKeyDown = true;
                }
                break;

            case "ArrowLeft":
                // Horizontal moves also work while editing a Selection column. The index is
                // clamped to 0..Columns.Count-1, so ArrowLeft in column 0 just refocuses column 0.
                if (CurrentCell.Mode != GridMode.Edit || Columns[ColumnIndex].ColumnType == ColumnType.Selection) {
                    await SetFocusedCellAsync(RowIndex, Math.Clamp(ColumnIndex - 1, 0, Columns.Count - 1));
                    PreventKeyDown = true;
                }
                break;

            case "ArrowRight":
                if (CurrentCell.Mode != GridMode.Edit || Columns[ColumnIndex].ColumnType == ColumnType.Selection) {
                    await SetFocusedCellAsync(RowIndex, Math.Clamp(ColumnIndex + 1, 0, Columns.Count - 1));
                    PreventKeyDown = true;
                }
                break;

            case "Enter":
            case "F2":
                // Enter and F2 toggle the current cell between navigation and edit mode.
                if (CurrentCell.Mode == GridMode.Navigation) {
                     await CurrentCell!.SetEditMode(true);
                }
                else {
                     await CurrentCell!.SetNavigationMode(true);
                }
                // Selection columns keep the browser's default handling for these keys.
                if (Columns[ColumnIndex].ColumnType != ColumnType.Selection)
                    PreventKeyDown = true;

                break;
            case "Delete":
                // After the cell's Delete completes, rows that now satisfy RowIsDeletable are
                // removed from Rows.
                await CurrentCell!.Delete();
                PreventKeyDown = true;
                RemoveEmptyRows();
                break;
            case "Escape":
                // Escape acts only while editing; in navigation mode it is left to the browser.
                if (CurrentCell.Mode == GridMode.Edit) {
                    await CurrentCell!.CancelEditMode(true);
                    PreventKeyDown = true;
                }
                break;
        }

    }

    internal bool HasFocus { get; set; }

    /// <summary>
    /// A move to a position whose slot is still null is dropped, and focus stays where it was.
    /// </summary>
    async Task SetFocusedCellAsync(int rowIndex, int colIndex)
    {
        var cell = Cells[rowIndex][colIndex];
        if (cell is not null)
            await cell.SetFocusAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
    }

    bool PreventKeyPress;
    bool PreventKeyDown;

    async Task OnKeypress(KeyboardEventArgs arg)
    {
        PreventKeyPress = false;

        // Suppresses Enter's keypress default outside Selection columns, matching the keydown
        // handling.
        if(arg.Key == "Enter" && Columns[CurrentCell!.ColIndex].ColumnType != ColumnType.Selection)
            PreventKeyPress = true;

        Log($"OnKeyPress Key={arg.Key}");
        // Typing a plain character while not editing starts editing, clears the cell and seeds it
        // with that character, so the keystroke replaces the old value instead of being appended.
        // Chords with Ctrl, Meta or Alt are left alone.
        if (!arg.CtrlKey && !arg.MetaKey && !arg.AltKey && arg.Key != "Enter" && CurrentCell != null) {
            if (CurrentCell.Mode != GridMode.Edit) {
                await CurrentCell.SetEditMode(true);

                CurrentCell.Clear();
                CurrentCell.SetValue(arg.Key);

                PreventKeyPress = true;
            }
        }
    }

    /// <summary>
    /// Only records the position; it neither moves focus nor re-renders.
    /// </summary>
    public async Task SetCurrentCellAsync(int rowIndex, int colIndex)
    {
        RowIndex = rowIndex;
        ColumnIndex = colIndex;
    }

    public void RemoveEmptyRows()
    {
        // Walks from the end so that RemoveAt never shifts a row that has not been checked yet.
        // With the default RowIsDeletable, nothing is removed.
        int i = Rows.Count;
        while (i-- > 0) {
            var row = Rows[i];
            if (RowIsDeletable(row)) {
                Rows.RemoveAt(i);
            }
        }
    }
    public async Task SetValue(int rowIndex, int colIndex, string textValue)
    {
        // An existing row is updated through its column's TryUpdateValue; an index at or past
        // Rows.Count means the entry row.
        if (rowIndex < Rows.Count) {
            Columns[colIndex].TryUpdateValue(Rows[rowIndex], textValue);
        }
        // Is this a new row
        else if (!string.IsNullOrEmpty(textValue)) {
            // Empty text on the entry row creates nothing. Otherwise a new TRow and a matching
            // Cells array are appended, which relies on rowIndex equalling the old Rows.Count.
            // With 3 rows, text typed in row 3 lands in the new Rows[3].
            Rows.Add(new());
            Cells.Add(new GridCell<TRow>[Columns.Count]);

            // Add the value
            Columns[colIndex].TryUpdateValue(Rows[rowIndex], textValue);

        }
        // Listeners are notified before deletable rows are pruned, so they see the rows as
        // written. StateHasChanged then redraws the grid, including a fresh entry row.
        await ItemsChanged.InvokeAsync();
        RemoveEmptyRows();
        StateHasChanged();
    }

    public bool IsRowReadOnly(int rowIndex)
    {
        // The entry row is never read-only; real rows defer to RowIsReadOnly.
        return rowIndex < Rows.Count && RowIsReadOnly(Rows[rowIndex]);

    }
}
