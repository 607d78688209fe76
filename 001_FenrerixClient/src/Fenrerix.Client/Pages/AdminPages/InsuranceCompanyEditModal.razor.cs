/*
 * Modal form for creating or editing an insurance company, with the mode chosen by ModalAction.
 * OnInitializedAsync binds an EditContext to the Company object, and OnParametersSet takes a
 * field-by-field snapshot of it. Cancel and Close, which the save path also ends with, both call
 * ResetCompany, which writes that snapshot back onto the same object. Validation combines data
 * annotations with a CustomValidator that carries the server-side CVR uniqueness error, checked on
 * both valid and invalid submits. A valid, unique submit calls Add or Modify on the service and
 * awaits Parent.RefreshState before closing.
 */
namespace Fenrerix.Client.Pages.AdminPages
{
    using Blazored.Modal;
    using Client.Services;
    using Client.Shared;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Fenrerix.Models;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    
    [Layout(typeof(AdminLayout))]
    public class InsuranceCompanyEditModal : ComponentBase
    {
        public EditContext Context { get; set; }
        /// <summary>
        /// Captured from the rendered CustomValidator in BuildRenderTree, so it is null until the
        /// first render. It is used to attach the uniqueness error to the CvrNumber field.
        /// </summary>
        private CustomValidator _customValidator;
        /// <summary>
        /// Copy of Company made in OnParametersSet, before Create sets IsActive, so ResetCompany
        /// can restore each listed field to its prior value.
        /// </summary>
        private InsuranceCompanyModel _modelCopy = null;


        [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }
        [Parameter] public InsuranceCompanyListPage Parent { get; set; }
        [Parameter] public InsuranceCompanyModel Company { get; set; }
        [Parameter] public ModalAction ModalAction { get; set; }
        [Inject] private IInsuranceCompanyService _insuranceCompanyService { get; set; }
        /// <summary>
        /// Header verb for the modal. Any value other than Create or Modify throws, just as in
        /// OnParametersSet and HandleValidSubmit.
        /// </summary>
        private string ModalActionName =>
            ModalAction switch
            {
                ModalAction.Create => "Opret",
                ModalAction.Modify => "Redigér",
                _ => throw new ArgumentOutOfRangeException()
            };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders without a company, since both the header and the form read from it.
            if (Company is null)
            {
                return;
            }

