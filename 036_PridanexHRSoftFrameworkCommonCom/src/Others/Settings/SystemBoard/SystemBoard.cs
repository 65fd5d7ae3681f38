/*
 * Serializable system board settings that wrap only the Common value group.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.SystemBoard
{
    [System.Serializable]
    public class SystemBoard
    {
        public SystemBoardCommonValues Common { get; set; }
    }
}
