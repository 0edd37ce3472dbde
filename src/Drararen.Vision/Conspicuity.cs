namespace Drararen.Vision
{
	/// <summary>
	/// Maps types indexes.
	/// </summary>
	public enum ConspicuityTypes { Intensity, Color, Orientation, Motion }

	/// <summary>
	/// Feature types indexes.
	/// </summary>
	public enum FeatureTypes
	{
		/// <summary>
		/// Values act as indexes, so reordering members shifts every feature's position.
		/// </summary>
		IntensityOn,
		IntensityOff,
		ColorR,
		ColorG,
		ColorB,
		ColorY,
		Orientation0,
		Orientation45,
		Orientation90,
		Orientation135,
		MotionOn,
		MotionOff
	}
}
