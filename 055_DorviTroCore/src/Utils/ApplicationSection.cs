using System;
using System.Reflection;
using System.Xml;

namespace DorviTro.Core.Utils
{
    /// <summary>
    /// Class to manage an application section.
    /// </summary>
    internal class ApplicationSection
    {
        private const string baseTypeAttr = "baseType";
        private const string typeAttr = "type";

        private Type baseType;
        private Type instanceType;
        private volatile object instance;
        private XmlNode node;
        private object locker = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationSection"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        private ApplicationSection(XmlNode node)
        {
            this.node = node;

            XmlElement element = this.node as XmlElement;
            XmlAttribute attribute = element.Attributes[baseTypeAttr];
            // The baseType attribute is required; without it this throws NullReferenceException.
            // Type.GetType returns null for a name it cannot resolve.
            this.baseType = Type.GetType(attribute.Value);

            attribute = element.Attributes[typeAttr];
            if (attribute != null)
            {
                this.instanceType = Type.GetType(attribute.Value);
            }
            else
            {
                // With no type attribute the base type itself is instantiated.
                this.instanceType = this.baseType;
            }
        }

        /// <summary>
        /// Create an ApplicationSection.
        /// </summary>
        /// <param name="node">The node to load section from.</param>
        /// <returns>ApplicationSection object</returns>
        public static ApplicationSection Create(XmlNode node)
        {
            ApplicationSection section = null;
            XmlElement e = node as XmlElement;
            if (e != null)
            {
                // Non-element nodes such as comments give null instead of an exception.
                section = new ApplicationSection(node);
            }

            return section;
        }

        /// <summary>
        /// Gets a value indicating the base type of the object.
        /// </summary>
        /// <value>Base type of the object.</value>
        public Type BaseType
        {
            get { return baseType; }
        }

        /// <summary>
        /// Gets an instance of the object, creating it on first access.
        /// </summary>
        /// <value>Object instance.</value>
        public object Instance
        {
            get
            {
                // Double-checked lock so concurrent first reads create a single instance.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            // A public static Instance property takes precedence over
                            // construction, so a singleton is shared and is loaded with this node
                            // too.
                            object created;
                            PropertyInfo p = instanceType.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty);
                            if (p != null)
                            {
                                created = p.GetValue(null, null);
                            }
                            else
                            {
                                ConstructorInfo c = instanceType.GetConstructor(Type.EmptyTypes);
                                // Requires a public parameterless constructor; otherwise
                                // GetConstructor returns null and this throws.
                                created = c.Invoke(null);
                            }

                            IConfigurable configInstance = created as IConfigurable;
                            if (configInstance != null)
                            {
                                // Runs inside the lock, so other readers wait until loading is
                                // done. If creation yields null, creation is attempted again on
                                // the next access.
                                configInstance.Load(node);
                            }

                            instance = created;
                        }
                    }
                }

                return instance;
            }
        }
    }
}
