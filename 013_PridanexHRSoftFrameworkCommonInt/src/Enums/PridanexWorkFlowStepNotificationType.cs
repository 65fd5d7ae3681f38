/*
 * Notification kinds are numbered 0 to 5, and Empty, at 0, is the default.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum PridanexWorkFlowStepNotificationType
    {
        Empty,

        Signal2User,

        SystemAction,

        Information,

        Error,

        Warning
    }
}
