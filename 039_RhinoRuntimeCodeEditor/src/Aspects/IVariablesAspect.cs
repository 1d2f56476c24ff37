/*
 * Declares a debug aspect over scope items that can be selected from a list. Items are filtered by
 * private access, by pinned-only and by a search term, and can show type, full-type, slot-type and
 * sequence-item details. Pinning works on expressions rather than on scope items. Toggle and plain
 * commands are exposed as settable properties so a host can bind them. The aspect also keeps
 * settable links to a call stack aspect and a watch aspect.
 */
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Editor.Aspects;

public interface IVariablesAspect : IDebugAspect<IScopeItem>, ISelectListAspect<IScopeItem>, IAspectWithPrefs
{
   bool IncludePrivateAccess { get; set; }
   bool IncludePinnedOnly { get; set; }
   /// <summary>
   /// Both of these are read-only, so an implementation derives them from its own state instead of
   /// taking them from callers.
   /// </summary>
   bool HasSearchTerm { get; }
   bool CanSearch { get; }
      
   bool ShowTypes { get; set; }
   bool ShowFullTypes { get; set; }
   bool ShowSlotTypes { get; set; }
   bool ShowSequenceItems { get; set; }
   string SearchTerm { get; set; }
   /// <summary>
   /// Preview is read-only and typed as an expression item rather than a scope item.
   /// </summary>
   IExecExprItem Preview { get; }
   void TryExpand();
   void TryReduce();
    
   /// <summary>
   /// Both links are settable, so the call stack and watch sources can be replaced after
   /// construction.
   /// </summary>
   ICallStackAspect CallStack { get; set; }
   IWatchExpressionAspect Watch { get; set; }

   bool HasPinned { get; }
   /// <summary>
   /// Pin state is keyed by ExecExpression, so the same expression reached from different scope
   /// items shares one pinned entry.
   /// </summary>
   bool IsPinned(ExecExpression expression);
   void Pin(ExecExpression expression);
   void Unpin(ExecExpression expression);
   void UnpinAll();

   /// <summary>
   /// The toggle commands are settable and typed IToggleCommand, so each one exposes a boolean Mode
   /// and a Toggle operation.
   /// </summary>
   IToggleCommand ToggleIncludePrivateScopeCommand { get; set; }
   IToggleCommand ToggleIncludePinnedCommand { get; set; }
   IToggleCommand ToggleShowTypesCommand { get; set; }
   IToggleCommand ToggleShowFullTypesCommand { get; set; }
   IToggleCommand ToggleShowValueTypesCommand { get; set; }
   IToggleCommand ToggleShowSequenceItemsCommand { get; set; }
   ICommand ClearSearchCommand { get; set; }
   ICommand ClearPinnedCommand { get; set; }
   ICommand PrevFrameCommand { get; set; }
   ICommand NextFrameCommand { get; set; }
   ICommand CollapseCommand { get; set; }
}
