/*
 * Turns an RPC reply, a cancellation or a failure into the completion of a TaskCompletionSource.
 * Each Try method first claims the handler by swapping Target from null, so only one outcome is
 * applied and later calls return false. Before completing the task it exposes the outcome through
 * IRpcReplyInfo and runs the connection's reply inspector, then the call's own. RpcContext points
 * at this handler while they run and is reset right after them. Inspector and owner-notification
 * exceptions are caught and logged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Rpc
{
    /// <summary>
    /// IRpcReplyInfo is implemented explicitly, so inspectors see the outcome only through the
    /// interface; the APM subclass overrides all three completion methods.
    /// </summary>
    internal class AsyncResultHandler<TResult> : ResultHandlerBase, IRpcReplyInfo
    {
        public IDeferredSchedulerWorkItem WorkItem;
        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting the task from running inline inside
        /// the Try methods, which still have owner notifications to make after completing it.
        /// </summary>
        public readonly TaskCompletionSource<TResult> Tcs;

        /// <summary>
        /// Set only when an inspector is present, so IRpcReplyInfo.Result carries the reply value
        /// just for inspectors.
        /// </summary>
        protected object Result;

        #region IRpcReplyInfo Members

        /// <summary>
        /// Reads Reply directly; TrySetResult and TrySetException assign Reply before any inspector
        /// runs.
        /// </summary>
        IDictionary<string, string> IRpcReplyInfo.ReplyHeaders => Reply.Headers;

        object IRpcReplyInfo.Result => Result;

        Exception IRpcReplyInfo.Exception => m_exception;

        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AsyncResultHandler(RpcItem request, RpcConnection rpcConnection) :
            base(request, rpcConnection)
        {
            // The handler passes itself as the task's AsyncState, so Tcs.Task.AsyncState leads
            // back to this handler.
            Tcs = new TaskCompletionSource<TResult>(this, TaskCreationOptions.RunContinuationsAsynchronously);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public AsyncResultHandler(RpcItem request, RpcConnection rpcConnection, object state) :
            base(request, rpcConnection)
        {
            // Used when a caller supplies its own state, which then appears as
            // Tcs.Task.AsyncState; the APM subclass relies on this.
            Tcs = new TaskCompletionSource<TResult>(state, TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public override RpcSemantics Semantic => RpcSemantics.Async;

        public override bool TrySetResult(RpcItem reply)
        {
            // The first of the three Try methods to swap Target from null wins; any later call, of
            // any of them, returns false without touching the task.
            if (Interlocked.CompareExchange(ref Target, string.Empty, null) != null)
                return false;

            Reply = reply;
            // The cast runs before any inspector is called, so a reply of the wrong type faults
            // the task here without running any inspector.
            TResult result;
            // Example: with TResult int and reply.Result null, unboxing throws
            // NullReferenceException and the task faults with it.
            try { result = (TResult)reply.Result; }
            catch (Exception e)
            {
                Tcs.SetException(e);
                return true;
            }

            // A local copy keeps the null check and the call on the same inspector.
            var replyInInspector = Connection.m_replyInInspector;
            if (replyInInspector != null)
            {
                Result = reply.Result;
                m_replyType = RpcReplyTypes.Result;

                RpcContext._current.Value = this;
                try { replyInInspector.OnReplyIn(this); }
                catch (Exception e)
                {
                    Log.Rpc.TraceError("AsyncResultHandler.TrySetResult - Connection's OnReplyIn failed. Error: {0}", e);
                }

                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("AsyncResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }

                // Reset before the task completes, so the context is not left pointing at this
                // handler once the inspectors return.
                RpcContext._current.Value = null;
            }
            else
            {
                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    Result = reply.Result;
                    m_replyType = RpcReplyTypes.Result;

                    RpcContext._current.Value = this;
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("AsyncResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                    RpcContext._current.Value = null;
                }
            }

            // The task completes last, after both inspectors and the context reset.
            Tcs.SetResult(result);
            return true;
        }

        public override bool TrySetCanceled(string message, RpcCallCancellationSource cancellationSource)
        {
            if (Interlocked.CompareExchange(ref Target, string.Empty, null) != null)
                return false;

            // One instance serves IRpcReplyInfo.Exception, Tcs.SetException and OnCallCancelled.
            m_exception = new TaskCanceledException(message);

            var replyInInspector = Connection.m_replyInInspector;
            if (replyInInspector != null)
            {
                m_replyType = RpcReplyTypes.Cancelled;

                RpcContext._current.Value = this;
                try { replyInInspector.OnReplyIn(this); }
                catch (Exception e)
                {
                    Log.Rpc.TraceError("AsyncResultHandler.TrySetCanceled - Connection's OnReplyIn failed. Error: {0}", e);
                }

                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("AsyncResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }

                RpcContext._current.Value = null;
            }
            else
            {
                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    m_replyType = RpcReplyTypes.Cancelled;

                    RpcContext._current.Value = this;
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("AsyncResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                    RpcContext._current.Value = null;
                }
            }

            // SetException with a TaskCanceledException leaves the task Faulted, not Canceled;
            // awaiting it throws the TaskCanceledException.
            Tcs.SetException(m_exception);

            // The owner is told after the task completes, the reverse of the failure path below.
            try { Connection.m_owner.OnCallCancelled(Connection, cancellationSource, this, message, m_exception); }
            catch (Exception e)
            {
                Log.Rpc.TraceError("ResultHandler.TrySetCanceled - Connection owner's OnCallCancelled failed. Error: {0}", e);
            }

            return true;
        }

        public override bool TrySetException(RpcItem reply, Exception exception)
        {
            if (Interlocked.CompareExchange(ref Target, string.Empty, null) != null)
                return false;

            // Stored even when no inspector runs.
            Reply = reply;

            var replyInInspector = Connection.m_replyInInspector;
            if (replyInInspector != null)
            {
                m_exception = exception;
                m_replyType = RpcReplyTypes.Exception;

                RpcContext._current.Value = this;
                try { replyInInspector.OnReplyIn(this); }
                catch (Exception e)
                {
                    Log.Rpc.TraceError("AsyncResultHandler.TrySetException - Connection's OnReplyIn failed. Error: {0}", e);
                }

                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("AsyncResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }

                RpcContext._current.Value = null;
            }
            else
            {
                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    m_exception = exception;
                    m_replyType = RpcReplyTypes.Exception;

                    RpcContext._current.Value = this;
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("AsyncResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                    RpcContext._current.Value = null;
                }
            }

            // The owner is notified before the task faults; an exception from OnCallFailed is
            // logged.
            try { Connection.m_owner.OnCallFailed(Connection, this, exception); }
            catch (Exception e)
            {
                Log.Rpc.TraceError("AsyncResultHandler.TrySetException - Connection owner's OnCallFailed failed. Error: {0}", e);
            }
            Tcs.SetException(exception);
            return true;
        }

        /// <summary>
        /// Exposes the typed Tcs.Task as a plain Task.
        /// </summary>
        public override Task GetTask() => Tcs.Task;
    }
}
