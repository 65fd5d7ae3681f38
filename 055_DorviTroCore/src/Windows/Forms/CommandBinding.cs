/*
 * Pushes command state (caption, description, image, checked, enabled, visible) onto UI objects
 * and finds the event that fires the command. A static table holds one shared binding per
 * registered type, and GetCommandBinding walks an object's base-type chain to the nearest
 * registered entry. That chain always reaches Object, whose binding sets properties by name
 * through TypeDescriptor. Per-object CustomCommandBinding instances register themselves in a
 * shared dictionary when constructed and are checked before the type table. Each typed subclass
 * sets properties directly when the object is of its type, and otherwise defers to its base class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace DorviTro.Core.Windows.Forms
{
	/// <summary>
	/// Default binding, registered for Object. Each setter looks up a property by name, ignoring
	/// case, and sets it only if it exists, so an object without that property is left unchanged.
	/// </summary>
	public class CommandBinding
	{
		/// <summary>
		/// One stateless instance per registered type, shared by every object that resolves to that
		/// type.
		/// </summary>
		private static Dictionary<Type, CommandBinding> knownBindings;
		/// <summary>
		/// Keyed by the bound object itself. It is created lazily by either
		/// GetCommandBinding(Object) or the CustomCommandBinding constructor, whichever runs first,
		/// and nothing here ever removes an entry.
		/// </summary>
		protected static Dictionary<Object, CustomCommandBinding> customBindings = null;

		/// <summary>
		/// Registering Object gives every class type a match, because each class chain ends at
		/// Object. More specific types such as ToolStripButton get their own entries beside their
		/// parent's, so a lookup stops at the more specific binding.
		/// </summary>
		static CommandBinding()
		{
			CommandBinding.knownBindings = new Dictionary<Type, CommandBinding>();
			knownBindings[typeof(Object)] = new CommandBinding();
			knownBindings[typeof(Control)] = new ControlCommandBinding();
			knownBindings[typeof(Button)] = new ButtonCommandBinding();
			knownBindings[typeof(ToolBarButton)] = new ToolBarButtonCommandBinding();
            knownBindings[typeof(MenuItem)] = new MenuItemCommandBinding();
			knownBindings[typeof(ToolStripItem)] = new ToolStripItemCommandBinding();
			knownBindings[typeof(ToolStripButton)] = new ToolStripButtonCommandBinding();
			knownBindings[typeof(ToolStripMenuItem)] = new ToolStripMenuItemCommandBinding();
		}

		/// <summary>
		/// Walks from the given type up through BaseType until a registered binding is found. For
		/// example, Label is not registered, so the loop moves to Control and returns
		/// ControlCommandBinding. A class derived from ToolStripButton resolves to
		/// ToolStripButtonCommandBinding after one step. The assert states that the chain must not
		/// run out before a match is found.
		/// </summary>
		public static CommandBinding GetCommandBinding(System.Type type)
		{
			CommandBinding result = null;

			do
			{
				// On a miss, TryGetValue leaves result null, so the loop continues with the base
				// type. On a hit the type is not advanced and the loop exits.
				if (!CommandBinding.knownBindings.TryGetValue(type, out result))
				{
					type = type.BaseType;
					System.Diagnostics.Debug.Assert(type != null);
				}
			}
			while (result == null);

			return result;
		}

		/// <summary>
		/// A CustomCommandBinding registered for this exact object takes priority. Otherwise the
		/// shared binding for the object's runtime type is returned. A null argument throws
		/// ArgumentNullException.
		/// </summary>
		public static CommandBinding GetCommandBinding(Object boundObject)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}

			// Lazy creation mirrors the constructor of CustomCommandBinding, so either may run
			// first.
			if (customBindings == null)
			{
				customBindings = new Dictionary<Object, CustomCommandBinding>();
			}

			CustomCommandBinding customBinding;
			if (customBindings.TryGetValue(boundObject, out customBinding))
			{
				return customBinding;
			}

			return GetCommandBinding(boundObject.GetType());
		}

		/// <summary>
		/// The internal constructor limits creation to this assembly, where the static table holds
		/// the shared instances.
		/// </summary>
		internal CommandBinding()
		{	}


		/// <summary>
		/// Reflection fallback that maps the caption to a property named "Text".
		/// </summary>
		protected internal virtual void SetCaption(Object boundObject, string caption)
		{
			System.ComponentModel.PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(boundObject).Find("Text", true);

			if (p != null)
			{
				p.SetValue(boundObject, caption);
			}
		}

		/// <summary>
		/// Maps the description to a property named "ToolTipText".
		/// </summary>
		protected internal virtual void SetDescription(Object boundObject, string description)
		{
			System.ComponentModel.PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(boundObject).Find("ToolTipText", true);

			if (p != null)
			{
				p.SetValue(boundObject, description);
			}
		}

		/// <summary>
		/// Maps the image to a property named "Image"; a null image is passed through as is.
		/// </summary>
		protected internal virtual void SetImage(Object boundObject, System.Drawing.Image image)
		{
			System.ComponentModel.PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(boundObject).Find("Image", true);

			if (p != null)
			{
				p.SetValue(boundObject, image);
			}
		}

		/// <summary>
		/// The bool is passed as an object to SetValue on whatever property named "Checked" is
		/// found.
		/// </summary>
		protected internal virtual void SetChecked(Object boundObject, bool isChecked)
		{
			System.ComponentModel.PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(boundObject).Find("Checked", true);

			if (p != null)
			{
				p.SetValue(boundObject, isChecked);
			}
		}

		protected internal virtual void SetEnabled(Object boundObject, bool enabled)
		{
			System.ComponentModel.PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(boundObject).Find("Enabled", true);

			if (p != null)
			{
				p.SetValue(boundObject, enabled);
			}
		}

		protected internal virtual void SetVisible(Object boundObject, bool visible)
		{
			System.ComponentModel.PropertyDescriptor p = System.ComponentModel.TypeDescriptor.GetProperties(boundObject).Find("Visible", true);

			if (p != null)
			{
				p.SetValue(boundObject, visible);
			}
		}

		/// <summary>
		/// Accepts the type's default event only when its delegate type is exactly EventHandler. A
		/// default event of any other delegate type, or no default event at all, yields null.
		/// </summary>
		protected internal virtual System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
		{
			System.ComponentModel.EventDescriptor ed = System.ComponentModel.TypeDescriptor.GetDefaultEvent(boundObject);
			if (ed != null && ed.EventType == typeof(EventHandler))
			{
				return ed;
			}
			return null;
		}
	}

	/// <summary>
	/// Per-object binding that redirects individual command properties to any suitably typed
	/// property, and the action to any EventHandler event. Anything not redirected falls through to
	/// the shared binding for the object's type. Constructing one registers it as that object's
	/// binding and replaces any earlier custom binding for the same object.
	/// </summary>
	public class CustomCommandBinding : CommandBinding
	{
		/// <summary>
		/// Holds only keys bound through BindProperty; a missing key means the base binding is used
		/// for it.
		/// </summary>
		Dictionary<Command.CommandPropertyKey, System.ComponentModel.PropertyDescriptor> propDescriptors =
			new Dictionary<Command.CommandPropertyKey, System.ComponentModel.PropertyDescriptor>();
		System.ComponentModel.EventDescriptor actionEventDescriptor;
		/// <summary>
		/// Resolved through the type lookup rather than the per-object lookup, so this is always a
		/// shared type binding and never another custom binding.
		/// </summary>
		CommandBinding baseBinding;
		Object boundObject;

		public CustomCommandBinding(Object boundObject)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			// The stored reference is the identity that every override below checks callers
			// against.
			this.boundObject = boundObject;

			baseBinding = CommandBinding.GetCommandBinding(boundObject.GetType());

			if (CommandBinding.customBindings == null)
			{
				CommandBinding.customBindings = new Dictionary<object, CustomCommandBinding>();
			}
			// Registering after baseBinding is resolved keeps the base lookup independent of this
			// entry.
			CommandBinding.customBindings[boundObject] = this;
		}

		internal Object GetBoundObject()
		{
			return boundObject;
		}

		/// <summary>
		/// Checks that a property with this name exists (ignoring case) and that its type fits the
		/// key. Caption and Description need string; Image needs Image or a subclass such as
		/// Bitmap; Checked, Enabled and Visible need bool. Binding the same key again replaces the
		/// earlier descriptor.
		/// </summary>
		public void BindProperty(Command.CommandPropertyKey propertyKey, string objectPropertyName)
		{
			if (objectPropertyName == null)
			{
				throw new System.ArgumentNullException();
			}
			System.ComponentModel.PropertyDescriptor pd = System.ComponentModel.TypeDescriptor.GetProperties(boundObject).Find(objectPropertyName, true);
			if (pd == null)
			{
				throw new System.ArgumentException(string.Format("Unknown property '{0}'", objectPropertyName));
			}

			bool correct = false;
			// Keys not listed here leave correct false and are rejected below.
			switch (propertyKey)
			{
				case Command.CommandPropertyKey.Caption:
				case Command.CommandPropertyKey.Description:
					correct = (pd.PropertyType == typeof(string));
					break;
				case Command.CommandPropertyKey.Image:
					// IsSubclassOf excludes the type itself, so the equality test is needed for a
					// property declared as Image. A Bitmap-typed property passes through
					// IsSubclassOf.
					correct = (pd.PropertyType == typeof(System.Drawing.Image) || pd.PropertyType.IsSubclassOf(typeof(System.Drawing.Image)));
					break;
				case Command.CommandPropertyKey.Checked:
				case Command.CommandPropertyKey.Enabled:
				case Command.CommandPropertyKey.Visible:
					correct = (pd.PropertyType == typeof(bool) || pd.PropertyType == typeof(bool));
					break;
			}

			if (!correct)
			{
				throw new ArgumentException(string.Format("Incorrect type of property '{0}': {1}", objectPropertyName, pd.PropertyType.Name));
			}

			this.propDescriptors[propertyKey] = pd;
		}

		/// <summary>
		/// Removing a key that was never bound does nothing. Afterwards that key resolves through
		/// baseBinding again.
		/// </summary>
		public void UnbindProperty(Command.CommandPropertyKey propertyKey)
		{
			this.propDescriptors.Remove(propertyKey);
		}

		/// <summary>
		/// The event must exist under this name (ignoring case) and have exactly EventHandler as
		/// its type; any other delegate type is rejected.
		/// </summary>
		public void BindActionEvent(string actionEventName)
		{
			if (actionEventName == null)
			{
				throw new System.ArgumentNullException();
			}
			System.ComponentModel.EventDescriptor ed = System.ComponentModel.TypeDescriptor.GetEvents(this.boundObject).Find(actionEventName, true);
			if (ed == null)
			{
				throw new System.ArgumentException(string.Format("Unknown event '{0}'", actionEventName));
			}

			if (ed.EventType != typeof(EventHandler))
			{
				throw new System.ArgumentException(string.Format("Incorrect type of event '{0}': {1}", actionEventName, ed.EventType.Name));
			}

			this.actionEventDescriptor = ed;
		}

		/// <summary>
		/// Afterwards, action resolution goes back to baseBinding.
		/// </summary>
		public void UnbindActionEvent()
		{
			this.actionEventDescriptor = null;
		}

		/// <summary>
		/// Every override here requires the exact instance passed to the constructor, compared by
		/// reference rather than Equals, because the stored descriptors were resolved against that
		/// object. Resolution order is the explicit binding, then the shared type binding, then the
		/// reflection default.
		/// </summary>
		protected internal override void SetCaption(Object boundObject, string caption)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			if (!object.ReferenceEquals(boundObject, this.boundObject))
			{
				throw new System.ArgumentException("boundObject must be equal to the initializing object used in constructor");
			}

			System.ComponentModel.PropertyDescriptor pd;
			// The descriptor's type was checked in BindProperty, so a string caption fits it.
			if (this.propDescriptors.TryGetValue(Command.CommandPropertyKey.Caption, out pd))
			{
				pd.SetValue(boundObject, caption);
			}
			else if (this.baseBinding != null)
			{
				this.baseBinding.SetCaption(boundObject, caption);
			}
			else
			{
				base.SetCaption(boundObject, caption);
			}
		}

		/// <summary>
		/// Same checks and resolution order as SetCaption, for the Description key.
		/// </summary>
		protected internal override void SetDescription(Object boundObject, string description)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			if (!object.ReferenceEquals(boundObject, this.boundObject))
			{
				throw new System.ArgumentException("boundObject must be equal to the initializing object used in constructor");
			}

			System.ComponentModel.PropertyDescriptor pd;
			if (this.propDescriptors.TryGetValue(Command.CommandPropertyKey.Description, out pd))
			{
				pd.SetValue(boundObject, description);
			}
			else if (this.baseBinding != null)
			{
				baseBinding.SetDescription(boundObject, description);
			}
			else
			{
				base.SetDescription(boundObject, description);
			}
		}

		/// <summary>
		/// Same pattern for Image; BindProperty guaranteed the bound property accepts an Image.
		/// </summary>
		protected internal override void SetImage(Object boundObject, System.Drawing.Image image)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			if (!object.ReferenceEquals(boundObject, this.boundObject))
			{
				throw new System.ArgumentException("boundObject must be equal to the initializing object used in constructor");
			}

			System.ComponentModel.PropertyDescriptor pd;
			if (this.propDescriptors.TryGetValue(Command.CommandPropertyKey.Image, out pd))
			{
				pd.SetValue(boundObject, image);
			}
			else if (this.baseBinding != null)
			{
				baseBinding.SetImage(boundObject, image);
			}
			else
			{
				base.SetImage(boundObject, image);
			}
		}

		/// <summary>
		/// Same pattern for Checked; the bound property was checked to be bool.
		/// </summary>
		protected internal override void SetChecked(Object boundObject, bool isChecked)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			if (!object.ReferenceEquals(boundObject, this.boundObject))
			{
				throw new System.ArgumentException("boundObject must be equal to the initializing object used in constructor");
			}

			System.ComponentModel.PropertyDescriptor pd;
			if (this.propDescriptors.TryGetValue(Command.CommandPropertyKey.Checked, out pd))
			{
				pd.SetValue(boundObject, isChecked);
			}
			else if (this.baseBinding != null)
			{
				baseBinding.SetChecked(boundObject, isChecked);
			}
			else
			{
				base.SetChecked(boundObject, isChecked);
			}
		}

		/// <summary>
		/// Same pattern for Enabled.
		/// </summary>
		protected internal override void SetEnabled(Object boundObject, bool enabled)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			if (!object.ReferenceEquals(boundObject, this.boundObject))
			{
				throw new System.ArgumentException("boundObject must be equal to the initializing object used in constructor");
			}

			System.ComponentModel.PropertyDescriptor pd;
			if (this.propDescriptors.TryGetValue(Command.CommandPropertyKey.Enabled, out pd))
			{
				pd.SetValue(boundObject, enabled);
			}
			else if (this.baseBinding != null)
			{
				baseBinding.SetEnabled(boundObject, enabled);
			}
			else
			{
				base.SetEnabled(boundObject, enabled);
			}
		}

		/// <summary>
		/// Same pattern for Visible.
		/// </summary>
		protected internal override void SetVisible(Object boundObject, bool visible)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			if (!object.ReferenceEquals(boundObject, this.boundObject))
			{
				throw new System.ArgumentException("boundObject must be equal to the initializing object used in constructor");
			}

			System.ComponentModel.PropertyDescriptor pd;
			if (this.propDescriptors.TryGetValue(Command.CommandPropertyKey.Visible, out pd))
			{
				pd.SetValue(boundObject, visible);
			}
			else if (this.baseBinding != null)
			{
				baseBinding.SetVisible(boundObject, visible);
			}
			else
			{
				base.SetVisible(boundObject, visible);
			}
		}

		/// <summary>
		/// An explicitly bound event wins. Otherwise the shared binding decides, for example Click
		/// for a Button.
		/// </summary>
		protected internal override System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
		{
			if (boundObject == null)
			{
				throw new System.ArgumentNullException();
			}
			if (!object.ReferenceEquals(boundObject, this.boundObject))
			{
				throw new System.ArgumentException("boundObject must be equal to the initializing object used in constructor");
			}

			if (this.actionEventDescriptor != null)
			{
				return this.actionEventDescriptor;
			}
			else if (this.baseBinding != null)
			{
				return baseBinding.GetActionEventDescriptor(boundObject);
			}
			else
			{
				return base.GetActionEventDescriptor(boundObject);
			}
		}
	}

	/// <summary>
	/// Sets Text, Visible and Enabled directly on any Control. Description, image and checked state
	/// fall through to the by-name reflection lookups. ButtonCommandBinding inherits this class.
	/// </summary>
	public class ControlCommandBinding : CommandBinding
	{
		internal ControlCommandBinding()
		{}

        protected internal override void SetCaption(Object boundObject, string caption)
		{
			// The type test lets a non-Control object reach this method and still be handled
			// through the reflection fallback.
			if (boundObject is Control)
			{
                (boundObject as Control).Text = caption;
			}
			else
			{
				base.SetCaption(boundObject, caption);
			}
		}

		protected internal override void SetVisible(Object boundObject, bool visible)
		{
			if (boundObject is Control)
			{
                (boundObject as Control).Visible = visible;
			}
			else
			{
				base.SetVisible(boundObject, visible);
			}
		}

		protected internal override void SetEnabled(Object boundObject, bool enabled)
		{
			if (boundObject is Control)
			{
                (boundObject as Control).Enabled = enabled;
			}
			else
			{
				base.SetEnabled(boundObject, enabled);
			}
		}
	}

    /// <summary>
    /// Adds a typed Image setter. Its action is Click, chosen by name rather than taken from the
    /// default event.
    /// </summary>
    public class ButtonCommandBinding : ControlCommandBinding
	{
		internal ButtonCommandBinding()
		{}

		protected internal override void SetImage(Object boundObject, System.Drawing.Image image)
		{
			if (boundObject is Button)
			{
                (boundObject as Button).Image = image;
			}
			else
			{
				base.SetImage(boundObject, image);
			}
		}

		protected internal override System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
		{
			if (boundObject is Button)
			{
				// The collection indexer matches the name case-sensitively and yields null if no
				// such event exists.
				return System.ComponentModel.TypeDescriptor.GetEvents(boundObject)["Click"];
			}
			else
			{
				return base.GetActionEventDescriptor(boundObject);
			}
		}
	}

	/// <summary>
	/// ToolBarButton maps Checked to Pushed, a property the by-name fallback would not find under
	/// "Checked". Image is not overridden, so it goes through the "Image" name lookup.
	/// </summary>
	public class ToolBarButtonCommandBinding : CommandBinding
	{
		internal ToolBarButtonCommandBinding()
		{}

        protected internal override void SetCaption(Object boundObject, string caption)
		{
			if (boundObject is ToolBarButton)
			{
                (boundObject as ToolBarButton).Text = caption;
			}
			else
			{
				base.SetCaption(boundObject, caption);
			}
		}

		protected internal override void SetDescription(Object boundObject, string description)
		{
			if (boundObject is ToolBarButton)
			{
                (boundObject as ToolBarButton).ToolTipText = description;
			}
			else
			{
				base.SetDescription(boundObject, description);
			}
		}

		protected internal override void SetChecked(Object boundObject, bool isChecked)
		{
			if (boundObject is ToolBarButton)
			{
                (boundObject as ToolBarButton).Pushed = isChecked;
			}
			else
			{
				base.SetChecked(boundObject, isChecked);
			}
		}

		protected internal override void SetVisible(Object boundObject, bool visible)
		{
			if (boundObject is ToolBarButton)
			{
                (boundObject as ToolBarButton).Visible = visible;
			}
			else
			{
				base.SetVisible(boundObject, visible);
			}
		}

		protected internal override void SetEnabled(Object boundObject, bool enabled)
		{
			if (boundObject is ToolBarButton)
			{
                (boundObject as ToolBarButton).Enabled = enabled;
			}
			else
			{
				base.SetEnabled(boundObject, enabled);
			}
		}

		/// <summary>
		/// Delegates to the default-event lookup, which returns the event only if it is
		/// EventHandler-typed.
		/// </summary>
		protected internal override System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
		{
			return base.GetActionEventDescriptor(boundObject);
		}
	}

	/// <summary>
	/// Covers every ToolStripItem-derived type without its own entry. Checked is not overridden
	/// here, so for those types it goes through the "Checked" name lookup.
	/// </summary>
	public class ToolStripItemCommandBinding : CommandBinding
	{
		internal ToolStripItemCommandBinding()
		{}

		protected internal override void SetCaption(Object boundObject, string caption)
		{
			if (boundObject is ToolStripItem)
			{
				(boundObject as ToolStripItem).Text = caption;
			}
			else
			{
				base.SetCaption(boundObject, caption);
			}
		}

		protected internal override void SetDescription(Object boundObject, string description)
		{
			if (boundObject is ToolStripItem)
			{
				(boundObject as ToolStripItem).ToolTipText = description;
			}
			else
			{
				base.SetDescription(boundObject, description);
			}
		}

		protected internal override void SetImage(Object boundObject, System.Drawing.Image image)
		{
			if (boundObject is ToolStripItem)
			{
				(boundObject as ToolStripItem).Image = image;
			}
			else
			{
				base.SetImage(boundObject, image);
			}
		}

		protected internal override void SetVisible(Object boundObject, bool visible)
		{
			if (boundObject is ToolStripItem)
			{
				(boundObject as ToolStripItem).Visible = visible;
			}
			else
			{
				base.SetVisible(boundObject, visible);
			}
		}

		protected internal override void SetEnabled(Object boundObject, bool enabled)
		{
			if (boundObject is ToolStripItem)
			{
				(boundObject as ToolStripItem).Enabled = enabled;
			}
			else
			{
				base.SetEnabled(boundObject, enabled);
			}
		}

		protected internal override System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
		{
			if (boundObject is ToolStripItem)
			{
				// Click is used by name instead of the default event for every ToolStripItem.
				return System.ComponentModel.TypeDescriptor.GetEvents(boundObject)["Click"];
			}
			else
			{
				return base.GetActionEventDescriptor(boundObject);
			}
		}
	}

	/// <summary>
	/// Adds a typed Checked setter for ToolStripButton; all other members come from
	/// ToolStripItemCommandBinding.
	/// </summary>
	public class ToolStripButtonCommandBinding : ToolStripItemCommandBinding
	{
		internal ToolStripButtonCommandBinding()
		{}

		protected internal override void SetChecked(Object boundObject, bool isChecked)
		{
			if (boundObject is ToolStripButton)
			{
				(boundObject as ToolStripButton).Checked = isChecked;
			}
			else
			{
				base.SetChecked(boundObject, isChecked);
			}
		}

		protected internal override System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
		{
			if (boundObject is ToolStripButton)
			{
				return System.ComponentModel.TypeDescriptor.GetEvents(boundObject)["Click"];
			}
			else
			{
				return base.GetActionEventDescriptor(boundObject);
			}
		}
	}

	/// <summary>
	/// Adds a typed Checked setter for ToolStripMenuItem; all other members come from
	/// ToolStripItemCommandBinding.
	/// </summary>
	public class ToolStripMenuItemCommandBinding : ToolStripItemCommandBinding
	{
		internal ToolStripMenuItemCommandBinding()
		{}

		protected internal override void SetChecked(Object boundObject, bool isChecked)
		{
			if (boundObject is ToolStripMenuItem)
			{
				(boundObject as ToolStripMenuItem).Checked = isChecked;
			}
			else
			{
				base.SetChecked(boundObject, isChecked);
			}
		}

		protected internal override System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
		{
			if (boundObject is ToolStripMenuItem)
			{
				return System.ComponentModel.TypeDescriptor.GetEvents(boundObject)["Click"];
			}
			else
			{
				return base.GetActionEventDescriptor(boundObject);
			}
		}
	}

    /// <summary>
    /// MenuItem is not a Control, so it needs its own binding: Text, Checked, Visible and Enabled
    /// are set directly. Description and image fall back to the "ToolTipText" and "Image" name
    /// lookups, and the action is Click.
    /// </summary>
    public class MenuItemCommandBinding : CommandBinding
    {
        internal MenuItemCommandBinding()
        { }

        protected internal override void SetCaption(Object boundObject, string caption)
        {
            if (boundObject is MenuItem)
            {
                (boundObject as MenuItem).Text = caption;
            }
            else
            {
                base.SetCaption(boundObject, caption);
            }
        }

        protected internal override void SetChecked(Object boundObject, bool isChecked)
        {
            if (boundObject is MenuItem)
            {
                (boundObject as MenuItem).Checked = isChecked;
            }
            else
            {
                base.SetChecked(boundObject, isChecked);
            }
        }

        protected internal override void SetVisible(Object boundObject, bool visible)
        {
            if (boundObject is MenuItem)
            {
                (boundObject as MenuItem).Visible = visible;
            }
            else
            {
                base.SetVisible(boundObject, visible);
            }
        }

        protected internal override void SetEnabled(Object boundObject, bool enabled)
        {
            if (boundObject is MenuItem)
            {
                (boundObject as MenuItem).Enabled = enabled;
            }
            else
            {
                base.SetEnabled(boundObject, enabled);
            }
        }

        protected internal override System.ComponentModel.EventDescriptor GetActionEventDescriptor(Object boundObject)
        {
            if (boundObject is MenuItem)
            {
                // Click is fetched by name, so the result is not limited by the EventHandler check
                // used in the default lookup.
                return System.ComponentModel.TypeDescriptor.GetEvents(boundObject)["Click"];
            }
            else
            {
                return base.GetActionEventDescriptor(boundObject);
            }
        }
    }
}
