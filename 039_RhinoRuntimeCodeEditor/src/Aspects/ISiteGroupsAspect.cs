/*
 * Declares a site group choice list with enabled count and stepping.
 */
namespace Rhino.Runtime.Code.Editor.Aspects;

public interface ISiteGroupsAspect : IChoiceListAspect<SiteGroup>
{
  int EnabledGroupsCount {get;}
  
  void TrySelectPrev();

  void TrySelectNext();
}
