using System;

namespace Grasshopper2;

/// <summary>
/// Attribute used to associate a type with its author.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class AuthorAttribute(string author) : Attribute
{
    /// <summary>
    /// Author of the tagged class.
    /// </summary>
    public string Author { get; } = author;
}
