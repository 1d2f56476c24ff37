/*
 * Library filter choices with explicit values 0, 2 and 4, so Include and Exclude occupy separate
 * bits.
 */
using System.Text.Json.Serialization;
using Rhino.Runtime.Code.Diagnostics;

namespace Rhino.Runtime.Code.Editor.Models;

public enum LibraryFilterAction
{
    Default = 0,
    Include = 2,
    Exclude = 4
}
