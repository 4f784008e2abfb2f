// Stands in for MessagePack for Unity's Unity type formatters (its UnityResolver, part of StandardResolver in a Unity
// build): Vector3, Quaternion and Color, as the saved game's [MessagePackObject] data holds them (ItemData, Djinn,
// CompanionRandomizer), written the same way: an array of their float components.
using MessagePack;
using MessagePack.Formatters;

namespace UnityEngine
{
    [MessagePackFormatter(typeof(Vector3Formatter))]
    public partial struct Vector3 { }

    [MessagePackFormatter(typeof(QuaternionFormatter))]
    public partial struct Quaternion { }

    [MessagePackFormatter(typeof(ColorFormatter))]
    public partial struct Color { }

    /// <summary>Reads and writes float arrays.</summary>
    static class FloatArrays
    {
        public static void Write(ref MessagePackWriter writer, params float[] values)
        {
            writer.WriteArrayHeader(values.Length);
            foreach (float v in values) writer.Write(v);
        }

        public static float[] Read(ref MessagePackReader reader, int count)
        {
            // Extra elements are skipped and missing ones stay 0, as in MessagePack's own Unity
            // formatters. Those formatters first test for nil and throw their own
            // InvalidOperationException. Here a nil in place of the array fails inside
            // ReadArrayHeader instead, with a different exception type.
            int length = reader.ReadArrayHeader();
            var values = new float[count];
            for (int i = 0; i < length; i++)
            {
                if (i < count) values[i] = reader.ReadSingle();
                else reader.Skip();
            }
            return values;
        }
    }

    public sealed class Vector3Formatter : IMessagePackFormatter<Vector3>
    {
        public void Serialize(ref MessagePackWriter writer, Vector3 value, MessagePackSerializerOptions options) { FloatArrays.Write(ref writer, value.x, value.y, value.z); }
        public Vector3 Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) { float[] v = FloatArrays.Read(ref reader, 3); return new Vector3(v[0], v[1], v[2]); }
    }

    public sealed class QuaternionFormatter : IMessagePackFormatter<Quaternion>
    {
        public void Serialize(ref MessagePackWriter writer, Quaternion value, MessagePackSerializerOptions options) { FloatArrays.Write(ref writer, value.x, value.y, value.z, value.w); }
        public Quaternion Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) { float[] v = FloatArrays.Read(ref reader, 4); return new Quaternion(v[0], v[1], v[2], v[3]); }
    }

    public sealed class ColorFormatter : IMessagePackFormatter<Color>
    {
        public void Serialize(ref MessagePackWriter writer, Color value, MessagePackSerializerOptions options) { FloatArrays.Write(ref writer, value.r, value.g, value.b, value.a); }
        public Color Deserialize(ref MessagePackReader reader, MessagePackSerializerOptions options) { float[] v = FloatArrays.Read(ref reader, 4); return new Color(v[0], v[1], v[2], v[3]); }
    }
}
