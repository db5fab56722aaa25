namespace nsoftware.IPWorksEDI {
	using Ibe200.Database;

	/// <summary>
	/// Thrown by the X12writer component; the engine's errors arrive wrapped in it.
	/// </summary>
	public class IPWorksEDIX12writerException : IPWorksEDIException {

		internal IPWorksEDIX12writerException(EngineException e) : base(e) { }
	}
}
