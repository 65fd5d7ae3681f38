/*
 * Event payload that carries a collection of graphs and a graph selection value. The constructor
 * stores the collection reference it is given, so later changes to that collection show through
 * Graph.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Events;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using System.Collections.ObjectModel;

namespace Pridanex.HRSoft.Framework.Common.Common.Events
{
    public class ArchiveSaveGraphEvent : IPridanexEvent
    {
        public ArchiveSaveGraphEvent(ObservableCollection<IActualGraph> graph, TemperatureGraphSelection graphType)
        {
            Graph = graph;
            GraphType = graphType;
        }

        /// <summary>
        /// Settable, so the collection can be replaced after the event is built.
        /// </summary>
        public ObservableCollection<IActualGraph> Graph { get; set; }

        public TemperatureGraphSelection GraphType { get; set; }
    }
}
