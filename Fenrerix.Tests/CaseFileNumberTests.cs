/*
 * Checks how a case file number splits into year, sequence and accounting number, and that
 * malformed numbers are refused.
 */
using Fenrerix.Domain;

namespace Fenrerix.Tests;

public class CaseFileNumberTests
{
    [Fact]
    public void A_case_file_number_gives_its_year_sequence_and_accounting_number()
    {
        var caseFile = new CaseFile { CaseFileNumber = "N-24-00123" };

        Assert.Equal(24, caseFile.CaseFileYear);
        Assert.Equal(123, caseFile.CaseFileSequenceNumber);
        // The accounting number is the year followed by the five-digit sequence: 24 and 00123 give
        // 2400123.
        Assert.Equal(2400123, caseFile.AccountingCaseFileNumber);
    }

    [Fact]
    public void An_old_style_case_file_number_keeps_its_digits_as_accounting_number()
    {
        var caseFile = new CaseFile { CaseFileNumber = "S21-101-00042" };

        Assert.Equal(21, caseFile.CaseFileYear);
        // All digits are kept in order: 21, 101 and 00042 give 2110100042.
        Assert.Equal(2110100042, caseFile.AccountingCaseFileNumber);
    }

    [Theory]
    [InlineData("N-xx-00001")]
    [InlineData("24-00001")]
    public void A_malformed_case_file_number_is_refused(string caseFileNumber)
    {
        // The exception comes from the initializer itself, so the number is checked when it is
        // assigned.
        Assert.Throws<FormatException>(() => new CaseFile { CaseFileNumber = caseFileNumber });
    }
}
