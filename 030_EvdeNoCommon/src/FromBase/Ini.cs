/*
 * Keeps profile values in an INI file by reading all lines into a list, finding section and entry
 * by scanning, editing the list and writing every line back. A section spans the lines after its
 * header up to the next header, as EndOfSection computes, and FindEntry searches only inside that
 * span. Section and entry names are trimmed and compared exactly, so case matters and only the
 * first of duplicate names is found. Each edit checks read-only, asks the Changing handlers,
 * writes the file, then raises Changed.
 */
using System.Collections.Generic;
using System.IO;
using EvdeNo.Common.FromBase.Enums;

namespace EvdeNo.Common.FromBase
{
  /// <summary>
  /// Profile kept in an INI file ("[section]" lines followed by "entry=value" lines; lines
  /// starting with ';' are comments). The file is read on every call and written on every change;
  /// other lines stay as they are.
  /// </summary>
  public class Ini : Profile
  {
    public Ini()
    {
    }

    public Ini(string fileName)
      : base(fileName)
    {
    }

    public Ini(Ini ini)
      : base(ini)
    {
    }

    protected override string DefaultExtension
    {
      get { return ".ini"; }
    }

    public override object Clone()
    {
      return new Ini(this);
    }

    /// <summary>
    /// The text after '=', or null when file, section or entry are missing.
    /// </summary>
    public override object GetValue(string section, string entry)
    {
      List<string> lines = ReadLines();
      int index = FindEntry(lines, FindSection(lines, section), entry);
      // Only the name is trimmed, not the value: "Port = 38211" returns " 38211". Only the first
      // '=' splits, so a value may itself contain '='.
      return index < 0 ? null : lines[index].Substring(lines[index].IndexOf('=') + 1);
    }

    /// <summary>
    /// Stores value.ToString(); a null value removes the entry.
    /// </summary>
    public override void SetValue(string section, string entry, object value)
    {
      // A null value is handled before the read-only check; RemoveEntry makes that check itself.
      if (value == null)
      {
        RemoveEntry(section, entry);
        return;
      }
      VerifyNotReadOnly();
      // A cancelled change returns before the file is read, so the file stays untouched.
      if (!OnChanging(ProfileChangeType.SetValue, section, entry, value))
        return;

      List<string> lines = ReadLines();
      // Written without spaces around '='; the concatenation uses value.ToString().
      string line = entry + "=" + value;
      int sectionIndex = FindSection(lines, section);
      int entryIndex = FindEntry(lines, sectionIndex, entry);
      // Example: lines ["[A]", "x=1", "[B]"] and a new entry y in A: EndOfSection(0) is 2, so
      // "y=2" goes in before "[B]"; for the last section it is appended at the end of the file.
      if (entryIndex >= 0)
        lines[entryIndex] = line;
      else if (sectionIndex >= 0)
        lines.Insert(EndOfSection(lines, sectionIndex), line);
      else
      {
        // A missing section is added at the end with its entry; a missing file reads as an empty
        // list, so the first SetValue creates it.
        lines.Add("[" + section + "]");
        lines.Add(line);
      }
      WriteLines(lines);

      OnChanged(ProfileChangeType.SetValue, section, entry, value);
    }

    public override void RemoveEntry(string section, string entry)
    {
      VerifyNotReadOnly();
      List<string> lines = ReadLines();
      int entryIndex = FindEntry(lines, FindSection(lines, section), entry);
      // No Changing event is raised for an entry that does not exist.
      if (entryIndex < 0 || !OnChanging(ProfileChangeType.RemoveEntry, section, entry, null))
        return;
      lines.RemoveAt(entryIndex);
      WriteLines(lines);
      OnChanged(ProfileChangeType.RemoveEntry, section, entry, null);
    }

    public override void RemoveSection(string section)
    {
      VerifyNotReadOnly();
      List<string> lines = ReadLines();
      int sectionIndex = FindSection(lines, section);
      if (sectionIndex < 0 || !OnChanging(ProfileChangeType.RemoveSection, section, null, null))
        return;
      lines.RemoveRange(sectionIndex, EndOfSection(lines, sectionIndex) - sectionIndex);
      WriteLines(lines);
      OnChanged(ProfileChangeType.RemoveSection, section, null, null);
    }

    public override string[] GetEntryNames(string section)
    {
      List<string> lines = ReadLines();
      var names = new List<string>();
      int sectionIndex = FindSection(lines, section);
      if (sectionIndex >= 0)
      {
        for (int i = sectionIndex + 1; i < EndOfSection(lines, sectionIndex); i++)
        {
          string name = GetEntryName(lines[i]);
          if (name != null)
            names.Add(name);
        }
      }
      return names.ToArray();
    }

    public override string[] GetSectionNames()
    {
      var names = new List<string>();
      foreach (string line in ReadLines())
      {
        string name = GetSectionName(line);
        if (name != null)
          names.Add(name);
      }
      return names.ToArray();
    }

    private List<string> ReadLines()
    {
      // A missing file reads as no lines, so the getters return null or empty arrays.
      return File.Exists(Name) ? new List<string>(File.ReadAllLines(Name)) : new List<string>();
    }

    private void WriteLines(List<string> lines)
    {
      CreateFolderOfName();
      // The whole file is rewritten; its folder is created first.
      File.WriteAllLines(Name, lines);
    }

    private static string GetSectionName(string line)
    {
      string text = line.Trim();
      // Example: "  [ Main ] " gives "Main".
      return text.StartsWith("[") && text.EndsWith("]") ? text.Substring(1, text.Length - 2).Trim() : null;
    }

    private static string GetEntryName(string line)
    {
      string text = line.Trim();
      int equals = text.IndexOf('=');
      // Comment lines and lines without '=' are not entries. Section headers never reach this
      // check from FindEntry, because EndOfSection stops at them.
      return text.StartsWith(";") || equals < 0 ? null : text.Substring(0, equals).Trim();
    }

    private static int FindSection(List<string> lines, string section)
    {
      for (int i = 0; i < lines.Count; i++)
      {
        if (GetSectionName(lines[i]) == section)
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Index of the next section header after sectionIndex, or the line count.
    /// </summary>
    private static int EndOfSection(List<string> lines, int sectionIndex)
    {
      int i = sectionIndex + 1;
      // Stops at the next header, so the section's span excludes it.
      while (i < lines.Count && GetSectionName(lines[i]) == null)
        i++;
      return i;
    }

    private static int FindEntry(List<string> lines, int sectionIndex, string entry)
    {
      if (sectionIndex < 0)
        return -1;
      // EndOfSection is recomputed on each pass; the list does not change inside the loop.
      for (int i = sectionIndex + 1; i < EndOfSection(lines, sectionIndex); i++)
      {
        if (GetEntryName(lines[i]) == entry)
          return i;
      }
      return -1;
    }
  }
}
