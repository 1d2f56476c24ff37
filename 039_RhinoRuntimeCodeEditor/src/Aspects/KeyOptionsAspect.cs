/*
 * Wraps a KeyBindingsAspect as an options group, forwarding apply, reset and skip to it and
 * re-raising its HasChanges notification as its own. Apply reports Applied, reset reports Changed,
 * and skip raises no group event.
 */
using Rhino.Runtime.Code.Editor.Commands;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class KeyOptionsAspect<TKey> : OptionsGroupAspect, IKeyOptionsAspect
    where TKey : CommandKeys
  {
    public override bool HasChanges => m_bindings.HasChanges;
    public IKeyBindingsAspect Keys => m_bindings;

    protected KeyBindingsAspect<TKey> m_bindings;

    protected KeyOptionsAspect(KeyBindingsAspect<TKey> keys)
    {
      m_bindings = keys;
      Bind(
        () => OnPropertyChanged(nameof(HasChanges)),
        m_bindings,
        nameof(m_bindings.HasChanges)
      );
    }

    public override void ApplyChanges()
    {
      m_bindings.ApplyChanges();
      OnOptionsGroupChanged(OptionsChangedArgs.Applied);
    }

    public override void ResetChanges()
    {
      m_bindings.ResetChanges();
      OnOptionsGroupChanged(OptionsChangedArgs.Changed);
    }

    public override void SkipChanges()
    {
      m_bindings.SkipChanges();
    }
  }
}
