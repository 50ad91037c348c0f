using UnityEngine;

public class IAPManager : Manager {
	private const string FULL_GAME_PRODUCT = "full_game";

	private static IAPManager instance;

	public static IAPManager Instance { get { return GetInstance (ref instance); } private set { } }

	protected override void Init() {
	}

	// Asks the store for the receipts of the full game; unlocks it only when the store says it is owned.
	public void RequestReceipts() {
		Memory.SetString ("iap_fail", "false");
		Memory.SetString ("iap_cancel", "false");
		if (Store.IsOwned (FULL_GAME_PRODUCT)) {
			Unlock ();
		}
	}

	// Asks the store to buy the full game. TextMenu's UnlockRoutine waits on $UNLOCK / iap_fail / iap_cancel.
	public void RequestUnlock() {
		Memory.SetString ("iap_fail", "false");
		Memory.SetString ("iap_cancel", "false");
		if (Store.Purchase (FULL_GAME_PRODUCT)) {
			Unlock ();
		} else {
			Memory.SetString ("iap_fail", "true");
		}
	}

	private void Unlock() {
		Memory.SetString ("$UNLOCK", "true");
		Memory.SetString ("$FULL_GAME_UNLOCK", "true");
	}
}
