/*
 * Checks three behaviours of the IO library: an SmlWriter writes double and float values in
 * exponent form without a trailing ".0", FileSystemPath values that differ only in letter case
 * hash and compare alike so a HashSet finds them, and an IoId declared on a base class is found
 * for a derived type only when inherited lookup is asked for.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using GrasshopperIO.DataBase;

namespace GrasshopperIOTests
{
  [IoId("6d0c1f2e-8a4b-4c3d-9e5f-7a1b2c3d4e5f")]
  public class IdentifiedBase { }
  /// <summary>
  /// Declares no IoId of its own, so any id found for it has to come from IdentifiedBase.
  /// </summary>
  public sealed class IdentifiedDerived : IdentifiedBase { }

  /// <summary>Faults of part 064 that a plain run shows.</summary>
  public class IOTests
  {
    [Fact]
    public void NumbersInExponentFormAreWrittenAsTheyParse()
    {
      var writer = new SmlWriter();
      using (var attribute = writer.BeginAttribute("d")) attribute.AddValue(1e20);
      using (var attribute = writer.BeginAttribute("f")) attribute.AddValue(3e38f);

      var text = writer.ToString();
      Assert.Contains("1E+20", text);
      // For both the double and the float, the exponent must not be followed by a ".0" suffix, as
      // in "1E+20.0".
      Assert.DoesNotContain("E+20.0", text);
      Assert.DoesNotContain("E+38.0", text);
    }

    [Fact]
    public void EqualPathsAreFoundInASet()
    {
      var set = new HashSet<FileSystemPath> { new FileSystemPath("C:/Docs/file.txt") };

      Assert.Contains(new FileSystemPath("C:/Docs/file.txt"), set);
      Assert.Contains(new FileSystemPath("c:/docs/FILE.txt"), set);
      // The path with its file name removed must equal, and hash like, a path built directly from
      // the folder text ending in a slash.
      Assert.Contains(new FileSystemPath("C:/Docs/file.txt").WithoutFile(), new HashSet<FileSystemPath> { new FileSystemPath("C:/Docs/") });
    }

    [Fact]
    public void InheritedIdIsFoundAfterAPlainLookupOfTheSameType()
    {
      // The order matters: the inherited lookup runs after a non-inherited lookup of the same type
      // has failed, and must still return the base class's id.
      Assert.False(typeof(IdentifiedDerived).TryGetIoId(out _, false));
      Assert.True(typeof(IdentifiedDerived).TryGetIoId(out var id, true));
      Assert.Equal(typeof(IdentifiedBase).GetIoId(), id);
    }
  }
}
