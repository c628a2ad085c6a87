/*
 * Plain parameter object holding two settable strings, WebView and referenceUri.
 */
using System;

namespace AccountConfig
{
    public class SwitchNativeWebViewParams
    {
        public String WebView { get; set; }
        public String referenceUri { get; set; }
    }
}
