/*
 * Specializes the toggle for nullable booleans and lists its states by Toggle3Kind. It adds a tip,
 * a title and one caption for each kind: default, yes, no and disabled.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface IToggle3WayAspect : IToggleAspect<bool?>,IListAspect<ToggleAspectState<Toggle3Kind>>
{ 
    ITipAspect Tip { get; }
    string Title { get; }
    string DefaultText { get; }
    string YesText { get; }
    string NoText { get; }
    string DisabledText { get; }
}
