using System;
using System.Text.RegularExpressions;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Serialization;
using System.Text;
using Yak.Helpers;
using RhinoCodePlatform.GH;
namespace RhinoCodePlatform.PriviZa.Environs;
/// <summary>
/// A specification for a package, that equals to an <see cref="IPackageInfo"/>.
/// </summary>
public class YakPackageSpec : PackageSpec
{
/// <summary>
/// Splits "Id [compare version] [, filter]"; a bare comma counts as a comparison so "Pkg, 1.2.3,
/// Pkg.*" gives id, "," as compare, version, then the filter after the second comma.
/// </summary>
static readonly Regex s_yakParser = new("(?<id>[^,<>=]+)\\s*(?<compare>,|==|<=|>=|<|>)?\\s*(?<version>[^,]+)?\\s*(?<sep>,)?(?:\\s*(?<lib>.+))?");

protected string m_filterText;
/// <summary>
/// Gets whether the specific instance of <see cref="YakPackageSpec"/> has a file name filter.
/// </summary>
public bool HasFilter => Filter is not null;
/// <summary>
/// Gets the file filter for this instance, if any.
/// </summary>
public Regex Filter { get; protected set; } = null!;
/// <summary>
/// Initializes a new instance of the <see cref="YakPackageSpec"/> class.
/// </summary>
[DataConstructor]
protected YakPackageSpec() { }
/// <summary>
/// Initializes a new instance of the <see cref="YakPackageSpec"/> class.
/// </summary>
public YakPackageSpec(string id, string version) : base(id, version)
{
}
/// <summary>
/// Initializes a new instance of the <see cref="YakPackageSpec"/> class.
/// </summary>
public YakPackageSpec(string id, PackageVersionSpec version) : base(id, version)
{
}
/// <summary>
/// Initializes a new instance of the <see cref="YakPackageSpec"/> class.
/// </summary>
public YakPackageSpec(IPackageInfo pkgInfo) : base(pkgInfo.Id, pkgInfo.Version, VersionCompareRule.GreaterOrEqual)
{
}
/// <summary>
/// Initializes a new instance of the <see cref="YakPackageSpec"/> class.
/// </summary>
public YakPackageSpec(PackageSpec spec) : base(spec)
{
}
/// <summary>
/// Initializes a new instance of the <see cref="YakPackageSpec"/> class from yak specification text
/// ("Id [compare version] [, filter]").
/// </summary>
public YakPackageSpec(string specText) : base(ParseSpec(specText, out var filter, out var filterText))
{
    Filter = filter;
    m_filterText = filterText;
}
/// <inheritdoc/>
public override string ToPackageSpecString()
{
    // Any and GreaterOrEqual are written in the comma form "Id, version[, filter]", which also
    // keeps the filter; other rules fall back to the base format and drop it.
    if (CompareRule is VersionCompareRule.Any or VersionCompareRule.GreaterOrEqual)
    {
        if (PackageVersionSpec.Any != Version)
            return GetPackageRepr();
    }
    return base.ToPackageSpecString();
}
public override string ToPackageString()
{
    if (CompareRule is VersionCompareRule.Any or VersionCompareRule.GreaterOrEqual)
    {
        if (PackageVersionSpec.Any != Version)
            return GetPackageRepr();
    }
    return base.ToPackageString();
}
/// <summary>
/// Gets a cleaned up version of this specification's version string.
/// </summary>
public string GetNormalizedVersion()
{
    string version = Version.ToString();
    if (VersionNumber.TryParse(version, out var v))
        version = v.ToNormalisedString();
    return version;
}
/// <summary>
/// Tries to get the file name filter from this package spec instance.
/// if the <see cref="HasFilter"/> returns false then the <paramref name="filterText"/>
/// will be set to null and the method will return false.
/// </summary>
/// <param name="filterText">
/// The original yak file filter to get from this instance.
/// </param>
/// <returns>
/// Returns true if this instance has a file name filter, otherwise false is returned.
/// </returns>
public bool TryGetFilterText(out string filterText)
{
    // Cleared first so callers get null whenever false is returned.
    filterText = null;
    if (HasFilter)
    {
        filterText = m_filterText;
        return true;
    }
    return false;
}
/// <inheritdoc/>
public override bool Equals(PackageSpec other)
{
    // A filter only breaks equality when both sides have one; a filtered spec still equals an
    // unfiltered spec with the same id and version.
    if (base.Equals(other))
    {
        if (this.HasFilter)
        {
            if (other is YakPackageSpec yakOther &&
                yakOther.HasFilter)
            {
                return this.Filter.ToString() == yakOther.Filter.ToString();
            }
        }
        return true;
    }
    return false;
}
/// <summary>
/// Parses the <paramref name="specText"/> into a yak specification and a possible yak filter.
/// </summary>
/// <param name="specText">
/// The package specification text to parse.
/// </param>
/// <param name="filter">
/// Yak package file filter. This can be null, if there's no filter.
/// </param>
/// <param name="filterText">
/// The original filter text.
/// </param>
/// <returns>
/// The package's yak specification.
/// </returns>
/// <exception cref="ArgumentException">
/// Thrown if the <paramref name="specText"/> is not a valid yak specification.
/// </exception>
protected static string ParseSpec(string specText, out Regex filter, out string filterText)
{
    filter = null;
    filterText = null;
    var match = s_yakParser.Match(specText);
    if (match is not null && match.Success)
    {
        string pkgSpec = GetYakSpec(match, out filterText);
        // Empty or whitespace filter text yields no filter, so a trailing comma with nothing after
        // it is rejected earlier rather than matching everything.
        if (string.IsNullOrWhiteSpace(filterText))
        {
            filter = null;
            return pkgSpec;
        }
        // The text is escaped so dots match literally, and each "*" becomes ".+", requiring at
        // least one character; "Pkg.*" becomes "Pkg\..+". The pattern is unanchored, so it can
        // match anywhere in the file name.
        filter = new Regex(Regex.Escape(filterText).Replace("\\*", ".+"));
        return pkgSpec;
    }
    throw new ArgumentException($"Invalid yak specification. Follow \"PackageName, 1.2.3\" format.");
}
/// <summary>
/// Converts the regex match for a yak spec+optional filter into a yak spec string.
/// </summary>
protected static string GetYakSpec(Match match, out string filterText)
{
    string id = (match.Groups["id"].Value ?? string.Empty).Trim();
    string compare = match.Groups["compare"].Value ?? string.Empty;
    compare = compare.Trim();
    string version = match.Groups["version"].Value ?? string.Empty;
    version = version.Trim();

    string spec = id;
    if (string.IsNullOrEmpty(spec)) 
        throw new ArgumentException("Can not determine package identifier");
    if ( !string.IsNullOrEmpty(compare))
    {
        if (string.IsNullOrEmpty(version))
        {
            throw new ArgumentException($"Missing version after \"{compare}\"");
        }
        // fixup yak friendly notation
        // where "Example, 1.2.3" means "Example" >= 1.2.3
        if (compare == ",")
            spec += PackageSpec.GetCompareRuleString(PackageSpec.VersionCompareRule.GreaterOrEqual);
        else
            spec += compare;
        spec += version;
    }
    var sep = (match.Groups["sep"].Value ?? string.Empty).Trim();
    string lib = match.Groups["lib"].Value ?? string.Empty;
    lib = lib.Trim();
    if (sep == ",")
    {
        if (string.IsNullOrEmpty(lib))
            throw new ArgumentException("Missing file filter after \",\" (e.g. \"PackageName, 1.2.3, Package.*\")");
    }

    // Never null on return, so callers can test it with IsNullOrWhiteSpace.
    filterText = string.IsNullOrEmpty(lib) ? string.Empty : lib;
    return spec;
}
protected string GetPackageRepr()
{
    StringBuilder sb = new StringBuilder(Id);
    sb.Append(", ");
    sb.Append(Version.ToVersionString());
    if (TryGetFilterText(out var filterText))
    {
        sb.Append(", ");
        sb.Append(filterText);
    }
    return sb.ToString();
}
public override void Read(IReader reader)
{
    if (reader.TryReadString("spec", out string spec))
    {
        // The id, rule and version come from the "spec" value; a malformed one throws instead of
        // leaving a half-read spec.
        if (!TryParseSpec(spec, out string id, out var compare, out var version))
            throw new ArgumentException($"Bad yak package spec format \"{spec}\"");

        Id = id;
        CompareRule = compare;
        Version = version;

        if (reader.TryReadString("filter", out string filterText))
        {
            m_filterText = filterText;
            // The stored regex is read back as written, not rebuilt from the filter text, so both
            // values must stay in agreement.
            Filter = new Regex(reader.ReadString("regex"));
        }
    }
}
public override void Write(IWriter writer)
{
    base.Write(writer);
    // Without filter text neither "filter" nor "regex" is written, which matches Read only
    // building a filter when "filter" exists.
    if (string.IsNullOrWhiteSpace(m_filterText))
        return;

    writer.WriteString("filter", m_filterText);
    writer.WriteString("regex", Filter.ToString());
}
}
