using Obrotro.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;

namespace Obrotro.EngineUI.App.Accessibility;

  internal class MultiMonitorCustomLayoutControlAutomationPeer : FrameworkElementAutomationPeer
  {
    private readonly MultiMonitorCustomLayoutControl _layoutControl;
    /// <summary>
    /// Caching the peers keeps each tile's identity stable across GetChildrenCore calls and
    /// preserves its last announced selection state. Entries are keyed by panel and are only
    /// removed when InvalidatePeer runs.
    /// </summary>
    private readonly Dictionary<StackPanel, MonitorTileAutomationPeer> _cachedPeers;

    public MultiMonitorCustomLayoutControlAutomationPeer(Microsoft.UI.Xaml.Controls.Canvas owner, MultiMonitorCustomLayoutControl layoutControl)
      : base(owner)
    {
      _layoutControl = layoutControl;
      _cachedPeers = new Dictionary<StackPanel, MonitorTileAutomationPeer>();
    }

    protected override string GetNameCore()
    {
      // Get localized resource string for layout control
      string layoutNameString = ResourceHelper.GetString("/MultiMonitorAccessibility/layout_name");

      // Validate resource exists - throw exception if missing
      if (string.IsNullOrEmpty(layoutNameString))
      {
        throw new System.InvalidOperationException("Required accessibility resource key 'layout_name' is missing from MultiMonitorAccessibility.resw");
      }

      return layoutNameString;
    }

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
      return AutomationControlType.List;
    }

    protected override string GetClassNameCore()
    {
      return "MultiMonitorCustomLayoutControl";
    }

    protected override bool IsContentElementCore()
    {
      return true;
    }

    protected override bool IsControlElementCore()
    {
      return true;
    }

    /// <summary>
    /// Children follow the enumeration order of _displayLayout, which is the same order
    /// GetPositionInSetCore counts in.
    /// </summary>
    protected override IList<AutomationPeer> GetChildrenCore()
    {
      var children = new List<AutomationPeer>();

      // Create tile peer for each monitor
      if (_layoutControl?._displayLayout != null)
      {
        foreach (var kvp in _layoutControl._displayLayout)
        {
          if (kvp.Key is StackPanel stackPanel)
          {
            MonitorTileAutomationPeer tilePeer = GetOrCreatePeerForStackPanel(stackPanel);
            if (tilePeer != null)
            {
              children.Add(tilePeer);
            }
          }
        }
      }

      return children;
    }

    private MonitorTileAutomationPeer GetOrCreatePeerForStackPanel(StackPanel stackPanel)
    {
      if (_cachedPeers.TryGetValue(stackPanel, out MonitorTileAutomationPeer existingPeer))
      {
        return existingPeer;
      }

      // Find the display info for this stack panel
      if (_layoutControl._displayLayout.TryGetValue(stackPanel, out var displayData))
      {
        var newPeer = new MonitorTileAutomationPeer(stackPanel, _layoutControl, displayData.display);
        _cachedPeers[stackPanel] = newPeer;
        return newPeer;
      }

      return null;
    }

    /// <summary>
    /// Notify tile peers of selection changes and invalidate the selection pattern
    /// </summary>
    public void NotifySelectionChanged()
    {
      try
      {
        // Update all tile peers
        foreach (MonitorTileAutomationPeer tilePeer in _cachedPeers.Values)
        {
          tilePeer.CheckForSelectionChanges();
        }

        if (ListenerExists(AutomationEvents.SelectionPatternOnInvalidated))
        {
          RaiseAutomationEvent(AutomationEvents.SelectionPatternOnInvalidated);
        }
      }
      catch
      {
        // Ignore if no listeners or service unavailable
      }
    }

    /// <summary>
    /// Notify screen reader that layout structure changed for navigation purposes
    /// </summary>
    public void NotifyLayoutStructureChanged()
    {
      try
      {
        if (ListenerExists(AutomationEvents.StructureChanged))
        {
          RaiseStructureChangedEvent(AutomationStructureChangeType.ChildrenInvalidated, this);
        }
      }
      catch
      {
        // Ignore if no listeners or service unavailable
      }
    }

    /// <summary>
    /// Raise a notification that the layout has been updated with current display count
    /// </summary>
    public void RaiseLayoutUpdatedNotification()
    {
      try
      {
        // Get localized resource string for layout update notification
        string layoutUpdatedString = ResourceHelper.GetString("/MultiMonitorAccessibility/layout_updated");
        
        // Validate resource exists - throw exception if missing
        if (string.IsNullOrEmpty(layoutUpdatedString))
        {
          throw new System.InvalidOperationException("Required accessibility resource key 'layout_updated' is missing from MultiMonitorAccessibility.resw");
        }
        
        // The count is taken as 0 when there is no layout, and it fills {0} in the layout_updated
        // string.
        int displayCount = _layoutControl?._displayLayout?.Count ?? 0;
        string statusMessage = string.Format(layoutUpdatedString, displayCount);

        // Raise property change notification for help text
        RaisePropertyChangedEvent(AutomationElementIdentifiers.HelpTextProperty, "", statusMessage);
      }
      catch (System.Exception)
      {
        // Missing resource key is a serious issue that should be fixed at build/deployment time
        throw;
      }
    }

    /// <summary>
    /// Get cached MonitorTileAutomationPeer for a StackPanel
    /// </summary>
    public MonitorTileAutomationPeer GetCachedPeer(StackPanel stackPanel)
    {
      _cachedPeers.TryGetValue(stackPanel, out var peer);
      return peer;
    }

    /// <summary>
    /// Invalidate all cached peers and notify of structure changes (e.g., when explicit mode is toggled)
    /// </summary>
    public void InvalidatePeer()
    {
      try
      {
        // Clear cached peers so they'll be recreated with new structure
        _cachedPeers.Clear();
        
        // Notify structure change
        NotifyLayoutStructureChanged();
      }
      catch
      {
        // Ignore if automation service unavailable
      }
    }
  }
