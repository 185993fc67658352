/*
 * Lazily generates orders of PageSlot values radiating out from a start cell, each with row,
 * column, a Level and a TileData direction.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Browser;

public sealed partial class GridSampler : IRenderHost {
    /// <summary>
    /// Emits the start column's Down and Up pair, then pairs for columns one, two, three steps away
    /// on each side, stopping at the first step where both sides leave 0..columnCount-1; column 2
    /// of 4 gives 2, 1, 3, 0.
    /// </summary>
    public static IEnumerable<PageSlot> ZigzagSlots(int row, int column, int rowCount, int columnCount, bool reverse) {
        yield return new PageSlot {
            Row = row, Column = column, Level = rowCount - row, Data = TileData.Down
        };
        yield return new PageSlot {
            Row = row - 1, Column = column, Level = row, Data = TileData.Up
        };
        int step = 1;
        while (true) {
            bool found = false;
            for (int side = 0; side < 2; side++) {
                // With reverse false the lower column comes first; true puts the higher first.
                int target = column + ((side == 0) == reverse ? step : -step);
                if (target < 0 || target >= columnCount) continue;
                yield return new PageSlot {
                    Row = row, Column = target, Level = rowCount - row, Data = TileData.Down
                };
                yield return new PageSlot {
                    Row = row - 1, Column = target, Level = row, Data = TileData.Up
                };
                found = true;
            }
            if (found)
                step++; else
                break;
        }
    }

    public static IEnumerable<PageSlot> SquareSpiralSlots(int row, int column, int rowLimit, int columnLimit) {
        yield return new PageSlot {
            Row = row++, Column = column++, Level = 2, Data = TileData.Right
        };
        int size = 2;
        // Each pass emits four slots and grows size by two; bounds are tested only between passes,
        // so coordinates may be negative or past the limits.
        while (row - size >= 0 || row <= rowLimit || column - size >= 0 || column <= columnLimit) {
            yield return new PageSlot {
                Row = row, Column = column, Level = size, Data = TileData.Left
            };
            column -= size;
            yield return new PageSlot {
                Row = row, Column = column, Level = size, Data = TileData.Up
            };
            row -= size;
            size++;
            yield return new PageSlot {
                Row = row, Column = column, Level = size, Data = TileData.Right
            };
            column += size;
            yield return new PageSlot {
                Row = row + size - 1, Column = column, Level = size, Data = TileData.Up
            };
            row += size;
            size++;
        }
    }
}
