/*
 * Picks an index at random with probability proportional to its weight.
 */
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Subtracts each weight in turn from a point drawn in [0, total]. With weights 1 and 3, a
    /// point of 2.5 passes index 0 (2.5-1 = 1.5) and returns 1. The last index is the fallback, and
    /// the result is returned as a float.
    /// </summary>
    public static float Choose(params float[] probs)
    {

        float total = 0;

        foreach (float elem in probs)
        {
            total += elem;
        }

        float randomPoint = Random.value * total;

        for (int i = 0; i < probs.Length; i++)
        {
            if (randomPoint < probs[i])
            {
                return i;
            }
            else
            {
                randomPoint -= probs[i];
            }
        }

        return probs.Length - 1;
    }
}
