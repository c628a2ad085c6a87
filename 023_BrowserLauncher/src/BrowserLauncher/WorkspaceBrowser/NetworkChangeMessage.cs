/*
 * Declares a payload-free browser message whose id is always the NetworkChange value handed to the
 * BrowserMessage base.
 */
using BrowserLauncher.WorkspaceBrowser;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace BrowserLauncher.WorkspaceBrowser
{
    public class NetworkChangeMessage : BrowserMessage
    {
        /// <summary>
        /// The id is fixed here, so callers cannot pick another.
        /// </summary>
        public NetworkChangeMessage() : base(BrowserMessageId.NetworkChange)
        {

        }
    }
}
