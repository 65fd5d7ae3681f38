/*
 * Name-keyed parameter collection whose indexer is a plain pass-through to the base one; its
 * camera reference is untyped and never set here.
 */
using DorviTro.Core.Parameters;

namespace DorviTro.Devices.Cameras
{
    public class CameraParameters : ParameterCollection
    {
        /// <summary>
        /// Reference of camera
        /// </summary>
        protected object camera;

        public new object this[string parameterName]
        {
            get { return base[parameterName]; }
            set { base[parameterName] = value; }
        }
    }
}
