/*
 * Maps the role manager's HasPermission result for the named permission to Visible or Collapsed
 * for a XAML property, and writes the value again each time the role manager raises
 * PropertyChanged. ProvideValue ties one instance to one target element and property through weak
 * references. UpdateValue reads them back and sets the property either directly or through the
 * element's dispatcher. Template definitions receive the extension itself, so it runs again for
 * each templated element.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using log4net;
using Microsoft.Practices.ServiceLocation;

namespace Pridanex.HRSoft.Framework.UI.Utils.MarkupExtensions
{
    public class PermissionVisibilityExtension : MarkupExtension
    {
        #region Static Fields

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        /// <summary>
        /// Resolved once per instance; a null manager leaves every value Collapsed and subscribes
        /// to nothing.
        /// </summary>
        private readonly IPridanexRoleManager _roleManager;

        /// <summary>
        /// Weak, so a tracked element that nothing else references can be collected; UpdateValue
        /// then finds no target and does nothing.
        /// </summary>
        private WeakReference _targetObject;

        private WeakReference _targetProperty;
        #endregion

        #region Constructors and Destructors

        public PermissionVisibilityExtension()
        {
            _roleManager = ServiceLocator.Current.GetInstance<IPridanexRoleManager>();
            if (_roleManager != null)
            {
                // Every PropertyChanged from the role manager, whatever property it names, leads
                // to a new permission check.
                _roleManager.PropertyChanged += UpdateValue;
            }
        }

        ~PermissionVisibilityExtension()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Finalizing PermissionVisibilityExtension......");
            }
            if (_roleManager != null)
            {
                _roleManager.PropertyChanged -= UpdateValue;
            }
        }

        #endregion

        #region Public Properties

        [ConstructorArgument("permissionName")]
        public string PermissionName { get; set; }

        #endregion

        #region Public Methods and Operators

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            if (targetProvider == null)
            {
                return IsVisible();
            }
            // Returning the extension itself for a template's shared property holder makes WPF
            // call ProvideValue again when the template is applied to a real element.
            if (targetProvider.TargetObject.GetType().FullName == "System.Windows.SharedDp")
            {
                return this;
            }
            // This instance already tracks a live element, so a further templated element gets
            // its own tracker.
            if (_targetObject != null && _targetObject.Target != null)
            {
                return new PermissionVisibilityExtension { PermissionName = PermissionName }.ProvideValue(serviceProvider);
            }
            // Unlike the enabled variant, an instance whose earlier element has been collected
            // takes on the new element itself instead of creating another instance.
            _targetObject = new WeakReference(targetProvider.TargetObject);
            _targetProperty = new WeakReference(targetProvider.TargetProperty);

            return IsVisible();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Collapsed is returned in every case except a present role manager that grants the
        /// permission, so a hidden element also gives up its layout space.
        /// </summary>
        private object IsVisible()
        {
            Visibility vis;
            if (_roleManager != null && _roleManager.HasPermission(PermissionName))
            {
                vis = Visibility.Visible;
            }
            else
            {
                vis = Visibility.Collapsed;
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Visibility '{0}' for permission '{1}'", vis, PermissionName));
            }
            return vis;
        }

        private void UpdateValue(object sender, PropertyChangedEventArgs e)
        {
            object targetObject = _targetObject?.Target;
            object targetProperty = _targetProperty?.Target;

            if (targetObject != null)
            {
                if (targetProperty is DependencyProperty && targetObject is DependencyObject)
                {
                    var target = targetObject as DependencyObject;
                    var prop = targetProperty as DependencyProperty;
                    Action setAction = () => target.SetValue(prop, IsVisible());
                    // CheckAccess tells whether this thread owns the element; if it does not,
                    // Dispatcher.Invoke runs the set on the owning thread and waits for it to
                    // finish.
                    if (target.CheckAccess())
                    {
                        setAction();
                    }
                    else
                    {
                        target.Dispatcher.Invoke(setAction);
                    }
                }
                else
                {
                    // A target that is not a dependency property on a DependencyObject is treated
                    // as a CLR property and set through reflection.
                    var prop = targetProperty as PropertyInfo;
                    prop.SetValue(targetObject, IsVisible(), null);
                }
            }
        }
        #endregion
    }
}
