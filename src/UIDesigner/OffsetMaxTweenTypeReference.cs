/*
 * Separate reference type, so offset-max tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class OffsetMaxTweenTypeReference : RectTransformTweenTypeReference
    {
    }
}
