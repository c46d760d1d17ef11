/*
 * Calls an action on every element of an array of any rank, passing the array and an index vector
 * that ArrayTraverse advances like an odometer, with the first dimension moving fastest.
 */
using System;

namespace RacingLeagueTools.SharedLibrary.Utils;

public static class ArrayExtensions
{
    public static void ForEach(this Array array, Action<Array, int[]> action)
    {
        if (array.LongLength == 0) return;
        ArrayTraverse walker = new (array);
        // The same Position array is passed on each call and changed in place, so a caller must
        // copy it to keep it.
        do action(array, walker.Position);
        while (walker.Step());
    }
}

internal class ArrayTraverse
{
    public int[] Position;
    private int[] maxLengths;

    public ArrayTraverse(Array array)
    {
        maxLengths = new int[array.Rank];
        for (int i = 0; i < array.Rank; ++i)
        {
            maxLengths[i] = array.GetLength(i) - 1;
        }
        Position = new int[array.Rank];
    }

    public bool Step()
    {
        // For a 2x2 array the order is (0,0), (1,0), (0,1), (1,1).
        for (int i = 0; i < Position.Length; ++i)
        {
            if (Position[i] < maxLengths[i])
            {
                Position[i]++;
                for (int j = 0; j < i; j++)
                {
                    Position[j] = 0;
                }
                return true;
            }
        }
        return false;
    }
}
