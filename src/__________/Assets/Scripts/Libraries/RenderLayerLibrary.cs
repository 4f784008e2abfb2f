/*
 * Keeps the layer names used for rendering, from Background through UI, as fixed strings that
 * other code reaches through an asset reference.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RenderLayerLibrary", menuName = "Lucky Tower/Libraries/Renderlayer Library")]
public class RenderLayerLibrary : ScriptableObject
{
    /// <summary>
    /// These fields are private and lack SerializeField, so they are not saved in the asset and the
    /// inspector cannot change them. Every instance therefore holds exactly these strings, and
    /// renaming a layer means editing the initializer here.
    /// </summary>
    private string m_background = "Background";
    private string m_walls = "Walls";
    private string m_platforms = "Platforms";
    private string m_decoration = "Decoration";
    private string m_traps = "Traps";
    private string m_interactables = "Interactables";
    private string m_NPC = "NPC";
    private string m_default = "Default";
    private string m_behindPlayer = "BehindPlayer";
    private string m_player = "Player";
    private string m_beforePlayer = "BeforePlayer";
    private string m_frontWalls = "FrontWalls";
    private string m_foreground = "Foreground";
    private string m_visibleParticles = "VisibleParticles";
    private string m_UI = "UI";

    public string Background => m_background;
    public string Walls => m_walls;
    public string Platforms => m_platforms;
    public string Decoration => m_decoration;
    public string Traps => m_traps;
    public string Interactables => m_interactables;
    public string NPC => m_NPC;
    public string Default => m_default;
    public string BehindPlayer => m_behindPlayer;
    public string Player => m_player;
    public string BeforePlayer => m_beforePlayer;
    public string FrontWalls => m_frontWalls;
    public string Foreground => m_foreground;
    public string VisibleParticles => m_visibleParticles;
    public string UI => m_UI;
}
