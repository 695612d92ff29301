// Stand-in for the engine: Matrix4x4 (column vectors, M * v), backed by a transposed System.Numerics matrix.
using SN = System.Numerics;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        // System.Numerics uses row vectors (v * M), so this holds the transpose of the engine matrix.
        SN.Matrix4x4 m;

        Matrix4x4(SN.Matrix4x4 m) { this.m = m; }

        // Zero matrix when not invertible.
        public Matrix4x4 inverse => new Matrix4x4(SN.Matrix4x4.Invert(m, out SN.Matrix4x4 r) ? r : default);

        // T * R * S in column form is S * R * T in row form.
        public static Matrix4x4 TRS(Vector3 t, Quaternion r, Vector3 s) =>
            new Matrix4x4(SN.Matrix4x4.CreateScale(s.N) * SN.Matrix4x4.CreateFromQuaternion(r.N) * SN.Matrix4x4.CreateTranslation(t.N));

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.m * a.m);

        public Vector3 MultiplyPoint(Vector3 p)
        {
            SN.Vector4 v = SN.Vector4.Transform(new SN.Vector4(p.N, 1f), m);
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(SN.Vector3.TransformNormal(v.N, m));
    }
}
