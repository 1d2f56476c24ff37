/*
 * Combines a typed toggle value with a list of states keyed by Toggle2Kind, and adds a tip, a
 * title and a caption for the custom state.
 */
using System.ComponentModel;
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface IToggle2WayAspect<T> : IToggleAspect<T>,IListAspect<ToggleAspectState<Toggle2Kind>>
{ 
    ITipAspect Tip { get; }
    string Title { get; }
    string CustomText { get; }
}
