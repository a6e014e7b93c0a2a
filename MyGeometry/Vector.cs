using System;

namespace MyGeometry
{
    /// <summary>
    /// 2D vector of doubles. A value type: copies are independent, and default(Vector2d) is the
    /// zero vector.
    /// </summary>
    public struct Vector2d
    {
        public double x, y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2d(Vector2d v)
        {
            this.x = v.x;
            this.y = v.y;
        }

        public double Dot(Vector2d v)
        {
            return x * v.x + y * v.y;
        }

        /// <summary>
        /// The z component of the 3D cross product with both vectors at z = 0: positive when v
        /// turns counter-clockwise from this vector, zero when they are parallel.
        /// </summary>
        public double Cross(Vector2d v)
        {
            return x * v.y - y * v.x;
        }

        public double Length()
        {
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Returns the unit vector in this direction; the zero vector stays zero.
        /// </summary>
        public Vector2d Normalize()
        {
            double len = Length();
            if (len == 0) return new Vector2d(0, 0);
            return new Vector2d(x / len, y / len);
        }

        public static Vector2d Min(Vector2d v1, Vector2d v2)
        {
            return new Vector2d(Math.Min(v1.x, v2.x), Math.Min(v1.y, v2.y));
        }

        public static Vector2d Max(Vector2d v1, Vector2d v2)
        {
            return new Vector2d(Math.Max(v1.x, v2.x), Math.Max(v1.y, v2.y));
        }

        public static Vector2d operator +(Vector2d v1, Vector2d v2)
        {
            return new Vector2d(v1.x + v2.x, v1.y + v2.y);
        }

        public static Vector2d operator -(Vector2d v1, Vector2d v2)
        {
            return new Vector2d(v1.x - v2.x, v1.y - v2.y);
        }

        public static Vector2d operator *(Vector2d v, double s)
        {
            return new Vector2d(v.x * s, v.y * s);
        }

        public static Vector2d operator *(double s, Vector2d v)
        {
            return new Vector2d(v.x * s, v.y * s);
        }

        public static Vector2d operator /(Vector2d v, double s)
        {
            return new Vector2d(v.x / s, v.y / s);
        }

        /// <summary>
        /// Exact comparison of both components.
        /// </summary>
        public static bool operator ==(Vector2d v1, Vector2d v2)
        {
            return v1.x == v2.x && v1.y == v2.y;
        }

        public static bool operator !=(Vector2d v1, Vector2d v2)
        {
            return !(v1 == v2);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2d && this == (Vector2d)obj;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() * 31);
        }
    }

    /// <summary>
    /// 3D vector of doubles. A value type: copies are independent, and default(Vector3d) is the
    /// zero vector.
    /// </summary>
    public struct Vector3d
    {
        public double x, y, z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3d(Vector3d v)
        {
            this.x = v.x;
            this.y = v.y;
            this.z = v.z;
        }

        /// <summary>
        /// Lifts a 2D point to z = 0.
        /// </summary>
        public Vector3d(Vector2d v)
        {
            this.x = v.x;
            this.y = v.y;
            this.z = 0;
        }

        /// <summary>
        /// Reads three consecutive values of a packed array starting at index, e.g. vertex i of an
        /// (x, y, z, x, y, z, …) array with index i * 3.
        /// </summary>
        public Vector3d(double[] arr, int index)
        {
            this.x = arr[index];
            this.y = arr[index + 1];
            this.z = arr[index + 2];
        }

        public double this[int index]
        {
            get
            {
                if (index == 0) return x;
                if (index == 1) return y;
                return z;
            }
        }

        public double Dot(Vector3d v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        public Vector3d Cross(Vector3d v)
        {
            return new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }

        public double Length()
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Returns the unit vector in this direction; the zero vector stays zero.
        /// </summary>
        public Vector3d Normalize()
        {
            double len = Length();
            if (len == 0) return new Vector3d(0, 0, 0);
            return new Vector3d(x / len, y / len, z / len);
        }

        /// <summary>
        /// True for the zero vector.
        /// </summary>
        public bool IsNull()
        {
            return x == 0 && y == 0 && z == 0;
        }

        public static Vector3d operator +(Vector3d v1, Vector3d v2)
        {
            return new Vector3d(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
        }

        public static Vector3d operator -(Vector3d v1, Vector3d v2)
        {
            return new Vector3d(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
        }

        public static Vector3d operator *(Vector3d v, double s)
        {
            return new Vector3d(v.x * s, v.y * s, v.z * s);
        }

        public static Vector3d operator *(double s, Vector3d v)
        {
            return new Vector3d(v.x * s, v.y * s, v.z * s);
        }

        public static Vector3d operator /(Vector3d v, double s)
        {
            return new Vector3d(v.x / s, v.y / s, v.z / s);
        }
    }

    /// <summary>
    /// 4D (homogeneous) vector of doubles.
    /// </summary>
    public struct Vector4d
    {
        public double x, y, z, w;

        public Vector4d(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public Vector4d(Vector3d v, double w)
        {
            this.x = v.x;
            this.y = v.y;
            this.z = v.z;
            this.w = w;
        }

        /// <summary>
        /// The first three components; w is dropped, not divided by.
        /// </summary>
        public Vector3d ToVector3d()
        {
            return new Vector3d(x, y, z);
        }

        public static Vector4d operator +(Vector4d v1, Vector4d v2)
        {
            return new Vector4d(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z, v1.w + v2.w);
        }

        public static Vector4d operator *(Vector4d v, double s)
        {
            return new Vector4d(v.x * s, v.y * s, v.z * s, v.w * s);
        }
    }

    /// <summary>
    /// A vertex of a Face or Shapes. A reference type, so lists that hold the same Vertex3 share
    /// it: moving vertexCoord moves the vertex in every face built from it.
    /// </summary>
    public class Vertex3
    {
        public Vector3d vertexCoord;

        public Vertex3(Vector3d pnt)
        {
            vertexCoord = pnt;
        }
    }
}
