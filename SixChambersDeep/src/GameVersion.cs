using System.Reflection;

namespace SixChambersDeep;

/// <summary>
/// The release you're playing: <c>MAJOR.MINOR.PATCH</c>, read from the assembly's informational version.
/// </summary>
public static class GameVersion
{
    /// <summary>
    /// This build's version, without any build metadata after a '+'; "0.0.0" when the assembly carries none.
    /// </summary>
    public static string Current { get; } = Read();

    /// <summary>
    /// Splitting at '+' drops build metadata, so "1.2.3+abc" reads "1.2.3"; with no attribute the
    /// null-conditional falls through to "0.0.0".
    /// </summary>
    private static string Read() =>
        typeof(GameVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion.Split('+')[0] ?? "0.0.0";
}
