/*
 * Serializable window bounds stored as four doubles: height, left and top offsets, and width.
 */
namespace Pridanex.HRSoft.Framework.Common.Common.Others.Settings.HRSoft2
{
    [System.Serializable]
    public class RPCWindowPosition
    {
        public double Height { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }
    }
}
