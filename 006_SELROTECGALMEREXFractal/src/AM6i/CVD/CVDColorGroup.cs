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
		BrownYellow
	}
}
