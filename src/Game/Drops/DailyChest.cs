/*
 * Daily chest snapshot that is active once an available time is set, and available when it also
 * has a chest and that time has come. The opened flag does not affect available, and
 * timeUntilAvailable turns negative once the time has passed.
 */
using BackendPlatform.ClientModels;
using Game.TankComponents.Settings;
using System;

namespace Game.Drops {
	public struct DailyChest {
		#region Public Properties
		public Chest chest { get; private set; }
		public TankTier tier { get; private set; }

		public DateTime availableTime { get; private set; }
		public bool opened { get; private set; }

		public TimeSpan timeUntilAvailable {
			get {
				return availableTime - DateTime.UtcNow;
			}
		}

		public bool available {
			get {
				return chest != null && active && DateTime.UtcNow >= availableTime;
			}
		}

		public bool active {
			get {
				return availableTime != DateTime.MinValue;
			}
		}
		#endregion

		#region Public
		public DailyChest(Chest chest, TankTier tier, DateTime availableTime, bool opened) {
			this.chest = chest;
			this.tier = tier;

			this.availableTime = availableTime;

			this.opened = opened;
		}
		#endregion
	}
}
