/*
 * A mutable form of PriviZaCommand that lets editors change a command's image, title and
 * exclusion, turning a null image or title into an empty value. Clone keeps the copy editable.
 * SetSupported checks the command's language spec against the project's supported command specs.
 * OnEdited raises the code-changed notification. Write turns a light SVG icon into a bitmap at the
 * project's command icon size before the base serialization runs.
 */
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using RhinoCodePlatform.GH.Display;
using RhinoCodePlatform.Projects;

namespace RhinoCodePlatform.PriviZa.Projects;

public sealed class PriviZaCommandEditable : PriviZaCommand
{
   public new ImageSet Image { get => base.Image; set => base.Image = value ?? ImageSet.Empty; }
   public new string Title { get => base.Title; set => base.Title = value ?? string.Empty; }
   public new bool IsExcluded
   {
      // Any exposure at or above Private reads as excluded. Setting false always resets to
      // Default, so an exposure above Private is not kept.
      get => Exposure >= ProjectCodeExposure.Private;
      set => Exposure = value ? ProjectCodeExposure.Private : ProjectCodeExposure.Default; 
   }
   public PriviZaCommandEditable(PriviZaCommandKind kind, LanguageSpec spec, Uri? uri, string name)
      : base(kind, spec, uri, name)
   {
   }
   public PriviZaCommandEditable(PriviZaCommandKind kind, LanguageSpec spec, Uri? uri, string name, Guid id)
     : base(kind, spec, uri, name, id)
   {
   }
   public PriviZaCommandEditable(PriviZaCommandKind kind, PriviZaProjectCode code) : base(kind, code)
   {
   }

   public PriviZaCommandEditable(PriviZaCommand command) : base(command)
   {
   }

   public override ProjectCode Clone()
   {
      return new PriviZaCommandEditable(this);
   }

   public void SetSupported(PriviZaProject project)
   {
      var supported = project.GetSupportedCommandSpecs().Matches(LanguageSpec);

      SetSupported(supported);
   }

   public void OnEdited()
   {
      OnCodeChanged();
   }

   public override void Write(IWriter writer)
   {
      // If the image has no light SVG or rendering fails, the image is written unchanged.
      if (Image.HasImage && Image.Light is Svg svg && PriviZaProjectServer.TryRenderSvg(svg, PriviZaProject.RhinoCommandIconSize, out var bitmap))
      {
         // The same bitmap fills both slots of the rendered set. Assigning Image keeps the
         // rendered set on this object after writing.
         Image = new ScriptImageSet(Image, new RenderedSet(bitmap, bitmap));
      }

      base.Write(writer);
   }
}
