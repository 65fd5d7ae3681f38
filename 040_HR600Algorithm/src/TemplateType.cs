using DorviTro.Core;

namespace HR600Algorithm
{
    /// <summary>
    /// Defines the type of template to be used (target or component).
    /// </summary>
    public enum TemplateType
    {
        /// <summary>
        /// Target.
        /// </summary>
        Target,

        /// <summary>
        /// Component.
        /// </summary>
        Component
    };
}
