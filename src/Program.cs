/*
 * Console entry point with a menu loop. The answer i reads an organization GUID, runs the Nmap
 * setup, then validates the organization, reserves the hub URL, registers the device and installs
 * the service. The answer u removes the service and asks the API to delete the device. Exceptions
 * are written to a file and the loop continues.
 */
using Correct_Agent.Commands;
using Correct_Agent.HttpClients;
using Correct_Agent.Models;
using System.Text;

namespace Correct_Agent;

internal class Program
{
    private const string url = "http://agent-api.example/";
    static readonly HttpCalls httpCalls = new(new HttpClient(), $"{url}api/Agent/");
    static readonly Service service = new("publish-service", "Correct-Service");
    /// <summary>
    /// Each step gates the next, so the service is installed only after the API accepts both the
    /// organization and the device record.
    /// </summary>
    static async Task Install(Guid orgId)
    {
        if (await httpCalls.ValidateOrganizationId(orgId))
        {

            service.EnableHubLink($"{url}CorrectHub");

            var device = new NewFirstDeviceDto()
            {
                Id = await service.GetDeviceId(),
                OrganizationId = orgId,
                NmapPath = service.GetNmapPath(),
            };

            if (await httpCalls.EnableAgent(device)) service.InstallService();
            else Console.WriteLine("Error\n");

        }
        else
        {

            Console.WriteLine("InValid Organization Id \n");
        }
    }
    static async Task UnInstall()
    {
        service.UnInstallService();
        // The id is read again from the machine UUID, so it matches the Id that Install sent from
        // the same machine.
        var id = await service.GetDeviceId();
        await httpCalls.DeleteAgent(id);
    }
    static async Task Run()
    {
        while (true)
        {
            try
            {
                Console.WriteLine("What do you want? ");
                var what = Console.ReadLine();
                if (what == "i")
                {
                    Console.WriteLine("Enter Organization Id: ");
                    string orgIdInput = Console.ReadLine();
                    Guid orgIdToGuid = new Guid(orgIdInput);
                    service.InstallNmap();
                    await Install(orgIdToGuid);
                    continue;
                }

                if (what == "u")
                {
                    await UnInstall();
                    continue;
                }

                // Any other first answer leads to a second read. Only e ends the loop, and
                // anything else shows the menu again.
                var action = Console.ReadLine();
                if (action == "e") break;
            }

            catch (Exception ex)
            {
                using FileStream fileStream = File.Create("TESTAGENT.txt");
                // File.Create truncates the file, so only the latest exception's message remains.
                fileStream.Write(Encoding.UTF8.GetBytes(ex.Message));

                continue;
            }
        }
    }

    private static void Main(string[] args)
    {
        // Main waits for Run's loop to end, so ReadKey does not take a key that the menu needs.
        Run().Wait();

        Console.ReadKey();
    }
}
