using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Aspects
{
    /// <summary>
    /// Represents an <see cref="ICommand"/> aspect.
    /// </summary>
    public interface ICommandsAspect
        : IListAspect<ICommand>, IAspectWithPrefs
    {
        /// <summary>
        /// Gets/sets the exposure filter. When this <see cref="IAspect"/> exposes
        /// <see cref="ICommand"/> instances to a menu aspect, the filter helps ty[e-cast
        /// and include the command.
        /// </summary>
        CommandExposureFilter ExposureFilter { get; set; }

        /// <summary>
        /// Gets or sets whether this instance is locked. While <c>true</c>, underlying options and execution
        /// context processess bound to this <see cref="IAspect"/> will not be serialized nor executed. Derived
        /// implementations <b>should</b> honor their lock status when manipulating managed state.
        /// </summary>
        bool Locked { get; set; }

        /// <summary>
        /// Indicates whether the command with the specified <see cref="BuildKind"/> is exposed by this aspect.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns><c>true</c> if exposed; <c>false</c> otherwise.</returns>
        bool IsExposed(ICommand command);

        /// <summary>
        /// Attempts to get the command of the specified type, if contained in this
        /// aspect instance.
        /// </summary>
        /// <typeparam name="T">The command type.</typeparam>
        /// <param name="command">The found version of the command, if it exists.</param>
        /// <returns><c>true</c> if it is contained an found; otherwise, <c>false</c>.</returns>
        bool TryGet<T>(out T command) where T : ICommand;

        /// <summary>
        /// Gets the command of the specified type.
        /// Throws <see cref="InvalidOperationException>"/> if not includeed.
        /// </summary>
        /// <typeparam name="T">The command type.</typeparam>
        /// <returns>The command with the specified type in the list;
        /// otherwise, <c>null</c>.</returns>
        T Get<T>() where T : ICommand;

        /// <summary>
        /// Registers the specified <see cref="ICommand"/> instance.
        /// </summary>
        /// <param name="command">The command to register.</param>
        void Register(ICommand command);
    }
}
