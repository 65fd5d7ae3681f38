/*
 * Reflection helpers that return an assembly's version and four descriptive attributes as strings.
 * Each attribute lookup goes through GetAttribute and falls back to an empty string when the
 * attribute is absent.
 */
using System;

namespace LannoLix.Assembly.Info
{
    /// <summary>
    /// Reads the descriptive attributes of an assembly for about boxes. A missing attribute gives
    /// an empty string.
    /// </summary>
    public static class AssemblyInfoExtractor
    {
        public static string AssemblyVersion(System.Reflection.Assembly assembly)
        {
            // The version comes from the assembly name, not from an attribute, so it has no
            // empty-string fallback.
            return assembly.GetName().Version.ToString();
        }

        public static string AssemblyDescription(System.Reflection.Assembly assembly)
        {
            var attribute = GetAttribute<System.Reflection.AssemblyDescriptionAttribute>(assembly);
            return attribute == null ? string.Empty : attribute.Description;
        }

        public static string AssemblyProduct(System.Reflection.Assembly assembly)
        {
            var attribute = GetAttribute<System.Reflection.AssemblyProductAttribute>(assembly);
            return attribute == null ? string.Empty : attribute.Product;
        }

        public static string AssemblyCopyright(System.Reflection.Assembly assembly)
        {
            var attribute = GetAttribute<System.Reflection.AssemblyCopyrightAttribute>(assembly);
            return attribute == null ? string.Empty : attribute.Copyright;
        }

        public static string AssemblyCompany(System.Reflection.Assembly assembly)
        {
            var attribute = GetAttribute<System.Reflection.AssemblyCompanyAttribute>(assembly);
            return attribute == null ? string.Empty : attribute.Company;
        }

        private static T GetAttribute<T>(System.Reflection.Assembly assembly) where T : Attribute
        {
            // Inherited attributes are not searched. The array holds only T instances, so the cast
            // of the first entry holds, and any further entries are ignored.
            var attributes = assembly.GetCustomAttributes(typeof(T), false);
            return attributes.Length == 0 ? null : (T)attributes[0];
        }
    }
}
