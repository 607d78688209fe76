/*
 * Declares operation-announcement operations: all announcements or only active ones, plus add,
 * modify and delete by id, each an asynchronous call.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Fenrerix.Models;

namespace Fenrerix.Client.Services;

public interface IOperationAnnouncementService
{
    Task<IEnumerable<OperationAnnouncementModel>> GetAsync();
    Task<IEnumerable<OperationAnnouncementModel>> GetActiveAsync();
    Task AddAsync(OperationAnnouncementModel operationAnnouncementModel);
    Task ModifyAsync(OperationAnnouncementModel operationAnnouncementModel);
    Task DeleteAsync(Guid operationAnnouncementId);
}
