/*
 * Values run 0 to 2 in declaration order, Background first.
 */
namespace LuckyTower
{
    /// <summary>
    /// Render layers of the fog occluders, drawn in this order (back to front) by the UberFogSystem.
    /// </summary>
    public enum FogRenderLayer
    {
        Background,
        Default,
        Foreground
    }
}
