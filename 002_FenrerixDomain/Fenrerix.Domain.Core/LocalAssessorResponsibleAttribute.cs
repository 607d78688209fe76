namespace Fenrerix.Domain.Core;

/// <summary>
/// Marks a status message that a local assessor is responsible for.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class LocalAssessorResponsibleAttribute : Attribute;
