/*
 * Posts the agent's requests as JSON to endpoints under one base URL and reduces each response to
 * a bool, or to nothing for deletion.
 */
using Correct_Agent.Models;
using System.Text.Json;

namespace Correct_Agent.HttpClients;
internal class HttpCalls(HttpClient httpClient, string baseUrl)
{
    private readonly HttpClient _httpClient = httpClient;
    /// <summary>
    /// Adds a trailing slash so endpoint names join as a path segment; for example, a base ending
    /// in api/Agent plus EnableAgent gives api/Agent/EnableAgent.
    /// </summary>
    private readonly string _baseUrl = baseUrl.EndsWith('/') ? baseUrl : baseUrl + '/';
    private Task<StringContent> JsonContent(object content) =>
        Task.FromResult(new StringContent(JsonSerializer.Serialize(content), System.Text.Encoding.UTF8, "application/json"));
    private async Task<HttpResponseMessage> PostCall(string endPoint, object content) =>
        await _httpClient.PostAsync(_baseUrl + endPoint, await JsonContent(content));


    public async Task<bool> ValidateOrganizationId(Guid organizationId)
    {
        var response = await PostCall("ValidateOrganizationId", organizationId);

        // A success body must be the text true or false, or Convert.ToBoolean throws. Any
        // non-success status counts as invalid.
        if (response.IsSuccessStatusCode) return Convert.ToBoolean(await response.Content.ReadAsStringAsync());
        else
        {
            return false;
        }
    }
    public async Task<bool> EnableAgent(NewFirstDeviceDto device)
    {
        var response = await PostCall("EnableAgent", device);
        return response.IsSuccessStatusCode;
    }
    public async Task DeleteAgent(string deviceId) =>
        await _httpClient.DeleteAsync(_baseUrl + $"RemoveAgent?deviceId={deviceId}");
}
