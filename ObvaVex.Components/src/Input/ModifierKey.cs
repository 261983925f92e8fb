using System;

namespace ObvaVex.Components.Input
{
    /// <summary>
    /// The modifier keys held down with a key of a keyboard shortcut; they combine.
    /// </summary>
    [Flags]
    public enum ModifierKey
    {
        /// <summary>No modifier.</summary>
        None = 0,
        /// <summary>The Alt key.</summary>
        Alt = 1,
        /// <summary>The Control key.</summary>
        Control = 2,
        /// <summary>The Shift key.</summary>
        Shift = 4,
        /// <summary>The Windows (or Command) key.</summary>
        Windows = 8
    }
}
