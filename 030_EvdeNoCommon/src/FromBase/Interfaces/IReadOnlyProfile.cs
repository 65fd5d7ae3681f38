/*
 * Read access to values grouped by section and entry name: an untyped lookup, typed lookups that
 * take a default value, checks for an entry or section, listings of names and a DataSet view.
 * ICloneable adds Clone.
 */
using System;
using System.Data;

namespace EvdeNo.Common.FromBase.Interfaces
{
  public interface IReadOnlyProfile : ICloneable
  {
    string Name { get; }

    Object GetValue(string section, string entry);
    string GetValue(string section, string entry, string defaultValue);
    int    GetValue(string section, string entry, int defaultValue);
    double GetValue(string section, string entry, double defaultValue);
    bool   GetValue(string section, string entry, bool defaultValue);
    bool   HasEntry(string section, string entry);
    bool   HasSection(string section);

    string[] GetEntryNames(string section);
    string[] GetSectionNames();

    DataSet GetDataSet();
  }
}
