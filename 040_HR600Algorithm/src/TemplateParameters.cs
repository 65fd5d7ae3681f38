/*
 * Holds a rectangle (X, Y, Width, Height) and a LightIdx as named entries in the inherited
 * Parameters store, with typed properties that read by key and write through UpdateParameter. Save
 * and Load turn a path into a CfgDocument and hand its root node to the inherited node-based Save
 * and Load.
 */
using System.IO;
using DorviTro.Core.Parameters;
using DorviTro.Core.Utils;

namespace HR600Algorithm
{
    public class TemplateParameters : ParameterCollection
	{
		public struct ParameterNames
		{
			public const string X = "X";
			public const string Y = "Y";
			public const string Width = "Width";
			public const string Height = "Height";
			public const string LightIdx = "LightIdx";
		}

		/// <summary>
		/// Every key is added here so the property getters always find it; LightIdx starts at -1
		/// while the other four start at 0.
		/// </summary>
		public TemplateParameters()
		{
			Parameters.Add(ParameterNames.X, 0);
			Parameters.Add(ParameterNames.Y, 0);
			Parameters.Add(ParameterNames.Width, 0);
			Parameters.Add(ParameterNames.Height, 0);
			Parameters.Add(ParameterNames.LightIdx, -1);
		}

		public int X
		{
			// The (int) cast unboxes, so the entry must hold a boxed int; a value of any other
			// numeric type stored under this key would throw InvalidCastException.
			get { return (int)Parameters[ParameterNames.X]; }
			set { this.UpdateParameter(ParameterNames.X, value); }
		}
		public int Y
		{
			get { return (int)Parameters[ParameterNames.Y]; }
			set { this.UpdateParameter(ParameterNames.Y, value); }
		}
		public int Width
		{
			get { return (int)Parameters[ParameterNames.Width]; }
			set { this.UpdateParameter(ParameterNames.Width, value); }
		}
		public int Height
		{
			get { return (int)Parameters[ParameterNames.Height]; }
			set { this.UpdateParameter(ParameterNames.Height, value); }
		}
		public int LightIdx
		{
			get { return (int)Parameters[ParameterNames.LightIdx]; }
			set { this.UpdateParameter(ParameterNames.LightIdx, value); }
		}

		public void Save(string path)
		{
			FileInfo fi = new FileInfo(path);
			CfgDocument configFile = new CfgDocument(fi.FullName);
			Save(configFile.RootNode);
			configFile.Save();
		}

		public void Load(string path)
		{
			FileInfo fi = new FileInfo(path);
			CfgDocument configFile = new CfgDocument(fi.FullName);
			configFile.Load();
			Load(configFile.RootNode);
		}
    }
}
