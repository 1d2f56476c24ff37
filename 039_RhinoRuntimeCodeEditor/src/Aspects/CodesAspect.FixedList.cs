/*
 * Fixes the base codes aspect's list type to ICodesList and fills that list with a proxy that
 * wraps this aspect.
 */
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects;

public abstract class CodesAspect<TItem, TItemOut>
    : CodesAspect<TItem, TItemOut, ICodesList>
    where TItem : CodesAspect<TItem, TItemOut, ICodesList>.CodeItem, TItemOut
    where TItemOut : ICodeItem
{
    protected CodesAspect(LaunchConfigs configs)
        : base(configs)
    {
    }

    protected override ICodesList CreateCodesList()
    {
        return new CodesAspectProxy<CodesAspect<TItem, TItemOut>>(this);
    }
}
