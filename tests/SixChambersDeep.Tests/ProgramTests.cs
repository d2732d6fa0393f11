using System.Buffers.Binary;
using System.Diagnostics;

namespace SixChambersDeep.Tests;

/// <summary>Starts the real program, built beside the tests, under the display the run provides.</summary>
public class ProgramTests
{
    private static (int ExitCode, string Output) RunGame(IDictionary<string, string> environment)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SixChambersDeep.DesktopGL.dll"));
        foreach (var (name, value) in environment)
            start.Environment[name] = value;

        using var game = Process.Start(start)!;
        var output = game.StandardOutput.ReadToEndAsync();
        _ = game.StandardError.ReadToEndAsync();
        Assert.True(game.WaitForExit(TimeSpan.FromSeconds(90)), "the game did not end by itself");
        return (game.ExitCode, output.Result);
    }

    [Fact]
    public void TheGameStartsWritesItsScreenshotAndQuits()
    {
        var shot = Path.Combine(Path.GetTempPath(), $"sixchambers-{Guid.NewGuid():N}.png");
        try
        {
            var (exitCode, _) = RunGame(new Dictionary<string, string> { [SixChambersGame.ScreenshotVariable] = shot });

            Assert.Equal(0, exitCode);
            var png = File.ReadAllBytes(shot);
            Assert.Equal(320, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
            Assert.Equal(180, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        }
        finally
        {
            File.Delete(shot);
        }
    }
}