            builder.OpenComponent<SytenexModalBase>(0);
            builder.AddAttribute(1, "HeaderTitle", ModalActionName);
            // Falls back to 'forsikringsselskab' when the name is null or empty, so a new company
            // gives 'Opret forsikringsselskab'. Otherwise the header shows the company's own name.
            builder.AddAttribute(2, "HeaderTitleBold", Company is not null && string.IsNullOrEmpty(Company.Name) ? "forsikringsselskab" : Company.Name);
            builder.AddAttribute(3, "Close", EventCallback.Factory.Create(this, Close));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalContent =>
            {
                modalContent.OpenComponent<EditForm>(5);
                modalContent.AddAttribute(6, "EditContext", Context);
                modalContent.AddAttribute(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                modalContent.AddAttribute(8, "OnInvalidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleInvalidSubmit));
                modalContent.AddAttribute(9, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(10);
                    form.CloseComponent();

                    form.OpenComponent<CustomValidator>(11);
                    // Keeps a reference to the validator instance so submit handlers can push
                    // errors that data annotations cannot compute.
                    form.AddComponentReferenceCapture(12, value => _customValidator = (CustomValidator)value);
                    form.CloseComponent();

                    // InsuranceCompanyForm receives this modal as a cascading value rather than
                    // through parameters.
                    form.OpenComponent<CascadingValue<InsuranceCompanyEditModal>>(13);
                    form.AddAttribute(14, "Value", this);
                    form.AddAttribute(15, "ChildContent", (RenderFragment)(cascade =>
                    {
                        cascade.OpenComponent<InsuranceCompanyForm>(16);
                        cascade.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenElement(17, "div");
                    form.AddAttribute(18, "class", "modal-footer");
                    form.AddMarkupContent(19, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>");
                    form.OpenElement(20, "button");
                    form.AddAttribute(21, "type", "button");
                    form.AddAttribute(22, "class", "btn btn-secondary");
                    form.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    form.AddContent(24, "Annuller");
                    form.CloseElement();
                    form.CloseElement();
                }));
                modalContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Copies the three address fields from an AddressModel and notifies the EditContext once
        /// per field. Values set from code are revalidated at field level only through these
        /// notifications, which also refresh the messages for those inputs.
        /// </summary>
        internal async Task UpdateAddress(AddressModel addressModel)
        {
            Company.Address = addressModel.Address;
            Company.City = addressModel.City;
            Company.PostalCode = addressModel.PostalCode;

            foreach (var field in new[] { nameof(Company.Address), nameof(Company.City), nameof(Company.PostalCode) })
            {
                Context.NotifyFieldChanged(Context.Field(field));
            }
        }

        protected override Task OnInitializedAsync()
        {
            // Created once, so it stays bound to the Company instance present at first
            // initialisation. ResetCompany mutates that same instance field by field.
            Context = new EditContext(Company);
            return base.OnInitializedAsync();
        }

        protected override void OnParametersSet()
        {

            // The snapshot is retaken on every parameter set, before Create forces IsActive to
            // true, so a cancelled create restores the earlier IsActive value.
            _modelCopy = new InsuranceCompanyModel(Company);
            switch (ModalAction)
            {
                case ModalAction.Create:
                    Company.IsActive = true;
                    break;
              
                case ModalAction.Modify:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void Cancel()
        {
            // Restores the snapshot after asking the modal to cancel, so edits typed into the form
            // are dropped from the caller's object.
            ModalInstance.CancelAsync();
            ResetCompany();
        }

        private void Close()
        {
            // Also reached after a successful save, so the snapshot is written back in that case
            // too.
            ModalInstance.CloseAsync();
            ResetCompany();
        }

        private async Task HandleValidSubmit()
        {
            // Uniqueness needs the service, so it is checked here after the annotations pass. A
            // duplicate shows an error on CvrNumber and returns, leaving the modal open with
            // nothing saved.
            if (!await _insuranceCompanyService.IsCvrUnique(Company))
            {
                _customValidator.DisplayError(nameof(InsuranceCompanyModel.CvrNumber), "Det indtastede CVR-nummer er ikke unikt.");
                return;
            }

            switch (ModalAction)
            {
                case ModalAction.Create:
                    await _insuranceCompanyService.Add(Company);
                    break;
              
                case ModalAction.Modify:
                    await _insuranceCompanyService.Modify(Company);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // The parent refresh is awaited before Close runs ResetCompany and closes the modal.
            await Parent.RefreshState();
            Close();
        }

        private async Task HandleInvalidSubmit()
        {
            // Runs when annotations fail, so a duplicate CVR is reported alongside the other
            // errors instead of only after they are fixed.
            if (Company.CvrNumber != null)
            {
                // The pattern is unanchored, so IsMatch succeeds when eight consecutive digits
                // appear anywhere. For example, '12345678' is sent to the service, while '1234567'
                // is not.
                const string regex = @"\d{8}";
                var input = Company.CvrNumber;
                var isMatch = Regex.IsMatch(input, regex);
                if (isMatch)
                {
                    if (!await _insuranceCompanyService.IsCvrUnique(Company))
                    {
                        _customValidator.DisplayError(nameof(InsuranceCompanyModel.CvrNumber),
                            "Det indtastede CVR-nummer er ikke unikt.");
                    }
                }
            }
        }

        /// <summary>
        /// Writes each snapshot field back onto the existing Company object. With no snapshot,
        /// Company is left as it is.
        /// </summary>
        private void ResetCompany()
        {
            if (_modelCopy is not null)
            {
                Company.InsuranceCompanyId = _modelCopy.InsuranceCompanyId;
                Company.Name = _modelCopy.Name;
                Company.CvrNumber = _modelCopy.CvrNumber;
                Company.IsActive = _modelCopy.IsActive;
                Company.Address = _modelCopy.Address;
                Company.City = _modelCopy.City;
                Company.PostalCode = _modelCopy.PostalCode;
                Company.PhoneNumber = _modelCopy.PhoneNumber;
                Company.EmailAddress = _modelCopy.EmailAddress;
                Company.Website = _modelCopy.Website;
            }
        }
    }
}
