/*
 * Checks LossEvent.IsZipCodeWithinAffectedZipCodes against "2630, 2640-2655,2662". 2630 is listed,
 * 2650 falls in the range, 2656 falls outside it, and the non-numeric "26x0" is not affected.
 */
using Fenrerix.Domain;

namespace Fenrerix.Tests;

public class LossEventTests
{
    [Theory]
    [InlineData("2630", true)]
    [InlineData("2650", true)]
    [InlineData("2656", false)]
    [InlineData("26x0", false)]
    public void A_postcode_is_affected_when_it_is_listed_or_in_a_range(string postcode, bool affected)
    {
        var lossEvent = new LossEvent { AffectedZipCodes = "2630, 2640-2655,2662" };

        Assert.Equal(affected, lossEvent.IsZipCodeWithinAffectedZipCodes(postcode));
    }
}
