/*
 * Names the tooltip blocks and their display modes.
 */
namespace InfoPack.Core
{
    // The tooltip's blocks the addon can write.
    public enum TipSection
    {
        /// <summary>
        /// Members take values from 0 upward in declared order, so reordering changes their
        /// numbers.
        /// </summary>
        Effects,
        Fresh,
        Notes,
        Home,
        UsedIn,
        Grow,
        Value,
        MadeFrom,
        Breaks,
        Fuel,
        FoundIn,
        About
    }

    // How a section is shown: always, only when the player holds the
    // detail key, or never.
    public enum SectionMode { Always, Detail, Off }
}
