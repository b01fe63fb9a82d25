/*
 * Separate reference type, so rotation tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class RotationTweenTypeReference : TransformTweenTypeReference
    {

    }
}
