/*
 * Holds one zone level's load and render ranges, and its constructor throws when the load range is
 * below the render range, for example 1.0 against 1.2.
 */
namespace Galaxy.Viewer.Scene
{
    using System;

    internal class ZoneLoadRule
    {
        internal float ZoneWidth;
        internal float LoadRange;
        internal float RenderRange;
        internal float SpeedLimit;

        internal ZoneLoadRule(float loadRange, float renderRange)
        {
            LoadRange = loadRange;
            RenderRange = renderRange;

            if (LoadRange < RenderRange)
            {
                throw new Exception("Load Range can not be less than Render Range!");
            }
        }
    }
}
