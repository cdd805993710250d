using System;
using System.IO;
using Priteza.PritezaViewer.Layout;

namespace Priteza.PritezaViewer.Document
{
	/// <summary>
	/// Interface providing reading structures of different types of document into viewer's structures.
	/// </summary>
	public interface IViewerDocumentProvider
	{
		/// <summary>
		/// Raised when number of data from document was read.
		/// </summary>
		event EventHandler<PercentageChangedEventArgs> ReadPercentageChanged;

		/// <summary>
		/// Extension of the the supported document
		/// </summary>
		string Name { get; }

		/// <summary>
		/// From given stream reads document and returns it in viewer's structures.
		/// </summary>
		/// <param name="stream">Stream to read document from.</param>
		/// <returns>document structures readed from given stream</returns>
		/// <exception cref="InvalidDataException">Throws when provider was unable to parse data from reader.</exception>
		IViewerDocument Read(Stream stream);

		/// <summary>
		/// Returns layout where is custom parameters are set (if needed).
		/// </summary>
		ViewerLayout Layout { get; }
	}
}
