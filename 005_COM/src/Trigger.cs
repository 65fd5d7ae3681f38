namespace COM
{
    /// <summary>
    /// Driving sets loaded from the controller's EEPROM: set 1 for positioning and manual driving,
    /// sets 2 and 12 for fine steps in the two directions.
    /// </summary>
    public enum Trigger : int
    {
        Reference = 1,
        Trigger2 = 2,
        Trigger12 = 12
    }
}
