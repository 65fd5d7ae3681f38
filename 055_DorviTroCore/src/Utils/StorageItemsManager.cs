using System;
using System.Collections.Generic;
using DorviTro.Core.ExtensionMethods;

namespace DorviTro.Core.Utils
{
	/// <summary>
	/// Singleton registry that maps configuration document names to the settings objects stored in
	/// them, each under a named node.
	/// </summary>
	public class StorageItemsManager
	{
		#region fields

		/// <summary>
		/// Actual file to access will be found as the full path
		/// </summary>
		private string fullPath = string.Empty;
		public string FullPath
		{
			get { return fullPath; }
			set
			{
				if (fullPath != null)
				{
					fullPath = value;
					// Each assignment reloads every registered item immediately.
					OnFullPathChanged();
				}
			}
		}

		/// <summary>
		/// May supply the document for a key. When it is absent or returns null, a CfgDocument at
		/// FullPath combined with the key is used.
		/// </summary>
		public Callback<string, CfgDocument> GetDocument;/// <summary>
		/// Called when the FullPath property was changed.
		/// </summary>

		private void OnFullPathChanged()
		{
			this.Load();
		}
		/// <summary>
		/// Returns a new instance of the requested CfgDocument
		/// </summary>
		private CfgDocument OnGetDocumentName(string key)
		{
			Callback<string, CfgDocument> callback = GetDocument;
			if (callback != null)
				return callback(key);
			return null;
		}

		/// <summary>
		/// Loads a document named key from FullPath
		/// Attempts to call OnGetDocumentName
		/// follows the default naming convention if the
		/// method returns null.
		/// </summary>
		private CfgDocument LoadDocument(string key)
		{
			// Attempt to use event
			CfgDocument doc = OnGetDocumentName(key);
			if (doc == null)
			{
				// Load document using default filename
				doc = new CfgDocument(System.IO.Path.Combine(FullPath, key));
			}

			Diagnostics.Trace.WriteInfo("Loading CfgDocument {0}".FormatInvariant(doc.DefaultFileName));

			doc.Load();
			return doc;
		}
		#endregion

		#region Load
		/// <summary>
		/// Loads all the components in the dictionary
		/// using the provided node.
		/// </summary>
		public void Load()
		{
			// Calling Bind or Unbind from inside an item's Load or Save changes this dictionary
			// during enumeration and throws InvalidOperationException.
			foreach(var item in this.dictionary)
			{
				// Each document is loaded once and shared by all items bound to that key.
				CfgDocument doc = LoadDocument(item.Key);
				
				foreach (var loadee in item.Value)
					loadee.Item.Load(doc.RootNode.GetNode(loadee.Node));
			}
		}
		#endregion

		#region Save method
		public event Action<string> Report;
		public event EventHandler ReportReady;

		public void Save()
		{
			foreach (var item in this.dictionary)
			{
				// Open the corresponding document - let the event figure out what it will be.
				var doc = LoadDocument(item.Key);
				int i = 1;

				foreach (var saveable in item.Value)
				{
					var report = Report;
					if(report!=null)
						report(string.Format("Saving {0}, items {1} of {2} ...", item.Key, i++, item.Value.Count));
					
					saveable.Item.Save(doc.RootNode.GetNode(saveable.Node));
				}

				Diagnostics.Trace.WriteInfo("Saving CfgDocument {0}".FormatInvariant(doc.DefaultFileName));

				doc.Save();
			}

			var reportReady = ReportReady;
			if (reportReady != null)
				reportReady(this, EventArgs.Empty);
		}
		#endregion

		#region Manager class
		public static StorageItemsManager Instance
		{
			get { return instance; }
		}

		// First string is the cfg document the storableItems should
		// be loaded/saved to. This method likely expects a relative path
		// so it must be combined with FullPath
		private Dictionary<string, List<StorableItem>>
			dictionary = new Dictionary<string, List<StorableItem>>();

		// Singleton instance
		private static StorageItemsManager
			instance = new StorageItemsManager();

		#region Subordinate Class
		// Class used in our main dictionary
		// for bookkeeping
		private class StorableItem
		{
			private IStorable item;
			public IStorable Item
			{
				get { return this.item; }
			}
			private string node;
			public string Node
			{
				get { return this.node; }
			}

			public StorableItem(IStorable item, string node)
			{
				this.item = item;
				this.node = node;
			}
		}
		#endregion

		#region Bind/Unbind methods
		public void Bind(IStorable storable, string cfgDocumentName, string nodeName)
		{
			// Unbinding first keeps an item registered once, under only its latest document and
			// node.
			this.Unbind(storable);
			List<StorableItem> items;
			if (!dictionary.TryGetValue(cfgDocumentName, out items))
			{
				items = new List<StorableItem>();
				items.Add(new StorableItem(storable, nodeName));
				dictionary.Add(cfgDocumentName, items);
			}
			else
				items.Add(new StorableItem(storable, nodeName));
		}

		public void Unbind(IStorable storable)
		{
			KeyValuePair<string, List<StorableItem>> foundItem = new KeyValuePair<string,List<StorableItem>>();
			StorableItem si = null;
			foreach (var item in this.dictionary)
			{
				var items = item.Value;
				// Items are matched with Equals, and only the first match is removed.
				si = items.Find(delegate(StorableItem match) { return match.Item.Equals(storable); });
				if (si != null)
				{
					foundItem = item;
					break;
				}
			}

			if (!string.IsNullOrEmpty(foundItem.Key))
			{
				foundItem.Value.Remove(si);
				// Empty lists are dropped so Load and Save never open a document with no items.
				if (foundItem.Value.Count == 0)
					dictionary.Remove(foundItem.Key);
			}
		}
		#endregion
		#endregion
	}
}
