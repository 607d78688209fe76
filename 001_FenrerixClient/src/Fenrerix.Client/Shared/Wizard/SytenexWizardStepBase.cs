using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Fenrerix.Domain.Core;

// ReSharper disable StaticMemberInGenericType

namespace Fenrerix.Client.Shared.Wizard {
    /// <summary>
    /// Contract for steps in the "Naturskadeanmeldelse" wizard form.
    /// </summary>
    public interface ISytenexWizardStepBase {
        /// <summary>
        /// The step enum of the step. Determines the order of steps.
        /// </summary>
        CreateStepEnum Step { get; set; }
        
        /// <summary>
        /// Function to determine whether the current step has been correctly completed.
        /// </summary>
        /// <returns></returns>
        bool ValidateStep();

        /// <summary>
        /// Function to prompt the user with a confirmation dialog before going to the next step.
        /// </summary>
        /// <returns></returns>
        Task<bool> ConfirmNext();
    }
}
