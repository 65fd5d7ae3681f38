using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using EvdeNo.Common.FromBase.Enums;

namespace EvdeNo.Common.FromBase
{
  /// <summary>
  /// Profile kept in an XML file:
  /// &lt;profile&gt;&lt;section name="S"&gt;&lt;entry name="E"&gt;value&lt;/entry&gt;&lt;/section&gt;&lt;/profile&gt;.
  /// The file is read on every call and written on every change; a missing file reads as empty
  /// and is created by the first SetValue.
  /// </summary>
  public class Xml : Profile
  {
    private const string SectionTag = "section";
    private const string EntryTag = "entry";
    private const string NameAttribute = "name";

    private string _rootName = "profile";

    public Xml()
    {
    }

    public Xml(string fileName)
      : base(fileName)
    {
    }

    public Xml(Xml xml)
      : base(xml)
    {
      _rootName = xml._rootName;
    }

    protected override string DefaultExtension
    {
      get { return ".xml"; }
    }

    /// <summary>
    /// Name of the root element; only a document with this root is read.
    /// </summary>
    public string RootName
    {
      get { return _rootName; }
      set
      {
        VerifyNotReadOnly();
        if (_rootName == value || !OnChanging(ProfileChangeType.Other, null, "RootName", value))
          return;
        _rootName = value;
        OnChanged(ProfileChangeType.Other, null, "RootName", value);
      }
    }

    public override object Clone()
    {
      return new Xml(this);
    }

    /// <summary>
    /// The text of the entry, or null when file, section or entry are missing.
    /// </summary>
    public override object GetValue(string section, string entry)
    {
      XmlElement entryNode = GetChild(GetChild(GetRoot(LoadDocument()), SectionTag, section), EntryTag, entry);
      return entryNode == null ? null : entryNode.InnerText;
    }

    /// <summary>
    /// Stores value.ToString(); a null value removes the entry.
    /// </summary>
    public override void SetValue(string section, string entry, object value)
    {
      if (value == null)
      {
        RemoveEntry(section, entry);
        return;
      }
      VerifyNotReadOnly();
      if (!OnChanging(ProfileChangeType.SetValue, section, entry, value))
        return;

      XmlDocument document = LoadDocument();
      if (document == null)
      {
        document = new XmlDocument();
        document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
        document.AppendChild(document.CreateElement(_rootName));
      }
      XmlElement root = GetRoot(document);
      if (root == null)
        throw new InvalidOperationException("The root element of '" + Name + "' is not <" + _rootName + ">.");

      XmlElement sectionNode = GetChild(root, SectionTag, section) ?? AddChild(root, SectionTag, section);
      XmlElement entryNode = GetChild(sectionNode, EntryTag, entry) ?? AddChild(sectionNode, EntryTag, entry);
      entryNode.InnerText = value.ToString();
      Save(document);

      OnChanged(ProfileChangeType.SetValue, section, entry, value);
    }

    public override void RemoveEntry(string section, string entry)
    {
      VerifyNotReadOnly();
      XmlDocument document = LoadDocument();
      XmlElement entryNode = GetChild(GetChild(GetRoot(document), SectionTag, section), EntryTag, entry);
      if (entryNode == null || !OnChanging(ProfileChangeType.RemoveEntry, section, entry, null))
        return;
      entryNode.ParentNode.RemoveChild(entryNode);
      Save(document);
      OnChanged(ProfileChangeType.RemoveEntry, section, entry, null);
    }

    public override void RemoveSection(string section)
    {
      VerifyNotReadOnly();
      XmlDocument document = LoadDocument();
      XmlElement sectionNode = GetChild(GetRoot(document), SectionTag, section);
      if (sectionNode == null || !OnChanging(ProfileChangeType.RemoveSection, section, null, null))
        return;
      sectionNode.ParentNode.RemoveChild(sectionNode);
      Save(document);
      OnChanged(ProfileChangeType.RemoveSection, section, null, null);
    }

    public override string[] GetEntryNames(string section)
    {
      return GetChildNames(GetChild(GetRoot(LoadDocument()), SectionTag, section), EntryTag);
    }

    public override string[] GetSectionNames()
    {
      return GetChildNames(GetRoot(LoadDocument()), SectionTag);
    }

    /// <summary>
    /// Opens the file as Save writes it (File.Exists can miss it where Mono maps the folder's
    /// case); null when it is not there.
    /// </summary>
    private XmlDocument LoadDocument()
    {
      var document = new XmlDocument();
      try
      {
        using (FileStream stream = File.OpenRead(Name))
          document.Load(stream);
      }
      catch (FileNotFoundException)
      {
        return null;
      }
      catch (DirectoryNotFoundException)
      {
        return null;
      }
      return document;
    }

    private void Save(XmlDocument document)
    {
      CreateFolderOfName();
      var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
      using (XmlWriter writer = XmlWriter.Create(Name, settings))
      {
        document.Save(writer);
      }
    }

    private XmlElement GetRoot(XmlDocument document)
    {
      if (document == null || document.DocumentElement == null || document.DocumentElement.Name != _rootName)
        return null;
      return document.DocumentElement;
    }

    private static XmlElement GetChild(XmlElement parent, string tag, string name)
    {
      if (parent == null)
        return null;
      foreach (XmlNode node in parent.ChildNodes)
      {
        var element = node as XmlElement;
        if (element != null && element.Name == tag && element.GetAttribute(NameAttribute) == name)
          return element;
      }
      return null;
    }

    private static XmlElement AddChild(XmlElement parent, string tag, string name)
    {
      XmlElement element = parent.OwnerDocument.CreateElement(tag);
      element.SetAttribute(NameAttribute, name);
      parent.AppendChild(element);
      return element;
    }

    private static string[] GetChildNames(XmlElement parent, string tag)
    {
      var names = new List<string>();
      if (parent != null)
      {
        foreach (XmlNode node in parent.ChildNodes)
        {
          var element = node as XmlElement;
          if (element != null && element.Name == tag)
            names.Add(element.GetAttribute(NameAttribute));
        }
      }
      return names.ToArray();
    }
  }
}
