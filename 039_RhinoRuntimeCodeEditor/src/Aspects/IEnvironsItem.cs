using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Aspects;

/// <summary>
/// Represents an expanding list of information about an environment.
/// </summary>
public interface IEnvironsItem : IExpandable
{
    /// <summary>
    /// Gets the <see cref="EnvironsItemKind"/> of this instance.
    /// </summary>
    EnvironsItemKind Kind { get; }

    /// <summary>
    /// Gets the display-oriented string provided by the underlying
    /// <see cref="ILanguage"/>, <see cref="IEnviron"/>, or <see cref="IPackage"/>
    /// instance.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets the display-oriented string provided by the underlying
    /// <see cref="ILanguage"/>, <see cref="IEnviron"/>, or <see cref="IPackage"/>
    /// instance.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Attempts to retreieve the underlying iten as a specific kind of object.
    /// </summary>
    /// <param name="language">The item retreieved  if the cast succeeded; <c>null</c> otherwise.</param>
    /// <returns><c>true</c> if cast succeeds; <c>false</c> otherwise.</returns>
    bool TryGet(out ILanguage language);

    /// <summary>
    /// Attempts to retreieve the underlying iten as a specific kind of object.
    /// </summary>
    /// <param name="environ">The item retreieved  if the cast succeeded; <c>null</c> otherwise.</param>
    /// <returns><c>true</c> if cast succeeds; <c>false</c> otherwise.</returns>
    bool TryGet(out IEnviron environ);

    /// <summary>
    /// Attempts to retreieve the underlying iten as a specific kind of object.
    /// </summary>
    /// <param name="package">The item retreieved  if the cast succeeded; <c>null</c> otherwise.</param>
    /// <returns><c>true</c> if cast succeeds; <c>false</c> otherwise.</returns>
    bool TryGet(out IPackage package);

    /// <summary>
    /// The item this one sits under, such as an environment under a language.
    /// </summary>
    IEnvironsItem Parent { get; }

    /// <summary>
    /// The nested items listed when this item is expanded.
    /// </summary>
    System.Collections.Generic.IEnumerable<IEnvironsItem> Children { get; }
}
