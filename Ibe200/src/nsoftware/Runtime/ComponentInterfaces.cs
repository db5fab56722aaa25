namespace nsoftware.IPWorksEDI
{
	// Markers the public components declare; the engine asks nothing of them.
	internal interface IEdifactEngineHost { }
	internal interface IEdiTranslator { }
	internal interface IComponentHost2 { }
	internal interface IEdiComponent4 { }
	internal interface IEdiComponent5 { }
	internal interface IEdiComponent6 { }
	internal interface IEventSource { }
	internal interface IRuntimeLicensed { }
}
