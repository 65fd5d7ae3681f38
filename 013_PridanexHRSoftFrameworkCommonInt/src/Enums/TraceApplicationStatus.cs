namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// Applications statuses for tracing purpose.
    /// </summary>
    public enum TraceApplicationStatus
    {

        /// <summary>
        /// Application is outside working flow (Default)
        /// </summary>
        OutsideWorkflow,

        /// <summary>
        /// Starting application
        /// </summary>
        StartWorkflow,

        /// <summary>
        /// Application is inside workflow
        /// </summary>
        InsideWorkflow
    }
}
