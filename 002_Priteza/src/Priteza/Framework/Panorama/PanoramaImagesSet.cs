/*
 * Bundles the six cube-face streams of a panorama. Write, ResetPositions and Dispose walk them in
 * one fixed order, and only a set created as owner disposes them.
 */
using System;
using System.IO;
using Priteza.Framework.Util;

namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// The six faces of a cubic panorama. A set made with ownsStreams disposes its faces.
    /// </summary>
    public class PanoramaImagesSet : IDisposable
    {
        /// <summary>
        /// Set once; Clone always passes true, so a clone disposes its own cloned faces.
        /// </summary>
        private readonly bool m_OwnsStreams;

        public IClonableReadOnlyStream<Stream> Back { get; private set; }
        public IClonableReadOnlyStream<Stream> Bottom { get; private set; }
        public IClonableReadOnlyStream<Stream> Front { get; private set; }
        public IClonableReadOnlyStream<Stream> Left { get; private set; }
        public IClonableReadOnlyStream<Stream> Right { get; private set; }
        public IClonableReadOnlyStream<Stream> Top { get; private set; }

        public PanoramaImagesSet(IClonableReadOnlyStream<Stream> back, IClonableReadOnlyStream<Stream> bottom,
            IClonableReadOnlyStream<Stream> front, IClonableReadOnlyStream<Stream> left,
            IClonableReadOnlyStream<Stream> right, IClonableReadOnlyStream<Stream> top, bool ownsStreams)
        {
            Back = back;
            Bottom = bottom;
            Front = front;
            Left = left;
            Right = right;
            Top = top;
            m_OwnsStreams = ownsStreams;
        }

        /// <summary>
        /// The order in which the faces are stored in a file.
        /// </summary>
        private IClonableReadOnlyStream<Stream>[] Faces
        {
            // A new array on each read; every loop below uses it, so they all agree on the face
            // order.
            get { return new[] { Back, Bottom, Front, Left, Right, Top }; }
        }

        public PanoramaImagesSet Clone()
        {
            return new PanoramaImagesSet(Back.Clone(), Bottom.Clone(), Front.Clone(), Left.Clone(),
                Right.Clone(), Top.Clone(), true);
        }

        public void Write(Stream output)
        {
            foreach (var face in Faces)
            {
                // Stream.CopyTo copies from each face's current position, so faces already read
                // must be rewound with ResetPositions first, or the output loses their start.
                face.AsIoStream.CopyTo(output);
            }
        }

        public void ResetPositions()
        {
            foreach (var face in Faces)
            {
                // Rewinding needs each face's stream to support seeking.
                face.AsIoStream.Position = 0;
            }
        }

        public void Dispose()
        {
            // A non-owning set leaves its faces open for whoever created them.
            if (m_OwnsStreams)
            {
                foreach (var face in Faces)
                {
                    face.Dispose();
                }
            }
        }
    }
}
