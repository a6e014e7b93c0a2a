using System;

namespace MyGeometry
{
    /// <summary>
    /// 3×3 matrix of doubles, indexed [row, column] and applied to column vectors (M * v).
    /// new Matrix3d() is the zero matrix.
    /// </summary>
    public class Matrix3d
    {
        double[] e = new double[9];//[row*3+column]

        public Matrix3d()
        {
        }

        public Matrix3d(double[,] arr)
        {
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    this[i, j] = arr[i, j];
        }

        /// <summary>
        /// The three vectors become the columns, so the matrix maps (a, b, c) to
        /// a * v1 + b * v2 + c * v3.
        /// </summary>
        public Matrix3d(Vector3d v1, Vector3d v2, Vector3d v3)
        {
            for (int i = 0; i < 3; i++)
            {
                this[i, 0] = v1[i];
                this[i, 1] = v2[i];
                this[i, 2] = v3[i];
            }
        }

        public double this[int row, int column]
        {
            get
            {
                return e[row * 3 + column];
            }
            set
            {
                e[row * 3 + column] = value;
            }
        }

        public Matrix3d Transpose()
        {
            Matrix3d m = new Matrix3d();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[j, i] = this[i, j];
            return m;
        }

        /// <summary>
        /// The inverse as a new matrix; for a singular matrix the entries are meaningless.
        /// </summary>
        public Matrix3d Inverse()
        {
            double[,] a = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    a[i, j] = this[i, j];
            MatrixUtil.Invert(a, 3);
            return new Matrix3d(a);
        }

        public static Vector3d operator *(Matrix3d m, Vector3d v)
        {
            return new Vector3d(
                m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z,
                m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z,
                m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z);
        }
    }

    /// <summary>
    /// 4×4 matrix of doubles, indexed [row, column] and applied to column vectors (M * v), so a
    /// translation sits in column 3. new Matrix4d() is the zero matrix.
    /// </summary>
    public class Matrix4d
    {
        double[] e = new double[16];//[row*4+column]

        public static Matrix4d IdentityMatrix()
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                m[i, i] = 1.0;
            return m;
        }

        public double this[int row, int column]
        {
            get
            {
                return e[row * 4 + column];
            }
            set
            {
                e[row * 4 + column] = value;
            }
        }

