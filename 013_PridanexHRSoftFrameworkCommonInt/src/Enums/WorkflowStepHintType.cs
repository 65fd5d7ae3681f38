/*
 * Hint kinds are numbered 0 to 3. Warning, Error and Information have different numbers than in
 * PridanexWorkFlowStepNotificationType, so a plain cast between the two mismatches them.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    public enum WorkflowStepHintType
    {
        Empty,

        Warning,

        Error,

        Information
    }
}
