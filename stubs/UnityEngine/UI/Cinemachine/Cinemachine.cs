// Stands in for Cinemachine 2: virtual cameras that follow their target, pipeline components that hold settings, and the brain that moves the real camera.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public static LensSettings Default = new LensSettings(40f, 10f, 0.1f, 5000f, 0f);
        public float FieldOfView;
        public float OrthographicSize;
        public float NearClipPlane;
        public float FarClipPlane;
        public float Dutch;
        public LensSettings(float verticalFOV, float orthographicSize, float nearClip, float farClip, float dutch)
        {
            FieldOfView = verticalFOV; OrthographicSize = orthographicSize; NearClipPlane = nearClip; FarClipPlane = farClip; Dutch = dutch;
        }
    }

    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear, Custom }
        public Style m_Style;
        public float m_Time;
        public CinemachineBlendDefinition(Style style, float time) { m_Style = style; m_Time = time; }
        public float BlendTime { get { return m_Style == Style.Cut ? 0 : m_Time; } }

        /// <summary>Eased 0..1 progress of the blend at linear progress t.</summary>
        internal float Ease(float t)
        {
            t = Mathf.Clamp01(t);
            switch (m_Style)
            {
                case Style.Cut: return 1f;
                case Style.Linear: case Style.Custom: return t;
                case Style.EaseIn: case Style.HardIn: return t * t;
                case Style.EaseOut: case Style.HardOut: return 1f - (1f - t) * (1f - t);
                default: return t * t * (3f - 2f * t);
            }
        }
    }

    /// <summary>Base of the virtual cameras: priority, and the set of live (enabled) ones that the brain chooses from.</summary>
    public abstract partial class CinemachineVirtualCameraBase : MonoBehaviour
    {
        internal static readonly List<CinemachineVirtualCameraBase> s_live = new List<CinemachineVirtualCameraBase>();
        private static int s_activationCounter;
        internal int m_activationOrder;

        [SerializeField] public int m_Priority = 10;
        public int Priority { get { return m_Priority; } set { m_Priority = value; } }
        public abstract Transform Follow { get; set; }
        public abstract Transform LookAt { get; set; }
        /// <summary>False makes the next update snap to the target (this stand-in always snaps).</summary>
        public virtual bool PreviousStateIsValid { get; set; }
        public string Name { get { return name; } }
        public GameObject VirtualCameraGameObject { get { return this == null ? null : gameObject; } }

        protected virtual void OnEnable()
        {
            s_live.Remove(this);
            s_live.Add(this);
            m_activationOrder = ++s_activationCounter;
        }
        protected virtual void OnDisable() { s_live.Remove(this); PreviousStateIsValid = false; }

        /// <summary>Moves the camera's transform to where it should be this frame (once per frame).</summary>
        internal abstract void UpdateCameraState();

        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }
    }

    /// <summary>A virtual camera: with Follow set it keeps the target's x/y (plus the framing transposer's tracked
    /// offset) and stands the framing transposer's camera distance back from it (without one, its own z), confined by a
    /// CinemachineConfiner on the same object. Pipeline components (GetCinemachineComponent) sit on the same GameObject
    /// and are created on first ask when missing.</summary>
    public partial class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;
        private int m_lastUpdateFrame = -1;

        public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }
        public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }

        /// <summary>
        /// Cinemachine returns null when the virtual camera lacks that pipeline stage, and it keeps
        /// its stages on a hidden child object. Here a missing stage is added to this GameObject
        /// instead, so a caller's null check never fires and each ask can add a component.
        /// </summary>
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T c = GetComponent<T>();
            return c != null ? c : gameObject.AddComponent<T>();
        }

        private void LateUpdate() { UpdateCameraState(); }

        internal override void UpdateCameraState()
        {
            if (m_lastUpdateFrame == Time.frameCount) return;
            m_lastUpdateFrame = Time.frameCount;
            Vector3 pos = transform.position;
            if (m_Follow != null)
            {
                Vector3 target = m_Follow.position;
                CinemachineFramingTransposer framing = GetComponent<CinemachineFramingTransposer>();
                if (framing != null && framing.enabled) target += framing.m_TrackedObjectOffset;
                // The camera follows the target exactly, with no smoothing. m_XDamping,
                // m_YDamping, the lookahead fields and m_DeadZoneWidth are held but do nothing
                // here. Cinemachine's framing transposer lags behind the target, leads it, and
                // lets it drift inside the dead zone.
                pos = new Vector3(target.x, target.y, framing != null && framing.enabled ? target.z - framing.m_CameraDistance : pos.z);
            }
            CinemachineConfiner confiner = GetComponent<CinemachineConfiner>();
            if (confiner != null && confiner.enabled) pos = confiner.Confine(pos, m_Lens.OrthographicSize);
            transform.position = pos;
            PreviousStateIsValid = true;
        }
    }

    /// <summary>Base of the pipeline stages (Body, Aim, Noise) of a virtual camera.</summary>
    public abstract partial class CinemachineComponentBase : MonoBehaviour
    {
    }

    /// <summary>Base of the add-ons on a virtual camera (confiner, storyboard, volume settings).</summary>
    public abstract partial class CinemachineExtension : MonoBehaviour
    {
    }

    /// <summary>Holds the framing settings; the tracked-object offset is applied when the camera follows.</summary>
    public partial class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
        public float m_LookaheadTime;
        public float m_LookaheadSmoothing;
        public bool m_LookaheadIgnoreY;
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_CameraDistance = 10f;
        public float m_DeadZoneWidth;
    }

    /// <summary>Camera-shake settings (held; the stand-in does not shake the camera).</summary>
    public partial class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    /// <summary>Keeps the camera's view (orthographic size, 16:9 or the main camera's aspect) inside the bounds of m_BoundingShape2D.</summary>
    public partial class CinemachineConfiner : CinemachineExtension
    {
        public enum Mode { Confine2D, Confine3D }
        public Mode m_ConfineMode = Mode.Confine2D;
        public Collider2D m_BoundingShape2D;
        public bool m_ConfineScreenEdges = true;
        private bool m_wasDisplaced;

        internal Vector3 Confine(Vector3 pos, float orthoSize)
        {
            m_wasDisplaced = false;
            if (m_ConfineMode != Mode.Confine2D || m_BoundingShape2D == null) return pos;
            // The view is confined to the collider's axis-aligned bounds. Cinemachine's confiner
            // uses the outline of the polygon or composite collider, so slanted or concave edges
            // confine differently there.
            Bounds b = m_BoundingShape2D.bounds;
            float halfH = m_ConfineScreenEdges ? orthoSize : 0f;
            Camera cam = Camera.main;
            float aspect = cam != null && cam.aspect > 0 && !float.IsInfinity(cam.aspect) ? cam.aspect : 16f / 9f;
            float halfW = halfH * aspect;
            float x = Fit(pos.x, b.min.x + halfW, b.max.x - halfW, b.center.x);
            float y = Fit(pos.y, b.min.y + halfH, b.max.y - halfH, b.center.y);
            m_wasDisplaced = x != pos.x || y != pos.y;
            return new Vector3(x, y, pos.z);
        }

        private static float Fit(float v, float lo, float hi, float center) { return lo > hi ? center : Mathf.Clamp(v, lo, hi); }
    }

    /// <summary>Full-screen image over the camera (fades): holds alpha and image.</summary>
    public partial class CinemachineStoryboard : CinemachineExtension
    {
        public Texture m_Image;
        public float m_Alpha = 1f;
    }

    /// <summary>On the real camera: each LateUpdate it takes the position, rotation and orthographic size of the live
    /// virtual camera with the highest priority (ties: the most recently enabled), blending over m_DefaultBlend when it changes.</summary>
    public partial class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
        public bool m_IgnoreTimeScale;

        private CinemachineVirtualCameraBase m_active;
        private Vector3 m_blendFromPos;
        private float m_blendFromSize;
        private float m_blendElapsed, m_blendDuration;
        private CinemachineBlendDefinition m_blend;

        public static CinemachineVirtualCameraBase ChooseCamera()
        {
            CinemachineVirtualCameraBase best = null;
            foreach (CinemachineVirtualCameraBase v in CinemachineVirtualCameraBase.s_live)
            {
                if (v == null || !v.isActiveAndEnabled) continue;
                if (best == null || v.Priority > best.Priority || (v.Priority == best.Priority && v.m_activationOrder > best.m_activationOrder)) best = v;
            }
            return best;
        }

        private void LateUpdate()
        {
            foreach (CinemachineVirtualCameraBase v in CinemachineVirtualCameraBase.s_live.ToArray())
                if (v != null && v.isActiveAndEnabled) v.UpdateCameraState();
            Camera cam = GetComponent<Camera>();
            CinemachineVirtualCameraBase next = ChooseCamera();
            if (next != m_active)
            {
                bool blend = m_active != null && next != null && m_DefaultBlend.BlendTime > 0;
                m_blend = m_DefaultBlend;
                // The blend starts from where the brain stood at the switch and moves toward the
                // new camera. Cinemachine blends the outgoing and incoming cameras' current states
                // each frame, so there a still-moving outgoing camera keeps pulling the blend.
                m_blendFromPos = transform.position;
                m_blendFromSize = cam != null ? cam.orthographicSize : 0f;
                m_blendElapsed = 0f;
                m_blendDuration = blend ? m_DefaultBlend.BlendTime : 0f;
                m_active = next;
            }
            if (m_active == null) return;
            Vector3 pos = m_active.transform.position;
            float size = m_active is CinemachineVirtualCamera vc ? vc.m_Lens.OrthographicSize : (cam != null ? cam.orthographicSize : 0f);
            if (m_blendElapsed < m_blendDuration)
            {
                m_blendElapsed += m_IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = m_blend.Ease(m_blendElapsed / m_blendDuration);
                pos = Vector3.Lerp(m_blendFromPos, pos, t);
                size = Mathf.Lerp(m_blendFromSize, size, t);
            }
            transform.position = pos;
            // Rotation jumps to the new camera at once, and only the lens's orthographic size
            // reaches the Camera. Cinemachine also blends rotation and applies field of view, clip
            // planes and Dutch.
            transform.rotation = m_active.transform.rotation;
            if (cam != null && m_active is CinemachineVirtualCamera) cam.orthographicSize = size;
        }
    }

    /// <summary>What the brain reports as the live camera.</summary>
    public interface ICinemachineCamera
    {
        string Name { get; }
        int Priority { get; set; }
        Transform Follow { get; set; }
        Transform LookAt { get; set; }
        GameObject VirtualCameraGameObject { get; }
    }

    public abstract partial class CinemachineVirtualCameraBase : ICinemachineCamera { }
}

namespace Cinemachine.PostFX
{
    /// <summary>Post-processing profile of a virtual camera (held).</summary>
    public partial class CinemachineVolumeSettings : Cinemachine.CinemachineExtension
    {
        public UnityEngine.Rendering.VolumeProfile m_Profile;
    }
}

namespace Cinemachine.Utility
{
    /// <summary>Nothing from Cinemachine.Utility is used; this keeps `using Cinemachine.Utility;` valid.</summary>
    internal static class UtilityNamespace { }
}
