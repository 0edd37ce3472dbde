namespace SharpVision.Decompositions {
	/// <summary>
	/// The <b>SharpVision.Decompositions</b> namespace provides classes implementing
	/// image decomposition transform like wavelets
	/// </summary>
	class NamespaceDoc { }
}
