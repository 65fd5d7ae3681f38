namespace EvdeNo.HRSoftControl.Enums
{
    /// <summary>
    /// definition of the state machine
    /// </summary>
    public enum WorkflowActionType
    {
        /// <summary>
        /// Values passed to FireButtonClickedEvent; Undefined is 0, the default.
        /// </summary>
        Undefined,
        AdministrationNew,
        AdministrationSave,
        AdministrationDelete,
        ReworkPause,
        ReworkStop,
    }
}
