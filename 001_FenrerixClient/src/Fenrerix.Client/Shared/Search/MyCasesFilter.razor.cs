/*
 * Renders a collapsible list of option checkboxes plus an "expiring deadline" checkbox with a 0–31
 * day picker, and keeps the selection in the browser URL's query string. Each click updates local
 * state and then calls RefreshSearch. RefreshSearch rewrites the current history entry with the
 * selected keys, the deadline setting and a cleared "side" parameter, then raises UpdateSearch so
 * the parent can search again from the new URL. Option keys and labels come from AllOptions
 * through KeySelector and TextSelector. A change to the day picker is always reported through
 * UpdateDeadlineValue, but it reaches the URL only while the deadline checkbox is ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BlazorHistory;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Fenrerix.Client.Shared.Search
{
    public class MyCasesFilter<TItem> : ComponentBase
    {
        /// <summary>
        /// Added as an attribute to every rendered element so the component's scoped styles apply.
        /// </summary>
        private const string ScopeAttribute = "b-t9u8jikemq";

        /// <summary>
        /// Pairs an option with its selection state and a callback; Toggle hands the option's Value
        /// to that callback, so the owner decides what toggling means.
        /// </summary>
        public class FilterOptionSelector
        {
            private readonly Action<string> _toggler;
            public FilterOption FilterOption { get; }
            public bool IsSelected { get; }

            public FilterOptionSelector(FilterOption filterOption, bool isSelected, Action<string> toggler)
            {
                _toggler = toggler;
                FilterOption = filterOption;
                IsSelected = isSelected;
            }

            public void Toggle()
            {
                _toggler(FilterOption.Value);
            }
        }
        /// <summary>
        /// Immutable value/text pair for one selectable option.
        /// </summary>
        public class FilterOption
        {
            public string Value { get; }
            public string Text { get; }

            public FilterOption(string value, string text)
            {
                Value = value;
                Text = text;
            }
        }

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject]
        private IBlazorHistoryService BlazorHistoryService { get; set; } = default!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = default!;

        [Parameter]
        public string Label { get; set; } = default!;
        [Parameter]
        public string IconClass { get; set; } = default!;
        /// <summary>
        /// Toggle replaces this with a new list instead of changing it, so a list passed in by the
        /// parent is not modified; when it is null, clicks on option boxes do nothing.
        /// </summary>
        [Parameter]
        public IList<string> SelectedOptions { get; set; } = new List<string>();
        [Parameter]
        public IList<TItem> AllOptions { get; set; } = default!;
        [Parameter]
        public Func<TItem, string> KeySelector { get; set; } = default!;
        [Parameter]
        public Func<TItem, string> TextSelector { get; set; } = default!;
        [Parameter]
        public string LabelText { get; set; } = default!;
        [Parameter]
        public RenderFragment<FilterOptionSelector> OptionTemplate { get; set; } = default!;
        [Parameter]
        public string QueryParameter { get; set; } = string.Empty;
        /// <summary>
        /// Query key for the deadline window, formed by appending "Frist" to QueryParameter; for
        /// example, "status" gives "statusFrist".
        /// </summary>
        public string DeadlineQueryParameter => $"{QueryParameter}Frist";
        [Parameter]
        public bool DefaultCollapsed { get; set; }
        [Parameter, EditorRequired]
        public EventCallback UpdateSearch { get; set; }
        [Parameter]
        public bool DeadlineOptionSelected { get; set; }
        [Parameter]
        public int DeadlineOptionValue { get; set; }
        [Parameter]
        public EventCallback<int?> UpdateDeadlineValue { get; set; }

        /// <summary>
        /// A per-instance prefix for checkbox ids, so the label "for" targets stay unique when
        /// several filters appear on one page; ids are this prefix followed by the option key.
        /// </summary>
        private string _id = $"ID{Guid.NewGuid().ToString("N")}";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, ScopeAttribute);

            builder.OpenComponent<SytenexCollapse>(2);
            builder.AddComponentParameter(3, "Title", Label);
            builder.AddComponentParameter(4, "IconClass", IconClass);
            builder.AddComponentParameter(5, "DefaultCollapsed", DefaultCollapsed);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(7, "div");
                content.AddAttribute(8, "class", "d-flex flex-column");
                content.AddAttribute(9, ScopeAttribute);

                // When AllOptions is null the collapse body is empty, so the deadline checkbox and
                // the day picker are not rendered either.
                if (AllOptions != null)
                {
                    foreach (TItem option in AllOptions)
                    {
                        string key = KeySelector(option);
                        string text = TextSelector(option);
                        // This is null rather than false when SelectedOptions is null.
                        bool? isSelected = SelectedOptions?.Contains(key);

                        content.OpenElement(10, "div");
                        content.AddAttribute(11, "class", "form-check");
                        content.AddAttribute(12, ScopeAttribute);

                        content.OpenElement(13, "input");
                        content.AddAttribute(14, "class", "form-check-input");
                        content.AddAttribute(15, "type", "checkbox");
                        content.AddAttribute(16, "id", _id + key);
                        content.AddAttribute(17, "checked", isSelected);
                        // Each iteration captures its own key, so every checkbox toggles only its
                        // own option.
                        content.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(key)));
                        content.AddAttribute(19, ScopeAttribute);
                        content.CloseElement();

                        content.AddMarkupContent(20, "\r\n                        ");

                        content.OpenElement(21, "label");
                        content.AddAttribute(22, "class", "form-check-label");
                        content.AddAttribute(23, "for", _id + key);
                        content.AddAttribute(24, ScopeAttribute);
                        content.AddContent(25, text);
                        content.CloseElement();

                        content.CloseElement();
                    }

                    content.OpenElement(26, "div");
                    content.AddAttribute(27, "class", "form-check");
                    content.AddAttribute(28, ScopeAttribute);

                    content.OpenElement(29, "input");
                    content.AddAttribute(30, "class", "form-check-input");
                    content.AddAttribute(31, "type", "checkbox");
                    content.AddAttribute(32, "id", _id + "FristerUdløber");
                    content.AddAttribute(33, "checked", DeadlineOptionSelected);
                    // Ticking or unticking the box flips DeadlineOptionSelected and rewrites the
                    // URL with the current selections.
                    content.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDeadlineOption));
                    content.AddAttribute(35, ScopeAttribute);
                    content.CloseElement();

                    content.AddMarkupContent(36, "\r\n                    ");

                    content.OpenElement(37, "label");
                    content.AddAttribute(38, "class", "form-check-label");
                    content.AddAttribute(39, "for", _id + "FristerUdløber");
                    content.AddAttribute(40, ScopeAttribute);
                    content.AddMarkupContent(41, "\r\n                        Sager med fristudløb indenfor\r\n                        ");

                    content.OpenElement(42, "select");
                    content.AddAttribute(43, "class", "custom-input");
                    content.AddAttribute(44, "value", BindConverter.FormatValue(DeadlineOptionValue, culture: null));
                    // The binder parses the selected option's text as an int, stores it and then
                    // refreshes. SetUpdatesAttributeName tells the renderer that this handler
                    // updates "value".
                    content.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, async (int value) =>
                    {
                        DeadlineOptionValue = value;
                        await RefreshSearchFromDeadlineInput();
                    }, DeadlineOptionValue));
                    content.SetUpdatesAttributeName("value");
                    content.AddAttribute(46, ScopeAttribute);
                    // Renders 32 options, 0 through 31 inclusive; each option's text is its day
                    // count, and that text is what the binder parses.
                    for (int days = 0; days <= 31; days++)
                    {
                        content.OpenElement(47, "option");
                        content.AddAttribute(48, ScopeAttribute);
                        content.AddContent(49, days);
                        content.CloseElement();
                    }
                    content.CloseElement();

                    content.AddMarkupContent(50, " dage\r\n                    ");
                    content.CloseElement();

                    content.CloseElement();
                }

                content.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Flips the local flag before refreshing, so RefreshSearch either adds the deadline key
        /// with DeadlineOptionValue or removes it.
        /// </summary>
        private async Task ToggleDeadlineOption()
        {
            DeadlineOptionSelected = !DeadlineOptionSelected;
            await RefreshSearch(SelectedOptions);
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Removes every occurrence of the key if it is present, and appends it otherwise; for
        /// example, ["a","b"] toggled with "a" gives ["b"], then toggled with "c" gives ["b","c"].
        /// </summary>
        private async Task Toggle(string key)
        {
            // bind to url queryparam
            if (SelectedOptions is not null)
            {
                if (SelectedOptions.Contains(key))
                {
                    SelectedOptions = SelectedOptions.Where(x => x != key).ToList();
                }
                else
                {
                    SelectedOptions = SelectedOptions.Append(key).ToList();
                }

                await RefreshSearch(SelectedOptions);
            }
        }

        /// <summary>
        /// Reads the live URL and page title through JS functions, then sets QueryParameter to the
        /// key array and removes "side", so paging starts over. It then sets the deadline key to
        /// the day count, or removes it when the deadline box is unticked. ReplaceState overwrites
        /// the current history entry, so filter clicks add no back-button steps. UpdateSearch runs
        /// only after the URL is written, so the parent reads the new query.
        /// </summary>
        private async Task RefreshSearch(IEnumerable<string> keys)
        {
            string currentUrl = await JSRuntime.InvokeAsync<string>("getCurrentURL"); // Window.Location.href
            string pageTitleFirst = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
            var queryParameters = new Dictionary<string, dynamic?>();
            queryParameters[QueryParameter] = keys.ToArray();
            queryParameters["side"] = null;
            if (DeadlineOptionSelected)
                queryParameters[DeadlineQueryParameter] = DeadlineOptionValue;
            else
                queryParameters[DeadlineQueryParameter] = null;
            string newUrl = NavigationManager.GetUriWithQueryParameters(currentUrl, queryParameters);
            await BlazorHistoryService.ReplaceState("", pageTitleFirst, newUrl);
            await UpdateSearch.InvokeAsync();
        }

        /// <summary>
        /// Reports the new day count to the parent first. The URL is updated only while the
        /// deadline box is ticked, which matches the existing Danish comment.
        /// </summary>
        private async Task RefreshSearchFromDeadlineInput()
        {
            await UpdateDeadlineValue.InvokeAsync(DeadlineOptionValue);
            // Skal kun opdatere query string når feltet allerede er valgt - ellers skal man vælge feltet først for at opdatere query string mm.
            if (DeadlineOptionSelected)
                await RefreshSearch(SelectedOptions);
        }
    }
}
