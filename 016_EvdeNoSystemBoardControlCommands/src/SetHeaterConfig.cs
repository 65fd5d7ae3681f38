/*
 * Holds a heater configuration and adds it as the command's parameter; Clone builds a new command
 * with a clone of the configuration, or with null when none is set.
 */
using EvdeNo.Common.Commands;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.SystemBoardControl.Commands
{
    public class SetHeaterConfig : PridanexCommand
    {
        #region Public Members

        public IPridanexHeaterConfig HeaterConfig { get; set; }

        #endregion

        #region Public Methods

        public SetHeaterConfig()
        {
            // Runs before any initializer, so HeaterConfig is still null when it is added.
            Parameters.Add(HeaterConfig);
        }

        public override IPridanexCommand Clone()
        {
            var cmd = new SetHeaterConfig
            {
                HeaterConfig = HeaterConfig != null ? HeaterConfig.Clone() : null,
            };
            return cmd;
        }

        #endregion
    }
}
