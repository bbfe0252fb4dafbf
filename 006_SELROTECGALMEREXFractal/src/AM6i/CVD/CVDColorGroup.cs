namespace SELROTEC.GALMEREX.Fractal.AM6i.CVD
{
	/// <summary>
	/// Color group.
	/// </summary>
	public enum CVDColorGroup
	{
		/// <summary>
		/// Neutral comes first; the hues follow in order around the colour wheel, then the browns.
		/// </summary>
		Neutral,
		RedPurple,
		Red,
		RedOrange,
		OrangeRed,
		Orange,
		OrangeYellow,
		YellowOrange,
		Yellow,
		YellowGreen,
		GreenYellow,
		Green,
		GreenBlue,
		BlueGreen,
		Blue,
		BluePurple,
		PurpleBlue,
		Purple,
		PurpleRed,
		BrownRed,
		Brown,
		BrownYellow,
		// Used by Instruments/OccHelper (IsBlue/IsRed). No ColorGroupRange yields them yet: the
		// ranges for these light/dark sub-groups are not in the first commit.
		BlueBlack,
		BlueGrey,
		BlueLight,
		BlueWhite,
		BlueYellow,
		RedBlack,
		RedGrey,
		RedLight,
		RedYellow,
		OrangeLight
	}
}
