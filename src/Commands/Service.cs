/*
 * Wraps the Windows commands an agent installer needs. It runs cmd.exe lines elevated through the
 * shell to install, register and remove a Windows service and to reserve an HTTP URL. It reads the
 * machine UUID and searches for nmap.exe through hidden PowerShell processes, and it launches a
 * bundled Nmap setup program. The service executable and the setup file are found relative to the
 * folder of the running assembly. Every public call blocks until its child process exits, so
 * callers run these steps strictly one after another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Correct_Agent.Commands;
internal class Service(string serviceFolderName, string serviceName)
{
    private readonly string _serviceFolderName = serviceFolderName;
    private readonly string _serviceName = serviceName;
    /// <summary>
    /// Falls back to the bare folder name when GetDirectoryName returns null. That bare name then
    /// resolves against the current working directory.
    /// </summary>
    private string GetPath()
    {
        var assemblyLocation = Assembly.GetExecutingAssembly().Location;
        var path = Path.GetDirectoryName(assemblyLocation);
        return path is not null ? Path.Combine(path, _serviceFolderName) : _serviceFolderName;
    }

    /// <summary>
    /// Runs the text as a cmd.exe /c command line through the shell with the runas verb, so Windows
    /// asks for elevation, and blocks until it ends. Output is not redirected and the exit code is
    /// not read.
    /// </summary>
    private void Process(string arguments)
    {
        var processStartInfo = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = "/c " + arguments,
            RedirectStandardInput = false,
            RedirectStandardOutput = false,
            UseShellExecute = true,
            WindowStyle = ProcessWindowStyle.Hidden,
            Verb = "runas",
        };
        using Process process = new() { StartInfo = processStartInfo };
        process.Start();
        process.WaitForExit();

    }
    public void InstallService()
    {
        Console.WriteLine(GetPath());
        // The /d switch changes the drive as well as the folder, so the service executable is
        // launched from the service folder even when that folder is on another drive.
        Process($"cd /d \"{GetPath()}\" && {_serviceName}.exe install start");
    }

    /// <summary>
    /// Uses netsh to reserve the URL namespace for the Everyone group, through the same elevated
    /// cmd path.
    /// </summary>
    public void EnableHubLink(string url) =>
        Process($"netsh http add urlacl {url} user=Everyone");


    /// <summary>
    /// Returns the SMBIOS system UUID that PowerShell reads through WMI, trimmed of its trailing
    /// newline. Redirecting standard output requires UseShellExecute to be false.
    /// </summary>
    public async Task<string> GetDeviceId()
    {

        var processStartInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = "(Get-WmiObject Win32_ComputerSystemProduct).UUID",
            RedirectStandardInput = false,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden,
            Verb = "runas"
        };


        using Process process = new() { StartInfo = processStartInfo };
        process.Start();
        process.WaitForExit();
        // Get the output
        using var output = process.StandardOutput;
        return (await output.ReadToEndAsync()).Trim();

    }

    /// <summary>
    /// With "&amp;", SC DELETE runs even when net stop fails because the service is already stopped.
    /// </summary>
    public void UnInstallService()
        => Process($"net stop {_serviceName} & SC DELETE {_serviceName}");

    /// <summary>
    /// Runs the command in a windowless PowerShell without a profile. Stdout and stderr are read
    /// line by line through async events so that neither pipe fills. Only the collected stdout text
    /// is returned.
    /// </summary>
    private string RunPowerShellCommand(string command)
    {
        using var process = new Process();
        process.StartInfo.FileName = "powershell.exe";
        process.StartInfo.Arguments = $"-NoProfile -ExecutionPolicy Bypass -Command \"{command}\"";
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.RedirectStandardError = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.CreateNoWindow = true;

        process.Start();

        var outputBuilder = new StringBuilder();
        var errorBuilder = new StringBuilder();

        // At end of stream Data is null, so a bare newline is appended; the caller's Trim removes
        // it.
        process.OutputDataReceived += (sender, args) => outputBuilder.AppendLine(args.Data);
        process.ErrorDataReceived += (sender, args) => errorBuilder.AppendLine(args.Data);

        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        process.WaitForExit();

        return outputBuilder.ToString();
    }
    /// <summary>
    /// Tries the drives in order. Each script first tests the fixed Program Files (x86) path and
    /// otherwise searches that drive recursively, silently skipping folders it cannot read. The
    /// first non-blank output is returned trimmed, and if no drive gives one the result is an empty
    /// string.
    /// </summary>
    public string GetNmapPath()
    {

        string[] allDrives = Environment.GetLogicalDrives();

        string specificPath = @"C:\Program Files (x86)\Nmap\nmap.exe";
        foreach (string drive in allDrives)
        {

            string powerShellScript = $@"
$specificPath = '{specificPath}';
if (Test-Path $specificPath) {{
    Write-Output $specificPath
}} else {{
    $existingFilePath = ''
    
        $nmapFiles = Get-ChildItem -Path {drive} -Include 'nmap.exe' -File -Recurse -ErrorAction SilentlyContinue
        foreach ($nmapFile in $nmapFiles) {{
            if (Test-Path $nmapFile.FullName) {{
                $existingFilePath = $nmapFile.FullName
                break
            }}
      
        if ($existingFilePath) {{
            break
        }}
    }}
    Write-Output $existingFilePath
}}
";
            string output = RunPowerShellCommand(powerShellScript);

            if (output.Trim() != "")
            {
                return output.Trim();
            }
        }

        return "";
    }
    /// <summary>
    /// Starts the setup program from the service folder with elevation and waits for it. In the
    /// menu's install path this runs before GetNmapPath, so the search can find the newly installed
    /// nmap.exe.
    /// </summary>
    public void InstallNmap()
    {
        Console.WriteLine(GetPath() + @"\nmap-7.95-setup.exe");
        var processStartInfo = new ProcessStartInfo
        {
            FileName = GetPath() + @"\nmap-7.95-setup.exe",
            RedirectStandardInput = false,
            RedirectStandardOutput = false,
            UseShellExecute = true,
            Verb = "runas"
        };


        using Process process = new() { StartInfo = processStartInfo };
        process.Start();
        process.WaitForExit();
    }
}
