/*
 * Named parameter collection whose keys serve as command names. CommandNames walks the inherited
 * Parameters entries and yields each key, and Name can be set only by derived classes.
 */
using System;
using System.Collections.Generic;
using DorviTro.Core.Parameters;

namespace DorviTro.Devices
{
    public class CommandSet:ParameterCollection
    {
        #region Private Fields

        private String name = String.Empty;

        #endregion

        #region Constructor
        public CommandSet()
        {
            
        }
        #endregion

        /// <summary>
        /// The enumeration is deferred: keys are read only when a caller iterates, so commands
        /// added before iteration appear in the result.
        /// </summary>
        public IEnumerable<String> CommandNames
        {
            get
            {
                foreach (KeyValuePair<String,Object> pair in Parameters)
                yield return pair.Key;
            }
        }
     
        #region public Propoertiens

        public String Name
        {
            get
            {
                return name;
            }
            protected set
            {
                name = value;
            }
        }

        #endregion
    }
}
