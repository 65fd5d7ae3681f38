#region

using System;
using System.Collections.Generic;
using DorviTro.Core.Diagnostics;
using DorviTro.Core.Utils;

#endregion

namespace DorviTro.Core.Parameters
{
    /// <summary>
    /// Class for assuming the lists in our app.
    /// </summary>
#if INTERNALS
    internal class ParameterCollection : IStorable
#else
    public class ParameterCollection : IStorable
#endif
    {
        /// <summary>
        /// The Dictionary of the parameters.
        /// </summary>
        private Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// The event that is invoke after modification.
        /// </summary>
        public event EventHandler<EventParameterArg> ParameterChanged;

        /// <summary>
        /// The event that is invoke before modification to check if the parameter could be modified.
        /// </summary>
        public event EventHandler<EventParameterArg> ParameterChanging;

        /// <summary>
        /// Gets the number of the parameters.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return parameters.Count; }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        protected Dictionary<string, object> Parameters
        {
            get
            {
                return parameters;
            }
        }

        /// <summary>
        /// Gets or sets the value with the specified name.
        /// </summary>
        public object this[string name]
        {
            get
            {
                return parameters[name];
            }

            set
            {
                UpdateParameter(name, value);
            }
        }

        /// <summary>
        /// Find if exit a parameter key already exit with the specified name.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="param">The output <see cref="KeyValuePair"/>.</param>
        /// <returns>Element exist.</returns>
        public bool FindParameter(string name, out KeyValuePair<string, object> param)
        {
            param = new KeyValuePair<string, object>();
            foreach (KeyValuePair<string, object> p in parameters)
            {
                if (String.Compare(p.Key, name, true) == 0)
                {
                    param = p;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the parameter value with the specified name.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <returns>Parameter value.</returns>
        public object GetValue(string name)
        {
            KeyValuePair<string, object> v = new KeyValuePair<string, object>();
            if (FindParameter(name, out v))
            {
                return v.Value;
            }

            return null;
        }

        /// <summary>
        /// Gets the name by value with the specified name.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Value name if exist or null.</returns>
        public string GetNameByValue(string value)
        {
            foreach (KeyValuePair<string, object> p in parameters)
            {
                if (p.Value.GetType().IsClass)
                {
                    string v = p.Value as string;
                    if ((v != null) && String.Compare(v, value, true) == 0)
                    {
                        return p.Key;
                    }
                }
            }

            return (null);
        }

        /// <summary>
        /// Copy parameter from one ParameterCollection to another ie. this to another ParameterCollection.
        /// </summary>
        /// <param name="dst">The parameter collection destination.</param>
        public void CopyTo(ParameterCollection dst)
        {
            try
            {
                foreach (var p in parameters)
                {
                    var pClone = p.Value as ICloneable;
                    if (pClone != null)
                    {
                        dst[p.Key] = pClone.Clone();
                    }
                    else
                    {
                        dst[p.Key] = p.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }
        }

        /// <summary>
        /// Called when a parameter is about to change; any handler can reject the change.
        /// </summary>
        /// <param name="eventParam">The event parameter arg that need to be change.</param>
        protected void OnParameterChanging(EventParameterArg eventParam)
        {
            eventParam.Accepted = true;

            if (ParameterChanging != null)
            {
                foreach (EventHandler<EventParameterArg> d in ParameterChanging.GetInvocationList())
                {
                    d(this, eventParam);
                    if (!eventParam.Accepted)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [parameter changed].
        /// </summary>
        /// <param name="eventParam">The <see cref="DorviTro.Core.Parameters.EventParameterArg"/> instance containing the event data.</param>
        protected void OnParameterChanged(EventParameterArg eventParam)
        {
            if (ParameterChanged != null)
            {
                ParameterChanged(this, eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected void UpdateParameter(string name, double value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);

            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected void UpdateParameter(string name, int value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);

            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected void UpdateParameter(string name, uint value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);

            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected void UpdateParameter(string name, short value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);

            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected void UpdateParameter(string name, ushort value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);
            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected void UpdateParameter(string name, bool value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);

            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name of value.</param>
        /// <param name="value">The parameter value.</param>
        protected void UpdateParameter(string name, object value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);

            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Updates the parameter.
        /// </summary>
        /// <param name="name">The name of value.</param>
        /// <param name="value">The parameter value.</param>
        protected void UpdateParameter(string name, float value)
        {
            EventParameterArg eventParam = new EventParameterArg(name, value);

            OnParameterChanging(eventParam);

            if (eventParam.Accepted)
            {
                this.Parameters[name] = value;
                OnParameterChanged(eventParam);
            }
        }

        /// <summary>
        /// Load setting from the node selected.
        /// </summary>
        /// <param name="node">The node with the settings.</param>
        public virtual void Load(CfgNode node)
        {
            if (node != null)
            {
                string[] keys = new string[parameters.Count];
                this.parameters .Keys.CopyTo(keys, 0);

                try
                {
                    foreach (string key in keys)
                    {
                        this[key] = node.GetValue(key, this.parameters[key]);
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write(ex);
                }
            }
        }

        /// <summary>
        /// Safe call.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns>True if the action execute succesfully. False if there is an error.</returns>
        protected bool SafeCall(Callback action)
        {
            bool success = false;

            try
            {
                action();
                success = true;

            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }

            return success;
        }

        /// <summary>
        /// Save the node selected in file.
        /// </summary>
        /// <param name="node">The node where will be saved the settings.</param>
        public virtual void Save(CfgNode node)
        {
            if (node != null)
            {
                foreach (var parameter in parameters)
                {
                    node.SetValue(parameter.Key, parameter.Value);
                }
            }
        }

        /// <summary>
        /// Gets the names of all parameters.
        /// </summary>
        /// <returns>The parameter names.</returns>
        public string[] GetKeys()
        {
            var keys = new string[parameters.Count];
            this.parameters.Keys.CopyTo(keys, 0);
            return keys;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="val">The val.</param>
        public void SetValue(string key, object val)
        {
            if (parameters.ContainsKey(key))
            {
                UpdateParameter(key, val);
            }
        }
    }
}
