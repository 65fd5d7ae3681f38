/*
 * Controller singleton for image processing that derives from PridanexController. Instance creates
 * the one object lazily on first access, and the protected constructor blocks creation from
 * outside this class or subclasses. Init and the connection methods touch no hardware: they only
 * set the base class Initialized and Connected flags and report success.
 */
using System.Collections.Generic;
using System.Reflection;
using EvdeNo.Common;
using EvdeNo.Common.Interfaces;
using log4net;

namespace ImageProcessingControl
{
    public class ImageProcessingController : PridanexController
    {
        #region Eigenschaften

             private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            /// <summary>
            /// Stays null until Instance is first read.
            /// </summary>
            private static IPridanexController _instance;
            internal readonly List<IPridanexCommand> _allCommands = new List<IPridanexCommand>();

        #endregion


        #region Konstruktoren

            protected ImageProcessingController()
            {
            }

            /// <summary>
            /// The null-coalescing assignment creates the controller on first read and returns the
            /// same object afterwards.
            /// </summary>
            public static IPridanexController Instance { get { return _instance ?? (_instance = new ImageProcessingController()); } }

        #endregion


        /// <summary>
        /// Always succeeds, since it only sets the flag it then returns.
        /// </summary>
        public override bool Init()
        {
            Initialized = true;
            return Initialized;
        }
        
        public override bool StartConnection()
        {
            Connected = true;
            return true;
        }

        /// <summary>
        /// Clears Connected and reports success even if no connection was started.
        /// </summary>
        public override bool StopConnection()
        {
            Connected = false;
            return true;
        }
    }
}
