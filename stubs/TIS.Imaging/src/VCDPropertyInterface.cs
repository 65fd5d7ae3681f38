// Stands in for The Imaging Source's VCDPropertyInterface (the common base of the camera property interfaces).
namespace TIS.Imaging
{
    public abstract class VCDPropertyInterface
    {
    }
}
