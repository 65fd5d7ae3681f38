namespace COM
{
    /// <summary>
    /// Automatic status sending of the controller: 1 switches it on, 0 off.
    /// </summary>
    public enum AutoStatusAcknowledge : int
    {
        AutoAcknowledgeControlWords_0 = 0,
        AutoAcknowledgeControlWords = 1
    }
}
