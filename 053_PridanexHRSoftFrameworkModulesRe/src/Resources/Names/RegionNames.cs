/*
 * A single Prism region name constant whose value equals its identifier.
 */
namespace Pridanex.HRSoft.Framework.Modules.Rework.Resources.Names
{
    public static class RegionNames
    {
        public const string WorkflowContentRegion = "WorkflowContentRegion";
    }
}
