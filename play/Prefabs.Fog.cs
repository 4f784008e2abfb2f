// The fog of view (UberFogSystem) of MasterScene: the system with its fog plane, transition plane and materials; the
// player's fog occluders (his view and his body, on the player prefab) and CameraManager's two vignette occluders
// (the hints' freeze). Render textures and blits are the rendering stand-in's plain holders; the art is blank.
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        #region UberFogSystem
        /// <summary>
        /// MasterScene's UberFogSystem (live; made after the GameManager, whose OnDestroyAction it joins): the fog plane
        /// (a mesh showing the fog material), the transition plane (an occluder shown while the player goes through a door
        /// or respawns) and the grow material that the occluders are blitted with.
        /// </summary>
        public static UberFogSystem UberFogSystemObject()
        {
            GameObject root = Kit.Object("UberFogSystem");
            UberFogSystem fog = root.AddComponent<UberFogSystem>();
            // Each fog system gets its own two material instances, so property changes made to
            // them at runtime reach only this system and its plane.
            fog.pixelsPerUnit = 8f;
            fog.growMaterial = new Material(Shader.Find("UberFog/Grow")) { name = "UberFogGrow" };
            fog.fogMaterial = new Material(Shader.Find("UberFog/Fog")) { name = "UberFog" };

            GameObject plane = KitArt.Child("FogPlane", root.transform).gameObject;
            MeshRenderer planeRenderer = plane.AddComponent<MeshRenderer>();
            // The plane renders the very instance stored in fog.fogMaterial, so whatever the
            // system sets on that material shows on the plane at once.
            planeRenderer.sharedMaterial = fog.fogMaterial;
            fog.fogPlane = plane.transform;
            fog.fogPlanerRenderer = planeRenderer;

            // The transition plane: hidden until a door or a respawn shows it.
            UberFogOccluder transition = FogOccluder<UberFogOccluder>("FogTransitionPlane", root.transform, Vector2.one);
            // Kit.Set assigns by field name, so each string must match the component's field
            // exactly, spelling included.
            Kit.Set(transition, "renderLayer", FogRenderLayer.Foreground);
            Kit.Set(transition, "useVisiblityAnimation", true);
            // Hidden before the root is activated below, so the plane stays off until a door or
            // respawn turns it on.
            transition.gameObject.SetActive(false);
            fog.fogTransitionPlane = transition.transform;

            // Activation comes after every field is assigned, so whatever runs when the object
            // goes live already finds the planes and materials in place.
            root.SetActive(true);
            return fog;
        }
        #endregion

        #region Occluders
        /// <summary>
        /// The player's fog occluders: his view (UberFogPlayerOccluder, which leaves the player on Start and follows him
        /// between the walls he sees) and his body's (found under the animator: UberFogPlayerOccluder.playerBodyFogOccluder).
        /// </summary>
        static void PlayerFogOccluders(GameObject root, GameObject animatorObject)
        {
            // Parented under the animator's object rather than the root, so this occluder moves
            // with the animated body; it sits 0.8 above that object's origin.
            FogOccluder<UberFogOccluder>("FogOccluder_Body", animatorObject.transform, new Vector2(1.5f, 2.5f), new Vector3(0f, 0.8f, 0f));
            UberFogPlayerOccluder view = FogOccluder<UberFogPlayerOccluder>("FogOccluder_Player", root.transform, new Vector2(8f, 4f), new Vector3(0f, 1f, 0f));
            // These values go into the view occluder's fields by name; a renamed field there
            // leaves its value unset here.
            Kit.Set(view, "viewDistanceFront", 6f);
            Kit.Set(view, "viewDistanceBack", 3f);
            Kit.Set(view, "viewDistanceIntoWalls", 0.5f);
            Kit.Set(view, "viewHeight", 1.5f);
            Kit.Set(view, "lerpSpeed", new Vector2(3f, 3f));
            Kit.Set(view, "safeSpace", new Vector2(1f, 3f));
            Kit.Set(view, "viewDistanceFalloff", 1f);
            Kit.Set(view, "lerpSpeedVisibility", 2f);
        }

        /// <summary>
        /// CameraManager's vignette occluders (a hint's freeze): the dark background and the circle around the player,
        /// hidden, under one child (CameraManager.Awake takes a second child for its second virtual camera).
        /// </summary>
        static void VignetteOccluders(CameraManager cameraManager)
        {
            Transform vignette = KitArt.Child("Vignette", cameraManager.transform);
            UberFogOccluder background = FogOccluder<UberFogOccluder>("VignetteOccluder_BG", vignette, Vector2.one);
            UberFogOccluder circle = FogOccluder<UberFogOccluder>("VignetteOccluder_Circle", vignette, Vector2.one);
            // Only the circle is inverted; the background keeps the default.
            Kit.Set(circle, "invert", true);
            // Both vignette occluders end on the foreground fog layer and start hidden.
            foreach (UberFogOccluder occluder in new[] { background, circle })
            {
                Kit.Set(occluder, "renderLayer", FogRenderLayer.Foreground);
                occluder.gameObject.SetActive(false);
            }
            Kit.Set(cameraManager, "m_vignetteOccluder_BG", background);
            // The field name is spelled as the CameraManager field is, and must stay that way for
            // Kit.Set to find it.
            Kit.Set(cameraManager, "m_vignetteOccluder_Cirlce", circle);
        }

        /// <summary>A fog occluder: a blank sprite drawn with the occluder material, whose strength it fades.</summary>
        static T FogOccluder<T>(string name, Transform parent, Vector2 size, Vector3 localPosition = default) where T : UberFogOccluder
        {
            SpriteRenderer sprite = KitArt.SpriteChild(name, parent, size, localPosition);
            // A new material for every occluder, so fading one occluder's material leaves all the
            // others untouched.
            sprite.sharedMaterial = new Material(Shader.Find("UberFog/Occluder")) { name = "UberFogOccluder" };
            // AddComponent<T> adds the requested subclass directly, so callers get the concrete
            // occluder type back without a cast.
            return sprite.gameObject.AddComponent<T>();
        }
        #endregion
    }
}
