using System.Linq;
using SharpVision;

namespace Drararen.Vision
{
	/// <summary>
	/// On and off center-surround channels.
	/// </summary>
	public enum OnOff { On, Off }

	/// <summary>
	/// Provides indexed acess to Center-Surround multi-scale features and characteristics related methods.
	/// </summary>
	interface ICenterSurround
	{
		/// <summary>
		/// Gets surround subtracted center image at the specified scale.
		/// </summary>
		/// <param name="scale">The scale.</param>
		ImageBuffer this[int scale, OnOff onOff] { get; }

		/// <summary>
		/// Sums all scales from finest to coarsest and sets the result in <paramref name="dest"/>.
		/// </summary>
		/// <param name="dest">The dest.</param>
		void SumAllScales(ImageBuffer dest, OnOff onOff);

		/// <summary>
		/// Saves the feature maps in ascending order.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		void Save(string fileName, OnOff onOff);
	}
}
