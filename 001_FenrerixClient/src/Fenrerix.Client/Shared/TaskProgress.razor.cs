/*
 * Parameters of a progress component: a required integer Progress and optional child content.
 */
namespace Fenrerix.Client.Shared
{
    using Microsoft.AspNetCore.Components;


    public partial class TaskProgress
    {
        [Parameter] public RenderFragment ChildContent { get; set; }
     
        [Parameter, EditorRequired] public int Progress { get; set; }
    }
}
