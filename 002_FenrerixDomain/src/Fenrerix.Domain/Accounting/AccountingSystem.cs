/*
 * Holds the settings of one accounting system and hands out batch identifiers. AssignNextBatch
 * stamps a batch with the current number and letter and then advances both, so these two counters
 * are shared state that every assigned batch depends on. The letter cycles from A to G while the
 * number only grows, so the pair stays distinct even after the letters repeat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Fenrerix.Domain.Core;

#nullable disable
namespace Fenrerix.Domain.Accounting;

public class AccountingSystem
{
    /// Navn på AccountingSystem
    [StringLength(30)]
    public string AccountingSystemName {get; set;}

    /// Bruttejournalnummer. Skal tælles højere for hver ny påbegyndt bruttejournal.
    public int NextJournalTransactionNo { get; set; }

    public char NextBatchChar { get; private set; } = 'A';
    public int NextBatchNo { get; private set; } = 0;

    /// <summary>
    /// Copies the pair onto the batch before advancing it. Starting from A/0, three calls give
    /// batches A0, B1 and C2 and leave the system at D3.
    /// </summary>
    public void AssignNextBatch(AccountingBatch batch)
    {
        batch.BatchNumber = NextBatchNo;
        batch.BatchChar = NextBatchChar;
        IncrementBatch();
    }

    private void IncrementBatch()
    {
        // After G the letter wraps back to A, so every eighth batch reuses a letter. A stored
        // letter outside A to G makes the switch throw ArgumentOutOfRangeException.
        NextBatchChar = NextBatchChar switch
        {
            'A' => 'B',
            'B' => 'C',
            'C' => 'D',
            'D' => 'E',
            'E' => 'F',
            'F' => 'G',
            'G' => 'A',
            _ => throw new ArgumentOutOfRangeException()
        };

        NextBatchNo++;
    }

    public ICollection<AccountingSystemLossEventType> AccountingSystemLossEventTypes { get; set; } =
        new List<AccountingSystemLossEventType>();

    public ICollection<AccountingActivity> AccountingActivities { get; set; } = new List<AccountingActivity>();

    /// Navn på SenderSystem
    [StringLength(30)]
    public string SenderSystemName {get;set;}

}
