using EvdeNo.Common.FromBase.Enums;

namespace EvdeNo.Common.FromBase.Events
{
  /// <summary>
  /// Raised before a profile is changed; a handler that sets Cancel stops the change.
  /// </summary>
  public class ProfileChangingArgs : ProfileChangedArgs
  {
    public ProfileChangingArgs(ProfileChangeType changeType, string section, string entry, object value)
      : base(changeType, section, entry, value)
    {
    }

    public bool Cancel { get; set; }
  }
}
