/*
 * A Blazor instruction panel whose CSS classes follow the Show parameter and which asks its
 * parent, through a callback, to hide it.
 */
using Microsoft.AspNetCore.Components;

namespace Fenrerix.Client.Shared.Instructions
{
    public partial class InstructionArea
    {
        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public bool Show { get; set; }

        [Parameter]
        public string Text { get; set; }
        
        [Parameter]
        public EventCallback<bool> OnSetShowInstructions { get; set; }

        /// <summary>
        /// Yields no class while Show is false and "show d-flex" otherwise.
        /// </summary>
        private string _className
        {
            get
            {
                if (!Show)
                    return "";

                return "show d-flex";
            }
        }

        /// <summary>
        /// Show is not changed here; the parent must handle false and pass Show back down.
        /// </summary>
        private async Task Close()
        {
            await OnSetShowInstructions.InvokeAsync(false);
        }
    }
}
