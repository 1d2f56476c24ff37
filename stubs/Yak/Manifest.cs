// Stand-in for the package manager's library (Yak): a package's manifest (manifest.yml): name, version, authors,
// description, licence, icon, web page and keywords; written as YAML.
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Yak
{
  public class Manifest
  {
    public string Name { get; set; }
    public string Version { get; set; }
    public List<string> Authors { get; set; }
    public string Description { get; set; }
    public string License { get; set; }
    public string Icon { get; set; }
    public string Url { get; set; }
    public List<string> Keywords { get; set; }

    /// <summary>Writes the manifest to <paramref name="path"/>; values not given are left out.</summary>
    public void WriteYaml(string path)
    {
      var serializer = new SerializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull)
        .Build();
      File.WriteAllText(path, serializer.Serialize(this));
    }
  }
}
