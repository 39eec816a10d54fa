// Stand-in for Unity's engine: package Unity.Mathematics (float3). Not Unity's code; only what World Builder calls.
using System;
using System.Globalization;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>, IFormattable
    {
        public float x;
        public float y;
        public float z;

        public static readonly float3 zero;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(UnityEngine.Vector3 v) { return new float3(v.x, v.y, v.z); }
        public static implicit operator UnityEngine.Vector3(float3 v) { return new UnityEngine.Vector3(v.x, v.y, v.z); }

        public bool Equals(float3 rhs)
        {
            return x == rhs.x && y == rhs.y && z == rhs.z;
        }

        public override bool Equals(object o)
        {
            return o is float3 f && Equals(f);
        }

        /// <summary>
        /// HashCode.Combine is seeded per process, so hashes change between runs here, unlike
        /// Unity.Mathematics, whose float3 hash depends only on the components.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "float3({0}f, {1}f, {2}f)", x, y, z);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            return string.Format("float3({0}f, {1}f, {2}f)", x.ToString(format, formatProvider), y.ToString(format, formatProvider), z.ToString(format, formatProvider));
        }
    }
}
