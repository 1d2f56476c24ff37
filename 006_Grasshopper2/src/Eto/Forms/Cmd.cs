/*
 * Builds Eto commands whose one text fills both the menu and the toolbar, with a tooltip, a click
 * handler and an optional command parameter. Plain commands funnel into the five-argument Create
 * overload, which also sets a keyboard shortcut. Check and radio commands take an initial checked
 * state instead and are never given a shortcut.
 */
using System;

namespace Eto.Forms
{
    public static class Cmd
    {
        public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler)
        {
            return Create(text, tooltip, handler, Keys.None);
        }

        /// <summary>
        /// Passes Keys.None, so a command built with an argument has no shortcut.
        /// </summary>
        public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler, object argument)
        {
            return Create(text, tooltip, handler, argument, Keys.None);
        }

        /// <summary>
        /// Passes a null argument, so the command carries no CommandParameter.
        /// </summary>
        public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler, Keys shortcut)
        {
            return Create(text, tooltip, handler, null, shortcut);
        }

        public static Command Create(string text, string tooltip, EventHandler<EventArgs> handler, object? argument, Keys shortcut)
        {
            return new Command(handler)
            {
                MenuText = text,
                ToolBarText = text,
                ToolTip = tooltip,
                Shortcut = shortcut,
                CommandParameter = argument
            };
        }

        public static CheckCommand CreateCheck(string text, string tooltip, bool state, EventHandler<EventArgs> handler)
        {
            return CreateCheck(text, tooltip, state, handler, null);
        }

        /// <summary>
        /// state becomes the initial Checked value, and the handler goes to the constructor rather
        /// than being attached afterwards.
        /// </summary>
        public static CheckCommand CreateCheck(string text, string tooltip, bool state, EventHandler<EventArgs> handler, object? argument)
        {
            return new CheckCommand(handler)
            {
                MenuText = text,
                ToolBarText = text,
                ToolTip = tooltip,
                CommandParameter = argument,
                Checked = state
            };
        }

        public static RadioCommand CreateRadio(string text, string tooltip, bool state, EventHandler<EventArgs> handler)
        {
            return CreateRadio(text, tooltip, state, handler, null);
        }

        public static RadioCommand CreateRadio(string text, string tooltip, bool state, EventHandler<EventArgs> handler, object? argument)
        {
            return new RadioCommand(handler)
            {
                MenuText = text,
                ToolBarText = text,
                ToolTip = tooltip,
                CommandParameter = argument,
                Checked = state
            };
        }
    }
}
