/*
 * Separate reference type, so color tweens keep their own current-tween slot.
 */
namespace UIDesigner
{
    public class GraphicColorTweenTypeReference : GraphicTweenTypeReference
    {
    }
}
