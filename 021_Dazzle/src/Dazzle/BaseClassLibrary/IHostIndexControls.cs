/*
 * Declares what the account and sign-in code asks of the main window: switching and saving the
 * current view, putting elements into one of the Grids, and bringing the window back to the right
 * state after sign-in or add-account flows.
 */
using System;
using System.Windows;

namespace Dazzle.BaseClassLibrary
{
    /// <summary>
    /// The main window as the account and sign-in modules drive it.
    /// </summary>
    public interface IHostIndexControls
    {
        View CurrentView { get; set; }
        WindowVisibilityState WindowVisibilityState { get; set; }
        IntPtr SspHandle { get; }

        void InitialiseViewProperties(object element, Visibility visibility, bool isEnabled);
        void AddElementToGrid(object element, Grids grid);
        void RemoveElementFromGrid(Grids grid);
        void StartTryOfflineBannerTimer();
        void UpdateLoginHeader(string referenceUri, bool isOnScreen, bool isGatewayStore);
        void RestoreViewOnLoginWindowClose(View storedView);
        void InitCLSyncController();
        void HandleCloseOnAddAccount();
        void PreserveViewBeforeAddAccount();
        void RestoreWindowToAppropriateState(bool showWindowOnTop, string caller);
    }
}
