namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Asks the business layer whether the heating head is up; the Engine moves the head only when
    /// the answer is false.
    /// </summary>
    public delegate bool IsHeadUp();

    /// <summary>
    /// Lets the business layer drive the heating head down; returns whether the command was queued.
    /// </summary>
    public delegate bool WriteHeadDown();

    /// <summary>
    /// Carries the Engine's process table (process, activation state) to the business layer.
    /// </summary>
    public delegate void ProcessingStateChanged(int[,] process);

    public delegate void ActualProcessingStateChanged(int[,] process);

    /// <summary>
    /// Opens or closes the live viewer of the RPC camera.
    /// </summary>
    public delegate void LiveViewer();
}
