/*
 * Completes an APM-style RPC call once: whichever of TrySetResult, TrySetCanceled or
 * TrySetException first swaps Target from null claims the handler, and later calls return false.
 * Each path records the outcome for the reply inspectors and runs them: the connection's inspector
 * first, then the call's own, with RpcContext pointing at this handler. It then completes the
 * inherited Tcs and passes Tcs.Task to the callback as its IAsyncResult. Exceptions from
 * inspectors, the callback and owner notifications are caught and logged. Where the context was
 * set, it is cleared only after the callback, so the callback runs under the same context as the
 * inspectors.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Obrotro.Networking.WebSocket.Core;
using Obrotro.Networking.WebSocket.Tracing;

namespace Obrotro.Networking.WebSocket.Rpc
{
    /// <summary>
    /// The state goes through the base constructor into Tcs, so it becomes Tcs.Task.AsyncState, the
    /// value APM callers read from the IAsyncResult they receive.
    /// </summary>
    internal sealed class ApmResultHandler<TResult> : AsyncResultHandler<TResult>
    {
        /// <summary>
        /// May be null; then Semantic reports plain Apm and every ?.Invoke below does nothing.
        /// </summary>
        private readonly AsyncCallback m_callback;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ApmResultHandler(RpcItem request, RpcConnection rpcConnection, AsyncCallback callback, object state) :
            base(request, rpcConnection, state)
        {
            m_callback = callback;
        }

        public override RpcSemantics Semantic => m_callback != null ? RpcSemantics.ApmWithCallback : RpcSemantics.Apm;

        public override bool TrySetResult(RpcItem reply)
        {
            // CompareExchange writes string.Empty only while Target is still null and returns the
            // old value, so a non-null result means another completion, for example a cancellation
            // racing the reply, already won.
            if (Interlocked.CompareExchange(ref Target, string.Empty, null) != null)
                return false;

            Reply = reply;
            // A reply of the wrong type faults the task and fires the callback without running
            // any inspector.
            TResult result;
            // Example: with TResult int and reply.Result null, unboxing throws
            // NullReferenceException; with a string result it throws InvalidCastException. Either
            // faults the task.
            try { result = (TResult)reply.Result; }
            catch (Exception e)
            {
                Tcs.SetException(e);
                // The callback still receives the faulted task, so the caller learns of the cast
                // failure through it.
                try { m_callback?.Invoke(Tcs.Task); }
                catch (Exception ce)
                {
                    Log.Rpc.TraceError("ApmResultHandler.TrySetResult - APM callback failed. Error: {0}", ce);
                }
                return true;
            }

            // Read into a local so the null check and the call use the same inspector even if the
            // connection's field changes meanwhile.
            var replyInInspector = Connection.m_replyInInspector;
            if (replyInInspector != null)
            {
                // Result and m_replyType are filled only when an inspector will read them through
                // IRpcReplyInfo; with no inspector they stay unset.
                Result = reply.Result;
                m_replyType = RpcReplyTypes.Result;

                // Set before the connection-wide inspector so it and the per-call inspector can
                // both reach this handler through RpcContext.
                RpcContext._current.Value = this;
                try { replyInInspector.OnReplyIn(this); }
                catch (Exception e)
                {
                    Log.Rpc.TraceError("ApmResultHandler.TrySetResult - Connection's OnReplyIn failed. Error: {0}", e);
                }

                // The per-call inspector runs second, whether or not the connection-wide one
                // threw.
                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("ApmResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }
            }
            else
            {
                // With no connection-wide inspector, the per-call inspector alone decides whether
                // Result, m_replyType and the context are set.
                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    Result = reply.Result;
                    m_replyType = RpcReplyTypes.Result;

                    RpcContext._current.Value = this;
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("ApmResultHandler.TrySetResult - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }
            }

            // The task is completed before the callback runs, so inside the callback the
            // IAsyncResult already reports completion and the result can be read without blocking.
            Tcs.SetResult(result);
            try { m_callback?.Invoke(Tcs.Task); }
            catch (Exception e)
            {
                Log.Rpc.TraceError("ApmResultHandler.TrySetResult - APM callback failed. Error: {0}", e);
            }

            // In this method only the inspector branches assign m_replyType, so this clears the
            // context where one of them set it, and only after the callback has run.
            if (m_replyType != RpcReplyTypes.None)
                RpcContext._current.Value = null;

            return true;
        }

        public override bool TrySetCanceled(string message, RpcCallCancellationSource cancellationSource)
        {
            if (Interlocked.CompareExchange(ref Target, string.Empty, null) != null)
                return false;

            // This is what IRpcReplyInfo.Exception shows inspectors and what the owner receives in
            // OnCallCancelled.
            m_exception = new TaskCanceledException(message);

            var replyInInspector = Connection.m_replyInInspector;
            if (replyInInspector != null)
            {
                m_replyType = RpcReplyTypes.Cancelled;

                RpcContext._current.Value = this;
                try { replyInInspector.OnReplyIn(this); }
                catch (Exception e)
                {
                    Log.Rpc.TraceError("ApmResultHandler.TrySetCanceled - Connection's OnReplyIn failed. Error: {0}", e);
                }

                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("ApmResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }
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
                        Log.Rpc.TraceError("ApmResultHandler.TrySetCanceled - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }
            }

            // Cancellation is reported through SetException, so Tcs.Task ends Faulted rather than
            // Canceled, with a TaskCanceledException as its error.
            Tcs.SetException(new TaskCanceledException(message));
            try { m_callback?.Invoke(Tcs.Task); }
            catch (Exception e)
            {
                Log.Rpc.TraceError("ApmResultHandler.TrySetCanceled - APM callback failed. Error: {0}", e);
            }

            if (m_replyType != RpcReplyTypes.None)
                RpcContext._current.Value = null;

            // The owner hears of the cancellation last, after the task, the callback and the
            // context reset.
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

            // Kept so IRpcReplyInfo.ReplyHeaders can read the failed reply's headers.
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
                    Log.Rpc.TraceError("ApmResultHandler.TrySetException - Connection's OnReplyIn failed. Error: {0}", e);
                }

                var inspector = m_replyInInspector;
                if (inspector != null)
                {
                    try { inspector.OnReplyIn(this); }
                    catch (Exception e)
                    {
                        Log.Rpc.TraceError("ApmResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }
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
                        Log.Rpc.TraceError("ApmResultHandler.TrySetException - RpcContext's OnReplyIn failed. Error: {0}", e);
                    }
                }
            }

            // OnCallFailed runs before the task faults and the callback fires, and its exceptions
            // are logged.
            try { Connection.m_owner.OnCallFailed(Connection, this, exception); }
            catch (Exception e)
            {
                Log.Rpc.TraceError("ApmResultHandler.TrySetException - Connection owner's OnCallFailed failed. Error: {0}", e);
            }
            Tcs.SetException(exception);
            try { m_callback?.Invoke(Tcs.Task); }
            catch (Exception e)
            {
                Log.Rpc.TraceError("ApmResultHandler.TrySetException - APM callback failed. Error: {0}", e);
            }

            if (m_replyType != RpcReplyTypes.None)
                RpcContext._current.Value = null;
            
            return true;
        }
    }
}
