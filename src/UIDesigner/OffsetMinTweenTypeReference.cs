/*
 * Separate reference type, so offset-min tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class OffsetMinTweenTypeReference : RectTransformTweenTypeReference
    {
    }
}
