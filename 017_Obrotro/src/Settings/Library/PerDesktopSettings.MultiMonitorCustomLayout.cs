using System.Collections;
using System.Drawing;
using System.Linq;
using System.Numerics;
using Obrotro.Diagnostics.Tracing;
using Obrotro.Utilities;

namespace Obrotro.Settings.Library;

/// <summary>
/// Represents a multi-monitor custom layout as a set of selected monitors.
/// </summary>
/// <remarks>
/// The selected monitors are stored as a list, while helpers are provided to shrink that selection to its exact
/// intersection for scenarios that require a single maximize rectangle.
/// </remarks>
/// <param name="Displays">The selected monitors that make up the custom layout.</param>
public readonly record struct MultiMonitorCustomLayout(
    IReadOnlyList<MultiMonitorDisplayInfo> Displays)
{
    /// <summary>
    /// Gets a value representing an empty multi-monitor custom layout.
    /// </summary>
    public static readonly MultiMonitorCustomLayout Empty = new();

    /// <summary>
    /// Tries to compute the intersect bounds for this multi-monitor custom layout.
    /// </summary>
    /// <remarks>
    /// This method computes the intersect bounds using the union of the selected displays and then shrinks the
    /// bounds from each selected monitor to remove any outer points using any given selected monitors.
    /// <para>
    /// The resulting bounds must exactly match the union of selected monitors. The method returns <see langword="false"/>
    /// when the selection is empty, contains an invalid or unavailable monitor, contains overlapping monitors (duplicate
    /// selections are overlaps), or when the derived bounds include a connected monitor that was not selected.
    /// </para>
    /// </remarks>
    /// <param name="bounds">When successful, the computed bounds; otherwise, <see cref="Rectangle.Empty"/>.</param>
    /// <returns><see langword="true"/> if the layout resolves to a valid bounds; otherwise, <see langword="false"/>.</returns>
    public bool TryGetIntersectBounds(out Rectangle bounds)
    {
        // The layout is logged through the overridden ToString, so the entry shows the serialized
        // rectangle list.
        Log.Information($"{nameof(TryGetIntersectBounds)}: layout={this}");
        bounds = Rectangle.Empty;

        // A default instance has null Displays, and IsEmpty treats that the same as an empty list,
        // so both fail here.
        if (IsEmpty)
        {
            return false;
        }

        var selectedDisplays = Displays ?? [];
        // The connected monitors are read on every call. The same layout can pass now and fail
        // after a monitor is unplugged or moved.
        var displayLayout = DisplayHelper.GetDisplayLayout() ?? [];
        // Holds the bounds accepted so far. A non-empty rectangle intersects itself, so selecting
        // the same monitor twice is caught by the overlap test below. Monitors that only share an
        // edge do not intersect, because IntersectsWith uses strict comparisons.
        var intersectBoundsCandidates = new HashSet<Rectangle>();
        var layoutBounds = Rectangle.Empty;

        // Validate the selected displays and compute the union in one pass. A custom layout is only valid if every
        // selected display is currently connected and none of those displays overlap.
        foreach (var displayInfo in selectedDisplays)
        {
            // Reject selections for displays that are no longer connected or whose geometry no longer matches.
            if (GetDisplayIndex(displayLayout, displayInfo.Bounds) < 0)
            {
                Log.Information($"Rejecting multi-monitor custom layout with an invalid selected display: {displayInfo}");
                return false;
            }

            if (intersectBoundsCandidates.Any(x => x.IntersectsWith(displayInfo.Bounds)))
            {
                Log.Information($"Rejecting invalid multi-monitor custom layout where the selected displays intersect.");
                return false;
            }

            // A union with Rectangle.Empty would pull in the origin: Empty joined with
            // (1920,0,1920,1080) gives (0,0,3840,1080). The first display therefore seeds the
            // bounds directly.
            layoutBounds = layoutBounds.IsEmpty
                ? displayInfo.Bounds
                : Rectangle.Union(layoutBounds, displayInfo.Bounds);

            intersectBoundsCandidates.Add(displayInfo.Bounds);
        }

        // Reached only after every selected display passed both checks, so the union is built from
        // connected, non-overlapping monitors.
        layoutBounds = TryShrinkIntersectBounds(selectedDisplays, layoutBounds);

        // The candidate bounds must contain only selected monitors. If it spans an unselected monitor, the layout is
        // geometrically valid but does not represent an exact selection and must not be applied to Maximize.
        foreach (var displayInfo in displayLayout)
        {
            // A connected monitor counts as selected when its bounds equal a selected rectangle,
            // and the loop above verified that every selection matches a connected monitor.
            if (!intersectBoundsCandidates.Contains(displayInfo.Bounds) && layoutBounds.IntersectsWith(displayInfo.Bounds))
            {
                Log.Information($"Rejecting invalid multi-monitor custom layout where the intersect bounds include non-selected displays.");
                return false;
            }
        }

        bounds = layoutBounds;
        return true;
    }

    /// <summary>
    /// Shrinks the requested custom layout bounds so they exactly match the union of the selected monitors.
    /// </summary>
    /// <param name="selectedDisplays">The selected monitor bounds represented by the custom layout.</param>
    /// <param name="layoutBounds">The initial bounds to shrink inward until they align with the selected monitors.</param>
    /// <returns>
    /// The shrunken bounds that exactly match the union of the selected monitors.
    /// </returns>
    private static Rectangle TryShrinkIntersectBounds(IReadOnlyList<MultiMonitorDisplayInfo> selectedDisplays, Rectangle layoutBounds)
    {
        // Shrink the bounds inward from each side of the selection until they exactly match the selected displays.
        layoutBounds = DoRectangleCandidates(layoutBounds, selectedDisplays
            .OrderBy(display => display.Bounds.X)
            .Select(display => new Rectangle(display.Bounds.X, layoutBounds.Y, layoutBounds.Width, layoutBounds.Height)));

        // The Select lambdas read this method's layoutBounds, which changes only between passes,
        // so each candidate in a pass is built from the previous pass's result. For
        // A(0,0,1920,1080) and B(1920,0,1920,1080), right edges 3840 and 1920 give widths 3840 and
        // 1920. The second misses B, so the width stays 3840.
        layoutBounds = DoRectangleCandidates(layoutBounds, selectedDisplays
            .OrderByDescending(display => display.Bounds.Right)
            .Select(display => new Rectangle(layoutBounds.X, layoutBounds.Y, display.Bounds.Right - layoutBounds.Left, layoutBounds.Height)));

        layoutBounds = DoRectangleCandidates(layoutBounds, selectedDisplays
            .OrderBy(display => display.Bounds.Y)
            .Select(display => new Rectangle(layoutBounds.X, display.Bounds.Y, layoutBounds.Width, layoutBounds.Height)));

        layoutBounds = DoRectangleCandidates(layoutBounds, selectedDisplays
            .OrderByDescending(display => display.Bounds.Bottom)
            .Select(display => new Rectangle(layoutBounds.X, layoutBounds.Y, layoutBounds.Width, display.Bounds.Bottom - layoutBounds.Top)));

        return layoutBounds;

        // Iterative candidates that attempt to shape "layoutBounds" to not overlap one or more selected displays.
        Rectangle DoRectangleCandidates(Rectangle layoutBounds, IEnumerable<Rectangle> intersectBoundsCandidates)
        {
            foreach (var candidateBounds in intersectBoundsCandidates)
            {
                // Candidates run from the outer edge inward, so the value returned is the
                // innermost accepted edge before the first miss.
                if (selectedDisplays.Any(display => !candidateBounds.IntersectsWith(display.Bounds)))
                {
                    // Stop at the first candidate that does not overlap every selected display.
                    return layoutBounds;
                }

                layoutBounds = candidateBounds;
            }

            return layoutBounds;
        }
    }

    /// <summary>
    /// Gets whether the layout contains no selected monitors.
    /// </summary>
    public bool IsEmpty => Displays == null || Displays.Count == 0;

    /// <summary>
    /// Determines whether this custom layout is geometrically valid for multi-monitor maximize.
    /// </summary>
    /// <returns><see langword="true"/> if the selected monitors independently form a valid layout; otherwise, <see langword="false"/>.</returns>
    public bool IsValid()
    {
        // The result depends on the monitors connected at call time, not only on the stored
        // selection.
        return !IsEmpty && TryGetIntersectBounds(out _);
    }

    /// <summary>
    /// Tries to encode this custom layout as a fixed-width display-index bitmask.
    /// </summary>
    /// <remarks>
    /// The mask bit positions correspond to the display indexes in the order returned by
    /// <c>DisplayHelper.GetDisplayLayout</c>. In other words, bit 0 is the first display reported, and so on.
    /// </remarks>
    /// <param name="bitmask">When successful, the encoded bitmask.</param>
    /// <returns><see langword="true"/> if the layout can be represented as display indices; otherwise, <see langword="false"/>.</returns>
    public bool TryEncode(out uint bitmask)
    {
        // A uint has 32 bits, one per display index, so no more than 32 displays can be selected.
        const int MaxSelectedDisplaysAllowed = 32;

        Log.Information($"{nameof(TryEncode)}: layout={this}");
        bitmask = 0;
        if (IsEmpty)
        {
            return false;
        }

        var selectedDisplays = Displays ?? [];
        var displayLayout = DisplayHelper.GetDisplayLayout();
        // More selections than connected displays cannot all map to distinct indexes.
        if (selectedDisplays.Count > displayLayout.Count || selectedDisplays.Count > MaxSelectedDisplaysAllowed)
        {
            Log.Information($"Invalid number of displays selected: ConnectedDisplays={displayLayout.Count} SelectedDisplays={selectedDisplays.Count} MaxSelectedDisplaysAllowed={MaxSelectedDisplaysAllowed}");
            return false;
        }

        var intersectBoundsCandidates = new HashSet<Rectangle>();
        var encodedBitmask = 0u;
        foreach (var displayInfo in selectedDisplays)
        {
            var displayIndex = GetDisplayIndex(displayLayout, displayInfo.Bounds);
            if (displayIndex < 0)
            {
                Log.Information($"Failed to encode multi-monitor custom layout with an invalid selected display: {displayInfo}");
                return false;
            }

            if (intersectBoundsCandidates.Any(x => x.IntersectsWith(displayInfo.Bounds)))
            {
                Log.Information($"Failed to encode invalid multi-monitor custom layout where the selected displays intersect.");
                return false;
            }

            // Index 2 gives 0b100, and selecting indexes 0 and 2 gives 0b101 (5).
            var displayBit = 1u << displayIndex;
            if ((encodedBitmask & displayBit) != 0)
            {
                Log.Information($"Failed to encode invalid multi-monitor custom layout where a display is selected more than once: {displayInfo}");
                return false;
            }

            encodedBitmask |= displayBit;
            intersectBoundsCandidates.Add(displayInfo.Bounds);
        }

        // The out value stays 0 on every failure path, and 0 is also the value TryDecode rejects.
        bitmask = encodedBitmask;
        return true;
    }

    /// <summary>
    /// Tries to decode a fixed-width display-index bitmask into a custom layout.
    /// </summary>
    /// <param name="bitmask">The encoded bitmask, using the <c>DisplayHelper.GetDisplayLayout</c> ordering.</param>
    /// <param name="layout">When successful, the decoded layout.</param>
    /// <returns><see langword="true"/> if every selected display index maps to a current connected monitor; otherwise, <see langword="false"/>.</returns>
    public static bool TryDecode(uint bitmask, out MultiMonitorCustomLayout layout)
    {
        Log.Information($"{nameof(TryDecode)}: bitmask={Convert.ToString(bitmask, 2)}");
        layout = Empty;
        // This is checked first because BitOperations.Log2(0) returns 0, which would otherwise
        // pass the range test with one display connected.
        if (bitmask == 0)
        {
            return false;
        }

        var displayLayout = DisplayHelper.GetDisplayLayout() ?? [];
        // Log2 gives the index of the highest set bit, so 0b1000 needs at least 4 connected
        // displays. A bit beyond the connected displays fails the whole decode instead of being
        // dropped.
        if (BitOperations.Log2(bitmask) + 1 > displayLayout.Count)
        {
            return false;
        }

        var selectedDisplays = new List<MultiMonitorDisplayInfo>(displayLayout.Count);
        // The decoded list follows display index order, not the order the selection was made in,
        // and it is not checked for overlap here.
        for (var displayIndex = 0; displayIndex < displayLayout.Count; displayIndex++)
        {
            var displayBit = 1u << displayIndex;
            if ((bitmask & displayBit) != 0)
            {
                // Preserve the physical monitor bounds for the selected display.
                var displayInfo = displayLayout[displayIndex];
                selectedDisplays.Add(new MultiMonitorDisplayInfo(displayInfo.Bounds));
            }
        }

        layout = new MultiMonitorCustomLayout(selectedDisplays);
        return true;
    }

    /// <summary>
    /// Matches on exact bounds. If two connected displays report the same bounds, the lower index
    /// wins, and -1 means no match.
    /// </summary>
    private static int GetDisplayIndex(IReadOnlyList<DisplayInfo> displays, Rectangle bounds)
    {
        // Empty and 0-sized selections keep their special maximize behavior and have no valid display index encoding.
        var displayCount = displays?.Count ?? 0;
        if (displayCount > 0 && !bounds.IsEmpty)
        {
            for (var displayIndex = 0; displayIndex < displayCount; displayIndex++)
            {
                if (bounds == displays[displayIndex].Bounds)
                {
                    return displayIndex;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns Empty, never a partial layout, when there are more rectangles than connected
    /// displays or when any rectangle is unknown or overlaps an earlier one.
    /// </summary>
    public static MultiMonitorCustomLayout FromDisplayBounds(IList<Rectangle> displayRects)
    {
        var selectedRects = displayRects ?? [];
        var displayLayout = DisplayHelper.GetDisplayLayout() ?? [];
        if (selectedRects.Count == 0 || selectedRects.Count > displayLayout.Count)
        {
            return Empty;
        }

        var selectedDisplays = new List<MultiMonitorDisplayInfo>(selectedRects.Count);
        var intersectBoundsCandidates = new HashSet<Rectangle>();
        foreach (var displayBounds in selectedRects)
        {
            var display = displayLayout.FirstOrDefault(x => x.Bounds == displayBounds);
            if (display == DisplayInfo.Empty || intersectBoundsCandidates.Any(x => x.IntersectsWith(display.Bounds)))
            {
                // Empty selections must keep their special maximize behavior. Unknown or duplicate selections do not
                // represent a current custom layout that can be applied with the existing maximize APIs.
                return Empty;
            }

            selectedDisplays.Add(new MultiMonitorDisplayInfo(display.Bounds));
            intersectBoundsCandidates.Add(display.Bounds);
        }

        return new MultiMonitorCustomLayout(selectedDisplays);
    }

    /// <summary>
    /// Returns the serialized custom-layout value used by desktop configuration data.
    /// </summary>
    /// <returns>A pipe-delimited list of display rectangles represented as <c>"x,y,w,h"</c> tokens.</returns>
    public override string ToString() => string.Join("|", Displays?.Select(x => x.ToString()) ?? []);

    /// <summary>
    /// Parses a serialized custom-layout value into a <see cref="MultiMonitorCustomLayout"/>.
    /// </summary>
    /// <param name="layout">
    /// The serialized layout string using the following format: <c>"x,y,w,h|x,y,w,h|..."</c>. Each token represents a monitor rectangle.
    /// </param>
    /// <returns>
    /// A <see cref="MultiMonitorCustomLayout"/> instance. If the serialized value yields no rectangles, <see
    /// cref="Empty"/> is returned. If the string contains multiple valid rectangles, the returned custom layout represents
    /// the selected monitors exactly as provided.
    /// </returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="layout"/> is <see langword="null"/>.</exception>
    public static MultiMonitorCustomLayout Parse(string layout)
    {
        if (layout == null) throw new ArgumentNullException(nameof(layout));

        // Splits on the same '|' that ToString joins with, so a serialized layout round-trips.
        // Empty tokens are dropped, so the empty string that ToString gives for Empty yields none.
        var rects = layout.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(MultiMonitorDisplayInfo.Parse).ToArray();
        if (rects is null || rects.Length == 0)
        {
            return Empty;
        }

        return new MultiMonitorCustomLayout(rects);
    }

    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append($"{nameof(Displays)} = {Displays}");
        builder.Append($", {nameof(IsEmpty)} = {IsEmpty}");
        return true;
    }
}
