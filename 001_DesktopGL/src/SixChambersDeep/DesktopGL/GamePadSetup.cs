using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SixChambersDeep.DesktopGL;

internal static class GamePadSetup
{
    public const string PadInfoVariable = "SIXCHAMBERS_PAD_INFO";

    public const string MappingsFile = "gamecontrollerdb.txt";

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
