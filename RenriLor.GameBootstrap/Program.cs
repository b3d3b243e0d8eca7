// RenriLor.GameBootstrap: started by the launcher as "--pipe NAME". It answers the launcher's
// handshake, starts the game from the launch request with the session in RENRILOR_LAUNCH_SESSION,
// and reports Started, then ProcessExited, or Error. One JSON message a line, as the launcher's
// NamedPipeBootstrapServer frames them.
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using RenriLor.Protocol;

const int PipeVersion = 1;

var pipeIndex = Array.IndexOf(args, "--pipe");
if (pipeIndex < 0 || pipeIndex + 1 >= args.Length)
{
    Console.Error.WriteLine("Usage: RenriLor.GameBootstrap --pipe NAME");
    return 2;
}

await using var pipe = new NamedPipeClientStream(".", args[pipeIndex + 1], PipeDirection.InOut, PipeOptions.Asynchronous);
await pipe.ConnectAsync(15_000);
using var reader = new StreamReader(pipe, new UTF8Encoding(false));
await using var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };

async Task<T?> ReadAsync<T>() => await reader.ReadLineAsync() is { } line ? JsonSerializer.Deserialize<T>(line) : default;
Task WriteAsync<T>(T message) => writer.WriteLineAsync(JsonSerializer.Serialize(message));

var handshake = await ReadAsync<BootstrapHandshakeRequest>();
var accepted = handshake?.PipeVersion == PipeVersion;
await WriteAsync(new BootstrapHandshakeResponse(accepted, accepted ? "OK" : $"Unsupported pipe version {handshake?.PipeVersion}."));
if (!accepted)
{
    return 1;
}

try
{
    var request = await ReadAsync<BootstrapLaunchRequest>()
        ?? throw new InvalidOperationException("The launcher closed the pipe before sending a launch request.");
    var startInfo = new ProcessStartInfo(request.ExecutablePath, request.Arguments)
    {
        WorkingDirectory = request.WorkingDirectory,
        UseShellExecute = false,
    };
    startInfo.Environment["RENRILOR_LAUNCH_SESSION"] = JsonSerializer.Serialize(request.Session);

    using var game = Process.Start(startInfo)
        ?? throw new InvalidOperationException($"Failed to start {request.ExecutablePath}.");
    await WriteAsync(new BootstrapStatusUpdate(BootstrapProcessStatus.Started, game.Id, 0, "Started"));
    await game.WaitForExitAsync();
    await WriteAsync(new BootstrapStatusUpdate(BootstrapProcessStatus.ProcessExited, game.Id, game.ExitCode, "Exited"));
    return 0;
}
catch (Exception exception)
{
    await WriteAsync(new BootstrapStatusUpdate(BootstrapProcessStatus.Error, 0, -1, exception.Message));
    return 1;
}
