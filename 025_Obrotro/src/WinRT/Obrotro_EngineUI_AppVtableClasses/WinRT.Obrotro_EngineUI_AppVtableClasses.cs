/*
 * Tells WinRT exposure which COM interfaces a XAML bindings object presents, here a single
 * IComponentConnector entry. Warning 0169 about unused fields is switched off for the whole file.
 */
#pragma warning disable 0169

using Microsoft.UI.Xaml;
using Obrotro.EngineUI.App;
namespace WinRT.Obrotro_EngineUI_AppVtableClasses
{
    sealed class Obrotro_EngineUI_App_ToolbarControl_ToolbarControl_obj1_BindingsWinRTTypeDetails : global::WinRT.IWinRTExposedTypeDetails
    {
        public global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[] GetExposedInterfaces()
        {
            return new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry[]
            {
                new global::System.Runtime.InteropServices.ComWrappers.ComInterfaceEntry
                {
                    // Pairs the interface ID with its vtable so ComWrappers can answer a query for
                    // IComponentConnector.
                    IID = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID,
                    Vtable = global::ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr
                },
            };
        }
    }
}
