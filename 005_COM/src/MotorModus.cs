namespace COM
{
    /// <summary>
    /// Motor-Parameter entsprechend dem Herstellerangaben
    /// </summary>
    public class MotorModus
    {
        /// <summary>
        /// Siehe Hersteller Angaben
        /// </summary>
        public const int DriveRelative = 1;

        /// <summary>
        /// Siehe Hersteller Angaben
        /// </summary>
        public const int DriveAbsolute = 2;


        /// <summary>
        /// Siehe Hersteller Angaben
        /// </summary>
        public const int DriveExternalReference = 4;

        /// <summary>
        /// Siehe Hersteller Angaben
        /// </summary>
        public const int Drive = 5;

        /// <summary>
        /// Siehe Hersteller Angaben
        /// </summary>
        public const int DriveClockLeft = 7;

        /// <summary>
        /// Siehe Hersteller Angaben
        /// </summary>
        public const int DriveClockRight = 8;
    }
}
