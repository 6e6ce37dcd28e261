/// <summary>
/// Kinds of chest. The name of each is part of its dialog title key (openChestDialog.title.silver).
/// </summary>
public enum ChestType
{
	bronze,
	silver,
	gold,
	forCollectingAllStars,
	forWinningMultiplayerLevel,
	weeklyChallenge
}
