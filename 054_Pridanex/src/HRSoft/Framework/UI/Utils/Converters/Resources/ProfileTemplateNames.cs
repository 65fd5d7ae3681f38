/*
 * Holds the display names of eight profile templates as constants: four LF basic and four SnPb
 * basic, each in bended once, bended twice, linear and soak zone forms, with the exact dashes and
 * spacing shown.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Converters.Resources
{
    public static class ProfileTemplateNames
    {
        public const string LFBasicBendedOnce = "LF basic – bended once";
        public const string LFBasicBendedTwice = "LF basic– bended twice";
        public const string LFBasiclinear = "LF basic – linear";
        public const string LFBasicSoakzone = "LF basic- soak zone";
        public const string SnPbBasic_BendedOnce = "SnPb basic – bended once";
        public const string SnpbBasicBendedTwice = "SnPb basic – bended twice";
        public const string SnPbBasiclinear = "SnPb basic - linear";
        public const string SnpbBasicSoakZone = "SnPb basic – soak zone";
    }
}
