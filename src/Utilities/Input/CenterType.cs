namespace Utilities.Input
{
    /// <summary>
    /// Where a virtual joystick's center sits: placed on contact, dragged along (Mobile), and put back to the default center on release (*Revert).
    /// </summary>
    public enum CenterType
    {
        Fixed,
        FixedOnInput,
        FixedOnInputRevert,
        Mobile,
        MobileRevert
    }
}
