/*
 * An attribute for methods that carries one page name. A method can have at most one, and the name
 * is read-only.
 */
namespace Fenrerix.Client.Shared
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class RemedyPageAttribute : Attribute
    {
        public RemedyPageAttribute(string pageName)
        {
            PageName = pageName;
        }

        public string PageName { get; }
    }
}
