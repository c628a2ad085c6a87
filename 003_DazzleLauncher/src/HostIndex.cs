/*
 * Stands in for the main window with no UI: it keeps the current view, visibility and grid
 * contents in memory and reports each view or visibility change through Display. Several members
 * are empty so that callers work without a real window. The add-account methods save the current
 * view and restore it later.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Dazzle.BaseClassLibrary;

namespace Dazzle
{
    /// <summary>
    /// The program's main window as the account and sign-in modules drive it. There is no window
    /// system here: the window keeps its view, visibility and grid contents, and prints each change.
    /// </summary>
    public class HostIndex : IHostIndexControls
    {
        /// <summary>
        /// Holds one element per grid. Adding to a grid that is already filled replaces its
        /// element.
        /// </summary>
        private readonly Dictionary<Grids, object> grids = new Dictionary<Grids, object>();
        private View currentView = View.Loading;
        /// <summary>
        /// Starts as Loading, so HandleCloseOnAddAccount without an earlier
        /// PreserveViewBeforeAddAccount returns to Loading.
        /// </summary>
        private View viewBeforeAddAccount = View.Loading;
        private WindowVisibilityState visibility = new WindowVisibilityState { IsOnScreen = true };

        /// <summary>
        /// Can be replaced to send the window's messages somewhere other than the console.
        /// </summary>
        public Action<string> Display { get; set; } = Console.WriteLine;

        public View CurrentView
        {
            get => currentView;
            set
            {
                currentView = value;
                Display("[window] view: " + value);
            }
        }

        public WindowVisibilityState WindowVisibilityState
        {
            get => visibility;
            set
            {
                // A null value is replaced with a default state, so visibility is never null. The
                // message uses that object's ToString.
                visibility = value ?? new WindowVisibilityState();
                Display("[window] " + visibility);
            }
        }

        public IntPtr SspHandle => IntPtr.Zero;

        public void InitialiseViewProperties(object element, Visibility visibility, bool isEnabled)
        {
        }

        public void AddElementToGrid(object element, Grids grid)
        {
            grids[grid] = element;
        }

        public void RemoveElementFromGrid(Grids grid)
        {
            grids.Remove(grid);
        }

        public void StartTryOfflineBannerTimer()
        {
        }

        public void UpdateLoginHeader(string referenceUri, bool isOnScreen, bool isGatewayStore)
        {
            Display("[window] sign in to " + referenceUri);
        }

        public void RestoreViewOnLoginWindowClose(View storedView)
        {
            CurrentView = storedView;
        }

        public void InitCLSyncController()
        {
        }

        public void HandleCloseOnAddAccount()
        {
            CurrentView = viewBeforeAddAccount;
        }

        public void PreserveViewBeforeAddAccount()
        {
            viewBeforeAddAccount = currentView;
        }

        public void RestoreWindowToAppropriateState(bool showWindowOnTop, string caller)
        {
            // Acts only when the window is off screen. A window already on screen does not get
            // ShouldActivate applied.
            if (!visibility.IsOnScreen)
            {
                // Assigning through the property prints the change.
                WindowVisibilityState = new WindowVisibilityState { IsOnScreen = true, ShouldActivate = showWindowOnTop };
            }
        }
    }
}
