namespace nsoftware.IPWorksEDI
{
	// Markers the X12, TRADACOMS and VDA components declare; the engine asks nothing of them.
	internal interface IEdiReaderHost { }
	internal interface IComponentCore { }
	internal interface IComponentHost { }
	internal interface IEdiComponent2 { }
	internal interface IEdiComponent3 { }
	internal interface IWriterComponent { }
	internal interface IEventSink { }
	internal interface ILicensedComponent { }
}

namespace Ibe200.Database
{
	// Markers the VDA components name with the engine's namespace.
	internal interface IReaderComponent { }
	internal interface IRuntimeComponent { }
	internal interface IEdiWriterCore { }
}
