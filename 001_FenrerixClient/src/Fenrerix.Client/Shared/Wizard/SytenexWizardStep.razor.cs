/*
 * Defines one wizard step that registers with the cascading SytenexWizard parent, optionally
 * validates an EditContext with data annotations, and loads an instruction text for its step.
 * ValidateStep reports whether the step's form is valid. ConfirmNext may ask the user for
 * confirmation through a modal.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Wizard;

public partial class SytenexWizardStep : ComponentBase, ISytenexWizardStepBase
{
    [CascadingParameter]
    protected internal SytenexWizard Parent { get; set; } = null!;

    [Inject]
    IInstructionsService InstructionsService { get; set; } = null!;

    [CascadingParameter]
    public IModalService ModalService { get; set; } = null!;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public CreateStepEnum Step { get; set; }

    [Parameter]
    public EditContext? Context { get; set; } = null!;

    [Parameter]
    public Func<bool>? ConfirmNextValidatorFunc { get; set; }

    [Parameter]
    public string ConfirmNextText { get; set; } = "Er du sikker på, du vil fortsætte?";

    [Parameter]
    public string ConfirmNextTitle { get; set; } = "Advarsel";

    private EditContext EditContext { get; set; } = null!;

    private readonly string _instructionId = Guid.NewGuid().ToString("N");
    private string ContainerId { get; set; } = null!;
    private string? _instructionText { get; set; } = null!;
    private bool _showInstruction { get; set; } = true;

    protected override async Task OnInitializedAsync()
    {
        // Computed before AddStep registers this step; an index of 0 gives 'step-1'.
        ContainerId = $"step-{Parent.StepsIndex(this) + 1}";

        if (Context is not null)
        {
            EditContext = Context;

            EditContext.EnableDataAnnotationsValidation();
        }

        Parent.AddStep(this);

        _instructionText = await InstructionsService.GetInstruction(Step);
        // The instruction is hidden when the service returns no visible text.
        _showInstruction = !_instructionText.IsNullOrWhiteSpace();
    }

    /// <summary>
    /// A step without a Context always passes.
    /// </summary>
    public bool ValidateStep() => Context is null || EditContext.Validate();

    public async Task<bool> ConfirmNext()
    {
        if (ConfirmNextValidatorFunc is null)
            return true;

        // A true result from the validator means the warning applies, so only then is the modal
        // shown. A false result continues without asking.
        if (ConfirmNextValidatorFunc())
        {
            var options = new ModalOptions();
            var parameters = new ModalParameters();
            parameters.Add("Text", ConfirmNextText);
            parameters.Add("Title", ConfirmNextTitle);

            IModalReference modal = ModalService.Show<ConfirmModal>("", parameters, options);

            var result = await modal.Result;

            if (result.Cancelled)
                return false;

            return true;
        }

        return true;
    }
}
