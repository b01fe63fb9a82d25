/*
 * Choices for orienting an effect created on contact.
 */
namespace Game
{
	public enum CreateEffectOnContactOrientationType
	{
		None,
		Rotation,
		Normal,
		Random
	}
}
