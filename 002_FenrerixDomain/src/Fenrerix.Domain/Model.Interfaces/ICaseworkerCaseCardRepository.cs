/*
 * Loads the caseworker user that a caseworker case card refers to.
 */
using System.Threading.Tasks;
using Fenrerix.Domain.CaseCards;

namespace Fenrerix.Domain;

public interface ICaseworkerCaseCardRepository
{
    Task LoadCaseworkerUserAsync(CaseworkerCaseCard caseworkerCaseCard);
}
