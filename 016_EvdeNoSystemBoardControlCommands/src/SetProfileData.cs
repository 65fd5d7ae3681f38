/*
 * Wraps a profile and a desolder flag as a command whose two parameters are those values in that
 * order; Clone builds a new command from the profile's own Clone and the same flag.
 */
#region Using Directives

using EvdeNo.Common.Commands;
using EvdeNo.Common.Interfaces;

#endregion Using Directives

namespace EvdeNo.SystemBoardControl.Commands {
    public class SetProfileData : PridanexCommand {
        public SetProfileData(IPridanexProfile profile, bool useForDesolder) {
            this.Profile = profile;
            this.UseForDesolder = useForDesolder;
            // Parameters keeps the values given here; later assignments to Profile or
            // UseForDesolder do not change it.
            this.Parameters.Add(this.Profile);
            this.Parameters.Add(this.UseForDesolder);
        }

        #region Properties

        public IPridanexProfile Profile { get; set; }

        public bool UseForDesolder { get; set; }

        #endregion Properties

        #region Methods

        public override IPridanexCommand Clone() {
            return new SetProfileData(this.Profile.Clone(), this.UseForDesolder);
        }

        #endregion Methods
    }
}
