using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    /// <summary>
    /// Set the force sensor level. 
    /// </summary>
    public class SetForceSensorLevel : PridanexCommand
    {
        #region Public Members

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public float Level { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="SetForceSensorLevel"/> class.
        /// </summary>
        public SetForceSensorLevel()
        {
            Parameters.Add(Level);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override IPridanexCommand Clone()
        {
            // Clone creates a new instance through the constructor and copies only Level.
            return new SetForceSensorLevel { Level = Level };
        }
        #endregion
    }
}
