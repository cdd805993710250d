using System.IO;

namespace Priteza.Framework.Util
{
	/// <summary>
	/// Read-only stream over a byte array; clones share the array and keep positions of their own.
	/// </summary>
	public class ReadOnlyMemoryStream : MemoryStream, IClonableReadOnlyStream<Stream>
	{
		private readonly byte[] m_Buffer;

		public ReadOnlyMemoryStream(byte[] buffer) : base(buffer, false)
		{
			m_Buffer = buffer;
		}

		public IClonableReadOnlyStream<Stream> Clone()
		{
			return new ReadOnlyMemoryStream(m_Buffer);
		}

		public Stream AsIoStream { get { return this; } }
	}
}
