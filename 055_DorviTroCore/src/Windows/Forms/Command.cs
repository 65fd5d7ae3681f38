/*
 * Represents a UI command whose caption, description, image, checked, enabled and visible state is
 * copied onto every object bound to it. Its Execute handlers run when a bound object's action
 * event fires. The handlers for each change event and for Execute are kept as combined delegates
 * in one dictionary keyed by CommandPropertyKey. Bind finds a CommandBinding for the object, hooks
 * the object's action event to doAction and copies the current state onto it. It then records the
 * object both in this command's bindings and in the static commands map, which ties each object to
 * one command at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DorviTro.Core.Windows.Forms
{
	public partial class Command : Component
	{
		#region fields
		private string commandID;

		private string caption;
		private string description;
		private System.Drawing.Image image;
		private bool isChecked;
		#endregion fields

		#region Construction
		public Command()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Adding the command to the container lets that container dispose it along with its other
		/// components.
		/// </summary>
		public Command(IContainer container)
		{
			container.Add(this);
			this.InitializeComponent();
		}
		#endregion Construction

		#region Events
		/// <summary>
		/// Each custom event stores its handlers in the events dictionary under its own key,
		/// instead of in a backing field. Execute uses the Action key.
		/// </summary>
		public event EventHandler CaptionChanged
		{
			add { this.addEventHandler(CommandPropertyKey.Caption, value); }
			remove { this.removeEventHandler(CommandPropertyKey.Caption, value); }
		}

		public event EventHandler DescriptionChanged
		{
			add { this.addEventHandler(CommandPropertyKey.Description, value); }
			remove { this.removeEventHandler(CommandPropertyKey.Description, value); }
		}

		public event EventHandler ImageChanged
		{
			add { this.addEventHandler(CommandPropertyKey.Image, value); }
			remove { this.removeEventHandler(CommandPropertyKey.Image, value); }
		}

		public event EventHandler CheckedChanged
		{
			add { this.addEventHandler(CommandPropertyKey.Checked, value); }
			remove { this.removeEventHandler(CommandPropertyKey.Checked, value); }
		}

		public event EventHandler EnabledChanged
		{
			add { this.addEventHandler(CommandPropertyKey.Enabled, value); }
			remove { this.removeEventHandler(CommandPropertyKey.Enabled, value); }
		}

		public event EventHandler VisibleChanged
		{
			add { this.addEventHandler(CommandPropertyKey.Visible, value); }
			remove { this.removeEventHandler(CommandPropertyKey.Visible, value); }
		}

		public event EventHandler Execute
		{
			add { this.addEventHandler(CommandPropertyKey.Action, value); }
			remove { this.removeEventHandler(CommandPropertyKey.Action, value); }
		}
		#endregion Events

		/// <summary>
		/// Action names the Execute handlers. OnPropertyChanged has no case for it in its switch,
		/// so it never updates bindings.
		/// </summary>
		public enum CommandPropertyKey
		{
			Caption,
			Description,
			Image,
			Checked,
			Enabled,
			Visible,
			Action
		}

		#region Event adding and removing
		/// <summary>
		/// Holds one combined multicast delegate per key. A missing key means that no handler is
		/// attached.
		/// </summary>
		private Dictionary<CommandPropertyKey, EventHandler> events = new Dictionary<CommandPropertyKey, EventHandler>();

		/// <summary>
		/// Adds an event handler to the events dictionary
		/// </summary>
		private void addEventHandler(CommandPropertyKey propertyKey, EventHandler newHandler)
		{
			EventHandler existingHandler;
			if (this.events.TryGetValue(propertyKey, out existingHandler))
			{
				// Delegates are immutable, so the combined result must be stored back into the
				// dictionary.
				existingHandler += newHandler;
				this.events[propertyKey] = existingHandler;
			}
			else
			{
				this.events[propertyKey] = newHandler;
			}
		}

		/// <summary>
		/// Removes an event handler from the events dictionary
		/// </summary>
		private void removeEventHandler(CommandPropertyKey propertyKey, EventHandler handlerToRemove)
		{
			EventHandler existingHandler;
			if (this.events.TryGetValue(propertyKey, out existingHandler))
			{
				// Dropping the key when the last handler is removed keeps the invariant that a
				// present key has a handler, which OnPropertyChanged and Invoke rely on.
				existingHandler -= handlerToRemove;
				if (existingHandler == null)
					this.events.Remove(propertyKey);
				else
					this.events[propertyKey] = existingHandler;
			}
		}

		/// <summary>
		/// Processes properties that have changed.
		/// </summary>
		private void OnPropertyChanged(CommandPropertyKey propertyKey)
		{
			// Raises the matching change event first, then copies the new value onto every bound
			// object.
			EventHandler handler;
			if (this.events.TryGetValue(propertyKey, out handler))
			{
				handler(this, EventArgs.Empty);
			}

			// Traverse all CommandBindings and update the associated objects
			foreach (object associatedObject in this.bindings.Keys)
			{
				CommandBinding commandBinding;
				if (bindings.TryGetValue(associatedObject, out commandBinding))
				{
					if (commandBinding != null)
					{
						switch (propertyKey)
						{
							case CommandPropertyKey.Caption:
								commandBinding.SetCaption(associatedObject, this.caption);
								break;
							case CommandPropertyKey.Description:
								commandBinding.SetDescription(associatedObject, this.description);
								break;
							case CommandPropertyKey.Image:
								commandBinding.SetImage(associatedObject, this.image);
								break;
							case CommandPropertyKey.Checked:
								commandBinding.SetChecked(associatedObject, this.isChecked);
								break;
							case CommandPropertyKey.Enabled:
								commandBinding.SetEnabled(associatedObject, this.enabled);
								break;
							case CommandPropertyKey.Visible:
								commandBinding.SetVisible(associatedObject, this.visible);
								break;
						}
					}
				}
			}
		}
		#endregion Event adding and removing

		#region Properties
		/// <summary>
		/// Only stored: unlike the other setters, a change raises no event and reaches no binding.
		/// </summary>
		public string CommandID
		{
			get { return this.commandID; }
			set
			{
				if (value != this.commandID)
				{
					this.commandID = value;
				}
			}
		}

		public string Caption
		{
			get { return this.caption; }
			set
			{
				if (value != this.caption)
				{
					this.caption = value;

					OnPropertyChanged(CommandPropertyKey.Caption);

					// Keeps an empty description in step with the caption. For example, setting
					// Caption to "Open" while the description is null also sets Description to
					// "Open" and raises DescriptionChanged. A later Caption of "Close" leaves the
					// description as "Open", because it is no longer empty.
					if (string.IsNullOrEmpty(this.description))
						this.Description = caption;
				}
			}
		}

		public string Description
		{
			get { return this.description; }
			set
			{
				if (value != this.description)
				{
					this.description = value;
					OnPropertyChanged(CommandPropertyKey.Description);
				}
			}
		}

		public bool Checked
		{
			get { return this.isChecked; }
			set
			{
				if (value != this.isChecked)
				{
					this.isChecked = value;
					OnPropertyChanged(CommandPropertyKey.Checked);
				}
			}
		}

		/// <summary>
		/// A disabled command ignores both Invoke and the action events of bound objects.
		/// </summary>
		private bool enabled = true;
		public bool Enabled
		{
			get { return this.enabled; }
			set
			{
				if (value != this.enabled)
				{
					this.enabled = value;
					OnPropertyChanged(CommandPropertyKey.Enabled);
				}
			}
		}

		private bool visible = true;
		public bool Visible
		{
			get { return visible; }
			set
			{
				if (value != visible)
				{
					visible = value;
					OnPropertyChanged(CommandPropertyKey.Visible);
				}
			}
		}

		public System.Drawing.Image Image
		{
			get { return this.image; }
			set
			{
				// Compares by reference, so assigning a different Image object with the same
				// pixels still counts as a change.
				if (value == this.image) return;
				this.image = value;

				OnPropertyChanged(CommandPropertyKey.Image);
			}
		}

		#endregion Properties

		#region Methods
		/// <summary>
		/// Shared by every Command and locked on use. It maps each bound object to the single
		/// command that currently owns it. The per-instance bindings map holds the CommandBinding
		/// used to update each object.
		/// </summary>
		private static Dictionary<object, Command> commands = new Dictionary<object, Command>();
		private Dictionary<object, CommandBinding> bindings = new Dictionary<object, CommandBinding>();

		[Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public System.Collections.ICollection AssociatedObjects { get { return this.bindings.Keys; } }

		/// <summary>
		/// Returns the command that currently owns the object, or null if it is not bound.
		/// </summary>
		public static Command GetActionFor(object boundObject)
		{
			if (boundObject == null)
				throw new ArgumentNullException();

			lock (commands)
			{
				if (Command.commands.ContainsKey(boundObject))
					return Command.commands[boundObject];
				else
					return null;
			}
		}

		/// <summary>
		/// Passes this command as sender. doAction instead forwards the bound object's own sender
		/// and arguments.
		/// </summary>
		public void Invoke()
		{
			EventHandler handler;
			if (this.enabled && this.events.TryGetValue(CommandPropertyKey.Action, out handler))
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void doAction(object sender, EventArgs e)
		{
			EventHandler handler;
			if (this.enabled && this.events.TryGetValue(CommandPropertyKey.Action, out handler))
			{
				handler(sender, e);
			}
		}

		public void Bind(object obj)
		{
			#region Parameter Checking
			if (obj == null)
				throw new ArgumentNullException();
			#endregion Parameter Checking

			// Binding the same object twice to this command does nothing.
			if (bindings.ContainsKey(obj))
				return;

			lock (Command.commands)
			{
				Command previousCommand;
				// Takes the object from any other command first, so that its action event reaches
				// only this one.
				if (Command.commands.TryGetValue(obj, out previousCommand) && previousCommand != this)
				{
					previousCommand.Unbind(obj);
				}

				CommandBinding associatedBinding = CommandBinding.GetCommandBinding(obj);
				// An object with no CommandBinding is not bound at all and is not recorded.
				if (associatedBinding == null)
					return;

				var ed = associatedBinding.GetActionEventDescriptor(obj);
				// When the binding names no action event, the object still gets its state updates
				// but never triggers Execute.
				if (ed == null)
				{
					Diagnostics.Trace.Write(Diagnostics.TraceTypes.Error, string.Format("Cannot bind the component to Command: no action event specified for the {0}", obj.GetType().FullName));
				}
				else
				{
					ed.AddEventHandler(obj, Delegate.CreateDelegate(typeof(EventHandler), this, "doAction"));
				}

				// Copies the current state at once, so the object matches the command before any
				// later change.
				associatedBinding.SetCaption(obj, this.caption);
				associatedBinding.SetDescription(obj, this.description);
				associatedBinding.SetImage(obj, this.image);
				associatedBinding.SetChecked(obj, this.isChecked);
				associatedBinding.SetEnabled(obj, this.enabled);
				associatedBinding.SetVisible(obj, this.visible);

				this.bindings[obj] = associatedBinding;
				Command.commands[obj] = this;
			}
		}

		public void Unbind(object obj)
		{
			#region Parameter Checking
			if (obj == null) throw new ArgumentNullException();
			#endregion Parameter Checking

			CommandBinding associatedBinding;
			if (!this.bindings.TryGetValue(obj, out associatedBinding))
				return;

			var ed = associatedBinding.GetActionEventDescriptor(obj);
			if (ed != null)
			{
				// A fresh delegate still removes the one added in Bind, because delegates compare
				// equal when their target and method match.
				ed.RemoveEventHandler(obj, Delegate.CreateDelegate(typeof(EventHandler), this, "doAction"));
			}

			// The state already copied onto the object stays as it is after unbinding.
			this.bindings.Remove(obj);
			lock (Command.commands)
			{
				Command.commands.Remove(obj);
			}
		}
		#endregion Methods
	}
}
