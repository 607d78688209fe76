/*
 * Carries a step's container id and child content as component parameters.
 */
namespace Fenrerix.Client.Shared.Wizard;

public partial class SytenexWizardStepContainer : ComponentBase
{
    [Parameter]
    public string? ContainerId { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }
}
