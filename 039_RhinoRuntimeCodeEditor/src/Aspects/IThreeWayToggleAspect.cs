/*
 * Declares a three-way toggle choice list whose value reads as a nullable boolean.
 */
namespace Rhino.Runtime.Code.Editor.Aspects
{
  public interface IThreeWayToggleAspect : IChoiceListAspect<ThreeWayToggleState>
  {
    bool? Default { get; }

    bool Enabled { get; }

    bool? Get();
  }
}
