/*
 * A hosted background loop. Each timer tick opens a fresh DI scope and ensures an accounting
 * system exists. It then creates and transfers a batch for each accounting system name read from
 * the database, logging each batch that comes back.
 */
using Fenrerix.Server.Data;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Accounting;

/// <summary>
/// Runs the batch creation and transfer to Navision Stat by itself, for every accounting system, at the interval set in
/// appsettings.json (<c>Accounting:BatchInterval</c>, once a day).
/// </summary>
public class AccountingBatchSchedule(IServiceScopeFactory scopes, IConfiguration configuration, ILogger<AccountingBatchSchedule> logger)
    : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // PeriodicTimer's first tick comes only after one full interval, so nothing runs at
        // start-up. The default of one day applies when the setting is absent.
        using var timer = new PeriodicTimer(configuration.GetValue("Accounting:BatchInterval", TimeSpan.FromDays(1)));
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            try
            {
                // A failed run is only logged, and the loop then waits for the next tick instead
                // of stopping the service.
                await RunAsync();
            }
            catch (Exception e)
            {
                logger.LogError(e, "The accounting batches could not be created");
            }
        }
    }

    public async Task RunAsync()
    {
        // A new scope per run limits the DbContext and AccountingBatches to the lifetime of that
        // one run.
        using var scope = scopes.CreateScope();
        var batches = ActivatorUtilities.CreateInstance<AccountingBatches>(scope.ServiceProvider);
        // Runs before the system names are read, so any system it creates is already in this run's
        // list.
        await batches.EnsureAccountingSystemAsync();
        foreach (var system in await scope.ServiceProvider.GetRequiredService<FenrerixDbContext>().AccountingSystems.Select(x => x.AccountingSystemName).ToListAsync())
            if (await batches.CreateAndTransferAsync(system) is { } batch)
                logger.LogInformation("Accounting batch {Name} sent to Navision Stat: {Status}", batch.Name, batch.Status);
    }
}
