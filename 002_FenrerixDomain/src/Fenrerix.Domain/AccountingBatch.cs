/*
 * Holds one accounting batch: its transactions, numbered block-creditor entries and an XML payload
 * whose Record elements are counted on demand. The constructor starts a batch in Created status
 * with empty lists. The payload, batch number, batch character and completion time are set later
 * through setters. Every payload-based count parses Payload again, so repeated reads repeat the
 * parse.
 */
using System;
using Fenrerix.Domain.Accounting;
using Fenrerix.Domain.Core;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Fenrerix.Domain;

public class AccountingBatch
{
    public AccountingBatch(Guid batchId, AccountingSystem accountingSystem, string environmentIdentifier)
    {
        BatchId = batchId;
        AccountingSystem = accountingSystem;
        AccountingSystemName = accountingSystem.AccountingSystemName;
        Transactions = [];
        BlockCreditorTransactions = [];
        BatchNumber = null;
        EnvironmentIdentifier = environmentIdentifier;
        BatchChar = null;
        Payload = null;
        Completed = null;
        Status = AccountingBatchStatus.Created;
    }

    /// <summary>
    /// Leaves both lists null, so they must be assigned before the count properties or
    /// AddBlockCreditorEntry are used.
    /// </summary>
    protected AccountingBatch(){}

    public Guid BatchId { get; private set; }
    public int? BatchNumber { get; set; }
    public string AccountingSystemName { get; private set; }
    public AccountingSystem AccountingSystem { get; private set; }
    public DateTimeOffset Created { get; private set; } = DateTimeOffset.Now;
    public DateTimeOffset? Completed { get; set; }


    public IList<AccountingTransaction> Transactions { get; set; }
    public IList<BlockCreditorTransactionEntry> BlockCreditorTransactions { get; set; }

    public void AddBlockCreditorEntry(BlockCreditorTransactionEntry entry)
    {
        entry.BatchId = BatchId;
        // Numbers from the current list count: adding to a list that already holds two entries
        // gives the new entry 3.
        entry.EntryNumber = BlockCreditorTransactions.Count + 1;
        BlockCreditorTransactions.Add(entry);
    }
    
    public string Payload { get; set; }

    public XDocument PayloadAsXDocument => Payload == null ? null : XDocument.Parse(Payload);
    
    /// <summary>
    /// Returns 0 when Payload is null.
    /// </summary>
    public int RecordCount => PayloadAsXDocument?.Descendants(ns + "Record").Count() ?? 0;
    /// <summary>
    /// Returns null, not 0, when Payload is null. Only records whose Table attribute equals the
    /// given text are counted.
    /// </summary>
    public int? GenJournalLineCount => PayloadAsXDocument?.Descendants(ns + "Record").Count(x => x.Attribute("Table")?.Value == "Gen. Journal Line");
    
    public int AccountingTransactionCount => Transactions.Count;
    public int AccountingTransactionEntryCount => Transactions.SelectMany(x => x.Entries).Count();
    
    public string EnvironmentIdentifier { get; set; }
    public char? BatchChar { get; set; }
    
    /// <summary>
    /// Null until BatchChar is set: identifier "T" with char 'A' gives "TA".
    /// </summary>
    public string Name => 
        BatchChar == null ? null : EnvironmentIdentifier + BatchChar;
    /// <summary>
    /// Only Record elements in this namespace are counted; unqualified Record elements are ignored.
    /// </summary>
    private static XNamespace ns = XNamespace.Get("http://www.oes.dk/NavisionStat/NavisionStatIntegration/2009/05/01");

    /// <summary>
    /// Takes the clock date of Created in its own offset, not a UTC date.
    /// </summary>
    public DateOnly PostingDate => DateOnly.FromDateTime(Created.DateTime);

    public AccountingBatchStatus Status { get; set; }

    public string StatusMessage { get; set; }

}
