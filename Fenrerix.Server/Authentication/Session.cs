namespace Fenrerix.Server.Authentication;

/// <summary>
/// How a signed-in person is known: a citizen by CPR number, a professional by company CVR number and name.
/// </summary>
public static class Session
{
    public static readonly TimeSpan SessionLength = TimeSpan.FromHours(8);

    public const string UidCookie = "uid";

    public static string CitizenUserKey(string cpr) => $"cpr:{cpr}";

    public static string ProfessionalUserKey(string cvr, string name) => $"cvr:{cvr}:{name.Trim().ToLowerInvariant()}";
}
