/*
 * Narrows state tweens to references that hold a Transform.
 */
namespace UIDesigner
{
    public abstract class TransformStateTween<T> : StateTween<T> where T : TransformTweenTypeReference
    {
    }
}
