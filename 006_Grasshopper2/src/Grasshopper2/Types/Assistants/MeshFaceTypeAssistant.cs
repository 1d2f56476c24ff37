/*
 * Handles MeshFace index sets for Grasshopper: comparison, text, storage, validation and parsing.
 * A triangle is kept as four indices with the fourth repeating the third, and Format, Parse and
 * Length all rely on that convention to tell triangles from quads.
 */
using System.Numerics;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistants
{
  public class MeshFaceTypeAssistant : TypeAssistant<MeshFace>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.MeshFacet;
    public MeshFaceTypeAssistant()
      : base("mesh facet")
    {
    }

    public override bool Same(MeshFace a, MeshFace b) => a.Equals(b);

    public override int Sort(MeshFace a, MeshFace b) => a.CompareTo(b);

    public override Prose.Text Text(MeshFace instance) => instance.IsTriangle 
      ? Prose.Text.Create("face:", instance.A, ",", instance.B, ",", instance.C) 
      : Prose.Text.Create("face:", instance.A, ",", instance.B, ",", instance.C, ",", instance.D);

    public override MeshFace Copy(MeshFace instance) => instance;

    public override bool Write(IWriter writer, Name location, MeshFace instance)
    {
      // All four indices are always written, so a triangle is stored with D equal to C. Read also
      // accepts a three-value array.
      writer.Integer32Array(location, instance.A, instance.B, instance.C, instance.D);
      return true;
    }

    public override bool Read(IReader reader, Name location, out MeshFace instance)
    {
      if (reader.HasItem(location))
      {
        var array = reader.Integer32Array(location);
        // Arrays of any other length are rejected, and the face is left at its default value.
        switch (array.Length)
        {
          case 3:
            instance = new MeshFace(array[0], array[1], array[2]);
            break;
          case 4:
            instance = new MeshFace(array[0], array[1], array[2], array[3]);
            break;
          default:
            instance = default;
            return false;
        }

        return true;
      }

      instance = default;
      return false;
    }

    public override bool Test(MeshFace instance, out string invalidReason)
    {
      if (instance.IsValid())
      {
        invalidReason = null;
        return true;
      }
      
      // For an invalid face the reasons are collected into a sentence. The method reports success
      // only if that sentence stays empty.
      var sentence = new Sentence();
      Validity.Describe(sentence, instance);
      invalidReason = (string)sentence;
      return sentence.Count == 0;
    }

    public override string DescribePrimary(Pear<MeshFace> pear) => Format(pear.Item);

    public override string DescribeSecondary(Pear<MeshFace> pear)
    {
      if (!pear.Item.IsValid())
        return "invalid";

      if (pear.Item.IsTriangle)
        return "triangle";

      if (pear.Item.IsQuad)
        return "quad";

      // A valid face that is neither a triangle nor a quad gets no secondary text.
      return null;
    }

    public override string Format(MeshFace instance)
    {
      // C equal to D marks a triangle, so (4, 5, 6, 6) prints as three indices.
      return instance.C == instance.D
        ? $"({instance.A}, {instance.B}, {instance.C})"
        : $"({instance.A}, {instance.B}, {instance.C}, {instance.D})";
    }

    public override Result<MeshFace> Parse(string constructor, string text, Pear<MeshFace> existing)
    {
      var fragments = Fragments.Create(text);
      // Malformed text fails before any arguments are split out.
      var result = fragments.Validate();
      if (!result.Success)
        return result.WithValue(default(MeshFace));

      var arguments = Arguments.Create(fragments.Reduced.InnerContent);
      if (arguments.Count != 3 && arguments.Count != 4)
        return Result<MeshFace>.Fail("Mesh facets must consist of 3 or 4 comma separated integers.", text);

      var indices = new int[4];
      for (var i = 0; i < arguments.Count; i++)
      {
        var integer = Interpret.Integer(arguments[i].Value);
        if (!integer.Success)
          return integer.WithValue(default(MeshFace));
        
        // Each index must fit from 0 to int.MaxValue before the cast to int. An out-of-range value
        // fails with the text span of the offending argument.
        if (integer.Value < 0L || integer.Value > int.MaxValue)
          return Result<MeshFace>.Fail("Negative indices are not allowed in mesh facets.", text, arguments[i].At.Start, arguments[i].At.After);
        
        indices[i] = (int) integer.Value;

        // Each index is checked against all earlier ones, and only the third and fourth are
        // allowed to match. So "1, 2, 3, 3" parses as a triangle, while "1, 2, 1" fails.
        for (var j = 0; j < i; j++)
        {
          if (indices[j] == indices[i] && !(j == 2 && i == 3))
            return Result<MeshFace>.Fail("Duplicated indices are not allowed in mesh facets.", text, arguments[i].At.Start, arguments[i].At.After);
        }
      }
      
      // Three arguments become a triangle by repeating the third index as the fourth.
      if (arguments.Count == 3)
        indices[3] = indices[2];
      
      return Result<MeshFace>.Succeed(new MeshFace(indices[0], indices[1], indices[2], indices[3]), text);
    }

    public override bool Length(MeshFace instance, out double length)
    {
      // Counts distinct corner indices: each index adds one unless it matches an earlier index.
      // For example, (5, 6, 7, 7) gives 3 and (2, 2, 2, 2) gives 1.
      length = 1.0;
      if (instance.B != instance.A)
        length += 1;
      
      if (instance.C != instance.A && instance.C != instance.B)
        length += 1;

      if (instance.D != instance.A && instance.D != instance.B && instance.D != instance.C)
        length += 1;

      return true;
    }
  }
}
