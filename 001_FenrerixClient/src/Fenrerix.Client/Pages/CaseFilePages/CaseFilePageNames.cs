namespace Fenrerix.Client.Pages.CaseFilePages;

/// <summary>
/// The URL names of the case file pages, as their routes and the notifications name them.
/// </summary>
public static class CaseFilePageNames
{
    public const string Anmeldelse = "anmeldelse";
    public const string Parter = "parter";
    public const string Taksation = "taksation";
    public const string Partshoering = "partshoering";
    public const string Afgoerelser = "afgoerelser";
    public const string Omkostninger = "omkostninger";
    public const string Udbetalinger = "udbetalinger";
    public const string Overblik = "overblik";
    public const string Tilsyn = "tilsyn";
    public const string Godtgoerelser = "godtgoerelser";
    public const string Beskeder = "beskeder";
    public const string Breve = "breve";
    public const string Dispensation = "dispensation";
    public const string Klager = "klager";
    public const string Historik = "historik";
}
