/*
 * Describes one display by id, bounds and primary flag; the two-argument constructor and Empty
 * both leave IsPrimary false.
 */
#nullable enable
using System.Drawing;


namespace Obrotro.Utilities
{
  internal readonly record struct DisplayInfo(int Id, Rectangle Bounds, bool IsPrimary)
  {
    public static readonly DisplayInfo Empty = new(0, Rectangle.Empty);

    public DisplayInfo(int Id, Rectangle Bounds) : this(Id, Bounds, false)
    {
    }
  }
}
