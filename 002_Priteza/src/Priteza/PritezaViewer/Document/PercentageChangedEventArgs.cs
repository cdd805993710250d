using System;

namespace Priteza.PritezaViewer.Document
{
	/// <summary>
	/// Arguments of IViewerDocumentProvider.ReadPercentageChanged.
	/// </summary>
	public class PercentageChangedEventArgs : EventArgs
	{
	}
}
