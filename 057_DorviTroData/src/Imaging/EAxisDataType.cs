namespace DorviTro.Data.Imaging
{
    /// <summary>
    /// Тип данных оси
    /// </summary>
    public enum EAxisDataType
    {
        Unknown,
        Integer,
        Real,
        DateTime
    }
}
