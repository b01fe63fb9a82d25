/*
 * Adds a typed link to this object's reference component, looked up once in Awake.
 */
namespace UIDesigner
{
    /// <summary>
    /// Subclasses that override Awake must call the base version, or the reference stays null.
    /// </summary>
    public abstract class StateTween<T> : StateTween where T : StateTweenTypeReference
    {
        protected T _tweenTypeReference;

        protected virtual void Awake()
        {
            _tweenTypeReference = GetComponent<T>();
        }
    }
}
