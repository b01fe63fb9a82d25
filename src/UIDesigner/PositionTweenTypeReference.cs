/*
 * Separate reference type, so position tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class PositionTweenTypeReference : TransformTweenTypeReference
    {
    }
}
