/*
 * Base for property editors that open a modal dialog, with the dialog work supplied by OnEditValue
 * in derived classes. EditValue calls it only when a context, a provider and an editor service are
 * all available. Otherwise the value goes to the base editor unchanged.
 */
using System;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace DorviTro.Core.Drawing.Design
{
    public abstract class DialogTypeEditor : UITypeEditor
    {
        protected abstract object OnEditValue(object value);

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && provider != null)
            {
                IWindowsFormsEditorService editorService =
                    (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

                if (editorService != null)
                {
                    value = OnEditValue(value);
                }
            }
            return base.EditValue(context, provider, value);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null)
            {
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle(context);
        }
    }
}
