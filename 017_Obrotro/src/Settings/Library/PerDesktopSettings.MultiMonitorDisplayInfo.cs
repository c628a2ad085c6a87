using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Defines the position of a single a display in the custom layout of
    /// displays represented by <see cref="MultiMonitorCustomLayout"/>.
    /// </summary>
    public readonly struct MultiMonitorDisplayInfo : IEquatable<MultiMonitorDisplayInfo>
    {
        /// <summary>
        /// Equality, the hash and the text form depend only on these bounds.
        /// </summary>
        private readonly Rectangle bounds;

        public static readonly MultiMonitorDisplayInfo Empty;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MultiMonitorDisplayInfo"/> struct.
        /// </summary>
        public MultiMonitorDisplayInfo(Rectangle Bounds)
        {
            bounds = Bounds;
        }

        /// <summary>
        /// Gets the coordinates and size of the display, relative
        /// to global display coordinates (with primary origin at (0,0)). The
        /// physical pixels at Bounds.Left, Bounds.Top are located on the leftmost
        /// column and topmost row of pixels on this display.
        /// </summary>
        public Rectangle Bounds { get => bounds; init => bounds = value; }

        /// <inheritdoc/>
        public override string ToString()
        {
            // The text form is {x,y,width,height} in invariant culture. For example, a display
            // left of the primary gives {-1920,0,1920,1080}.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{{{0},{1},{2},{3}}}",
                Bounds.X,
                Bounds.Y,
                Bounds.Width,
                Bounds.Height
                );
        }

        /// <summary>
        /// Parses the information to create a new MultiMonitorDisplayInfo.
        /// </summary>
        public static MultiMonitorDisplayInfo Parse(string info)
        {
            if (info == null) throw new ArgumentNullException("info");

            // Each field is an integer that may be negative.
            string expr = Regex.Escape("{") + @"(-?\d+)," + @"(-?\d+)," + @"(-?\d+)," + @"(-?\d+)" + Regex.Escape("}");
            int x, y, width, height;
            // An "n:" prefix, with n from 1 to 8, is accepted and discarded, so
            // "2:{-1920,0,1920,1080}" parses the same as the bare form.
            if (info.Contains(':'))
            {
                Regex r = new Regex(@"([1-8]):" + expr);
                // Unmatched input yields empty groups, and int.Parse then throws FormatException.
                Match match = r.Match(info.Trim());
                x = int.Parse(match.Groups[2].Value);
                y = int.Parse(match.Groups[3].Value);
                width = int.Parse(match.Groups[4].Value);
                height = int.Parse(match.Groups[5].Value);
            }
            else
            {
                Regex r = new Regex(expr);
                // As above, input without a matching {x,y,w,h} makes int.Parse throw
                // FormatException.
                Match match = r.Match(info.Trim());
                x = int.Parse(match.Groups[1].Value);
                y = int.Parse(match.Groups[2].Value);
                width = int.Parse(match.Groups[3].Value);
                height = int.Parse(match.Groups[4].Value);
            }

            MultiMonitorDisplayInfo mondisp = new MultiMonitorDisplayInfo(new Rectangle(x, y, width, height));
            return mondisp;
        }

        /// <inheritdoc/>
        private bool PrintMembers(StringBuilder builder)
        {
            builder.Append("Bounds = ");
            builder.Append(Bounds.ToString());
            return true;
        }
        public static bool operator !=(MultiMonitorDisplayInfo left, MultiMonitorDisplayInfo right) => !(left == right);
        public static bool operator ==(MultiMonitorDisplayInfo left, MultiMonitorDisplayInfo right) => left.Equals(right);

        /// <inheritdoc/>
        public override int GetHashCode() => EqualityComparer<Rectangle>.Default.GetHashCode(bounds);
        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is MultiMonitorDisplayInfo info && Equals(info);
        public bool Equals(MultiMonitorDisplayInfo other) => EqualityComparer<Rectangle>.Default.Equals(bounds, other.bounds);

        /// <summary>
        /// Destructures the struct.
        /// </summary>
        public void Deconstruct(out Rectangle Bounds) => Bounds = this.Bounds;
    }

}