        public Matrix4d Transpose()
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m[j, i] = this[i, j];
            return m;
        }

        /// <summary>
        /// The inverse as a new matrix; for a singular matrix the entries are meaningless.
        /// </summary>
        public Matrix4d Inverse()
        {
            double[,] a = new double[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    a[i, j] = this[i, j];
            MatrixUtil.Invert(a, 4);
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    m[i, j] = a[i, j];
            return m;
        }

        /// <summary>
        /// The 16 entries row by row. OpenGL reads column by column, so the GL calls pass
        /// Transpose().ToArray().
        /// </summary>
        public double[] ToArray()
        {
            return (double[])e.Clone();
        }

        public static Matrix4d operator *(Matrix4d m1, Matrix4d m2)
        {
            Matrix4d m = new Matrix4d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                        sum += m1[i, k] * m2[k, j];
                    m[i, j] = sum;
                }
            return m;
        }

        public static Vector4d operator *(Matrix4d m, Vector4d v)
        {
            return new Vector4d(
                m[0, 0] * v.x + m[0, 1] * v.y + m[0, 2] * v.z + m[0, 3] * v.w,
                m[1, 0] * v.x + m[1, 1] * v.y + m[1, 2] * v.z + m[1, 3] * v.w,
                m[2, 0] * v.x + m[2, 1] * v.y + m[2, 2] * v.z + m[2, 3] * v.w,
                m[3, 0] * v.x + m[3, 1] * v.y + m[3, 2] * v.z + m[3, 3] * v.w);
        }
    }

    /// <summary>
    /// Symmetric 3×3 matrix stored as its upper triangle:
    /// | a b c |
    /// | b d e |
    /// | c e f |
    /// default(SymMatrix3d) is the zero matrix.
    /// </summary>
    public struct SymMatrix3d
    {
        public double a, b, c, d, e, f;

        /// <summary>
        /// The outer product v vᵀ.
        /// </summary>
        public SymMatrix3d(Vector3d v)
        {
            a = v.x * v.x;
            b = v.x * v.y;
            c = v.x * v.z;
            d = v.y * v.y;
            e = v.y * v.z;
            f = v.z * v.z;
        }

        private double this[int row, int column]
        {
            get
            {
                if (row > column)
                {
                    int t = row;
                    row = column;
                    column = t;
                }
                if (row == 0) return column == 0 ? a : (column == 1 ? b : c);
                if (row == 1) return column == 1 ? d : e;
                return f;
            }
        }

        /// <summary>
        /// Inverts the matrix in place. Returns false, leaving it unchanged, when it is singular.
        /// </summary>
        public bool Invert()
        {
            double[,] m = new double[3, 3];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[i, j];
            if (!MatrixUtil.Invert(m, 3)) return false;
            a = m[0, 0];
            b = m[0, 1];
            c = m[0, 2];
            d = m[1, 1];
            e = m[1, 2];
            f = m[2, 2];
            return true;
        }

        /// <summary>
        /// Unit eigenvector of the smallest eigenvalue; the zero vector if the eigen solve fails.
        /// </summary>
        public Vector3d GetMinEigenvector()
        {
            double[] values;
            Vector3d[] vectors;
            if (!Eigen(out values, out vectors)) return new Vector3d();
            int k = 0;
            for (int i = 1; i < 3; i++)
                if (values[i] < values[k]) k = i;
            return vectors[k];
        }

        /// <summary>
        /// Unit eigenvector of the largest eigenvalue; the zero vector if the eigen solve fails.
        /// </summary>
        public Vector3d GetMaxEigenvector()
        {
            double[] values;
            Vector3d[] vectors;
            if (!Eigen(out values, out vectors)) return new Vector3d();
            int k = 0;
            for (int i = 1; i < 3; i++)
                if (values[i] > values[k]) k = i;
            return vectors[k];
        }

        // Cyclic Jacobi rotations: each one zeroes an off-diagonal entry, and the accumulated
        // rotation's columns are the eigenvectors.
        private bool Eigen(out double[] values, out Vector3d[] vectors)
        {
            double[,] m = new double[3, 3];
            double[,] v = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    m[i, j] = this[i, j];
                v[i, i] = 1.0;
            }
            values = new double[3];
            vectors = new Vector3d[3];
            bool converged = false;
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(m[0, 1]) + Math.Abs(m[0, 2]) + Math.Abs(m[1, 2]);
                double diag = Math.Abs(m[0, 0]) + Math.Abs(m[1, 1]) + Math.Abs(m[2, 2]);
                if (off <= 1e-12 * diag || off == 0)
                {
                    converged = true;
                    break;
                }
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (m[p, q] == 0) continue;
                        double theta = (m[q, q] - m[p, p]) / (2 * m[p, q]);
                        double t = (theta >= 0 ? 1 : -1) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double cs = 1 / Math.Sqrt(t * t + 1);
                        double sn = t * cs;
                        for (int k = 0; k < 3; k++)
                        {
                            double mkp = m[k, p], mkq = m[k, q];
                            m[k, p] = cs * mkp - sn * mkq;
                            m[k, q] = sn * mkp + cs * mkq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double mpk = m[p, k], mqk = m[q, k];
                            m[p, k] = cs * mpk - sn * mqk;
                            m[q, k] = sn * mpk + cs * mqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = cs * vkp - sn * vkq;
                            v[k, q] = sn * vkp + cs * vkq;
                        }
                    }
                }
            }
            if (!converged) return false;
            for (int i = 0; i < 3; i++)
            {
                values[i] = m[i, i];
                vectors[i] = new Vector3d(v[0, i], v[1, i], v[2, i]);
            }
            return true;
        }

        public static SymMatrix3d operator +(SymMatrix3d m1, SymMatrix3d m2)
        {
            SymMatrix3d m = m1;
            m.a += m2.a;
            m.b += m2.b;
            m.c += m2.c;
            m.d += m2.d;
            m.e += m2.e;
            m.f += m2.f;
            return m;
        }

        public static SymMatrix3d operator -(SymMatrix3d m1, SymMatrix3d m2)
        {
            SymMatrix3d m = m1;
            m.a -= m2.a;
            m.b -= m2.b;
            m.c -= m2.c;
            m.d -= m2.d;
            m.e -= m2.e;
            m.f -= m2.f;
            return m;
        }

        public static SymMatrix3d operator *(SymMatrix3d m1, double s)
        {
            SymMatrix3d m = m1;
            m.a *= s;
            m.b *= s;
            m.c *= s;
            m.d *= s;
            m.e *= s;
            m.f *= s;
            return m;
        }

        public static Vector3d operator *(SymMatrix3d m, Vector3d v)
        {
            return new Vector3d(
                m.a * v.x + m.b * v.y + m.c * v.z,
                m.b * v.x + m.d * v.y + m.e * v.z,
                m.c * v.x + m.e * v.y + m.f * v.z);
        }
    }

    /// <summary>
    /// Symmetric 4×4 matrix stored as its upper triangle:
    /// | a b c d |
    /// | b e f g |
    /// | c f h i |
    /// | d g i j |
    /// default(SymMatrix4d) is the zero matrix.
    /// </summary>
    public struct SymMatrix4d
    {
        public double a, b, c, d, e, f, g, h, i, j;

        /// <summary>
        /// The outer product v vᵀ.
        /// </summary>
        public SymMatrix4d(Vector4d v)
        {
            a = v.x * v.x;
            b = v.x * v.y;
            c = v.x * v.z;
            d = v.x * v.w;
            e = v.y * v.y;
            f = v.y * v.z;
            g = v.y * v.w;
            h = v.z * v.z;
            i = v.z * v.w;
            j = v.w * v.w;
        }

        /// <summary>
        /// Inverts the matrix in place. Returns false, leaving it unchanged, when it is singular.
        /// </summary>
        public bool Invert()
        {
            double[,] m = new double[,]
            {
                { a, b, c, d },
                { b, e, f, g },
                { c, f, h, i },
                { d, g, i, j }
            };
            if (!MatrixUtil.Invert(m, 4)) return false;
            a = m[0, 0];
            b = m[0, 1];
            c = m[0, 2];
            d = m[0, 3];
            e = m[1, 1];
            f = m[1, 2];
            g = m[1, 3];
            h = m[2, 2];
            i = m[2, 3];
            j = m[3, 3];
            return true;
        }

        public static SymMatrix4d operator +(SymMatrix4d m1, SymMatrix4d m2)
        {
            SymMatrix4d m = m1;
            m.a += m2.a;
            m.b += m2.b;
            m.c += m2.c;
            m.d += m2.d;
            m.e += m2.e;
            m.f += m2.f;
            m.g += m2.g;
            m.h += m2.h;
            m.i += m2.i;
            m.j += m2.j;
            return m;
        }

        public static SymMatrix4d operator *(SymMatrix4d m1, double s)
        {
            SymMatrix4d m = m1;
            m.a *= s;
            m.b *= s;
            m.c *= s;
            m.d *= s;
            m.e *= s;
            m.f *= s;
            m.g *= s;
            m.h *= s;
            m.i *= s;
            m.j *= s;
            return m;
        }

        public static Vector4d operator *(SymMatrix4d m, Vector4d v)
        {
            return new Vector4d(
                m.a * v.x + m.b * v.y + m.c * v.z + m.d * v.w,
                m.b * v.x + m.e * v.y + m.f * v.z + m.g * v.w,
                m.c * v.x + m.f * v.y + m.h * v.z + m.i * v.w,
                m.d * v.x + m.g * v.y + m.i * v.z + m.j * v.w);
        }
    }

    static class MatrixUtil
    {
        /// <summary>
        /// Gauss-Jordan inversion of the n×n array in place, with partial pivoting. Returns false
        /// when a pivot is negligible next to the largest entry (a singular matrix); the array
        /// then holds meaningless, possibly infinite or NaN, values.
        /// </summary>
        public static bool Invert(double[,] m, int n)
        {
            double scale = 0;
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    scale = Math.Max(scale, Math.Abs(m[i, j]));
            bool regular = scale > 0;
            double[,] inv = new double[n, n];
            for (int i = 0; i < n; i++)
                inv[i, i] = 1.0;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                    if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col])) pivot = r;
                if (Math.Abs(m[pivot, col]) <= 1e-14 * scale) regular = false;
                if (pivot != col)
                {
                    for (int k = 0; k < n; k++)
                    {
                        double t = m[col, k];
                        m[col, k] = m[pivot, k];
                        m[pivot, k] = t;
                        t = inv[col, k];
                        inv[col, k] = inv[pivot, k];
                        inv[pivot, k] = t;
                    }
                }
                double p = m[col, col];
                for (int k = 0; k < n; k++)
                {
                    m[col, k] /= p;
                    inv[col, k] /= p;
                }
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double factor = m[r, col];
                    if (factor == 0) continue;
                    for (int k = 0; k < n; k++)
                    {
                        m[r, k] -= factor * m[col, k];
                        inv[r, k] -= factor * inv[col, k];
                    }
                }
            }
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                    m[i, j] = inv[i, j];
            return regular;
        }
    }
}
