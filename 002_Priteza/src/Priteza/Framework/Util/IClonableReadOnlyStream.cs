using System;
using System.IO;

namespace Priteza.Framework.Util
{
	/// <summary>
	/// Wrapper around a read-only byte stream that can be cloned.
	/// </summary>
	public interface IClonableReadOnlyStream<out T> : IDisposable where T : Stream
	{
		/// <summary>
		/// Returns a clone of this stream.
		/// </summary>
		IClonableReadOnlyStream<T> Clone ();
		
		/// <summary>
		/// Exposes the wrapped data as a plain Stream for code that takes System.IO streams.
		/// </summary>
		Stream AsIoStream { get; }
	}
}
