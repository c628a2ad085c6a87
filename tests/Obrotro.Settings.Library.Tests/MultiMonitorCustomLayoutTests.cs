/*
 * Exercises MultiMonitorCustomLayout in four ways: saving and reloading it through
 * PerDesktopSettings, encoding it as a bit mask of connected monitor indexes, validating it
 * against the connected monitors, and reading and writing its text form. Tests that depend on the
 * monitors first point DISPLAY at one of the XvfbDisplays servers through Use. Use changes
 * process-wide state, so these tests run in the "Displays" collection over one shared fixture. A
 * and B match the two mirrored monitors, both placed at the origin.
 */
using System;
using System.Drawing;
using Microsoft.Win32;
using Xunit;

namespace Obrotro.Settings.Library.Tests
{
    /// <summary>
    /// A custom layout (the monitors a fullscreen session spreads over) against the monitors
    /// connected at the time (<see cref="XvfbDisplays"/>).
    /// </summary>
    [Collection("Displays")]
    public class MultiMonitorCustomLayoutTests
    {
        private static readonly Rectangle A = new Rectangle(0, 0, 1920, 1080);
        private static readonly Rectangle B = new Rectangle(0, 0, 1280, 1024);

        private readonly XvfbDisplays displays;

        public MultiMonitorCustomLayoutTests(XvfbDisplays displays)
        {
            this.displays = displays;
        }

        /// <summary>
        /// Wraps each rectangle with no check against the connected monitors, so tests can build
        /// layouts that fail validation. FromDisplayBounds, in contrast, returns Empty for such
        /// layouts.
        /// </summary>
        private static MultiMonitorCustomLayout Layout(params Rectangle[] bounds)
        {
            return new MultiMonitorCustomLayout(Array.ConvertAll(bounds, r => new MultiMonitorDisplayInfo(r)));
        }

        [Fact]
        public void Layout_IsSavedWithTheDesktop_AndReadBack()
        {
            displays.Use(displays.Single);
            // A fresh id per run keeps the per-desktop registry key unique. The finally block
            // deletes that key even when an assertion fails.
            string desktopId = "test-" + Guid.NewGuid().ToString("N");
            try
            {
                var settings = new PerDesktopSettings(desktopId);
                // A desktop with nothing saved reads back an empty layout, not null.
                Assert.True(settings.MultiMonitorCustomLayout.IsEmpty);
                settings.MultiMonitorCustomLayout = MultiMonitorCustomLayout.FromDisplayBounds(new[] { A });
                settings.Commit();

                // A new PerDesktopSettings for the same id reads what Commit stored, so this
                // checks the round trip rather than a value held in the first object.
                MultiMonitorCustomLayout loaded = new PerDesktopSettings(desktopId).MultiMonitorCustomLayout;
                Assert.Equal(A, Assert.Single(loaded.Displays).Bounds);
                Assert.True(loaded.IsValid());
                Assert.True(loaded.TryGetIntersectBounds(out Rectangle bounds));
                Assert.Equal(A, bounds);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\XenDesktop\DesktopViewer\" + desktopId, false);
            }
        }

        [Fact]
        public void Layout_ReadBeforeCommit_IsTheNewOne_AndIsSaved()
        {
            string desktopId = "test-" + Guid.NewGuid().ToString("N");
            try
            {
                var settings = new PerDesktopSettings(desktopId);
                settings.MultiMonitorCustomLayout = Layout(A);
                // Before Commit, the getter already returns the value just set.
                Assert.Equal(A, Assert.Single(settings.MultiMonitorCustomLayout.Displays).Bounds);
                settings.Commit();

                Assert.Equal(A, Assert.Single(new PerDesktopSettings(desktopId).MultiMonitorCustomLayout.Displays).Bounds);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotro\XenDesktop\DesktopViewer\" + desktopId, false);
            }
        }

