/*
 * Renders one cell of an EditGrid, either as a focusable div in navigation mode or as an input or
 * select in edit mode. Each cell registers itself in Grid.Cells whenever its parameters are set,
 * so the grid can drive it through SetEditMode, SetNavigationMode, CancelEditMode, Delete and
 * SetFocusAsync. Typed text is kept in a local buffer and written to the row through Grid.SetValue
 * on blur or on switching to navigation mode. Focus requests are stored in a flag and carried out
 * in OnAfterRenderAsync, because the element to focus only exists after the render. Read-only
 * grids or rows, and Display columns, always render as dimmed, non-editable divs.
 */
using GridTable;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;



#nullable enable
#pragma warning disable CS8618
namespace Fenrerix.Client.Shared.GridTable
{
    public class GridCell<TRow> : ComponentBase
        where TRow : new()
    {
        [Inject]
        private IJSRuntime JSRunTime { get; set; }

        [CascadingParameter]
        public EditGrid<TRow> Grid { get; set; }

        [Parameter]
        public int RowIndex { get; set; }

        [Parameter]
        public int ColIndex { get; set; }

        /// <summary>
        /// Changing Mode only affects the markup at this cell's next render.
        /// </summary>
        public GridMode Mode { get; set; }

        /// <summary>
        /// The edit buffer. It can differ from the row's formatted value until Grid.SetValue is
        /// called with it.
        /// </summary>
        private string _textValue { get; set; }

        /// <summary>
        /// Either "text-end" for Integer, Decimal and Display columns or null. When null, the
        /// concatenated class is just "p-1 " or "cell-input ".
        /// </summary>
        private string _textAlign { get; set; }

        private string CurrentValue
        {
            get
            {
                // RowIndex may equal Rows.Count, which denotes the extra empty row after the last
                // real one. For example, with 3 rows the cell at index 3 shows nothing.
                if (RowIndex == Grid.Rows.Count)
                {
                    // Virtual row for adding new items in edit data source mode.
                    return null;
                }

                // The shown text is whatever the column's FormatValue produces for the row object,
                // not the raw property value.
                return Grid.Columns[ColIndex].FormatValue(Grid.Rows[RowIndex]);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // These cells stay focusable so keyboard focus can pass through them, but they get no
            // double-click handler and so never enter edit mode.
            if (Grid.IsReadOnly || Grid.IsRowReadOnly(RowIndex))
            {
                // Read-only cells are only displayed, never edited.
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "p-1 " + _textAlign);
                builder.AddAttribute(2, "style", "opacity:.65;");
                builder.AddAttribute(3, "tabindex", "0");
                builder.AddAttribute(4, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnFocus));
                builder.AddAttribute(5, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnBlur));
                builder.AddElementReferenceCapture(6, element => _displayElement = element);
                builder.AddContent(7, CurrentValue);
                builder.CloseElement();
                return;
            }

