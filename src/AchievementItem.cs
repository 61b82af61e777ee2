/// <summary>
/// State of one achievement. Name and Description stay null until assigned.
/// </summary>
public class AchievementItem {
	public AchievementManager.AchievementId ID { get; set; }

	public string Name { get; set; }

	public string Description { get; set; }

	public bool Achieved = false;

	public bool AwardToAllPlayers { get; private set; }

	public int Target { get; set; }

	public bool TrackProgress { get; private set; }

	/// <summary>
	/// Target is the count needed to earn it, and defaults to 0.
	/// </summary>
	public AchievementItem(AchievementManager.AchievementId id, bool achieved, bool awardToAllPlayers, int target = 0, bool trackProgress = false) {
		ID = id;
		Achieved = achieved;
		AwardToAllPlayers = awardToAllPlayers;
		Target = target;
		TrackProgress = trackProgress;
	}

	public override string ToString() {
		return string.Format("[AchievementItem: ID={0}, Name={1}, Description={2}, Target={3}]", new object[] { ID, Name, Description, Target });
	}
}
