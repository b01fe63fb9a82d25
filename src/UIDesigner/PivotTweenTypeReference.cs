/*
 * Separate reference type, so pivot tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class PivotTweenTypeReference : RectTransformTweenTypeReference
    {
    }
}
