namespace DorviTro.Core.Windows.Forms
{
	partial class Command
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (object boundObject in new System.Collections.Generic.List<object>(this.bindings.Keys))
					this.Unbind(boundObject);
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
