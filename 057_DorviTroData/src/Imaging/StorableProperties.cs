/*
 * Copies the public properties of an object to and from a CfgNode by reflection. The collection is
 * rebuilt from the holder's properties on every Load and Save. Properties marked XmlIgnore are
 * skipped, and each remaining one is keyed by its XmlElement name or, failing that, by its
 * property name. Load reads each key with the property's current value as the default and assigns
 * the result, while Save writes every value under the same key.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using DorviTro.Core.Utils;

namespace DorviTro.Data.Imaging {
    /// <summary>
    /// Управляет сериализацией/десериализацией содержимого указанного объекта
    /// </summary>
    public class StorableProperties : KeyedCollection<string, PropertyInfo> {

        #region Protected and private methods
        /// <summary>
        /// If an XmlElement attribute has an empty ElementName, the key falls back to the property
        /// name here.
        /// </summary>
        protected override string GetKeyForItem(PropertyInfo item) {
            string name = GetXmlNode(item);
            if(!string.IsNullOrEmpty(name))
                return name;
            else
                return item.Name;
        }

        public bool IsXmlIgnore(PropertyInfo item) {
            var isXmlIgnore = false;
            // Because inherit is false, only attributes declared on the property itself are
            // checked.
            var customAttrs = item.GetCustomAttributes(false);
            if(customAttrs != null && customAttrs.Length > 0) {
                var attr = Array.Find(customAttrs, (object v) => v is XmlIgnoreAttribute);
                isXmlIgnore = (attr != null);
            }
            return isXmlIgnore;
        }

        public string GetXmlNode(PropertyInfo item) {
            var name = item.Name;
            var customAttrs = item.GetCustomAttributes(false);
            if(customAttrs != null && customAttrs.Length > 0) {
                // The first XmlElementAttribute found supplies the name; without one, the
                // property's own name is kept.
                XmlElementAttribute attr = (XmlElementAttribute)Array.Find(customAttrs, (object v) => v is XmlElementAttribute);
                if(attr != null) {
                    name = attr.ElementName;
                }
            }
            return name;
        }


        /// <summary>
        /// filling by property info
        /// </summary>
        public void CreateFromProperteis(object propertiesHolder) {
            // resest properies
            this.Clear();
            alliases.Clear();

            // GetProperties with no flags returns public properties only, static ones included.
            var propertiesInfo = propertiesHolder.GetType().GetProperties();
            for(int i = 0; i < propertiesInfo.Length; i++) {
                bool skip = IsXmlIgnore(propertiesInfo[i]);
                if(!skip) {
                    var alias = GetKeyForItem(propertiesInfo[i]);
                    alliases.Add(propertiesInfo[i].Name, alias);
                    // KeyedCollection throws ArgumentException when two properties resolve to the
                    // same key, such as two properties tagged with the same element name.
                    this.Add(propertiesInfo[i]);
                }
            }
        }

        #endregion

        #region Public Meths
        /// <summary>
        /// Maps each property name to its storage key and is refilled together with the collection.
        /// </summary>
        private Dictionary<string, string> alliases = new Dictionary<string, string>();
        /// <summary>
        /// Загрузка параметров из конфига visualizer
        /// </summary>
        /// <param name="node"></param>
        /// <param name="propertiesHolder"></param>
        public void Load(CfgNode node, object propertiesHolder) {
            CreateFromProperteis(propertiesHolder);

            foreach(var p in this) {
                object v = null;
                var alias = alliases.ContainsKey(p.Name) ? alliases[p.Name] : p.Name;
                // The property's current value goes along with the alias. Load reads under the
                // alias and Save writes under GetKeyForItem, and the two agree.
                v = node.GetValue<object>(alias, p.GetValue(propertiesHolder, null));
                // The value is assigned even when the key is absent; in that case the property
                // simply gets its own current value back.
                p.SetValue(propertiesHolder, v,null);
            }
        }

        /// <summary>
        /// Сохранение параметров в конфиг visualizer
        /// </summary>
        /// <param name="node"></param>
        /// <param name="propertiesHolder"></param>
        public void Save(CfgNode node, object propertiesHolder) {
            // refill current info
            CreateFromProperteis(propertiesHolder);
            foreach(var p in this) {
                // Values are read after the rebuild, so each one is stored under the key computed
                // from the holder's current attributes.
                object v = p.GetValue(propertiesHolder, null);
                node.SetValue<object>(GetKeyForItem(p), v);
            }
        }
        #endregion
    }
}
