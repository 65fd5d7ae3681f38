namespace Pridanex.HRSoft.Framework.Modules.Archive.UI
{
	using System.Collections.ObjectModel;
	using System.Runtime.Serialization;

	using Common.Entities;
	using Common.Interfaces.Entities;
	using Common.Utils;
	using Framework.UI.Utils.Interfaces.TemperatureChart;

	/// <summary>
	/// Data of one workflow run as it is stored (DataContract XML) in Archive.SerializedProfile:
	/// the active profile and the measured solder and desolder graphs.
	/// </summary>
	[DataContract]
	[KnownType(typeof(PridanexProfileEntity))]
	public class WorkflowArchiveData
	{
		[DataMember]
		public ObservableCollection<IActualGraph> ActualDesolderGraphs { get; set; }

		[DataMember]
		public ObservableCollection<IActualGraph> ActualSolderGraphs { get; set; }

		[DataMember]
		public IPridanexProfileEntity ProfileToSerialize { get; set; }

		public string Serialize()
		{
			return SerializationHelper.Serialize(this);
		}
	}
}
