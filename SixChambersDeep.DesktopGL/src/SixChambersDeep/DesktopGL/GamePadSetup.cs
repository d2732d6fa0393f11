using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SixChambersDeep.DesktopGL;

internal static class GamePadSetup
{
    public const string PadInfoVariable = "SIXCHAMBERS_PAD_INFO";

    public const string MappingsFile = "gamecontrollerdb.txt";

    /// <summary>
    /// Adds the controller mappings of <see cref="MappingsFile"/> in the game folder to SDL and,
    /// when <see cref="PadInfoVariable"/> is set, prints what SDL sees of each pad. Call once SDL
    /// is up and before the game runs, so the mappings are in place before SDL reports the pads.
    /// </summary>
    public static unsafe void Apply()
    {
        if (!TryLoadSdl(out var sdl))
            return;

        var printInfo = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(PadInfoVariable));
        var path = Path.Combine(AppContext.BaseDirectory, MappingsFile);
        if (File.Exists(path))
        {
            var rwFromFile = (delegate* unmanaged<byte*, byte*, nint>)NativeLibrary.GetExport(sdl, "SDL_RWFromFile");
            var addMappings = (delegate* unmanaged<nint, int, int>)NativeLibrary.GetExport(sdl, "SDL_GameControllerAddMappingsFromRW");
            int added;
            fixed (byte* file = System.Text.Encoding.UTF8.GetBytes(path + "\0"))
            fixed (byte* mode = "rb\0"u8)
            {
                // The second argument asks SDL to close the file once it has read it.
                var rw = rwFromFile(file, mode);
                added = rw == nint.Zero ? -1 : addMappings(rw, 1);
            }

            if (printInfo)
                Console.WriteLine($"{MappingsFile}: {(added < 0 ? "could not be read" : $"{added} mappings added")}");
        }
        else if (printInfo)
        {
            Console.WriteLine($"{MappingsFile}: none in {AppContext.BaseDirectory}");
        }

        if (!printInfo)
            return;

        var numJoysticks = (delegate* unmanaged<int>)NativeLibrary.GetExport(sdl, "SDL_NumJoysticks");
        var nameForIndex = (delegate* unmanaged<int, byte*>)NativeLibrary.GetExport(sdl, "SDL_JoystickNameForIndex");
        var deviceGuid = (delegate* unmanaged<int, JoystickGuid>)NativeLibrary.GetExport(sdl, "SDL_JoystickGetDeviceGUID");
        var isGameController = (delegate* unmanaged<int, int>)NativeLibrary.GetExport(sdl, "SDL_IsGameController");
        var count = numJoysticks();
        Console.WriteLine($"SDL sees {Math.Max(0, count)} joysticks");
        for (var index = 0; index < count; index++)
        {
            var guid = deviceGuid(index);
            // A mapping line starts with the GUID's sixteen bytes in memory order, as lower-case hex.
            var hex = Convert.ToHexStringLower(MemoryMarshal.AsBytes(new ReadOnlySpan<JoystickGuid>(in guid)));
            Console.WriteLine($"  {index}: {Text(nameForIndex(index))} guid {hex} game controller: {(isGameController(index) != 0 ? "yes" : "no")}");
        }
    }

    private static bool TryLoadSdl(out nint sdl)
    {
        foreach (var name in new[]
        {
            "libSDL2-2.0.so.0",
            "libSDL2-2.0.0.dylib",
            "SDL2.dll",
            "SDL2"
        })
        {
            // The game folder is tried first so a bundled copy wins; the bare name then falls back
            // to the system's own search.
            if (NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, name), out sdl)
                || NativeLibrary.TryLoad(name, out sdl))
                return true;
        }

        sdl = nint.Zero;
        return false;
    }

    /// <summary>
    /// A null pointer gives an empty string, never null.
    /// </summary>
    private static unsafe string Text(byte* text) =>
        Marshal.PtrToStringUTF8((nint)text) ?? "";

    [StructLayout(LayoutKind.Sequential)]
    private struct JoystickGuid
    {
        public ulong Low;
        public ulong High;
    }
}
