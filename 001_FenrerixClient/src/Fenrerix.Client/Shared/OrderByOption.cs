/*
 * Holds one sort choice: its display text, its key value and its default direction.
 */
namespace Fenrerix.Client.Shared
{
    public class OrderByOption
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool DefaultOrderDesc { get; set; }
    }
}
