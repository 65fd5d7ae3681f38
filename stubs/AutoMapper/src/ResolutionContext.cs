// Stands in for AutoMapper's ResolutionContext: what ConstructUsing is handed while one object is mapped.
namespace AutoMapper
{
    public class ResolutionContext
    {
        internal ResolutionContext(object sourceValue)
        {
            SourceValue = sourceValue;
        }

        internal object SourceValue { get; }
    }
}
