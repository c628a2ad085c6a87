using System;
using Dazzle.BaseClassLibrary.PersistentICA;
using Xunit;

namespace Dazzle.BaseClassLibrary.Tests
{
    public class PersistentICAHandlerTests
    {
        [Fact]
        public void TheSessionsHandler_IsPoppedOnce_AndTellsItsListenerTheSessionEnded()
        {
            var handler = new CCMPersistentICAHandler();
            PersistentICAEventArgs received = null;
            handler.OnPersistentICACCMEvent += (sender, e) => received = (PersistentICAEventArgs)e;
            CCMPersistentICAHandler.Add(41, new CCMPersistentICAHandler());
            CCMPersistentICAHandler.Add(41, handler);

            CCMPersistentICAHandler popped = CCMPersistentICAHandler.PopPersistentICALaunchHandler(41);
            popped.RaiseEvent(new PersistentICAEventArgs(41, PersistentICAEvent.PersistentICA_NotPersisting));

            Assert.Same(handler, popped);
            Assert.Equal(41, received.CcmSessionId);
            Assert.Equal(PersistentICAEvent.PersistentICA_NotPersisting, received.PersistentIcaEvent);
            Assert.Null(CCMPersistentICAHandler.PopPersistentICALaunchHandler(41));
        }
    }
}
