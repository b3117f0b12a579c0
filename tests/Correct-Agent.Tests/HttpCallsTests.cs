/*
 * Checks that HttpCalls sends the right method, URL and body for each agent API call and turns
 * each response into the expected result, with no network involved. Each test passes a
 * RecordingHandler into an HttpClient, so the request stops at the handler. The handler keeps the
 * last request and its body text, then answers with a fixed status and body. Assertions read the
 * handler only after the awaited call returns.
 */
using Correct_Agent.HttpClients;
using Correct_Agent.Models;
using System.Net;
using System.Text.Json;

namespace Correct_Agent.Tests;

public class HttpCallsTests
{
    private const string baseUrl = "http://agent-api.test/api/Agent";

    /// <summary>
    /// The body is read inside SendAsync, before the response is returned, so the tests can still
    /// compare it after the call has finished.
    /// </summary>
    private class RecordingHandler(HttpStatusCode status, string body = "") : HttpMessageHandler
    {
        public HttpRequestMessage? Request { get; private set; }
        public string? Body { get; private set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            Body = request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
            return new HttpResponseMessage(status) { Content = new StringContent(body) };
        }
    }

    /// <summary>
    /// The status decides the result: NotFound gives false even when the body says "true", and an
    /// OK body of "False" also gives false.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, "true", true)]
    [InlineData(HttpStatusCode.OK, "False", false)]
    [InlineData(HttpStatusCode.NotFound, "true", false)]
    public async Task ValidateOrganizationId_posts_the_id_and_reads_the_answer(HttpStatusCode status, string body, bool expected)
    {
        var handler = new RecordingHandler(status, body);
        var orgId = Guid.NewGuid();

        Assert.Equal(expected, await new HttpCalls(new HttpClient(handler), baseUrl).ValidateOrganizationId(orgId));
        Assert.Equal(HttpMethod.Post, handler.Request!.Method);
        Assert.Equal($"{baseUrl}/ValidateOrganizationId", handler.Request.RequestUri!.ToString());
        // The id is sent as a JSON string, so the body is the Guid text wrapped in double quotes.
        Assert.Equal($"\"{orgId}\"", handler.Body);
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, true)]
    [InlineData(HttpStatusCode.BadRequest, false)]
    public async Task EnableAgent_posts_the_device_and_returns_the_success(HttpStatusCode status, bool expected)
    {
        var handler = new RecordingHandler(status);
        var device = new NewFirstDeviceDto { Id = "4C4C4544-0042", OrganizationId = Guid.NewGuid(), NmapPath = @"C:\Nmap\nmap.exe" };

        Assert.Equal(expected, await new HttpCalls(new HttpClient(handler), baseUrl).EnableAgent(device));
        Assert.Equal(HttpMethod.Post, handler.Request!.Method);
        Assert.Equal($"{baseUrl}/EnableAgent", handler.Request.RequestUri!.ToString());
        // The body is read back with JsonSerializer and compared with the sent device through
        // NewFirstDeviceDto's Equals.
        Assert.Equal(device, JsonSerializer.Deserialize<NewFirstDeviceDto>(handler.Body!));
    }

    [Fact]
    public async Task DeleteAgent_sends_delete_with_the_device_id()
    {
        var handler = new RecordingHandler(HttpStatusCode.OK);

        await new HttpCalls(new HttpClient(handler), baseUrl).DeleteAgent("4C4C4544-0042");

        Assert.Equal(HttpMethod.Delete, handler.Request!.Method);
        // The device id goes in the deviceId query parameter of RemoveAgent, not in a body.
        Assert.Equal($"{baseUrl}/RemoveAgent?deviceId=4C4C4544-0042", handler.Request.RequestUri!.ToString());
    }
}
