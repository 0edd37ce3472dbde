using SharpVision;
using System.Drawing;
using SharpVision.Computation;

namespace Drararen.Vision
{
	/// <summary>
	/// Provides interfacing members to create and update a top-down system.
	/// </summary>
	public interface ITopDownSystem
	{
		/// <summary>
		/// Sets the size of the maps processed by this instance.
		/// </summary>
		/// <param name="mapsSize">Size of the maps.</param>
		void SetMapsSize(Size mapsSize);

		/// <summary>
		/// Gets the top-down maps.
		/// </summary>
		/// <value>The top-down maps.</value>
		MapInfo[] TopDownMaps { get; }

		/// <summary>
		/// Gets the feedback map.
		/// </summary>
		/// <value>The feedback map.</value>
		MapInfo FeedbackMap { get; }

		/// <summary>
		/// Updates this instance of the top-down system.
		/// </summary>
		void Update();
	}
}
