/*
 * Two client-side checks that run without the server. The first builds a case-file search with
 * CaseFileService.CreateSearchParameterDictionary and turns it into a request URI with
 * QueryHelper.BuildRequestUri. The second gives ClientStatusMessageService a canned JSON reply
 * through a stub HttpMessageHandler, then checks the text, remedy, card type and role that the
 * client attaches to a server method name.
 */
using System.Net;
using System.Text;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;

namespace Fenrerix.Tests;

public class ClientSearchAndStatusMessageTests
{
    [Fact]
    public void A_search_becomes_one_query_parameter_per_filter_with_lists_joined()
    {
        var search = CaseFileService.CreateSearchParameterDictionary(
            ["storm flod"], ["StormSurge", "Flood"], [], [], [], ["Sagsbehandler"], 14, [], [], [], [], []);
        // The expected URI has no orderBy parameter, so a null value is left out of the query.
        // Empty lists still appear as "name=".
        search["orderBy"] = null;

        var uri = QueryHelper.BuildRequestUri("api/CaseFiles/", search!);

        // The space in "storm flod" becomes %20, list items are joined with unescaped commas, and
        // the number 14 comes last as myCasesDeadline.
        Assert.Equal("api/CaseFiles/?searchTerms=storm%20flod&lossEventTypes=StormSurge,Flood&lossEvents=&damageTypes="
                     + "&insuranceCompanies=&flows=&myCases=Sagsbehandler&caseworkers=&localAssessors=&statusMessages="
                     + "&caseStatuses=&myCasesDeadline=14", uri);
    }

    [Fact]
    public async Task A_status_message_from_the_server_gets_its_text_and_remedy()
    {
        var damageLocationId = Guid.NewGuid();
        // With $$ the single braces stay literal JSON and {{...}} interpolates. The assertions
        // below expect responsibleCaseFileRole 2 to read back as CaseFileRole.Caseworker.
        var json = $$"""
            [{"methodName":"ManualDamageLocation","parameters":["{{damageLocationId}}"],"caseCardType":{{(int)CaseCardType.DamageLocation}},
              "readCaseFileRole":2,"responsibleCaseFileRole":2,"deadline":null,"rank":1}]
            """;
        var http = new HttpClient(new FixedResponse(json)) { BaseAddress = new Uri("http://localhost/") };
        var service = new ClientStatusMessageService(new ClientStatusMessages(), http);

        var message = Assert.Single(await service.GetStatusMessages(Guid.NewGuid()));

        Assert.StartsWith("Skadestedet er indtastet manuelt", message.Message);
        Assert.Equal("Redigér skadested", Assert.Single(message.Remedies).ActionMessage);
        Assert.Equal(CaseCardType.DamageLocation, message.CaseCardType);
        Assert.Equal(CaseFileRole.Caseworker, message.ResponsibleCaseFileRole);
    }

    /// <summary>
    /// Answers every request with 200 and the same JSON, whatever its method or URI.
    /// </summary>
    private class FixedResponse(string json) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
    }
}
