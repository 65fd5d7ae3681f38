using System;
using System.ComponentModel;
using System.Xml;

namespace DorviTro.Core.Utils
{
    /// <summary>
    /// A node of a <see cref="CfgDocument"/>: an XML element whose child elements are sub-nodes
    /// or values (the element's text, written with the invariant culture).
    /// </summary>
    public class CfgNode
    {
        private readonly XmlElement element;

        public CfgNode(XmlElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// The XML element behind this node.
        /// </summary>
        public XmlElement Item
        {
            get { return this.element; }
        }

        /// <summary>
        /// Returns the sub-node with the given name, creating it when it does not exist.
        /// </summary>
        public CfgNode GetNode(string name)
        {
            return new CfgNode(this.FindElement(name) ?? this.AddElement(name));
        }

        /// <summary>
        /// Returns the sub-node with the given name, or null when it does not exist.
        /// </summary>
        public CfgNode FindNode(string name)
        {
            XmlElement child = this.FindElement(name);
            return child != null ? new CfgNode(child) : null;
        }

        /// <summary>
        /// Reads the value stored under key, converted to the type of defaultValue (or T when it
        /// is null); a missing entry gives defaultValue.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            XmlElement child = this.FindElement(key);
            if (child == null)
            {
                return defaultValue;
            }

            Type type = defaultValue != null ? defaultValue.GetType() : typeof(T);
            if (type == typeof(string) || type == typeof(object))
            {
                return (T)(object)child.InnerText;
            }

            return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(child.InnerText);
        }

        /// <summary>
        /// Stores value under key, replacing an earlier value.
        /// </summary>
        public void SetValue<T>(string key, T value)
        {
            XmlElement child = this.FindElement(key) ?? this.AddElement(key);
            child.InnerText = value == null ? string.Empty : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        /// <summary>
        /// Returns the attribute's value, or null when the node has no such attribute.
        /// </summary>
        public string GetAttributeValue(string name)
        {
            return this.GetAttributeValue(name, null);
        }

        public string GetAttributeValue(string name, string defaultValue)
        {
            return this.element.HasAttribute(name) ? this.element.GetAttribute(name) : defaultValue;
        }

        public void SetAttributeValue(string name, string value)
        {
            this.element.SetAttribute(name, value);
        }

        private XmlElement FindElement(string name)
        {
            foreach (XmlNode child in this.element.ChildNodes)
            {
                if (child is XmlElement && child.Name == name)
                {
                    return (XmlElement)child;
                }
            }

            return null;
        }

        private XmlElement AddElement(string name)
        {
            return (XmlElement)this.element.AppendChild(this.element.OwnerDocument.CreateElement(name));
        }
    }
}
