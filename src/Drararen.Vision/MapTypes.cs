namespace Drararen.Vision
{
	/// <summary>
	/// Attentional maps types indexes.
	/// </summary>
	public enum MapTypes { Intensity_Prey, Color_Prey, Orientation_Prey, Motion_Prey, Interest_Predator }
}
