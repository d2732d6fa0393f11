using Microsoft.Xna.Framework.Input;

namespace SixChambersDeep.Input;

/// <summary>
/// Working out which controller layout the game is about to show its buttons for. MonoGame
/// reports each connected pad with a name and an identifier. The name is checked first; the
/// vendor id inside the identifier is the fallback for a driver that names nothing useful.
/// Anything unrecognized gets Xbox's layout.
/// </summary>
public static class ButtonStyles
{
    // Vendor ids as they appear, byte-swapped, at characters 8 to 11 of the identifier string.
    private const string SonyVendor = "4c05";
    private const string MicrosoftVendor = "5e04";
    private const string NintendoVendor = "7e05";

    public static ButtonStyle ForGamePad(string name, string identifier)
    {
        // A null name or identifier is treated as empty, so it falls through to the next check and
        // ends at Xbox.
        string lowered = (name ?? "").ToLowerInvariant();
        // The name checks run in this order, so a name matching more than one set goes to the
        // first match: PlayStation, then Nintendo, then Xbox.
        if (lowered.Contains("ps3") || lowered.Contains("ps4") || lowered.Contains("ps5")
            || lowered.Contains("playstation") || lowered.Contains("dualsense") || lowered.Contains("dualshock")
            || lowered.Contains("sony"))
        {
            return ButtonStyle.PlayStation;
        }
        if (lowered.Contains("nintendo") || lowered.Contains("switch") || lowered.Contains("joy-con"))
        {
            return ButtonStyle.Nintendo;
        }
        if (lowered.Contains("xbox") || lowered.Contains("xinput"))
        {
            return ButtonStyle.Xbox;
        }

        string lowerIdentifier = (identifier ?? "").ToLowerInvariant();
        // Identifiers shorter than 12 characters have no vendor field; they get an empty string,
        // which matches no vendor and so gives Xbox.
        string vendor = lowerIdentifier.Length >= 12 ? lowerIdentifier.Substring(8, 4) : "";
        return vendor switch
        {
            SonyVendor => ButtonStyle.PlayStation,
            NintendoVendor => ButtonStyle.Nintendo,
            MicrosoftVendor => ButtonStyle.Xbox,
            _ => ButtonStyle.Xbox
        };
    }
}
