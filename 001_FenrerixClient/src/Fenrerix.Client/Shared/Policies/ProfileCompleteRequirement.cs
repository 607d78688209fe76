/*
 * Marker requirement with no data, evaluated by ProfileCompleteHandler.
 */
using Microsoft.AspNetCore.Authorization;

namespace Fenrerix.Client.Shared.Policies;

public class ProfileCompleteRequirement : IAuthorizationRequirement
{
}
