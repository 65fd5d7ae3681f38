namespace Pridanex.Modbus.Devices.Simulation
{
    using Pridanex.Modbus.Devices.Constants;

    public partial class VirtualHr600
    {
        /// <summary>
        /// Profile kinds set by the bake modes; they follow the work profiles
        /// VirtualHr600Constants.SOLDER_PROFIL (0) and DESOLDER_PROFIL (1).
        /// </summary>
        public enum ProfilTypes
        {
            Bake = VirtualHr600Constants.DESOLDER_PROFIL + 1,
            BakeOscill
        }
    }
}
