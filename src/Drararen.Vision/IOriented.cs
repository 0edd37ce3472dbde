using System.Linq;
using SharpVision;

namespace Drararen.Vision
{
	/// <summary>
	/// Orientations processed by the system.
	/// </summary>
	public enum Orientation { Ori0, Ori45, Ori90, Ori135 }

	/// <summary>
	/// Provides indexed access to Orientation multi-scale features and characteristics related methods.
	/// </summary>
	interface IOriented
	{
		/// <summary>
		/// Gets ImageBuffer from the specified scale for the specified orientation.
		/// </summary>
		ImageBuffer this[int scale, Orientation ori] { get; }

		/// <summary>
		/// Sums all scales from finest to coarsest and sets the result in <paramref name="dest"/>.
		/// </summary>
		/// <param name="dest">The dest.</param>
		void SumAllScales(ImageBuffer dest, Orientation ori);

		/// <summary>
		/// Saves the feature maps in ascending order.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		void Save(string fileName, Orientation ori);
	}
}
