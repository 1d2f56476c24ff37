// Stand-in for the older node editor's SDK: the type hint AnnotationBase (data cast to Rhino.Geometry.AnnotationBase).
using System;

namespace Grasshopper.Kernel.Parameters.Hints
{
  public class GH_AnnotationBaseHint : IGH_TypeHint
  {
    public Guid HintID => new Guid("96354069-2c59-4458-a546-4c5cab45d09a");
    public string TypeName => "AnnotationBase";
    public bool Cast(object data, out object target) => GH_HintCast.To<Rhino.Geometry.AnnotationBase>(data, out target);
  }
}
