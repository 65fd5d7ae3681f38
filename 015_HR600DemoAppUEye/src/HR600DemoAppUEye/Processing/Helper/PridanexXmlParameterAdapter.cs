using System;
using System.Collections.Generic;
using EvdeNo.Common.FromBase;

namespace HR600DemoAppUEye.Processing.Helper
{
    /// <summary>
    /// Wraps one PridanexXmlParameter and hands out a cached section object per section name.
    /// </summary>
    internal class PridanexXmlParameterAdapter
    {
        private PridanexXmlParameter _parameter;

        public PridanexXmlParameterAdapter() : this(null) { }
        
        public PridanexXmlParameterAdapter(PridanexXmlParameter parameter)
        {
            // Null is replaced by a new empty PridanexXmlParameter, so PridanexParameter never
            // returns null.
            if (parameter == null)
            {
                _parameter = new PridanexXmlParameter();
            }
            else
            {
                _parameter = parameter;
            }
        }

        public PridanexXmlParameter PridanexParameter
        {
            get { return _parameter; }
        }
        
        private Dictionary<string, PridanexXmlParameterAdapterSection> _sections = new Dictionary<string, PridanexXmlParameterAdapterSection>();
        private volatile object _sectionLock = new object();

        /// <summary>
        /// The same name always yields the same section instance. Lookup and add both run inside
        /// the lock, so no thread reads the dictionary while another adds to it.
        /// </summary>
        public PridanexXmlParameterAdapterSection GetSection(string sectionName)
        {
            lock (_sectionLock)
            {
                if (!_sections.ContainsKey(sectionName))
                {
                    _sections[sectionName] = new PridanexXmlParameterAdapterSection(this, sectionName);
                }
                return _sections[sectionName];
            }
        }
    }

    internal class PridanexXmlParameterAdapterSection
    {
        public PridanexXmlParameterAdapterSection(PridanexXmlParameterAdapter parameter, string section)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter", "Cannot create parameter section, parameter is null");
            }
            // Null, empty or whitespace-only names throw here, so nothing is cached for them.
            if (string.IsNullOrWhiteSpace(section))
            {
                throw new ArgumentNullException("section", "Cannot create parameter section, section is null or empty");
            }

            Parameter = parameter;
            Section = section;
        }

        public PridanexXmlParameterAdapter Parameter { get; private set; }
        public string Section { get; private set; }

        public T Get<T>(string name, T defaultValue)
        {
            return PridanexXmlHelper.LoadParameter(Parameter.PridanexParameter, Section, name, defaultValue);
        }

        public void GetRef<T>(string name, ref T value)
        {
            PridanexXmlHelper.LoadParameterRef(Parameter.PridanexParameter, Section, name, ref value);
        }

        /// <summary>
        /// Uses the lenient readers, which return defaults without the strict write-back behaviour.
        /// </summary>
        public T GetSafe<T>(string name, T defaultValue)
        {
            return PridanexXmlHelper.LoadParameterNoException(Parameter.PridanexParameter, Section, name, defaultValue);
        }
    }
}
