using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>
  /// Aspect that tracks image sets.
  /// </summary>
  /// <seealso cref="IParentOnly" />
  /// <seealso cref="IBuildImageSet" />
  /// <seealso cref="ISafeInput{T}" />
  public abstract class BuildImageSetAspect : BuildMetaAspect<SvgSet>, IBuildImageSet
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BuildImageSetAspect"/> type.
    /// </summary>
    /// <param name="tip">The message pop-up aspect used to pop up input tips.</param>
    public BuildImageSetAspect(IMessageTipAspect tip): base(tip) { }
    /// <summary>
    /// Missing or non-Svg project images compare as Svg.Empty, so an empty set in the input matches
    /// a project with no icons.
    /// </summary>
    protected override bool GetModifiedFromProject(IProject project)
    {
      // get current light and dark state
      var light = (project.Identity.Image.Light as Svg) ?? Svg.Empty;
      var dark = (project.Identity.Image.Dark as Svg) ?? Svg.Empty;
      return Value.Light != light || Value.Dark != dark;
    }
    protected override void SetValueToProject(IProject project) => project.Identity.Image = Value;
    protected override SvgSet GetValueFromProject(IProject project)
    {
      // get current light and dark state
      var light = (project.Identity.Image.Light as Svg) ?? Svg.Empty;
      var dark = (project.Identity.Image.Dark as Svg) ?? Svg.Empty;
      return new SvgSet(light, dark);
    }
    protected override SvgSet GetDefault() => SvgSet.Empty;

    /// <summary>
    /// In strict mode both the light and the dark image are required; either missing fails the
    /// whole set.
    /// </summary>
    protected override bool TryCheck(SvgSet input, out SvgSet corrected)
    {
      // check for early fail
      if (m_isStrict && (!input.Light.HasImage || !input.Dark.HasImage))
      {
        corrected = SvgSet.Empty;
        Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        return false;
      }

      // clear messages
      Messages.PopAny();
      corrected = input;
      return true;
    }
  }
}