            IEditGridColumn<TRow> column = Grid.Columns[ColIndex];
            switch (column.ColumnType)
            {
                case ColumnType.Selection:
                    var selectColumn = (EditGridSelectionColumn<TRow>)column;
                    // An empty value shows the placeholder text instead.
                    string caption = string.IsNullOrEmpty(CurrentValue) ? "Vælg..." : CurrentValue;
                    if (Mode == GridMode.Navigation)
                    {
                        builder.OpenElement(8, "div");
                        builder.AddAttribute(9, "class", "p-1");
                        builder.AddAttribute(10, "tabindex", "0");
                        builder.AddAttribute(11, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnFocus));
                        builder.AddAttribute(12, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnBlur));
                        builder.AddAttribute(13, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetEditMode(true)));
                        builder.AddElementReferenceCapture(14, element => _displayElement = element);
                        // The placeholder is wrapped in a paragraph with the "unselected" class so
                        // it can be styled apart from a real value.
                        if (!string.Equals(caption, "Vælg..."))
                        {
                            builder.AddContent(15, caption);
                        }
                        else
                        {
                            builder.OpenElement(16, "p");
                            builder.AddAttribute(17, "class", "unselected");
                            builder.AddContent(18, caption);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(19, "select");
                        builder.AddAttribute(20, "class", "cell-input");
                        builder.AddAttribute(21, "tabindex", "0");
                        builder.AddAttribute(22, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, InputOnFocus));
                        builder.AddAttribute(23, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, InputOnBlur));
                        // The select reports through onchange, once per choice, while the text
                        // input below uses oninput, once per keystroke; both feed OnInput.
                        builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                        builder.AddAttribute(25, "aria-label", "Vælg " + column.PropertyName);
                        builder.AddElementReferenceCapture(26, element => _inputElement = element);

                        builder.OpenElement(27, "option");
                        // The empty first option is marked selected when the buffer is empty.
                        // Otherwise the option whose ToString equals the buffer is marked
                        // selected.
                        builder.AddAttribute(28, "selected", string.IsNullOrEmpty(_textValue));
                        builder.AddAttribute(29, "value");
                        builder.AddAttribute(30, "class", "unselected-option");
                        builder.AddMarkupContent(31, "Vælg...");
                        builder.CloseElement();

                        // Each option's value and label come from the column's Options; picking
                        // one puts its text into the buffer.
                        foreach (object option in selectColumn.Options)
                        {
                            builder.OpenElement(32, "option");
                            builder.AddAttribute(33, "selected", string.Equals(_textValue, option.ToString()));
                            builder.AddAttribute(34, "value", option);
                            builder.AddContent(35, option);
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }
                    break;

                case ColumnType.Display:
                    builder.OpenElement(36, "div");
                    builder.AddAttribute(37, "class", "p-1 " + _textAlign);
                    builder.AddAttribute(38, "style", "opacity:.65;");
                    builder.AddAttribute(39, "tabindex", "0");
                    builder.AddAttribute(40, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnFocus));
                    builder.AddAttribute(41, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnBlur));
                    builder.AddElementReferenceCapture(42, element => _displayElement = element);
                    builder.AddContent(43, CurrentValue);
                    builder.CloseElement();
                    break;

                default:
                    if (Mode == GridMode.Navigation)
                    {
                        builder.OpenElement(44, "div");
                        builder.AddAttribute(45, "class", "p-1 " + _textAlign);
                        builder.AddAttribute(46, "tabindex", "0");
                        builder.AddAttribute(47, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnFocus));
                        builder.AddAttribute(48, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, DivOnBlur));
                        builder.AddAttribute(49, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetEditMode(true)));
                        builder.AddElementReferenceCapture(50, element => _displayElement = element);
                        builder.AddContent(51, CurrentValue);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(52, "input");
                        builder.AddAttribute(53, "class", "cell-input " + _textAlign);
                        builder.AddAttribute(54, "tabindex", "0");
                        builder.AddAttribute(55, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, InputOnFocus));
                        builder.AddAttribute(56, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, InputOnBlur));
                        builder.AddAttribute(57, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                        // The value is bound only one way, from the buffer. OnInput keeps the
                        // buffer current, so a re-render does not throw away what was typed.
                        builder.AddAttribute(58, "value", _textValue);
                        builder.AddAttribute(59, "aria-label", "Indtast " + column.PropertyName);
                        builder.AddElementReferenceCapture(60, element => _inputElement = element);
                        builder.CloseElement();
                    }
                    break;
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            // Only rows up to and including the extra empty row register. With 3 rows, indexes 0
            // through 3 write into Grid.Cells, so Cells needs a slot for each of them.
            if (RowIndex <= Grid.Rows.Count)
            {
                Grid.Cells[RowIndex][ColIndex] = this;
                _textAlign = null;
                if (
                    Grid.Columns[ColIndex].ColumnType == ColumnType.Integer 
                    || Grid.Columns[ColIndex].ColumnType == ColumnType.Decimal 
                    || Grid.Columns[ColIndex].ColumnType == ColumnType.Display)
                {
                    _textAlign = "text-end";
                }
            }

            await base.OnParametersSetAsync();
        }

        private void Log(string msg)
        {
        }

        public async Task SetEditMode(bool grabFocus)
        {
            // Display columns, a read-only grid and read-only rows never enter edit mode.
            if (Grid.Columns[ColIndex].ColumnType != ColumnType.Display)
            {
                if (!Grid.IsReadOnly && !Grid.IsRowReadOnly(RowIndex))
                {
                    Log("SetEditMode");
                    Mode = GridMode.Edit;
                    _deleted = false;
                    // Loads the row's formatted value into the buffer, with null on the extra
                    // empty row becoming "". It also clears the delete flag so the next blur
                    // writes again.
                    SetValue(CurrentValue ?? "");
                    if (Grid.Columns[ColIndex].ColumnType == ColumnType.Decimal)
                    {
                        if (string.IsNullOrEmpty(_textValue) == false)
                        {
                            // When we enter the edit mode, display the decimal only with comma and no thousand separator.
                            // This also ensures that we can later scan the value again.
                            SetValue(_textValue.Replace(".", ""));
                        }
                    }

                    // The focus itself happens in OnAfterRenderAsync, once the input or select
                    // exists.
                    _mustGrabFocus = grabFocus;
                }
            }
        }

        public void SetValue(string input)
        {
            _textValue = input;
        }

        public async Task SetNavigationMode(bool grabFocus)
        {
            if (Grid.Columns[ColIndex].ColumnType != ColumnType.Display)
            {
                if (!Grid.IsReadOnly && !Grid.IsRowReadOnly(RowIndex))
                {
                    Log("SetNavigationMode");
                    _mustGrabFocus = grabFocus;
                    // The buffer is written even if the cell was never in edit mode; only the mode
                    // switch depends on the cell being in Edit.
                    await Grid.SetValue(RowIndex, ColIndex, _textValue);
                    if (Mode == GridMode.Edit)
                    {
                        Mode = GridMode.Navigation;
                    }
                }
            }
        }

        /// <summary>
        /// Discards the buffer by reloading the row's value without calling Grid.SetValue, so the
        /// row keeps its old value. Unlike the other mode methods, it does not check column type or
        /// read-only state.
        /// </summary>
        public async Task CancelEditMode(bool grabFocus)
        {
            Log("CancelEditMode");
            Mode = GridMode.Navigation;
            SetValue(CurrentValue);
            _mustGrabFocus = grabFocus;
        }

        private bool _mustGrabFocus = false;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_mustGrabFocus)
            {
                Log($"AfterRenderAsync && mustGrabFocus");

                if (Mode == GridMode.Edit)
                {
                    await _inputElement.FocusAsync();
                }
                else
                {
                    await _displayElement.FocusAsync();
                }

                // Cleared after one use, so each request focuses the element only once. Which
                // element gets focus depends on Mode at render time.
                _mustGrabFocus = false;
            }

            // On each render cycle in edit mode, set the input filters. This is
            // necessary to re-bind the cell to JS events, in case the grid is re-drawn
            if(Grid.Columns[ColIndex].ColumnType == ColumnType.Decimal && Mode == GridMode.Edit)
            {
                // The filter functions are looked up by name in the page's global JavaScript
                // scope, so they must be defined there.
                await JSRunTime.InvokeVoidAsync("setDecimalInputFilter", _inputElement);
            }

            if (Grid.Columns[ColIndex].ColumnType == ColumnType.Year && Mode == GridMode.Edit)
            {
                await JSRunTime.InvokeVoidAsync("setYearInputFilter", _inputElement);
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        private Task OnInput(ChangeEventArgs arg)
        {
            Log($"OnInput Value={arg.Value}");
            // A null event value becomes an empty string.
            SetValue(arg.Value?.ToString() ?? "");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Focuses at once rather than after the next render, so the element for the current Mode
        /// must already have been rendered.
        /// </summary>
        public async Task SetFocusAsync()
        {
            Log($"SetFocusAsync");

            if (Mode == GridMode.Edit)
            {
                await _inputElement.FocusAsync();
            }
            else
            {
                await _displayElement.FocusAsync();
            }
        }

        private async Task InputOnFocus()
        {
            Log($"InputOnFocus");
            // The grid is told about a new current cell only when the position actually changed,
            // which avoids repeating SetCurrentCellAsync when focus returns to the same cell.
            if (Grid.RowIndex != RowIndex || Grid.ColumnIndex != ColIndex)
            {
                await Grid.SetCurrentCellAsync(RowIndex, ColIndex);
            }
            Grid.HasFocus = true;
        }

        private async Task InputOnBlur()
        {
            Log($"InputOnBlur");
            SetValue(_textValue);
            // Only update the model, when user has not deleted the value using the DEL key.
            if (_deleted == false)
            {
                await Grid.SetValue(RowIndex, ColIndex, _textValue);
            }
            Mode = GridMode.Navigation;
            Grid.HasFocus = false;
            _deleted = false;
        }

        private async Task DivOnFocus()
        {
            Log("DivOnFocus");
            if (Grid.RowIndex != RowIndex || Grid.ColumnIndex != ColIndex)
            {
                await Grid.SetCurrentCellAsync(RowIndex, ColIndex);
            }
            // Asks for focus again after the render that follows this event, so the cell keeps
            // focus once the grid has moved its current cell.
            _mustGrabFocus = true;
            Grid.HasFocus = true;

            // For Selection columns, focusing the div enters edit mode straight away, and the
            // select takes focus after that render.
            if (Grid.Columns[ColIndex].ColumnType == ColumnType.Selection)
            {
                await SetEditMode(_mustGrabFocus);
            }
        }

        private async Task DivOnBlur()
        {
            Log("DivOnBlur");
            Grid.HasFocus = false;
        }

        /// <summary>
        /// Set when the user deletes the cell value.
        /// </summary>
        private bool _deleted;

        /// <summary>
        /// Empties the buffer and marks it as deleted. On real rows it clears the property through
        /// the column. It then writes "" through SetNavigationMode and asks for focus.
        /// </summary>
        public async Task Delete()
        {
            if (Grid.Columns[ColIndex].ColumnType != ColumnType.Display)
            {
                if (!Grid.IsReadOnly && !Grid.IsRowReadOnly(RowIndex))
                {
                    Log("Delete");
                    SetValue("");
                    _deleted = true;

                    // Find the column that is being edited in the current row.
                    IEditGridColumn<TRow> col = Grid.Columns[ColIndex];

                    // Only delete the value of the property, if this is NOT a new (virtual) row.
                    if (Grid.Rows.Count > RowIndex)
                    {
                        col.Clear(Grid.Rows[RowIndex]);
                    }
                    await SetNavigationMode(true);
                }
            }
        }

        /// <summary>
        /// Empties only the buffer. Unlike Delete, it leaves the row and the delete flag untouched.
        /// </summary>
        public void Clear()
        {
            Log("Clear");
            _textValue = "";
        }

        /// <summary>
        /// The ElementReference to the input or select element used in edit mode.
        /// </summary>
        private ElementReference _inputElement;
        /// <summary>
        /// The div shown in navigation mode, for read-only cells and for Display columns;
        /// SetFocusAsync and OnAfterRenderAsync focus it when Mode is not Edit.
        /// </summary>
        private ElementReference _displayElement;
    }
}
#pragma warning restore CS8618
#nullable disable
