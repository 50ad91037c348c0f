// Stand-in for the app store / billing service behind IAPManager (receipts and the purchase of the full game).
// It answers that no product is owned and that every purchase fails. Only a test's own call may make it answer
// bought (Store.AnswerBought = true); nothing in the game, the player, settings or the environment sets it.
public static class Store {
	public static bool AnswerBought;

	// The receipt check: is the product owned?
	public static bool IsOwned(string productId) {
		return AnswerBought;
	}

	// The purchase: true when the product was bought.
	public static bool Purchase(string productId) {
		return AnswerBought;
	}
}
