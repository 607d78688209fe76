// Stand-in for the national sign-in service (NemLog-in / MitID and MitID Erhverv), which cannot be reached here:
// a plain page that asks who signs in and hands that back to the server's own sign-in code. It checks nothing.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Fenrerix.SignIn;

public static class SignInStandIn
{
    /// <summary>
    /// Serves the sign-in page at <paramref name="path"/>; its form posts name, cpr or cvr and returnTo to <paramref name="callback"/>.
    /// </summary>
    public static IEndpointRouteBuilder MapSignInStandIn(this IEndpointRouteBuilder app, string path, string callback)
    {
        app.MapGet(path, (string? returnTo) => Results.Content(Page(callback, returnTo ?? "/"), "text/html; charset=utf-8"));
        return app;
    }

    private static string Page(string callback, string returnTo)
    {
        var target = WebUtility.HtmlEncode(returnTo);
        return $$"""
            <!DOCTYPE html>
            <html lang="da">
            <head><meta charset="utf-8"><title>Log ind (stand-in)</title>
            <style>body{font-family:sans-serif;max-width:32rem;margin:3rem auto}fieldset{margin-bottom:1.5rem}label{display:block;margin:.5rem 0}</style>
            </head>
            <body>
            <h1>Log ind</h1>
            <p>Stand-in for NemLog-in/MitID: skriv, hvem du logger ind som.</p>
            <form method="post" action="{{callback}}">
              <fieldset><legend>Borger (MitID)</legend>
                <label>CPR-nummer <input name="cpr" id="cpr" pattern="\d{10}"></label>
                <label>Navn <input name="name" id="citizen-name"></label>
                <input type="hidden" name="returnTo" value="{{target}}">
                <button type="submit" id="citizen-login">Log ind som borger</button>
              </fieldset>
            </form>
            <form method="post" action="{{callback}}">
              <fieldset><legend>Erhverv (MitID Erhverv)</legend>
                <label>CVR-nummer <input name="cvr" id="cvr" pattern="\d{8}"></label>
                <label>Navn <input name="name" id="professional-name"></label>
                <input type="hidden" name="returnTo" value="{{target}}">
                <button type="submit" id="professional-login">Log ind som medarbejder</button>
              </fieldset>
            </form>
            </body>
            </html>
            """;
    }
}
