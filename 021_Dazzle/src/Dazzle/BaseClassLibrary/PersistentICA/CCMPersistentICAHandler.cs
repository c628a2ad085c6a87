/*
 * Keeps a static, thread-shared registry of handlers keyed by session id; callers register with
 * Add, then either discard an entry with Remove or take it out with PopPersistentICALaunchHandler,
 * which also removes it.
 */
using System;
using System.Collections.Concurrent;
using Dazzle.Logger;

namespace Dazzle.BaseClassLibrary.PersistentICA
{
    
    public class CCMPersistentICAHandler
    {
        public event EventHandler OnPersistentICACCMEvent;
        private static ConcurrentDictionary<int, CCMPersistentICAHandler> persistentICALaunchHandler = new(); 
        public static void Add(int sessionId, CCMPersistentICAHandler handler)
        {
            // Indexer assignment replaces any handler already stored for the same session id
            // instead of failing.
            persistentICALaunchHandler[sessionId] = handler;
        }
        
        public static void Remove(int sessionId)
        {
            persistentICALaunchHandler.TryRemove(sessionId, out _);
        }
        
        public static CCMPersistentICAHandler PopPersistentICALaunchHandler(int sessionId) 
        {
            if (persistentICALaunchHandler.ContainsKey(sessionId))
            {
                Tracer.PersistentICA.Trace($"In PopPersistentICALaunchHandler for session id - {sessionId}");
                // If another thread removes the entry after the check, result is null, matching
                // the missing-key case.
                persistentICALaunchHandler.TryRemove(sessionId, out var result);
                return result;
            }
            return null;
        }
        
        public void RaiseEvent(PersistentICAEventArgs args)
        {
            // With no subscribers the args are dropped and only a trace line is written.
            if (OnPersistentICACCMEvent != null)
            {
                OnPersistentICACCMEvent(this, args);
                return;
            }

            Tracer.PersistentICA.Trace("Couldn't raise PersistentICA CCM Event.");
        }
    }
}
