/*
 * Maps two display settings between the UI and the desktop settings objects. The monitor layout
 * travels as JSON whose coordinates are the library's layout rectangle values multiplied by 100.
 * Its setter reverses that scale, requires a primary monitor, and saves the new layout through the
 * per-desktop settings. The display mode travels as one of three strings mapped to DisplayMode
 * values on the desktop settings object. Each method turns any exception into Failure with null
 * Data.
 */
using System;
using Obrotro.CCM.ClientLibrary;
using Obrotro.Diagnostics.Tracing;
using Obrotro.RedirectionManager;
using Obrotro.Settings.Common.Models.Constants;
using Obrotro.Settings.Common.Models.Enums;
using Obrotro.Settings.Common.Models.Responses;
using Obrotro.Settings.Library;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Obrotro.Settings.InSessionSettingsProvider
{
    public sealed partial class InSessionSettingsProvider
    {
        /// <summary>
        /// Reads the current layout, falling back to the library's one-monitor layout when
        /// per-desktop settings are absent, so this getter succeeds without them.
        /// </summary>
        private SettingResponse GetGraphicsArtificialMonitorLayout()
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.GraphicsArtificialMonitorLayout;
            try
            {
                var monitorLayout = _perDesktopSettings?.ArtificialMonitorLayout ?? Obrotro.Settings.Library.ArtificialMonitorLayout.OneMonitor;
                var graphicsArtificialMonitorLayout = new ArtificialMonitorLayout();
                // Monitors are numbered by position as monitor-0, monitor-1 and so on. The setter
                // never reads these IDs back and relies on list order instead.
                for (int i = 0; i < monitorLayout.ArtificialMonitorCount; i++)
                {
                    // Coordinates are multiplied by 100, so a layout rectangle at X 0.5 with width
                    // 1 is reported as x 50 and width 100. isPrimary is true only for the index
                    // equal to PrimaryMonitor.
                    graphicsArtificialMonitorLayout.monitors.Add(new ArtificialMonitor {
                        id = $"monitor-{i}",
                        dpi = (uint)monitorLayout.ArtificialMonitors[i].DPI,
                        x = monitorLayout.ArtificialMonitors[i].LayoutRect.X * 100,
                        y = monitorLayout.ArtificialMonitors[i].LayoutRect.Y * 100,
                        width = monitorLayout.ArtificialMonitors[i].LayoutRect.Width * 100,
                        height = monitorLayout.ArtificialMonitors[i].LayoutRect.Height * 100,
                        isPrimary = i == monitorLayout.PrimaryMonitor
                    });
                }
                var serializedLayout = JsonConvert.SerializeObject(graphicsArtificialMonitorLayout);
                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully retrieved artificial monitor layout: {serializedLayout}";
                roSetting.Data = new SettingData {
                    SettingKey = contextKey,
                    SettingValue = serializedLayout,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error retrieving setting '{contextKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }

        /// <summary>
        /// Replaces the layout from JSON. The checks run in order: per-desktop settings exist, the
        /// value is a string, it deserializes to a non-null layout, and some monitor is marked
        /// primary. Only then is the new layout built, assigned and saved.
        /// </summary>
        private SettingResponse SetGraphicsArtificialMonitorLayout(object? value)
        {
            var roSetting = new SettingResponse();
            var contextKey = SettingKeys.GraphicsArtificialMonitorLayout;
            try
            {
                if (_perDesktopSettings == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "Desktop settings is not initialized.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // The as cast gives null both for a null value and for any other type, so both
                // report that the value is not a string.
                var layout = value as string;
                if (layout == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{contextKey}': Value is not a string.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // Malformed JSON throws and becomes Failure in the catch. JSON that deserializes
                // to null fails at the next check.
                var graphicsArtificialMonitorLayout = JsonConvert.DeserializeObject<ArtificialMonitorLayout>(layout);
                if (graphicsArtificialMonitorLayout == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{contextKey}': Deserialized value is null.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // The target array is sized from the incoming list. An empty list builds no
                // monitors and then fails the primary check.
                var monitors = new Obrotro.Settings.Library.ArtificialMonitor[graphicsArtificialMonitorLayout.monitors.Count];
                int primaryMonitorId = -1;
                for (int i = 0; i < graphicsArtificialMonitorLayout.monitors.Count; i++)
                {
                    // Dividing by 100 undoes the getter's scale, so x 50 becomes 0.5. DPI is cast
                    // to int, and the id field in the JSON is ignored.
                    monitors[i] = new Obrotro.Settings.Library.ArtificialMonitor {
                        LayoutRect = new System.Drawing.RectangleF(
                            graphicsArtificialMonitorLayout.monitors[i].x / 100,
                            graphicsArtificialMonitorLayout.monitors[i].y / 100,
                            graphicsArtificialMonitorLayout.monitors[i].width / 100,
                            graphicsArtificialMonitorLayout.monitors[i].height / 100),
                        DPI = (int)graphicsArtificialMonitorLayout.monitors[i].dpi
                    };
                    // If several monitors are marked primary, the last one in list order wins,
                    // because each match overwrites the index.
                    if (graphicsArtificialMonitorLayout.monitors[i].isPrimary)
                    {
                        primaryMonitorId = i;
                    }
                }
                if (primaryMonitorId == -1)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Error setting '{contextKey}': No primary monitor specified.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                Obrotro.Settings.Library.ArtificialMonitorLayout newLayout = new Obrotro.Settings.Library.ArtificialMonitorLayout(monitors, primaryMonitorId, true);
                // The in-memory layout is replaced before it is saved. If saving throws, the new
                // layout stays assigned while the response reports Failure.
                _perDesktopSettings.ArtificialMonitorLayout = newLayout;
                _perDesktopSettings.SaveMonitorLayoutToRegistry();
                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully set '{contextKey}' to: {layout}";
                roSetting.Data = new SettingData {
                    SettingKey = contextKey,
                    SettingValue = value,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error setting value for '{contextKey}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }

        /// <summary>
        /// Translates DisplayMode to a UI string: ActualSize becomes actual-size, FitToWindow
        /// becomes scale-to-fit, and BestResolution becomes best-resolution. Any other value is
        /// returned as Failure rather than thrown.
        /// </summary>
        private SettingResponse GetGraphicsDisplayMode()
        {
            var roSetting = new SettingResponse();
            try
            {
                if (_desktopSettings == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "Desktop settings is not initialized.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                var value = _desktopSettings.DisplayMode;
                string? retVal = value switch
                {
                    DisplayMode.ActualSize => "actual-size",
                    DisplayMode.FitToWindow => "scale-to-fit",
                    DisplayMode.BestResolution => "best-resolution",
                    _ => null,
                };
                if (retVal == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Unknown display mode value: {value}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // Hidden is left at its SettingData default here.
                var response = new SettingData 
                { 
                    SettingKey = SettingKeys.GraphicsDisplayMode, 
                    SettingValue = retVal,
                    Enabled = EnabledState.Enabled
                };
                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully retrieved graphics display mode setting: {value}.";
                roSetting.Data = response;
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error retrieving setting '{SettingKeys.GraphicsDisplayMode}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }

        /// <summary>
        /// Parses one of the three display mode strings and assigns it to the desktop settings. The
        /// comparison is exact, so a spelling with capital letters is rejected.
        /// </summary>
        private SettingResponse SetGraphicsDisplayMode(object? value)
        {
            var roSetting = new SettingResponse();
            try
            {
                if (_desktopSettings == null)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = "Desktop settings is not initialized.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                if (value is not string stringValue)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Invalid value type for '{SettingKeys.GraphicsDisplayMode}'. Expected a string.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }

                // Unknown marks a string that matched nothing, so Unknown itself can never be
                // written through this setter.
                DisplayMode displayMode = stringValue switch
                {
                    "actual-size" => DisplayMode.ActualSize,
                    "scale-to-fit" => DisplayMode.FitToWindow,
                    "best-resolution" => DisplayMode.BestResolution,
                    _ => DisplayMode.Unknown,
                };
                if (displayMode == DisplayMode.Unknown)
                {
                    roSetting.Status = Status.Failure;
                    roSetting.Message = $"Unknown display mode value: {stringValue}.";
                    roSetting.Data = null;
                    TraceModule.TraceError(roSetting.Message);
                    return roSetting;
                }
                // Only the property is assigned. No separate save call follows, unlike in the
                // monitor layout setter.
                _desktopSettings.DisplayMode = displayMode;
                var response = new SettingData 
                { 
                    SettingKey = SettingKeys.GraphicsDisplayMode, 
                    SettingValue = value,
                    Enabled = EnabledState.Enabled,
                    Hidden = false
                };
                roSetting.Status = Status.Success;
                roSetting.Message = $"Successfully set graphics display mode to: {displayMode}.";
                roSetting.Data = response;
                TraceModule.TraceInformation(roSetting.Message);
            }
            catch (Exception ex)
            {
                roSetting.Status = Status.Failure;
                roSetting.Message = $"Error setting value for '{SettingKeys.GraphicsDisplayMode}': {ex.Message}";
                roSetting.Data = null;
                TraceModule.TraceError(roSetting.Message);
            }
            return roSetting;
        }
    }
}
