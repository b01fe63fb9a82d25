/*
 * Separate reference type, so size-delta tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class SizeDeltaTweenTypeReference : RectTransformTweenTypeReference
    {
    }
}
