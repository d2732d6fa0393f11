/*
 * Launches the built DesktopGL game as a child process and checks it from outside. RunGame starts
 * it with extra environment variables, drains both output streams, waits up to 90 seconds for it
 * to exit by itself, and returns the exit code with standard output. One test has the game write a
 * screenshot and reads the PNG size back. The other puts a controller mappings file beside the
 * game and expects the game's report on standard output.
 */
using System.Buffers.Binary;
using System.Diagnostics;

namespace SixChambersDeep.Tests;

/// <summary>Starts the real program, built beside the tests, under the display the run provides.</summary>
public class ProgramTests
{
    private static (int ExitCode, string Output) RunGame(IDictionary<string, string> environment)
    {
        // The test host sets DOTNET_HOST_PATH to its dotnet executable; when it is unset, the name
        // dotnet is looked up on the path.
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
        // Both streams are read before the wait, since a child blocks once a redirected pipe's
        // buffer fills; standard error is drained and dropped.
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
            // A PNG keeps its width and height as big-endian integers at bytes 16 and 20, in the
            // IHDR chunk after the 8-byte signature, so these bytes must read 320 and 180.
            Assert.Equal(320, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
            Assert.Equal(180, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
        }
        finally
        {
            File.Delete(shot);
        }
    }

    [Fact]
    public void AMappingsFileBesideTheGameIsAddedToSdl()
    {
        // SDL adds only the lines marked for the platform it runs on.
        var platform = OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "Mac OS X" : "Linux";
        // xUnit runs the tests of one class one after another, so the other test never sees this
        // file, which finally deletes.
        var mappings = Path.Combine(AppContext.BaseDirectory, "gamecontrollerdb.txt");
        var shot = Path.Combine(Path.GetTempPath(), $"sixchambers-{Guid.NewGuid():N}.png");
        File.WriteAllLines(mappings,
        [
            $"03000000aaaa0000bbbb000000000000,Test Pad One,a:b0,b:b1,x:b2,y:b3,leftx:a0,lefty:a1,start:b7,platform:{platform},",
            $"03000000cccc0000dddd000000000000,Test Pad Two,a:b1,b:b0,x:b3,y:b2,leftx:a0,lefty:a1,start:b7,platform:{platform},",
        ]);
        try
        {
            var (exitCode, output) = RunGame(new Dictionary<string, string>
            {
                ["SIXCHAMBERS_PAD_INFO"] = "1",
                [SixChambersGame.ScreenshotVariable] = shot,
            });

            Assert.Equal(0, exitCode);
            Assert.Contains("gamecontrollerdb.txt: 2 mappings added", output);
            Assert.Contains("joysticks", output);
        }
        finally
        {
            File.Delete(mappings);
            File.Delete(shot);
        }
    }
}
