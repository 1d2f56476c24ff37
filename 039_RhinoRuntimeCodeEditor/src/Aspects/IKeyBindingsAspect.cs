using System.Collections.Generic;

using Rhino.Runtime.Code.Editor.Commands;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an aspect that lists, searches, and manages keyboard bindings.
/// </summary>
public interface IKeyBindingsAspect : IListAspect<KeyBinding>
{
    /// <summary>
    /// Gets whether there are any changes.
    /// </summary>
    bool HasChanges { get; }

    /// <summary>
    /// Gets and/or sets whether to show bindings that have a <see cref="KeyBinding.Command"/>.
    /// </summary>
    bool BoundOnly { get; set; }

    /// <summary>
    /// Gets whether there is a current search term.
    /// </summary>
    bool HasSearchTerm { get; }

    /// <summary>
    /// Gets whether there is a current search term.
    /// </summary>
    bool HasSearchKeys { get; }

    /// <summary>
    /// Gets or sets the search term.
    /// </summary>
    string SearchTerm { get; set; }

    /// <summary>
    /// Gets or sets the keys to search.
    /// </summary>
    CommandKeys SearchKeys { get; set; }

    /// <summary>
    /// Returns a subset of the key bindings where the command is not null.
    /// </summary>
    IEnumerable<KeyBinding> GetBoundBindings();

    /// <summary>
    /// Attempts to find a binding associated with the specified keys.
    /// </summary>
    /// <param name="keys">The keys to search for.</param>
    /// <param name="binding">The binding found, if any.</param>
    /// <returns></returns>
    bool TryFindBinding(CommandKeys keys, out KeyBinding binding);

    /// <summary>
    /// Registers the specified command with the list.
    /// </summary>
    /// <param name="command">The command to register.</param>
    /// <remarks>The key table must be loaded before commands are registered.</remarks>
    void Register(ICommand command);

    /// <summary>
    /// Assigns a new keys to the specified binding.
    /// </summary>
    /// <param name="binding">The binding to change.</param>
    /// <param name="keys">The new keys.</param>
    void Assign(KeyBinding binding, CommandKeys keys);

    /// <summary>
    /// Assigns the spceified binding the default value from this platform.
    /// </summary>
    /// <param name="binding">The binding to change.</param>
    void Reset(KeyBinding binding);

    /// <summary>
    /// Removes the keys from the specified binding.
    /// </summary>
    /// <param name="binding">The binding to change.</param>
    void Skip(KeyBinding binding);

    /// <summary>
    /// Flushes the staged changes to the underlying store, applying modifications.
    /// </summary>
    void ApplyChanges();

    /// <summary>
    /// Resets the staged changes to the underloying store.
    /// </summary>
    void ResetChanges();

    /// <summary>
    /// Skips key bindings that differ between the operating systems.
    /// </summary>
    void SkipChanges();
}
