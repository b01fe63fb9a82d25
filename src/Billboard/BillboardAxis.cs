namespace Billboard
{
    /// <summary>
    /// Axis a billboard turns about to face the camera; None turns it freely.
    /// </summary>
    public enum BillboardAxis
    {
        None,
        X,
        Y
    }
}
