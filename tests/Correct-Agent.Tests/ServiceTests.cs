/*
 * Tests Service on non-Windows hosts by putting a shell script named powershell.exe first on PATH.
 * The script prints output only when its arguments contain the expected command text. Each
 * instance gets its own temporary folder, and Dispose restores PATH and deletes that folder.
 */
using Correct_Agent.Commands;
using System.Runtime.Versioning;

namespace Correct_Agent.Tests;

[UnsupportedOSPlatform("windows")]
public class ServiceTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly string? _path = Environment.GetEnvironmentVariable("PATH");
    private readonly Service _service = new("publish-service", "Correct-Service");

    private void FakePowerShell(string script)
    {
        var file = Path.Combine(_folder, "powershell.exe");
        File.WriteAllText(file, "#!/bin/sh\n" + script);
        // Without the execute bit, the script on PATH cannot be started as a program.
        File.SetUnixFileMode(file, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", _folder + Path.PathSeparator + _path);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", _path);
        Directory.Delete(_folder, true);
    }

    [Fact]
    public async Task GetDeviceId_returns_the_trimmed_uuid()
    {
        // The padding around the uuid checks that GetDeviceId trims the output.
        FakePowerShell("case \"$*\" in *'(Get-WmiObject Win32_ComputerSystemProduct).UUID'*) echo '  4C4C4544-0042  ';; esac\n");

        Assert.Equal("4C4C4544-0042", await _service.GetDeviceId());
    }

    [Fact]
    public void GetNmapPath_returns_the_path_found_on_a_drive_or_empty()
    {
        // The script answers only when the search names the last logical drive.
        var drive = Environment.GetLogicalDrives()[^1];
        FakePowerShell($"case \"$*\" in *'-Path {drive} -Include'*) echo '  /opt/Nmap/nmap.exe  ';; esac\n");
        Assert.Equal("/opt/Nmap/nmap.exe", _service.GetNmapPath());

        // A script that prints nothing makes GetNmapPath return an empty string.
        FakePowerShell("exit 0\n");
        Assert.Equal("", _service.GetNmapPath());
    }
}
