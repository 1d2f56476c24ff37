/*
 * Specialises the code-edit aspect for a plain ICodesList, whose list is a proxy built over this
 * aspect itself.
 */
namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class CodesEditAspect<TItem, TItemOut> : CodesEditAspect<TItem, TItemOut, ICodesList>
    where TItem : CodesEditAspect<TItem, TItemOut, ICodesList>.CodeItemEx, TItemOut
    where TItemOut : ICodeEditItem
  {
    protected CodesEditAspect(Models.LaunchConfigs configs)
      : base(configs)
    {
    }

    protected override ICodesList CreateCodesList()
    {
      return new CodesAspectProxy<CodesEditAspect<TItem, TItemOut>>(this);
    }
  }
}
