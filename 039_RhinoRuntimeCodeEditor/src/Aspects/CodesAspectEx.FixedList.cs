/*
 * Pins the list type of the three-parameter aspect base to ICodesListEx, so subclasses only pick
 * item types and inherit the list.
 */
using Rhino.Runtime.Code.Editor.Models;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class CodesAspectEx<TItem, TItemOut> : CodesAspectEx<TItem, TItemOut, ICodesListEx>
    where TItem : CodesAspectEx<TItem, TItemOut, ICodesListEx>.CodeItemEx, TItemOut
    where TItemOut : ICodeItemEx
{
    protected CodesAspectEx(LaunchConfigs configs) : base(configs)
    {
    }

    protected override ICodesListEx CreateCodesList()
    {
        // Each call builds a new list that wraps this aspect.
        return new AutoCodesAspectEx<CodesAspectEx<TItem, TItemOut>>(this);
    }
}
