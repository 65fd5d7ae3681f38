using EvdeNo.Common.Interfaces;

namespace EvdeNo.Common
{
    /// <summary>
    /// Adds no members; a separate type lets archived settings implement
    /// IPridanexArchiveHeaterConfig with the same zone linking.
    /// </summary>
    public class PridanexArchiveHeaterConfig : PridanexHeaterConfig, IPridanexArchiveHeaterConfig
    {
    }
}
