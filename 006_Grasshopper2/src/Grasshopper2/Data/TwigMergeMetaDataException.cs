/*
 * Exception with a fixed message for merging meta data of twigs whose lengths differ.
 */
using System;

namespace Grasshopper2.Data
{
  public sealed class TwigMergeMetaDataException : Exception
  {
    public TwigMergeMetaDataException() : base("Meta data can only be merged if both twigs have the same length.") { }
  }
}