        [Fact]
        public void EncodeAndDecode_UseTheIndexesOfTheConnectedMonitors()
        {
            displays.Use(displays.Mirrored);
            Assert.True(Layout(B).TryEncode(out uint mask));
            // On the mirrored server, A is monitor 0 and B is monitor 1, so B alone sets only bit
            // 1: mask 0b10, which is 2.
            Assert.Equal(0b10u, mask);

            // Mask 0b11 sets bits 0 and 1 and decodes into both monitors in index order, A then B.
            Assert.True(MultiMonitorCustomLayout.TryDecode(0b11, out MultiMonitorCustomLayout decoded));
            Assert.Equal(new[] { A, B }, new[] { decoded.Displays[0].Bounds, decoded.Displays[1].Bounds });

            Assert.False(MultiMonitorCustomLayout.TryDecode(0, out _));
            // Zero selects nothing, and bit 2 names a third monitor that is not connected, so both
            // decodes fail. A failed decode hands back an empty layout.
            Assert.False(MultiMonitorCustomLayout.TryDecode(0b100, out decoded));
            Assert.True(decoded.IsEmpty);
        }

        [Fact]
        public void Encode_RefusesUnknownOverlappingOrEmptySelections()
        {
            displays.Use(displays.Mirrored);
            // An 800x600 rectangle matches no connected monitor, so encoding fails and the mask
            // comes back as zero.
            Assert.False(Layout(A, new Rectangle(0, 0, 800, 600)).TryEncode(out uint mask));
            Assert.Equal(0u, mask);
            // A and B are each known but overlap at the origin, so together they are refused. The
            // empty layout and a repeated A are refused as well.
            Assert.False(Layout(A, B).TryEncode(out _));
            Assert.False(MultiMonitorCustomLayout.Empty.TryEncode(out _));
            Assert.False(Layout(A, B, A).TryEncode(out _));
        }

        [Fact]
        public void Validation_RefusesLayoutsThatMissOverlapOrSpanAnUnselectedMonitor()
        {
            displays.Use(displays.Mirrored);
            // A alone on the mirrored server also covers B, which is not selected, so there are no
            // intersect bounds and the out value is Rectangle.Empty.
            Assert.False(Layout(A).TryGetIntersectBounds(out Rectangle bounds));
            Assert.Equal(Rectangle.Empty, bounds);
            Assert.False(Layout(A, B).IsValid());
            Assert.True(MultiMonitorCustomLayout.FromDisplayBounds(new[] { A, B }).IsEmpty);

            displays.Use(displays.Single);
            // On the single-monitor server, a rectangle left of the origin misses the only
            // monitor, and two copies of A overlap each other.
            Assert.False(Layout(new Rectangle(-1920, 0, 1920, 1080)).IsValid());
            Assert.False(Layout(A, A).IsValid());
            Assert.False(MultiMonitorCustomLayout.Empty.IsValid());
            // A rectangle that matches no connected monitor also makes FromDisplayBounds return
            // the empty layout.
            Assert.True(MultiMonitorCustomLayout.FromDisplayBounds(new[] { new Rectangle(1, 1, 2, 2) }).IsEmpty);
        }

        [Fact]
        public void TextForm_RoundTrips_AndAcceptsAMonitorNumberPrefix()
        {
            MultiMonitorCustomLayout layout = Layout(new Rectangle(-1920, 0, 1920, 1080), B);
            // The text form writes each monitor as {x,y,width,height} joined by '|', and Parse
            // reads that form back to equal displays.
            Assert.Equal("{-1920,0,1920,1080}|{0,0,1280,1024}", layout.ToString());
            Assert.Equal(layout.Displays, MultiMonitorCustomLayout.Parse(layout.ToString()).Displays);

            // A leading monitor number and colon is accepted and does not change the bounds.
            // Bounds without braces throw FormatException.
            Assert.Equal(B, MultiMonitorDisplayInfo.Parse("2:{0,0,1280,1024}").Bounds);
            Assert.Throws<FormatException>(() => MultiMonitorCustomLayout.Parse("0,0,1280,1024"));
        }
    }
}
