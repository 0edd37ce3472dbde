using System;
using SharpVision;

namespace SharpVision.Decompositions.LiftingWavelets{
		/// <summary>
		/// Delegate signature for a Liftin step.
		/// </summary>
		public delegate void LiftingStep(ImageBuffer source, int step, TransformDir direction);
}
