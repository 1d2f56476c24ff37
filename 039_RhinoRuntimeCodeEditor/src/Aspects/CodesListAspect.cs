/*
 * Base for aspects that follow a codes list and react when its selected code changes. Swapping
 * Codes moves the PropertyChanged subscription from the old list to the new one, and a
 * CurrentIndex change calls OnCurrentCodeChanged with the new current code, or null when no list
 * is set.
 */
using System.ComponentModel;
using System.Threading.Tasks;


namespace Rhino.Runtime.Code.Editor.Aspects
{
  public abstract class CodesListAspect : AspectWithPrefs
  {
    protected ICodesList m_codes;

    public ICodesList Codes
    {
      get => m_codes;
      set
      {
        if (ReferenceEquals(m_codes, value))
          return;

        EndCodes(m_codes);
        m_codes = value;
        BeginCodes(m_codes);

        OnPropertyChanged(nameof(Codes));
      }
    }

    protected virtual void BeginCodes(ICodesList codes)
    {
      // Only lists that implement INotifyPropertyChanged are followed; other lists never trigger
      // OnCurrentCodeChanged.
      if (codes is INotifyPropertyChanged inpc)
        inpc.PropertyChanged += OnCodesListPropertyChanged;
    }

    protected virtual void EndCodes(ICodesList codes)
    {
      if (codes is INotifyPropertyChanged inpc)
        inpc.PropertyChanged -= OnCodesListPropertyChanged;
    }


    protected void OnCodesListPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(ICodesList.CurrentIndex))
        OnCurrentCodeChanged(m_codes?.Current);
    }

    protected abstract Task OnCurrentCodeChanged(Code code);
  }
}
