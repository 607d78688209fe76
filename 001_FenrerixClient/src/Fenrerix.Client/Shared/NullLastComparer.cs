/*
 * Orders nullable ints ascending, treating null as int.MaxValue so nulls sort last.
 */
namespace Fenrerix.Client.Shared
{
    public class NullLastComparer : IComparer<int?>
    {
        public int Compare(int? x, int? y)
        {
            var intX = x ?? int.MaxValue;
            var intY = y ?? int.MaxValue;
            return intX.CompareTo(intY);
        }
    }
}
