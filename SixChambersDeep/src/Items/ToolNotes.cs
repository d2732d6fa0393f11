namespace SixChambersDeep.Items;

/// <summary>
/// The line of instruction a tool pickup delivers when it is found.
/// </summary>
public static class ToolNotes
{
    /// <summary>The note for a tool, with a hint to switch tools when others are carried.
    /// Bracketed tokens name controls.</summary>
    public static string For(ToolType tool, bool hasOthers)
    {
        // The tokens in brackets are control names from ButtonPrompts; they are swapped for labels
        // elsewhere, so they must match a Token exactly.
        string note = tool switch
        {
            ToolType.Lasso => "THE LASSO\n[TOOL] THROWS IT. SWING ACROSS TO POSTS, OR PULL BARRELS AND BADMEN IN.",
            ToolType.Lantern => "THE BULLSEYE LANTERN\nIT LIGHTS THE DARK. [TOOL] SWINGS FIRE AT BRAZIERS, OIL, AND GHOULS.",
            ToolType.Pick => "THE PROSPECTING PICK\n[TOOL] SWINGS IT, SLOW AND HEAVY. IT BREAKS CRACKED ROCK AND BONE ARMOR.",
            _ => tool.ToString().ToUpperInvariant()
        };
        // The switching hint is only added when another tool is already carried.
        return hasOthers ? note + " [NEXTTOOL] SWITCHES TOOLS." : note;
    }
}
