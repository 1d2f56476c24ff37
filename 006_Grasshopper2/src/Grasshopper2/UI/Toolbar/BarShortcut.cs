using System;
using Eto.Forms;

namespace Grasshopper2.UI.Toolbar
{
    /// <summary>
    /// Representation a keyboard shortcut for a <see cref="BarItem"/>.
    /// </summary>
    public sealed class BarShortcut
    {

        /// <summary>
        /// Rejects keys that cannot serve alone as a toolbar shortcut, namely None, F11 to F18,
        /// bare modifiers and Application; Char is set to '\0' so matching always goes through
        /// Keys.
        /// </summary>
        public BarShortcut(Keys keys, string info)
        {
            switch (keys)
            {
                case Keys.None:
                case Keys.F11:
                case Keys.F12:
                case Keys.F13:
                case Keys.F14:
                case Keys.F15:
                case Keys.F16:
                case Keys.F17:
                case Keys.F18:
                case Keys.Control:
                case Keys.Alt:
                case Keys.Shift:
                case Keys.Application:
                    throw new ArgumentException($"The '{keys}' state is not a valid toolbar element shortcut.");
                default:
                    Keys = keys;
                    Info = info;
                    Char = (char)0;
                    break;
            }
        }

        /// <summary>
        /// A character shortcut always leaves Keys as None, so Matches compares only against the
        /// typed character.
        /// </summary>
        public BarShortcut(char c, string info)
        {
            Keys = Keys.None;
            Info = info;
            Char = c;
        }



        /// <summary>
        /// The primary key of this shortcut.
        /// If this property is 'none', then the shortcut must be resolved using <see cref="Char"/>.
        /// </summary>
        public Keys Keys { get; set; }

        /// <summary>
        /// The secondary key shortcut of this item.
        /// If this property is '\0', then the shortcut must be resolved using <see cref="Keys"/>.
        /// If this property has a non \0 value, then the <see cref="Keys"/> property will be 'none'.
        /// </summary>
        public char Char { get; set; }

        /// <summary>
        /// Descriptive information to aid the user understand what happens when this shortcut is used.
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        /// Keys wins over Char when both are set through the public setters; "none" is returned
        /// when neither is set.
        /// </summary>
        public override string ToString()
        {
            if (Keys != Keys.None)
                return Keys.ToString();
            if (Char != '\0')
                return Char.ToString();
            return "none";
        }

        public bool Matches(KeyEventArgs e)
        {
            if (e is null)
                return false;

            if (Keys != Keys.None)
            {
                var keys = e.KeyData;
                return Keys == keys;
            }
            // A '\0' Char never matches, even if the event also carries '\0'.
            return Char != '\0' && Char == e.KeyChar;
        }
    }
}
