namespace DriftwoodIsland.Tutorial
{
	/// <summary>
	/// The one action a tutorial step allows (TutorialPart.tutorialAction).
	/// </summary>
	public enum TutorialAction
	{
		SELECT,
		OPEN,
		DEPLOY
	}
}
