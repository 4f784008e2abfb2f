// Stands in for UnityEngine.AnimationCurve and Keyframe: a curve of keys joined by cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public partial struct Keyframe
    {
        [SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;
        public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0; m_OutTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    // Keys are kept sorted by time. Outside the first and last key the curve holds the end values.
    // An infinite tangent makes the segment a step (it keeps the left key's value).
    [Serializable]
    public partial class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) { m_Curve.AddRange(keys); Sort(); } }
        public int length => m_Curve.Count;
        void Sort() { var sorted = new List<Keyframe>(m_Curve); sorted.Sort((a, b) => a.time.CompareTo(b.time)); m_Curve = sorted; }

        // Adds a key with smooth tangents (slope between its neighbours); -1 if a key already sits at that time.
        public int AddKey(float time, float value)
        {
            int i = AddKey(new Keyframe(time, value));
            if (i < 0) return i;
            float slope = 0f;
            if (i > 0 && i < m_Curve.Count - 1) { Keyframe a = m_Curve[i - 1], b = m_Curve[i + 1]; slope = (b.value - a.value) / (b.time - a.time); }
            else if (m_Curve.Count > 1) { Keyframe o = m_Curve[i == 0 ? 1 : i - 1]; slope = (o.value - value) / (o.time - time); }
            m_Curve[i] = new Keyframe(time, value, slope, slope);
            return i;
        }
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Curve.Count && m_Curve[i].time < key.time) i++;
            if (i < m_Curve.Count && m_Curve[i].time == key.time) return -1;
            m_Curve.Insert(i, key);
            return i;
        }

        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0) return 0f;
            // The end values are always held outside the keys. This stub has no preWrapMode or
            // postWrapMode, while Unity's curve can also loop or ping-pong there; Unity's default
            // clamp holds the ends as this stub does.
            if (time <= m_Curve[0].time) return m_Curve[0].value;
            if (time >= m_Curve[n - 1].time) return m_Curve[n - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            // This is plain cubic Hermite with the tangents scaled by the segment length. Unity
            // keys can also carry weighted tangents (Keyframe.weightedMode), which these keys
            // lack, so every curve here evaluates as unweighted.
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
        }
    }
}
