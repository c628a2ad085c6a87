using Obrotro.Utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Drawing;

namespace Obrotro.EngineUI.App.Accessibility;

  /// <summary>
  /// Exposes one monitor tile as a list item that supports SelectionItem. It reads its state live
  /// from the layout control's dictionaries rather than keeping its own copy.
  /// </summary>
  internal class MonitorTileAutomationPeer : FrameworkElementAutomationPeer, ISelectionItemProvider
  {
    private readonly MultiMonitorCustomLayoutControl _layoutControl;
    private readonly DisplayInfo _displayInfo;
    private readonly StackPanel _stackPanel;
    /// <summary>
    /// Holds the last state that was announced, so CheckForSelectionChanges raises an event only on
    /// a real transition. It starts false, so a tile that is already selected is announced the
    /// first time it is checked.
    /// </summary>
    private bool _lastKnownSelectionState;

    public MonitorTileAutomationPeer(StackPanel owner, MultiMonitorCustomLayoutControl layoutControl, DisplayInfo displayInfo)
      : base(owner)
    {
      _layoutControl = layoutControl;
      _displayInfo = displayInfo;
      _stackPanel = owner;
      _lastKnownSelectionState = false;
    }

    protected override string GetNameCore()
    {
      // Get localized resource strings for monitor tile
      string templateString = ResourceHelper.GetString("/MultiMonitorAccessibility/monitor_template");
      string positionTemplate = ResourceHelper.GetString("/MultiMonitorAccessibility/position_template");
      string primaryMonitorString = ResourceHelper.GetString("/MultiMonitorAccessibility/primary_monitor");
      string secondaryMonitorString = ResourceHelper.GetString("/MultiMonitorAccessibility/secondary_monitor");

      // Validate resources exist - throw exception if missing
      if (string.IsNullOrEmpty(templateString) || string.IsNullOrEmpty(positionTemplate) ||
          string.IsNullOrEmpty(primaryMonitorString) || string.IsNullOrEmpty(secondaryMonitorString))
      {
        // Missing strings throw instead of falling back, so a broken resource file surfaces
        // whenever a screen reader asks for the name.
        throw new System.InvalidOperationException("Required accessibility resource keys are missing from MultiMonitorAccessibility.resw");
      }

      // Build descriptive name using localized template
      Rectangle bounds = _displayInfo.Bounds;
      // The position template takes the bounds as {0}=X and {1}=Y, and the monitor template takes
      // {0}=Id, {1}=Width, {2}=Height, {3}=position text, {4}=primary text. Changing either order
      // in the resource file must match these arguments.
      string positionText = string.Format(positionTemplate, bounds.X, bounds.Y);
      string primaryText = _displayInfo.IsPrimary ? primaryMonitorString : secondaryMonitorString;
      return string.Format(templateString,
        _displayInfo.Id,
        bounds.Width,
        bounds.Height,
        positionText,
        primaryText);
    }

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
      return AutomationControlType.ListItem;
    }

    protected override string GetClassNameCore()
    {
      return "MonitorTile";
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
    /// The position is 1-based and follows the dictionary's enumeration order. If the tile is not
    /// found it returns 1, as it also does when there is no layout.
    /// </summary>
    protected override int GetPositionInSetCore()
    {
      // With no layout the tile still reports a set of one, so position 1 of 1.
      if (_layoutControl?._displayLayout == null) return 1;

      int index = 1;
      foreach (var kvp in _layoutControl._displayLayout)
      {
        if (kvp.Key == _stackPanel)
        {
          return index;
        }
        index++;
      }
      return 1;
    }

    protected override int GetSizeOfSetCore()
    {
      return _layoutControl?._displayLayout?.Count ?? 1;
    }

    protected override object GetPatternCore(PatternInterface patternInterface)
    {
      if (patternInterface == PatternInterface.SelectionItem)
      {
        return this;
      }
      return base.GetPatternCore(patternInterface);
    }

    #region ISelectionItemProvider Implementation

    /// <summary>
    /// Gets the selection state of this tile from the layout control,
    /// preferring a pending action over the stored selection
    /// </summary>
    public bool IsSelected
    {
      get
      {
        // A pending action takes priority over the stored flag, so the state read here reflects a
        // change that has not been applied yet.
        if (_layoutControl?._displayLayout == null) return false;

        // Check if there's a pending action for this display first
        if (_layoutControl._displayLayout.TryGetValue(_stackPanel, out var data))
        {
          if (_layoutControl._pendingActions.TryGetValue(_stackPanel, out bool pendingAction))
          {
            return pendingAction;
          }
          return data.selected;
        }
        return false;
      }
    }

    /// <summary>
    /// Required by ISelectionItemProvider - returns the selection container
    /// </summary>
    public IRawElementProviderSimple SelectionContainer
    {
      get
      {
        // Convert MonitorLayoutCanvas to simple element provider
        // The canvas is the selection container for all tiles in MultiMonitorCustomLayoutControl
        AutomationPeer parentPeer = FrameworkElementAutomationPeer.FromElement(_layoutControl.GetLayoutCanvas());
        return ProviderFromPeer(parentPeer);
      }
    }
    #endregion

    #region ISelectionItemProvider Methods

    /// <summary>
    /// Multiple selection is not offered, so adding to the selection behaves the same as Select.
    /// </summary>
    public void AddToSelection()
    {
      // Since multi-selection is not supported, AddToSelection is the same as Select
      Select();
    }

    public void RemoveFromSelection()
    {
      if (IsSelected)
      {
        // Deselecting calls UpdateDisplaySelectionOnly while Select calls UpdateDisplaySelection.
        // Keep the two distinct when changing either.
        _layoutControl.UpdateDisplaySelectionOnly(_stackPanel, false);
      }
    }

    public void Select()
    {
      if (!IsSelected)
      {
        _layoutControl.UpdateDisplaySelection(_stackPanel, true);
      }
    }

    /// <summary>
    /// Checks for state changes and raises appropriate automation events
    /// </summary>
    public void CheckForSelectionChanges()
    {
      bool currentSelectionState = IsSelected;

      if (currentSelectionState != _lastKnownSelectionState)
      {
        _lastKnownSelectionState = currentSelectionState;

        try
        {
          // Check if any client is listening for automation events
          if (ListenerExists(AutomationEvents.SelectionItemPatternOnElementSelected))
          {
            // Raise selected or removed-from-selection for this item
            if (currentSelectionState)
            {
              RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementSelected);
            }
            else
            {
              RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementRemovedFromSelection);
            }
          }
        }
        catch
        {
          // Ignore errors if no listeners or automation service unavailable
        }
      }
    }

    #endregion
  }
