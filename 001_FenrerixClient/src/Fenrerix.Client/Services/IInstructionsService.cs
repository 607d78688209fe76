/*
 * Declares access to instruction texts: fetching all of them, loading the case-card ones, reading
 * one by any enum value, and saving one.
 */
using System.Net.Http;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Shared;
using System.Net.Http.Json;

namespace Fenrerix.Client.Services;

public interface IInstructionsService
{
    Task<InstructionsInfo> GetAllAsync();
    Task LoadCaseCardInstructions();
    Task<string> GetInstruction<T>(T @enum) where T : struct, Enum;
    Task ModifyAsync<T>(IInstructionModel<T> model) where T : Enum;
}
