using System.IO;
using System.Runtime.CompilerServices;

namespace Obrotro.Networking.WebSocket.Rpc
{
    /// <summary>
    /// This abstract class can be used as a base class for your custom made bytes receiver.
    /// </summary>
    public abstract class RpcBytesReceiver : IRpcBytesReceiver
    {
        /// <summary>
        /// Delegates the implementation of reacting on a received byte stream to the inheriting class.
        /// By calling <see cref="GetBlob"/>, the inheriting class can proceed to read the bytes from the stream.
        /// </summary>
        /// <param name="rpcConnection">The <see cref="RpcConnection"/> over which the bytes are received.</param>
        /// <param name="stream">The <see cref="Stream"/> holding the incoming bytes.</param>
        public abstract void BytesReceived(RpcConnection rpcConnection, Stream stream);

        /// <summary>
        /// Copies all bytes in the received stream into a <see cref="byte"/> array.
        /// This method resets the position of the stream before reading it.
        /// </summary>
        /// <param name="stream">The received <see cref="Stream"/> to copy into a <see cref="byte"/> array.</param>
        /// <returns>A copy of the received stream.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte[] GetBlob(Stream stream)
        {
            // Rewinds first, so the whole stream is copied even if something already read it; the
            // stream has to be seekable.
            stream.Position = 0;
            var blob = new byte[stream.Length];
            // A single Read call, so the copy is complete only if the stream returns all requested
            // bytes in one call; its return value is not checked.
            stream.Read(blob, 0, blob.Length);
            return blob;
        }
    }
}
