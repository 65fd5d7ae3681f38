using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GarneVo.Basic
{
	/// <summary>
	/// Different Interface Functions
	/// </summary>
	public static class InterfaceFunctions
		{
			/// <summary>
			/// A parameter that itself contains '|' is split into extra entries when unpacked.
			/// </summary>
			private const char WrapperDelimiter = '|';

			/// <summary>
			/// Gets the parameter array.
			/// </summary>
			/// <param name="lstParams">The LST parameters.</param>
			/// <returns>Returns a string list to a wrapped string list.</returns>
			public static string GetParameterArray(List<string> lstParams)
			{
				var strParams = new StringBuilder();

				var bAppendDelimit = false;
				// Null or empty entries are sent as a single space, so ["a", "", "b"] becomes "a|
				// |b" and unpacks with " " in the middle. An empty list yields an empty string.
				foreach (var param in lstParams)
				{
					if (bAppendDelimit)
					{
						strParams.Append(WrapperDelimiter);
					}
					// Übergebene Parameter werden hier gezwungenermaßen festgelegt.
					// Die von der Benutzeroberfläche übergebenen leeren Strings wurden 
					// von der Connection als solche nicht akzeptiert; deswegen :
					// Von der COnnection wird ein "False" geliefert, hat keinen weitern Auswirkungen.
					strParams.Append(string.IsNullOrEmpty(param) ? " " : param);
					bAppendDelimit = true;
				}
				return strParams.ToString();
			}

			/// <summary>
			/// Gets the parameter list.
			/// </summary>
			/// <param name="arrayParams">The array parameters.</param>
			/// <returns>Returns a wrapped string list to a string list</returns>
			public static List<string> GetParameterList(string arrayParams)
			{
				// An empty string unpacks to a list with one empty entry; null throws.
				var arrStrings = arrayParams.Split(WrapperDelimiter);
				return arrStrings.ToList();
			}
		}
}
