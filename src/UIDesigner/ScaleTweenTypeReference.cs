/*
 * Separate reference type, so scale tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class ScaleTweenTypeReference : TransformTweenTypeReference
    {
    }
}
