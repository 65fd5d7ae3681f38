namespace EvdeNo.Common
{
    using EvdeNo.Common.Enums;
    using EvdeNo.Common.Interfaces;

    /// <summary>
    /// Implementation of interface <see cref="IPridanexArchiveProfile"/> as data container for the database.
    /// </summary>
    public class PridanexArchiveProfile : PridanexProfile, IPridanexArchiveProfile
    {
        #region public members

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexArchiveProfile"/> class.
        /// </summary>
        public PridanexArchiveProfile()
        {
        }

        /// <summary>
        /// Gets or sets automatic placement.
        /// </summary>
        /// <value>The automatic placement.</value>
        public long AutoPlace { get; set; }

        /// <summary>
        /// Gets or sets the x position.
        /// </summary>
        /// <value>The x position.</value>
        public long TargetPosX { get; set; }

        /// <summary>
        /// Gets or sets the y position.
        /// </summary>
        /// <value>The y position.</value>
        public long TargetPosY { get; set; }

        /// <summary>
        /// Gets or sets the placer position z.
        /// </summary>
        /// <value>The placer position z.</value>
        public long PlacerPosZ { get; set; }

        /// <summary>
        /// Gets or sets the place mode.
        /// </summary>
        /// <value>The place mode.</value>
        public long PlaceMode { get; set; }

        /// <summary>
        /// Gets or sets the factor x zoom.
        /// </summary>
        /// <value>The factor x zoom.</value>
        public long ScaleX { get; set; }

        /// <summary>
        /// Gets or sets the factor y zoom.
        /// </summary>
        /// <value>The factor y zoom.</value>
        public long ScaleY { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [invert target image operator].
        /// </summary>
        /// <value><c>true</c> if [invert target image operator]; otherwise, <c>false</c>.</value>
        public bool InvertTargetImageOperator { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [invert component image operator].
        /// </summary>
        /// <value><c>true</c> if [invert component image operator]; otherwise, <c>false</c>.</value>
        public bool InvertComponentImageOperator { get; set; }

        /// <summary>
        /// Gets or sets the type of the component filter.
        /// </summary>
        /// <value>The type of the component filter.</value>
        public PridanexComponentFilterType ComponentFilter { get; set; }

        /// <summary>
        /// Gets or sets the slow down height.
        /// </summary>
        /// <value>The slow down height.</value>
        public float SlowDownHeight { get; set; }

        /// <summary>
        /// Gets or sets the maximum force.
        /// </summary>
        /// <value>The maximum force.</value>
        public float MaxForce { get; set; }
        #endregion public members
    }
}
