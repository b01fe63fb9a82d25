/*
 * Separate reference type, so anchor-max tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class AnchorMaxTweenTypeReference : RectTransformTweenTypeReference
    {
    }
}
