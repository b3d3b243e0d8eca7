/*
 * Message records for a launcher-to-bootstrap exchange, serialized as JSON under the camelCase
 * names fixed by their attributes. They cover a handshake request and its accepted/message
 * response, a launch request with the session, executable, working directory and one argument
 * string, and status updates about the launched process.
 */
using System.Text.Json.Serialization;

namespace RenriLor.Protocol;

public sealed record BootstrapHandshakeRequest(
    [property: JsonPropertyName("pipeVersion")] int PipeVersion,
    [property: JsonPropertyName("launcherProcessId")] int LauncherProcessId);

public sealed record BootstrapHandshakeResponse(
    [property: JsonPropertyName("accepted")] bool Accepted,
    [property: JsonPropertyName("message")] string Message);

public sealed record BootstrapStatusUpdate(
    [property: JsonPropertyName("status")] BootstrapProcessStatus Status,
    [property: JsonPropertyName("processId")] int ProcessId,
    [property: JsonPropertyName("exitCode")] int ExitCode,
    [property: JsonPropertyName("message")] string Message);

public sealed record BootstrapLaunchRequest(
    [property: JsonPropertyName("session")] LaunchSessionDto Session,
    [property: JsonPropertyName("executablePath")] string ExecutablePath,
    [property: JsonPropertyName("workingDirectory")] string WorkingDirectory,
    [property: JsonPropertyName("arguments")] string Arguments);

/// <summary>
/// No converter is attached here, so System.Text.Json writes these as numbers by default (Started
/// is 0), and reordering members changes their serialized values.
/// </summary>
public enum BootstrapProcessStatus
{
    Started,
    ProcessExited,
    Error
}
