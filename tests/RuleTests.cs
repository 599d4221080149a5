/*
 * Checks ItemArray's matching rules on a grid built from short text rows, without the host. Lay
 * puts the same cells in both the returned array and the ItemArray, so assertions can name the
 * exact objects that GetMatches and GetMatchesWithMax should return.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>Equal pieces merge: ItemArray's rules on cells made with the engine stand-in.</summary>
public class RuleTests : IDisposable
{
    readonly ItemArray items = new ItemArray();

    /// <summary>Rows of six cells, each two letters: . t s for empty, wood, stone, then the level.</summary>
    GameObject[,] Lay(params string[] rows)
    {
        var cells = new GameObject[Data.Rows, Data.Columns];
        for (int x = 0; x < Data.Rows; x++)
            for (int y = 0; y < Data.Columns; y++)
            {
                // Rows beyond those given become empty level 0 cells, so a test lists only the
                // rows it uses.
                string cell = x < rows.Length ? rows[x].Substring(2 * y, 2) : ".0";
                cells[x, y] = items[x, y] = new GameObject("cell", typeof(ItemScript));
                // '.' is index 0, 't' 1 and 's' 2 before the cast to Data.Types; the level digit
                // is read as a number, and column is passed before row.
                cells[x, y].GetComponent<ItemScript>().Assign((Data.Types)".ts".IndexOf(cell[0]), cell[1] - '0', y, x);
            }
        return cells;
    }

    public void Dispose() => Engine.Reset();

    [Fact]
    public void EqualPiecesMatchInARowAnLOrACornerAndNotAcrossLevelsOrTypes()
    {
        var c = Lay("t1t1t1s1s1.0",
                    "t2.0.0s1s2t2",
                    "t2t2.0.0.0.0");
        Assert.Equal(new[] { c[0, 1], c[0, 2] }, items.GetMatches(c[0, 0]));
        Assert.Equal(new[] { c[1, 0], c[2, 1] }, items.GetMatches(c[2, 0]));
        Assert.Equal(new[] { c[0, 3], c[1, 3] }, items.GetMatches(c[0, 4]));
        Assert.Empty(items.GetMatches(c[1, 4]));

        // c[2,2] is empty; GetMatchesWithMax returns its two wood-2 neighbours and leaves the cell
        // holding wood level 2.
        Assert.Equal(new[] { c[2, 1], c[2, 0] }, items.GetMatchesWithMax(c[2, 2]));
        Assert.Equal((Data.Types.Wood, 2), (c[2, 2].GetComponent<ItemScript>().Type, c[2, 2].GetComponent<ItemScript>().Level));
        Assert.Null(items.GetMatchesWithMax(c[4, 4]));
        Assert.Equal(Data.Types.Empty, c[4, 4].GetComponent<ItemScript>().Type);
    }
}
