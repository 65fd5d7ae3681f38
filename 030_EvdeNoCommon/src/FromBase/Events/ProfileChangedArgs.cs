using System;
using EvdeNo.Common.FromBase.Enums;

namespace EvdeNo.Common.FromBase.Events
{
  /// <summary>
  /// Tells what was changed in a profile: the kind of change, section, entry and the new value.
  /// </summary>
  public class ProfileChangedArgs : EventArgs
  {
    public ProfileChangedArgs(ProfileChangeType changeType, string section, string entry, object value)
    {
      ChangeType = changeType;
      Section = section;
      Entry = entry;
      Value = value;
    }

    public ProfileChangeType ChangeType { get; private set; }
    public string Section { get; private set; }
    public string Entry { get; private set; }
    public object Value { get; private set; }
  }
}
