/*
 * Global usings apply to every file compiled into the project, not just this folder, and
 * MCaseCards is a short alias for Fenrerix.Models.CaseCards. The empty component below renders
 * nothing and only carries the CaseFileLayout attribute.
 */
global using Microsoft.AspNetCore.Components;
global using MCaseCards = Fenrerix.Models.CaseCards;
global using Fenrerix.Domain.Core;
global using Fenrerix.Client.CaseCards;
global using Fenrerix.Client.Services;
global using Fenrerix.Client.Shared.CaseFile;
global using Fenrerix.Client.Shared.Timeline;
global using System.Linq.Expressions;
global using Microsoft.JSInterop;
global using System.Text.Encodings.Web;
global using System.Text.Json;
global using System.Text.Json.Serialization;
global using Newtonsoft.Json;
global using System.Runtime.InteropServices;
global using Fenrerix.Client.Commands;
global using Microsoft.AspNetCore.Components.Rendering;
global using Fenrerix.Client.Shared;
global using Blazored.Modal;
global using Blazored.Modal.Services;

namespace Fenrerix.Client.Pages.CaseFilePages;

[Layout(typeof(CaseFileLayout))]
public class _Imports : ComponentBase
{
}
