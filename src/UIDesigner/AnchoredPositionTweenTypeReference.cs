/*
 * Separate reference type, so anchored-position tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class AnchoredPositionTweenTypeReference : RectTransformTweenTypeReference
    {
    }
}
