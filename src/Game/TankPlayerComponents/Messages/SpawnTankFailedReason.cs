namespace Game.TankPlayerComponents.Messages
{
	/// <summary>
	/// Why a spawn request failed. Timeout stays last: it sizes the message field.
	/// </summary>
	public enum SpawnTankFailedReason
	{
		None,
		TankNotOwned,
		Timeout
	}
}
