/*
 * Supplies a boolean from the role manager's HasPermission check for the named permission to a
 * XAML property, and writes a fresh value into that property whenever the role manager raises
 * PropertyChanged. ProvideValue records the target element and property through weak references on
 * first use. UpdateValue later reads them back and sets the new result, going through the
 * element's dispatcher when it is called from another thread. Inside templates the extension
 * returns itself so that it is evaluated again for each templated element, and each extra element
 * gets its own instance, because one instance tracks only one target.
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
    public class PermissionEnabledExtension : MarkupExtension
    {
        #region Static Fields

        /// <summary>
        /// Logger for this class
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Fields

        /// <summary>
        /// A null manager makes every result false and skips the subscription.
        /// </summary>
        private readonly IPridanexRoleManager _roleManager;

        /// <summary>
        /// Weak, so the extension does not keep its element alive; once the element is collected,
        /// UpdateValue does nothing.
        /// </summary>
        private WeakReference _targetObject;

        private WeakReference _targetProperty;
        #endregion

        #region Constructors and Destructors

        public PermissionEnabledExtension()
        {
            _roleManager = ServiceLocator.Current.GetInstance<IPridanexRoleManager>();
            if (_roleManager != null)
            {
                // Every PropertyChanged, whatever property it names, re-evaluates the permission
                // for the tracked target.
                _roleManager.PropertyChanged += UpdateValue;
            }
        }

        public PermissionEnabledExtension(string permissionName)
            : this()
        {
            this.PermissionName = permissionName;
        }

        ~PermissionEnabledExtension()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Finalizing PermissionEnabledExtension......");
            }
            if (_roleManager != null)
            {
                _roleManager.PropertyChanged -= UpdateValue;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Lets XAML pass the permission name positionally, matching the one-argument constructor.
        /// </summary>
        [ConstructorArgument("permissionName")]
        public string PermissionName { get; set; }

        #endregion

        #region Public Methods and Operators

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            if (targetProvider == null)
            {
                return IsEnabled();
            }
            // For a template's shared property holder the extension returns itself, so WPF calls
            // ProvideValue again for each templated element.
            if (targetProvider.TargetObject.GetType().FullName == "System.Windows.SharedDp")
            {
                return this;
            }
            // Each further target gets its own extension, so every element keeps being updated.
            if (_targetObject != null)
            {
                return new PermissionEnabledExtension(PermissionName).ProvideValue(serviceProvider);
            }
            // _targetObject is still null here, so this runs once per instance; later targets go
            // to new instances even after the first element has been collected.
            _targetObject = new WeakReference(targetProvider.TargetObject);
            _targetProperty = new WeakReference(targetProvider.TargetProperty);

            return this.IsEnabled();
        }

        #endregion

        #region Methods

        private object IsEnabled()
        {
            bool hasPermission = _roleManager != null && _roleManager.HasPermission(PermissionName);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(string.Format("Permission '{0}' is enabled '{1}'.", PermissionName, hasPermission));
            }
            return hasPermission;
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
                    Action setAction = () => target.SetValue(prop, IsEnabled());
                    if (target.CheckAccess())
                    {
                        setAction();
                    }
                    else
                    {
                        // Invoke waits until the owning thread has set the value.
                        target.Dispatcher.Invoke(setAction);
                    }
                }
                else
                {
                    var prop = targetProperty as PropertyInfo;
                    prop.SetValue(targetObject, IsEnabled(), null);
                }
            }
        }
        #endregion
    }
}
