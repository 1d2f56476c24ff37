/*
 * A card that Show places at a given point with a header, a message, a set of commands and an
 * optional learn-more part. The read-only properties expose those same values, and Hide dismisses
 * the card.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Serialization;


namespace RhinoCodeEditor.Aspects
{
    public interface IEditorAspectCard : IEditorCard
    {
        string Header { get; }

        string Message { get; }

        IEnumerable<ICommand> Commands { get; }

        bool ShowLearnMore { get; }

        string LearnMoreMessage { get; }



        void Show(
            Point location,
            string header,
            string message,
            IEnumerable<ICommand> commands,
            bool showLearnMore);

        void Hide();
    }
}
