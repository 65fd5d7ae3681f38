/*
 * Declares an empty class, internal by default, that has no fields, methods or behavior.
 */
namespace DorviTro.Devices.Cameras
{
    class UEyeToEnumConverter
    {

    }
}
