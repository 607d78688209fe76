using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.Collections.Generic;

namespace Fenrerix.Client.Shared
{
    /// <summary>
    /// Custom validator component for setting error messages for a cascaded instance of EditContext.
    /// </summary>
    public class CustomValidator : ComponentBase
    {
        /// <summary>
        /// Messages in this store sit beside those of other validators on the same EditContext.
        /// Clearing this store removes only its own messages.
        /// </summary>
        private ValidationMessageStore? messageStore;

        [CascadingParameter]
        private EditContext? CurrentEditContext { get; set; }

        protected override void OnInitialized()
        {
            // Throws when the component is used outside an EditForm or another cascading
            // EditContext.
            if (CurrentEditContext == null)
            {
                throw new InvalidOperationException(
                         $"{nameof(CustomValidator)} requires a cascading " +
                         $"parameter of type {nameof(EditContext)}. For example, you can use " +
                         $"{nameof(CustomValidator)} inside an {nameof(EditForm)}.");
            }

            messageStore = new(CurrentEditContext);

            // Perform manual clearing of errors when validation is about to occur
            CurrentEditContext.OnValidationRequested += (s, e) =>
            {
                messageStore.Clear();
            };
            // Perform manual clearing of errors when field has changed
            CurrentEditContext.OnFieldChanged += (s, e) =>
            {
                messageStore.Clear(e.FieldIdentifier);
            };
        }

        /// <summary>
        /// Display error messages.
        /// </summary>
        /// <param name="errors">Dictionary of field names and error lists.</param>
        public void DisplayErrors(Dictionary<string, List<string>> errors)
        {
            foreach (var err in errors)
            {
                // Each key names a field of the EditContext's model. Add appends, so adding the
                // same error twice shows it twice.
                messageStore?.Add(CurrentEditContext!.Field(err.Key), err.Value);
            }

            // Without this notification, validation message components do not refresh.
            CurrentEditContext?.NotifyValidationStateChanged();
        }

        /// <summary>
        /// Display error message for specified field.
        /// </summary>
        public void DisplayError(string field, string error)
        {
            messageStore?.Add(CurrentEditContext!.Field(field), error);
            CurrentEditContext?.NotifyValidationStateChanged();
        }

        /// <summary>
        /// Removes all displayed error messages.
        /// </summary>
        public void ClearErrors()
        {
            messageStore?.Clear();
            CurrentEditContext?.NotifyValidationStateChanged();
        }
    }
}
