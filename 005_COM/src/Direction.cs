namespace COM
{
    /// <summary>
    /// Richtungs Konstansen mit Ihren Herstellerangaben
    /// </summary>
    public class Direction
    {
        /// <summary>
        /// Nach rechts drehen
        /// </summary>
        public const int Right = 1;
        /// <summary>
        /// Nach Links drehen
        /// </summary>
        public const int Left = 0;
    }
}
