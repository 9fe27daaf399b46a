/*
 * Tracks the axis-aligned bounding box of the vectors given to IncludeVector and reports its
 * centre; Reset restores the sentinel extremes before a new set.
 */
using Microsoft.Xna.Framework;

namespace Galaxy.Common.Utils;

/// <summary>
/// Class used to iteratively find the mid point between a starting point and endpoint
/// </summary>
public class CentreVectorFinder
{
    private Vector3 Max;

    private Vector3 Min;

    private bool Empty;
    
    public Vector3 Centre { get; set; }
    
    public CentreVectorFinder()
    {
        Reset();
    }
    
    public void IncludeVector(Vector3 vector)
    {
        Min = Vector3.Min(Min, vector);
        Max = Vector3.Max(Max, vector);
        Empty = false;
    }

    public Vector3 CalculateCentre()
    {
        // With no vectors since Reset, the stored Centre is returned unchanged.
        if (!Empty)
        {
            // Midpoint of the box on each axis, e.g. Min 0 and Max 10 give 5.
            Centre = (Max - Min) * 0.5f + Min;
        }
        return Centre;
    }

    public void Reset()
    {
        Min = new Vector3(float.MaxValue);
        Max = new Vector3(float.MinValue);
        Centre = Vector3.Zero;
        Empty = true;
    }
}
