/*
 * Tags a method with the name of the image it paints. Null, empty or whitespace names throw
 * ArgumentNullException.
 */
using System;

namespace Grasshopper2.Documentation
{
  [AttributeUsage(AttributeTargets.Method)]
  internal sealed class PainterAttribute : Attribute
  {
    public PainterAttribute(string imageName)
    {
      if (string.IsNullOrWhiteSpace(imageName))
        throw new ArgumentNullException(nameof(imageName));

      ImageName = imageName;
    }

    public string ImageName { get; }
  }
}
