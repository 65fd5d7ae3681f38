using System;
using System.Data;
using System.IO;
using EvdeNo.Common.FromBase.Enums;
using EvdeNo.Common.FromBase.Events;
using EvdeNo.Common.FromBase.Interfaces;

namespace EvdeNo.Common.FromBase
{
  /// <summary>
  /// Base of the file profiles (Xml, Ini): Name is the file, values are kept per section and
  /// entry as text. Every edit is announced through Changing (which may cancel it) and Changed.
  /// A read-only profile refuses every edit.
  /// </summary>
  public abstract class Profile : IProfile
  {
    private string _name;
    private bool _readOnly;

    protected Profile()
    {
      _name = DefaultName;
    }

    protected Profile(string fileName)
    {
      _name = fileName;
    }

    protected Profile(Profile profile)
    {
      _name = profile._name;
      _readOnly = profile._readOnly;
      Changing = profile.Changing;
      Changed = profile.Changed;
    }

    /// <summary>
    /// The file next to the program, named after it, with the extension of the profile type.
    /// </summary>
    public string DefaultName
    {
      get
      {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                            Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + DefaultExtension);
      }
    }

    protected abstract string DefaultExtension { get; }

    public string Name
    {
      get { return _name; }
      set
      {
        VerifyNotReadOnly();
        if (_name == value || !OnChanging(ProfileChangeType.Name, null, null, value))
          return;
        _name = value;
        OnChanged(ProfileChangeType.Name, null, null, value);
      }
    }

    public bool ReadOnly
    {
      get { return _readOnly; }
      set
      {
        VerifyNotReadOnly();
        if (_readOnly == value || !OnChanging(ProfileChangeType.ReadOnly, null, null, value))
          return;
        _readOnly = value;
        OnChanged(ProfileChangeType.ReadOnly, null, null, value);
      }
    }

    public event EventHandler<ProfileChangingArgs> Changing;
    public event EventHandler<ProfileChangedArgs> Changed;

    public abstract object GetValue(string section, string entry);
    public abstract void SetValue(string section, string entry, object value);
    public abstract void RemoveEntry(string section, string entry);
    public abstract void RemoveSection(string section);
    public abstract string[] GetEntryNames(string section);
    public abstract string[] GetSectionNames();
    public abstract object Clone();

    public string GetValue(string section, string entry, string defaultValue)
    {
      object value = GetValue(section, entry);
      return value == null ? defaultValue : value.ToString();
    }

    public int GetValue(string section, string entry, int defaultValue)
    {
      object value = GetValue(section, entry);
      return value == null ? defaultValue : Convert.ToInt32(value);
    }

    public double GetValue(string section, string entry, double defaultValue)
    {
      object value = GetValue(section, entry);
      return value == null ? defaultValue : Convert.ToDouble(value);
    }

    public bool GetValue(string section, string entry, bool defaultValue)
    {
      object value = GetValue(section, entry);
      return value == null ? defaultValue : Convert.ToBoolean(value);
    }

    public bool HasEntry(string section, string entry)
    {
      return Array.IndexOf(GetEntryNames(section), entry) >= 0;
    }

    public bool HasSection(string section)
    {
      return Array.IndexOf(GetSectionNames(), section) >= 0;
    }

    /// <summary>
    /// One table per section with one column per entry and a single row of values.
    /// </summary>
    public DataSet GetDataSet()
    {
      var dataSet = new DataSet(Path.GetFileName(Name));
      foreach (string section in GetSectionNames())
      {
        DataTable table = dataSet.Tables.Add(section);
        DataRow row = table.NewRow();
        foreach (string entry in GetEntryNames(section))
        {
          table.Columns.Add(entry, typeof(string));
          row[entry] = GetValue(section, entry);
        }
        table.Rows.Add(row);
      }
      return dataSet;
    }

    /// <summary>
    /// Writes every column of the first row of each table as an entry of the table's section.
    /// </summary>
    public void SetDataSet(DataSet ds)
    {
      foreach (DataTable table in ds.Tables)
      {
        if (table.Rows.Count == 0)
          continue;
        foreach (DataColumn column in table.Columns)
        {
          object value = table.Rows[0][column];
          SetValue(table.TableName, column.ColumnName, value == DBNull.Value ? null : value);
        }
      }
    }

    public IReadOnlyProfile CloneReadOnly()
    {
      var profile = (Profile)Clone();
      profile._readOnly = true;
      return profile;
    }

    protected void VerifyNotReadOnly()
    {
      if (_readOnly)
        throw new InvalidOperationException("Profile '" + _name + "' is read-only.");
    }

    /// <summary>
    /// Returns false when a handler cancelled the change.
    /// </summary>
    protected bool OnChanging(ProfileChangeType changeType, string section, string entry, object value)
    {
      var handler = Changing;
      if (handler == null)
        return true;
      var args = new ProfileChangingArgs(changeType, section, entry, value);
      handler(this, args);
      return !args.Cancel;
    }

    protected void OnChanged(ProfileChangeType changeType, string section, string entry, object value)
    {
      var handler = Changed;
      if (handler != null)
        handler(this, new ProfileChangedArgs(changeType, section, entry, value));
    }

    /// <summary>
    /// Creates the folder of the file before it is written for the first time.
    /// </summary>
    protected void CreateFolderOfName()
    {
      string folder = Path.GetDirectoryName(Path.GetFullPath(_name));
      if (!string.IsNullOrEmpty(folder))
        Directory.CreateDirectory(folder);
    }
  }
}
