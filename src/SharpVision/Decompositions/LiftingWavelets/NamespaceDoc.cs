namespace SharpVision.Decompositions.LiftingWavelets {
	/// <summary>
	/// The <b>SharpVision.Decompositions.LiftingWavelets</b> namespace contains
	/// wavelet implementations based on the Lifting scheme
	/// </summary>
	class NamespaceDoc { }
}
