using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common
{
	/// <summary>
	/// Holds the information for mapping the tablerecord to the outsideworld and reverse.
	/// </summary>
	public class PridanexSettings : IPridanexSettings
	{
		#region Properties

		public string Code { get; set; }

		public string Value01 { get; set; }

		public string Value02 { get; set; }

		public string Value03 { get; set; }

		public string Value04 { get; set; }

		public string Value05 { get; set; }

		public string Value06 { get; set; }

		public string Value07 { get; set; }

		public string Value08 { get; set; }

		public string Value09 { get; set; }

		public string Value10 { get; set; }

		public string Value11 { get; set; }

		public string Value12 { get; set; }

		#endregion

		#region Override

		/// <summary>
		/// The setting contains valid data
		/// </summary>
		/// <value>
		/// true if [has valid data]; otherwise, false.
		/// </value>
		public bool HasValidData
		{
			get { 
				// Only Code and Value01 are required. IsNullOrEmpty accepts whitespace-only
				// values, unlike the name check in PridanexUser.
				bool hasValidData = !string.IsNullOrEmpty(Code);
				hasValidData = hasValidData && !string.IsNullOrEmpty(Value01);

				return hasValidData; 
			}
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			// Returns null when Code is not set.
			return Code;
		}
		#endregion

	}
}
