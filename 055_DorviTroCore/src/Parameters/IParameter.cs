namespace DorviTro.Core.Parameters
{
    /// <summary>
    /// Marks a typed parameter value kept in a parameter collection.
    /// </summary>
    public interface IParameter
    {
    }
}
