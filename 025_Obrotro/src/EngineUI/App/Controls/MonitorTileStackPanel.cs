using System;
using Obrotro.EngineUI.App.Accessibility;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace Obrotro.EngineUI.App.Controls;

  /// <summary>
  /// StackPanel that provides accessibility support for monitor tiles
  /// </summary>
  internal class MonitorTileStackPanel : StackPanel
  {
    /// <summary>
    /// Without a factory the panel exposes no automation peer and ignores Enter and Space.
    /// </summary>
    private Func<MonitorTileAutomationPeer> _peerFactory;

    /// <summary>
    /// Constructor for MonitorTileStackPanel that sets up keyboard handling
    /// </summary>
    public MonitorTileStackPanel()
    {
      KeyDown += MonitorTileStackPanel_KeyDown;
    }

    /// <summary>
    /// Sets the automation peer factory function
    /// </summary>
    /// <param name="factory">Factory function to create automation peer</param>
    internal void SetAutomationPeerFactory(Func<MonitorTileAutomationPeer> factory)
    {
      _peerFactory = factory;
    }

    /// <summary>
    /// Creates the automation peer for accessibility support
    /// </summary>
    /// <returns>MonitorTileAutomationPeer instance or null</returns>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
      return _peerFactory?.Invoke();
    }

    /// <summary>
    /// Handles keyboard input for monitor tile accessibility (Enter/Space to toggle selection)
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="e">Key event arguments</param>
    private void MonitorTileStackPanel_KeyDown(object sender, KeyRoutedEventArgs e)
    {
      try
      {
        switch (e.Key)
        {
          case VirtualKey.Enter:
          case VirtualKey.Space:
            // Handle selection toggle through automation peer
            MonitorTileAutomationPeer peer = _peerFactory?.Invoke();
            if (peer != null)
            {
              // Enter and Space toggle the selection: a selected tile is removed and an unselected
              // one is selected.
              if (peer.IsSelected)
              {
                peer.RemoveFromSelection();
              }
              else
              {
                peer.Select();
              }
              // The key is marked handled only when a peer exists, so otherwise it keeps routing
              // to parent elements.
              e.Handled = true;
            }
            break;
        }
      }
      catch
      {
        // Ignore keyboard handling errors
      }
    }
  }
