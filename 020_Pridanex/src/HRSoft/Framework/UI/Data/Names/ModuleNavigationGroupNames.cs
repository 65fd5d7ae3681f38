/*
 * Three navigation group names, whose values differ from the constant names.
 */
namespace Pridanex.HRSoft.Framework.UI.Data.Names
{
    public class ModuleNavigationGroupNames
    {
        public const string FirstGroup = "Group1";
        public const string SecondGroup = "Group2";
        public const string ThirdGroup = "Group3";
    }
}
