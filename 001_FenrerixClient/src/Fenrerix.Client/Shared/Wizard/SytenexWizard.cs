using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Wizard
{
    /// <summary>
    /// Wizard component to manage wizard state and navigation.
    /// </summary>
    public class SytenexWizard : ComponentBase
    {
        /// <summary>
        /// List of steps in the wizard.
        /// </summary>
        protected internal List<ISytenexWizardStepBase> Steps = [];
        /// <summary>
        /// Unique identifier for the wizard.
        /// </summary>
        [Parameter] public string Id { get; set; }
        /// <summary>
        /// Child content of the wizard.
        /// </summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }
        /// <summary>
        /// Currently active step in the wizard.
        /// </summary>
        [Parameter] public ISytenexWizardStepBase? ActiveStep { get; set; }
        /// <summary>
        /// Index of the currently active step in the wizard.
        /// </summary>
        [Parameter] public int ActiveStepIndex { get; set; }
        /// <summary>
        /// Event callback for when all steps are done and the form should be submitted.
        /// </summary>
        [Parameter] public EventCallback OnSubmit { get; set; }
        /// <summary>
        /// Indicates if the active step is the last step in the wizard.
        /// </summary>
        public bool IsLastStep { get; set; }
        /// <summary>
        /// Indicates if the wizard is currently submitting.
        /// </summary>
        public bool IsSubmitting { get; set; }
        /// <summary>
        /// Go to previous step in wizard.
        /// </summary>
        protected internal async Task GoBack()
        {
            if (ActiveStepIndex > 0)
                await SetActive(Steps[ActiveStepIndex - 1]);
        }
        /// <summary>
        /// Go to next step in wizard. If last step, submit wizard.
        /// </summary>
        protected internal async Task GoNext()
        {
            // Requires ActiveStep, which is first set after the first render.
            if (ActiveStep!.ValidateStep())
            {
                if (!IsLastStep)
                    await SetActive(Steps[Steps.IndexOf(ActiveStep) + 1]);
                else
                {
                    IsSubmitting = true;
                    var allValidated = true;
                    //Gennemgå trinene og validere dem, hvis et af trinene ikke validerer,
                    //skiftes der til dette trin
                    foreach (var step in Steps)
                    {
                        if (!step.ValidateStep())
                        {
                            allValidated = false;
                            // ChangeActiveStep skips ConfirmNext, so the failing step is shown
                            // without asking the current step.
                            ChangeActiveStep(step);
                            break;
                        }
                    }

                    if (allValidated)//Hvis nu alt validerer da er vi klar til at submit 
                    {
                        await OnSubmit.InvokeAsync();
                    }
                    IsSubmitting = false;
                }
            }
        }
        /// <summary>
        /// Set active step in wizard.
        /// </summary>
        protected internal async Task SetActive(ISytenexWizardStepBase step)
        {
            // Only forward jumps validate; moving back or to the same index changes step directly.
            // A step not in Steps gives -1 and takes the direct path.
            if (StepsIndex(step) > ActiveStepIndex)
            {
                //hvis man klikker i øverste navigationsmenu for at komme til det næste step skal validering ske
                var validated = true;
                // Take yields every step before the target, the current one included. For example,
                // jumping from step 0 to index 3 validates steps 0, 1 and 2.
                var prevSteps = Steps.Take(StepsIndex(step));
                foreach (var prevStep in prevSteps)
                {
                    if (!prevStep.ValidateStep())
                    {
                        validated = false;
                        // At the first failing step, the current step's ConfirmNext decides
                        // whether that failing step becomes active. Either way the target is not
                        // reached.
                        if (!await ActiveStep!.ConfirmNext())
                            break;
                        ChangeActiveStep(prevStep);
                        break;
                    }
                }

                if (validated)//hvis valideringen var godkendt så kan det næste step sættes som aktivt
                {
                    // All earlier steps are valid, so only ConfirmNext on the current step can
                    // still stop the move.
                    if (await ActiveStep!.ConfirmNext())
                        ChangeActiveStep(step);
                }

            }
            else
                //hvis validering allerede er godkendt ved forrige step skal det næste step kunne besøges
                ChangeActiveStep(step);
        }
        /// <summary>
        /// Change active step in wizard.
        /// </summary>
        protected internal void ChangeActiveStep(ISytenexWizardStepBase step)
        {
            ActiveStep = step ?? throw new ArgumentNullException(nameof(step));
            ActiveStepIndex = StepsIndex(step);
            // IsLastStep is only recalculated here, so it tracks the step set through this method.
            if (ActiveStepIndex == Steps.Count - 1)
                IsLastStep = true;
            else
                IsLastStep = false;
        }
        /// <summary>
        /// Get index of step in wizard.
        /// </summary>
        public int StepsIndex(ISytenexWizardStepBase step) => StepsIndexInternal(step);
        /// <summary>
        /// Get index of step in wizard.
        /// </summary>
        protected int StepsIndexInternal(ISytenexWizardStepBase step) => step != null ?
            Steps.IndexOf(step) :
            throw new ArgumentNullException(nameof(step));
        /// <summary>
        /// Add step to wizard.
        /// </summary>
        protected internal void AddStep(ISytenexWizardStepBase step)
        {
            // Insertion order sets the step numbers and the navigation order. A step added twice
            // keeps the index of its first entry.
            Steps.Add(step);
        }
        /// <summary>
        /// Set active step to first step in wizard on first render.
        /// </summary>
        /// <param name="firstRender"></param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Throws if no step has been added by the first render. ActiveStepIndex is still 0
                // here, so the first step is made active without validation.
                await SetActive(Steps[0]);
                StateHasChanged();
            }
        }
        /// <summary>
        /// Renders the step navigation and the child content, with the wizard cascaded to the steps.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Steps added while the child content renders appear in the pill list only on a later
            // render. The StateHasChanged after the first render supplies that render.
            builder.OpenComponent<CascadingValue<SytenexWizard>>(0);
            builder.AddComponentParameter(1, "Value", this);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                content.AddAttribute(4, "id", Id);
                content.OpenElement(5, "ul");
                content.AddAttribute(6, "class", "nav nav-pills nav-justified mt-3");
                foreach (var step in Steps)
                {
                    var number = StepsIndex(step) + 1;
                    content.OpenElement(7, "li");
                    content.AddAttribute(8, "id", "step-" + number);
                    content.AddAttribute(9, "class", "nav-item");
                    content.OpenElement(10, "button");
                    content.AddAttribute(11, "class",
                        $"nav-link {(ActiveStep == step ? "active" : "")} {(ActiveStepIndex > StepsIndex(step) ? "completed" : "")} d-flex flex-column align-items-center");
                    // Clicks go through SetActive, so jumping ahead with the pills validates the
                    // same way Next does.
                    content.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActive(step)));
                    content.OpenElement(13, "span");
                    content.AddContent(14, number);
                    content.AddContent(15, ".");
                    content.CloseElement();
                    content.OpenElement(16, "span");
                    content.AddContent(17, step.Step.GetDisplayName());
                    content.CloseElement();
                    content.CloseElement();
                    content.CloseElement();
                }
                content.CloseElement();
                content.OpenElement(18, "div");
                content.AddAttribute(19, "class", "d-flex flex-row justify-content-center");
                content.AddContent(20, ChildContent);
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
