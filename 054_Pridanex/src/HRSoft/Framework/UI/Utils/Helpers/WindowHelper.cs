/*
 * Clamps a saved window placement, passed and returned as left, top, height and width, so that it
 * fits a virtual screen measured from the origin 0,0.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Pridanex.HRSoft.Framework.UI.Utils.Extensions;
using log4net;

namespace Pridanex.HRSoft.Framework.UI.Utils.Helpers
{
    public static class WindowHelper
    {
        #region Static Fields

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Height and width are capped at the virtual screen's size first. If the original top plus
        /// half the original height passes the screen height, the window is moved up to end at the
        /// bottom: on a 1080 high screen, top 900 and height 400 give 1100, so top becomes 680.
        /// Left works the same way, and a negative original top or left is then set to 0, which
        /// overrides the earlier move.
        /// </summary>
        public static Tuple<double, double, double, double> FitSizes(Tuple<double, double, double, double> sizes)
        {
            double left = sizes.Item1;
            double top = sizes.Item2;
            double height = sizes.Item3;
            double width = sizes.Item4;

            if (sizes.Item3 > SystemParameters.VirtualScreenHeight)
            {
                height = SystemParameters.VirtualScreenHeight;
            }

            if (sizes.Item4 > SystemParameters.VirtualScreenWidth)
            {
                width = SystemParameters.VirtualScreenWidth;
            }

            if (sizes.Item2 + sizes.Item3 / 2 > SystemParameters.VirtualScreenHeight)
            {
                top = SystemParameters.VirtualScreenHeight - height;
            }

            if (sizes.Item1 + sizes.Item4 / 2 > SystemParameters.VirtualScreenWidth)
            {
                left = SystemParameters.VirtualScreenWidth - width;
            }

            if (sizes.Item2 < 0)
            {
                top = 0;
            }
            if (sizes.Item1 < 0)
            {
                left = 0;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Resume the window size and position from last close, left'{0}', top '{1}', height '{2}', width '{3}'", left, top, height, width));
            }

            return Tuple.Create(left, top, height, width);
        }
        #endregion
    }
}
