namespace DnsmasqWebUI.Models.Shell;

/// <summary>
/// Outcome of one shell command; ExitCode is -1 when the command did not finish (not started or
/// timed out), with the reason in StdErr.
/// </summary>
public sealed record ShellResult(int ExitCode, string StdOut, string StdErr)
{
    public bool Success => ExitCode == 0;
}
