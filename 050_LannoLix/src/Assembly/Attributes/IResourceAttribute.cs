/*
 * Declares a contract exposing five string properties, each with both a getter and a setter.
 */
namespace LannoLix.Assembly.Attributes
{
    public interface IResourceAttribute
    {
        string Name { get; set; }

        string Path { get; set; }

        string Value { get; set; }

        string Language { get; set; }

        string Assembly { get; set; }

    }
}
