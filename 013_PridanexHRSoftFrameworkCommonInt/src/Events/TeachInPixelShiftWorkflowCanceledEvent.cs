/*
 * A data-free IPridanexEvent whose type alone marks that the teach-in pixel shift workflow was
 * canceled.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events
{
    public class TeachInPixelShiftWorkflowCanceledEvent : IPridanexEvent
    {
    }
}
