// Compile-only stand-in for Eto.Wpf (not served; WPF cannot run here): Eto.Wpf.Platform, Eto's WPF platform.
using System;

namespace Eto.Wpf
{
  public class Platform : Eto.Platform
  {
    public override string ID => "Wpf";

    public override bool IsDesktop => true;

    public override bool IsWpf => true;
  }
}
