/*
 * Separate reference type, so anchor-min tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class AnchorMinTweenTypeReference : RectTransformTweenTypeReference
    {
    }
}
