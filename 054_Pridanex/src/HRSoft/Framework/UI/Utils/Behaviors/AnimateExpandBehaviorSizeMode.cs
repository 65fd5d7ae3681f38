/*
 * Lists four sizing modes for an animate-expand behavior.
 */
namespace Pridanex.HRSoft.Framework.UI.Utils.Behaviors
{
    public enum AnimateExpandBehaviorSizeMode
    {
        Parent,
        Infinite,
        InfiniteWidth,
        InfiniteHeight
    }
}
