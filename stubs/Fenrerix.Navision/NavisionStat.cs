// Stands in for Navision Stat (the state accounting system), which cannot be reached here: it takes the batch XML,
// checks that it is well-formed XML with at least one record, keeps it, and records the batch as created in the
// accounting system. Nothing is posted anywhere.
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace Fenrerix.Navision;

/// <summary>The answer of the accounting system to a transferred batch.</summary>
public record NavisionTransferResult(bool CreatedInAccountingSystem, string? Message, DateTimeOffset Completed);

/// <summary>The transfer of accounting batches to Navision Stat (a plain stand-in).</summary>
public class NavisionStat
{
    private static readonly ConcurrentDictionary<string, string> Received = new();

    /// <summary>The batches received so far, by batch name.</summary>
    public static IReadOnlyDictionary<string, string> ReceivedBatches => Received;

    /// <summary>Takes the batch XML; the batch is created in the accounting system when the XML can be read.</summary>
    public NavisionTransferResult Transfer(string batchName, string payloadXml)
    {
        try
        {
            var document = XDocument.Parse(payloadXml);
            if (!document.Descendants().Any(x => x.Name.LocalName == "Record"))
                return new(false, "Overførslen indeholder ingen posteringer.", DateTimeOffset.Now);
        }
        catch (System.Xml.XmlException e)
        {
            return new(false, "Overførslen kunne ikke læses: " + e.Message, DateTimeOffset.Now);
        }
        Received[batchName] = payloadXml;
        return new(true, "Oprettet i Navision Stat.", DateTimeOffset.Now);
    }
}
