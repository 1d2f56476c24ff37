/*
 * An environment exception whose message names the package spec that is not a wheel.
 */
namespace Rhino.Runtime.Code.Languages.IronPython2.Exceptions;

using Rhino.Runtime.Code.Environments;

public sealed class PackageIsNotWheelException : EnvironException
{
	public PackageIsNotWheelException(PackageSpec pkgSpec) : base($"Package \"{pkgSpec}\"is not a wheel")
	{
	}
}
