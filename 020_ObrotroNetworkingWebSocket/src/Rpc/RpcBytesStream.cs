/*
 * Represents one byte stream on an RPC connection under a one-byte id, with a Task that completes
 * when the transfer ends. The source and target subclasses complete that task only after removing
 * their id from the connection's source or target streams. If removal returns null, the task is
 * faulted with InvalidOperationException instead. All completion goes through TaskCompletionSource
 * Try methods, so once the task is complete a further outcome changes nothing and returns false.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;

namespace Obrotro.Networking.WebSocket.Rpc
{
    /// <summary>
    /// The constructor is internal, so code outside this assembly cannot derive from it.
    /// </summary>
    public abstract class RpcBytesStream
    {
        internal readonly RpcConnection m_connection;
        /// <summary>
        /// A byte, so ids range over 0 to 255.
        /// </summary>
        internal readonly byte m_id;
        internal readonly System.IO.Stream m_stream;
        internal readonly bool m_isAsync;
        /// <summary>
        /// Completed only by the subclasses' TrySetResult, TrySetCanceled or TrySetException.
        /// </summary>
        internal readonly TaskCompletionSource<object> m_tcs;

        private string m_name;
        private object m_tag;

        /// <summary>
        /// Static, so one value applies to every stream in the process.
        /// </summary>
        public static bool DefaultIsAsync { get; set; }

        public RpcConnection Connection
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_connection;
        }

        public byte Id
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_id;
        }

        public System.IO.Stream Stream
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_stream;
        }

        public bool IsAsync
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_isAsync;
        }

        public Task Task
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_tcs.Task;
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_name;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => m_name = value;
        }

        /// <summary>
        /// Can be freely used e.g. to store side-channel data.
        /// </summary>
        public object Tag
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_tag;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => m_tag = value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal RpcBytesStream(RpcConnection connection, byte id, System.IO.Stream stream, bool isAsync)
        {
            m_connection = connection;
            m_id = id;
            m_stream = stream;
            m_isAsync = isAsync;
            // The stream is the task's AsyncState; with default options, continuations may run
            // synchronously on the thread that completes it.
            m_tcs = new TaskCompletionSource<object>(this);
        }
    }

    public sealed class RpcBytesSourceStream : RpcBytesStream
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal RpcBytesSourceStream(RpcConnection connection, byte id, System.IO.Stream stream, bool isAsync)
            : base(connection, id, stream, isAsync)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool TrySetResult(object result = null)
        {
            // Removal comes first. Example: if RemoveSourceStream returns null for id 5, the task
            // faults with "Unable to remove source stream id: 5." instead of completing with the
            // result.
            if (m_connection.RemoveSourceStream(m_id) == null)
                return Unexpected();

            return m_tcs.TrySetResult(result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool TrySetCanceled()
        {
            if (m_connection.RemoveSourceStream(m_id) == null)
                return Unexpected();

            // Unlike the RPC result handlers, this leaves the task Canceled.
            return m_tcs.TrySetCanceled();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool TrySetException(params Exception[] exceptions)
        {
            if (m_connection.RemoveSourceStream(m_id) == null)
                return Unexpected();

            // params lets callers pass one or several exceptions; each becomes an inner exception
            // of the task's AggregateException.
            return m_tcs.TrySetException(exceptions);
        }

        /// <summary>
        /// If the task already completed, TrySetException returns false, so a repeated completion
        /// reports false.
        /// </summary>
        private bool Unexpected() =>
            m_tcs.TrySetException(new InvalidOperationException($"Unable to remove source stream id: {m_id}."));
    }

    /// <summary>
    /// Subclasses implement BytesReceived to consume each ReceiveStream; being internal abstract,
    /// it can only be implemented in this assembly.
    /// </summary>
    public abstract class RpcBytesTargetStream : RpcBytesStream
    {
        internal abstract void BytesReceived(ReceiveStream receiveStream);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal RpcBytesTargetStream(RpcConnection connection, byte id, System.IO.Stream stream, bool isAsync)
            : base(connection, id, stream, isAsync)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool TrySetResult(object result = null)
        {
            // Same order as the source stream, but against the connection's target streams.
            if (m_connection.RemoveTargetStream(m_id) == null)
                return Unexpected();

            return m_tcs.TrySetResult(result);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool TrySetCanceled()
        {
            if (m_connection.RemoveTargetStream(m_id) == null)
                return Unexpected();

            return m_tcs.TrySetCanceled();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool TrySetException(params Exception[] exceptions)
        {
            if (m_connection.RemoveTargetStream(m_id) == null)
                return Unexpected();

            return m_tcs.TrySetException(exceptions);
        }

        private bool Unexpected() =>
            m_tcs.TrySetException(new InvalidOperationException($"Unable to remove target stream id: {m_id}."));
    }
}
