namespace Priteza.PritezaViewer.Document
{
	/// <summary>
	/// A document read by an IViewerDocumentProvider and shown by its layout.
	/// </summary>
	public interface IViewerDocument
	{
	}
}
