// Stands in for The Imaging Source's VCDSwitchProperty: an on/off camera property.
namespace TIS.Imaging
{
    public class VCDSwitchProperty : VCDPropertyInterface
    {
        public bool Switch { get; set; }
    }
}
