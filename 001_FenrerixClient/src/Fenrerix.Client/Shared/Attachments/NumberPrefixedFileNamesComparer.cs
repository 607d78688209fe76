using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Fenrerix.Client.Shared.Attachments;

/// <summary>
/// Sorter for sorting list of attachments to ensure that they appear the same way in the FluentCarousel and in the SytenexAttachmentList
/// 
/// Prefixes filename with numbers 0-9, is sorted after that number, whereafter the rest of the filename
/// (excluding the number) is sorted alphabetically 
/// </summary>
public class NumberPrefixedFileNamesComparer : IComparer<string>
{
    public int Compare(string? x, string? y)
    {
        // A name matches only when it starts with at least one digit; the text group takes the
        // rest, which may be empty.
        var regex = new Regex(@"^(?<number>\d+)(?<text>.*)");

        // Names must not be null, since Regex.Match throws on null input.
        var matchX = regex.Match(x!);
        var matchY = regex.Match(y!);

        // Both names need a numeric prefix; if only one has it, the whole names are compared
        // ordinally, so "10a" and "b" order by character code, not by number.
        if (matchX.Success && matchY.Success)
        {
            // BigInteger accepts digit runs of any length, and "007" and "7" parse equal, so those
            // two fall through to the text comparison.
            var numberX = BigInteger.Parse(matchX.Groups["number"].Value);
            var numberY = BigInteger.Parse(matchY.Groups["number"].Value);

            var textX = matchX.Groups["text"].Value;
            var textY = matchY.Groups["text"].Value;

            // Compare numbers first
            if (numberX < numberY)
            {
                return -1;
            }

            if (numberX > numberY)
            {
                return 1;
            }

            // If numbers are equal, compare the text
            return string.Compare(textX, textY, StringComparison.InvariantCultureIgnoreCase);
        }

        // If the prefix pattern doesn't match, use default string comparison
        return string.Compare(x, y, StringComparison.Ordinal);
    }
}
