namespace EvdeNo.Common.Interfaces
{
    /// <summary>
    /// Heater-Konfiguration eines archivierten Profils (gleiche Felder wie IPridanexHeaterConfig).
    /// </summary>
    public interface IPridanexArchiveHeaterConfig : IPridanexHeaterConfig
    {
    }
}
