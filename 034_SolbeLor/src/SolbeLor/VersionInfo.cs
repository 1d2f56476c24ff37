/*
 * XML-serializable description of one version: its version string and stability level as
 * attributes, a change log, and a list of file entries each carrying a URL and a locale.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SolbeLor
{
  [Serializable]
  public class VersionInfo
  {
    [XmlElement]
    public List<FileInfo> Files { get; set; }

    [XmlElement]
    public string ChangeLog { get; set; }

    [XmlAttribute]
    public string Version { get; set; }

    [XmlAttribute]
    public StabilityLevel StabilityLevel { get; set; }
  }

  [Serializable]
  public class FileInfo
  {
    [XmlAttribute]
    public string URL { get; set; }
    
    [XmlAttribute]
    public string Locale { get; set; }
  }
}
