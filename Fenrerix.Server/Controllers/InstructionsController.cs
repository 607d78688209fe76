using Fenrerix.Data.Repositories;
using Fenrerix.Models;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

[ApiController]
[Route("api/instructions")]
public class InstructionsController(IInstructionsRepository repository) : ControllerBase
{
    [HttpGet]
    public async Task<InstructionsInfo> GetAll() => new()
    {
        CaseCardInstructions = await repository.GetAllCaseCardInstructions()
            .Select(x => new CaseCardInstructionModel { Enum = x.Enum, Text = x.Text }).ToListAsync(),
        CreationStepInstructions = await repository.GetAllCreateStepInstructions()
            .Select(x => new CreationStepInstructionModel { Enum = x.Enum, Text = x.Text }).ToListAsync()
    };
}
