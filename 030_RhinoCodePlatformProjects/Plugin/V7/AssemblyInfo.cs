using System.Reflection;
using System.Runtime.InteropServices;
using Rhino.PlugIns;

[assembly: AssemblyTitle("[[ASSEMBLY-TITLE]]")]
[assembly: AssemblyDescription("[[ASSEMBLY-DESCRIPTION]]")]
[assembly: AssemblyCompany("[[ASSEMBLY-COMPANY]]")]
[assembly: AssemblyProduct("[[ASSEMBLY-PRODUCT]]")]
[assembly: AssemblyCopyright("[[PLUGIN-COPYRIGHT]]")]
[assembly: AssemblyVersion("[[ASSEMBLY-VERSION]]")]
[assembly: AssemblyFileVersion("[[ASSEMBLY-FILEVERSION]]")]
[assembly: AssemblyInformationalVersion("[[ASSEMBLY-SEMANTIC-VERSION]]")]
[assembly: Guid("[[ASSEMBLY-UUID]]")]

[assembly: PlugInDescription(DescriptionType.Email, "[[DESCRIPTION-EMAIL]]")]
[assembly: PlugInDescription(DescriptionType.Organization, "[[DESCRIPTION-ORG]]")]
[assembly: PlugInDescription(DescriptionType.WebSite, "[[DESCRIPTION-WEBSITE]]")]
[assembly: AssemblyMetadata("Address", "[[DESCRIPTION-ADDRESS]]")]
[assembly: AssemblyMetadata("Country", "[[DESCRIPTION-COUNTRY]]")]
[assembly: AssemblyMetadata("Phone", "[[DESCRIPTION-PHONE]]")]
[assembly: AssemblyMetadata("UpdateUrl", "[[PLUGIN-UPDATE-URL]]")]
