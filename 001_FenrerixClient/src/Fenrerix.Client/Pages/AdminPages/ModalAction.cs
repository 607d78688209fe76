/*
 * Says whether a modal creates a new item or modifies an existing one.
 */
namespace Fenrerix.Client.Pages.AdminPages;

public enum ModalAction
{
    Create,
    Modify,
}
