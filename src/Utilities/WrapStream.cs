using System.IO;

namespace RalveRel.Utilities
{
    /// <summary>
    /// Read-only view of a stream that leaves the wrapped stream open when it is disposed, so a
    /// decoder can own the wrapper while the camera keeps its live-view stream.
    /// </summary>
    public class WrapStream : Stream
    {
        private readonly Stream _inner;

        public WrapStream(Stream inner)
        {
            _inner = inner;
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => _inner.CanSeek;
        public override bool CanWrite => false;
        public override long Length => _inner.Length;
        public override long Position { get => _inner.Position; set => _inner.Position = value; }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
        public override void SetLength(long value) => throw new System.NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new System.NotSupportedException();
    }
}
