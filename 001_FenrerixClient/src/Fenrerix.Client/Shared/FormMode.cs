/*
 * Flag values, one bit each, so modes can be combined with bitwise OR.
 */
namespace Fenrerix.Client.Shared;

[Flags]
public enum FormMode
{
    AddNew = 1,
    Modify = 2,
    Delete = 4,
    Step = 8,
}
