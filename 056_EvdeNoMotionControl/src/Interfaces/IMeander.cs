namespace EvdeNo.MotionControl.Interfaces
{
    /// <summary>
    /// Each call advances the sequence, so a call made only to peek skips a position.
    /// </summary>
    public interface IMeander
    {
        /// <summary>
        /// Returns the next position
        /// </summary>
        /// <returns>null, when no more</returns>
        IPosition GetNextPosition();
    }
}
