// Stands in for Emgu.CV (the .NET wrapper of OpenCV). The program uses only
// CameraCalibration.FindHomography and the Matrix<double> it returns (MeshView.2.cs
// GetHomoMatrix); the other Emgu namespaces that files import hold only a placeholder type.
using System;
using System.Drawing;

namespace Emgu.CV
{
    /// <summary>
    /// A dense matrix of rows x cols elements.
    /// </summary>
    public class Matrix<TDepth> where TDepth : struct
    {
        TDepth[,] data;

        internal Matrix(TDepth[,] data)
        {
            this.data = data;
        }

        public TDepth this[int row, int col]
        {
            get { return data[row, col]; }
        }
    }

    public static class CameraCalibration
    {
        /// <summary>
        /// The 3 x 3 homography H, with H[2, 2] = 1, that maps each src point (x, y, 1) to its
        /// dst point up to scale, fitted by linear least squares (DLT) over all pairs; four pairs
        /// in general position give the exact map. The points are first moved to their centroid
        /// and scaled to a mean distance of sqrt(2), so pixel and metre coordinates give a
        /// well-conditioned system. Every pair is used: no pair is dropped as an outlier, so the
        /// method and the threshold do not change the fit.
        /// </summary>
        public static Matrix<double> FindHomography(PointF[] src, PointF[] dst, CvEnum.HOMOGRAPHY_METHOD method, double ransacReprojThreshold)
        {
            int n = src.Length;
            if (n < 4)
            {
                throw new ArgumentException("FindHomography needs four or more point pairs.");
            }
            double[,] ts = Normalization(src);
            double[,] td = Normalization(dst);

            // Normal equations of the 2n x 8 system. Each pair (x, y) -> (u, v) gives the rows
            // [x y 1 0 0 0 -ux -uy] h = u and [0 0 0 x y 1 -vx -vy] h = v.
            double[,] ata = new double[8, 9];
            double[] row = new double[8];
            for (int p = 0; p < n; p++)
            {
                double x = ts[0, 0] * src[p].X + ts[0, 2];
                double y = ts[1, 1] * src[p].Y + ts[1, 2];
                double u = td[0, 0] * dst[p].X + td[0, 2];
                double v = td[1, 1] * dst[p].Y + td[1, 2];
                for (int r = 0; r < 2; r++)
                {
                    double w = r == 0 ? u : v;
                    Array.Clear(row, 0, 8);
                    row[r * 3] = x;
                    row[r * 3 + 1] = y;
                    row[r * 3 + 2] = 1;
                    row[6] = -w * x;
                    row[7] = -w * y;
                    for (int i = 0; i < 8; i++)
                    {
                        for (int j = 0; j < 8; j++)
                        {
                            ata[i, j] += row[i] * row[j];
                        }
                        ata[i, 8] += row[i] * w;
                    }
                }
            }
            double[] h = Solve(ata);
            double[,] hn = new double[3, 3];
            for (int i = 0; i < 8; i++)
            {
                hn[i / 3, i % 3] = h[i];
            }
            hn[2, 2] = 1;

            // H = Td^-1 * Hn * Ts, scaled so H[2, 2] = 1.
            double[,] tdInverse = new double[3, 3];
            tdInverse[0, 0] = 1 / td[0, 0];
            tdInverse[0, 2] = -td[0, 2] / td[0, 0];
            tdInverse[1, 1] = 1 / td[1, 1];
            tdInverse[1, 2] = -td[1, 2] / td[1, 1];
            tdInverse[2, 2] = 1;
            double[,] result = Multiply(Multiply(tdInverse, hn), ts);
            double scale = result[2, 2];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    result[i, j] /= scale;
                }
            }
            return new Matrix<double>(result);
        }

        /// <summary>
        /// The similarity that moves the points' centroid to the origin and makes their mean
        /// distance from it sqrt(2).
        /// </summary>
        static double[,] Normalization(PointF[] points)
        {
            double cx = 0, cy = 0, distance = 0;
            foreach (PointF p in points)
            {
                cx += p.X;
                cy += p.Y;
            }
            cx /= points.Length;
            cy /= points.Length;
            foreach (PointF p in points)
            {
                distance += Math.Sqrt((p.X - cx) * (p.X - cx) + (p.Y - cy) * (p.Y - cy));
            }
            distance /= points.Length;
            double s = distance > 0 ? Math.Sqrt(2) / distance : 1;
            double[,] t = new double[3, 3];
            t[0, 0] = s;
            t[0, 2] = -s * cx;
            t[1, 1] = s;
            t[1, 2] = -s * cy;
            t[2, 2] = 1;
            return t;
        }

        static double[,] Multiply(double[,] a, double[,] b)
        {
            double[,] c = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        c[i, j] += a[i, k] * b[k, j];
                    }
                }
            }
            return c;
        }

        /// <summary>
        /// Solves the n x n system held in the augmented n x (n + 1) array by Gaussian elimination
        /// with partial pivoting. The array is overwritten.
        /// </summary>
        static double[] Solve(double[,] a)
        {
            int n = a.GetLength(0);
            for (int c = 0; c < n; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]))
                    {
                        pivot = r;
                    }
                }
                if (a[pivot, c] == 0)
                {
                    throw new ArgumentException("FindHomography: the points are degenerate.");
                }
                for (int j = c; j <= n; j++)
                {
                    double t = a[c, j];
                    a[c, j] = a[pivot, j];
                    a[pivot, j] = t;
                }
                for (int r = c + 1; r < n; r++)
                {
                    double f = a[r, c] / a[c, c];
                    for (int j = c; j <= n; j++)
                    {
                        a[r, j] -= f * a[c, j];
                    }
                }
            }
            double[] x = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                double s = a[r, n];
                for (int j = r + 1; j < n; j++)
                {
                    s -= a[r, j] * x[j];
                }
                x[r] = s / a[r, r];
            }
            return x;
        }
    }
}

namespace Emgu.CV.CvEnum
{
    /// <summary>
    /// How FindHomography treats outliers; the stand-in fits every pair whatever the method.
    /// </summary>
    public enum HOMOGRAPHY_METHOD
    {
        RANSAC
    }
}

// Imported by the program's files but nothing in them is used.
namespace Emgu.CV.Structure
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Emgu.CV.Util
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Emgu.CV.UI
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Emgu.CV.ML
{
    internal static class NamespacePlaceholder
    {
    }
}
