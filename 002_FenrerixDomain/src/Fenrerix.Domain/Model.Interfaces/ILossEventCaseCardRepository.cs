/*
 * Loads the loss event that a loss event case card refers to.
 */
using System.Threading.Tasks;
using Fenrerix.Domain.CaseCards;

namespace Fenrerix.Domain;

public interface ILossEventCaseCardRepository
{
    Task LoadLossEventAsync(LossEventCaseCard lossEventCaseCard);
}
