/*
 * Canvas that presents itself to UI Automation as a list of monitor tiles when LayoutControl is
 * set, and otherwise uses the default canvas peer.
 */
using Obrotro.EngineUI.App.Accessibility;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;

namespace Obrotro.EngineUI.App.Controls;

  internal class MonitorLayoutCanvas : Canvas
  {
    internal MultiMonitorCustomLayoutControl LayoutControl { get; set; }

    protected override AutomationPeer OnCreateAutomationPeer()
    {
      // With no LayoutControl, there is no layout data to build the list peer from, so the base
      // peer is returned.
      if (LayoutControl != null)
      {
        return new MultiMonitorCustomLayoutControlAutomationPeer(this, LayoutControl);
      }
      return base.OnCreateAutomationPeer();
    }
  }
