using Rhino.Runtime.Code.Editor.Commands;

using System;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Identifies the scope(s) to which a given <see cref="ICodeAction"/>
    /// applies, and in which it can participate.
    /// </summary>
    [Flags]
    public enum CodeActionScope
    {
        /// <summary>
        /// <para>
        /// Designates that the <see cref="ICodeAction"/>'s
        /// target is the <see cref="ITextView"/> itself
        /// (or, the <see cref="ILexer"/> or <see cref="IGrammar"/>).
        /// </para>
        /// <para>
        /// For example, cutting or copying lines of text,
        /// inserting or changing text, etc.
        /// </para>
        /// </summary>
        Text = 1,
    }

    /// <summary>
    /// Provides an organization for actions performed by way of code.
    /// </summary>
    public interface ICodeAction
        : IAction
    {
        /// <summary>
        /// Gets the <see cref="CodeActionScope"/> which identifies
        /// its impact with regard to the view and the underlying
        /// source or text properties.
        /// </summary>
        CodeActionScope Scope { get; }

        /// <summary>
        /// Gets the <see cref="Guid"/> registered for a code-action;
        /// or, <see cref="Guid.Empty"/> if none appies. This value is used
        /// in persisted margins for identifying the correct bookmark,
        /// error, etc.
        /// </summary>
        Guid CodeId { get; }
    }
}
