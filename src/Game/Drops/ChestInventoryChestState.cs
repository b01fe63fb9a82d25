namespace Game.Drops {
	/// <summary>
	/// A slot chest's state: waiting for an unlock, counting down, or ready to open.
	/// </summary>
	public enum ChestInventoryChestState {
		Locked,
		Unlocking,
		Unlocked
	}
}
