namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// Place mode compared with PlacerData.PlaceMode before the picker goes down to the target.
    /// </summary>
    public enum LiftingPlaceMode
    {
        BeforeResoldering
    }
}
