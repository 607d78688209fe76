/*
 * Registers the data layer with dependency injection: a FenrerixDbContext on SQLite for the given
 * connection string, and each repository implementation behind its interface. Everything is
 * scoped, so one request shares one context.
 */
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Data;

public static class DataServiceCollectionExtensions
{
    public static IServiceCollection AddFenrerixData(this IServiceCollection services, string connectionString)
    {
        // AddDbContext registers the context as scoped by default. Every repository resolved in
        // the same scope therefore receives the same instance, and a single SaveChanges commits
        // what they all staged.
        services.AddDbContext<FenrerixDbContext>(options => options.UseSqlite(connectionString));
        services.AddScoped<ITenantRepository, TenantRepository>();
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IUserCompanyRoleRepository, UserCompanyRoleRepository>();
        services.AddScoped<IRoleRepository, RoleRepository>();
        services.AddScoped<ICompanyRepository, CompanyRepository>();
        services.AddScoped<IInsuranceCompanyRepository, InsuranceCompanyRepository>();
        services.AddScoped<ILossEventRepository, LossEventRepository>();
        services.AddScoped<ILossEventTypeDamageTypeRepository, LossEventTypeDamageTypeRepository>();
        services.AddScoped<IFeeRateRepository, FeeRateRepository>();
        services.AddScoped<IExpenseCategoryRepository, ExpenseCategoryRepository>();
        services.AddScoped<IChecklistItemRepository, ChecklistItemRepository>();
        services.AddScoped<IInstructionsRepository, InstructionsRepository>();
        services.AddScoped<IInvitationRepository, InvitationRepository>();
        services.AddScoped<IOperationAnnouncementsRepository, OperationAnnouncementsRepository>();
        services.AddScoped<INotificationRepository, NotificationRepository>();
        services.AddScoped<IUserTransactionRepository, UserTransactionRepository>();
        // Returns the same collection so registrations can be chained.
        return services;
    }
}
