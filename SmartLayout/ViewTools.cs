using System;
using System.Collections.Generic;
using MyGeometry;
using Tao.OpenGl;

namespace SmartLayout
{
    /// <summary>
    /// Mouse-driven view motion. Click starts a motion at a point, Drag moves its second point,
    /// GetMatrix gives the motion between the two as a matrix acting on column vectors (the
    /// caller composes it on the left of its view transformation), and End drops it so that
    /// GetMatrix returns the identity again. Positions are in window pixels with y up, except
    /// for Pan, whose positions the caller divides by the shorter window side.
    /// </summary>
    public class Trackball
    {
        public enum MotionType
        {
            None,
            Rotation,
            Pan,
            Scale
        }

        private double width;
        private double height;
        private MotionType motion = MotionType.None;
        private Vector2d startPoint;
        private Vector2d endPoint;

        public Trackball(double width, double height)
        {
            SetBounds(width, height);
        }

        /// <summary>
        /// Window size in pixels. The rotation sphere is centred in the window with a radius of
        /// half the shorter side.
        /// </summary>
        public void SetBounds(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        public void Click(Vector2d point, MotionType type)
        {
            motion = type;
            startPoint = new Vector2d(point.x, point.y);
            endPoint = new Vector2d(point.x, point.y);
        }

        public void Drag(Vector2d point)
        {
            endPoint = new Vector2d(point.x, point.y);
        }

        public void End()
        {
            motion = MotionType.None;
        }

        /// <summary>
        /// Rotation: the rotation about the origin that carries the sphere point under the click
        /// to the sphere point under the cursor, so the grabbed point follows the mouse. Pan: a
        /// translation by the mouse displacement in x and y. Scale: a uniform scale about the
        /// origin, exp(2 dy / height), growing as the mouse moves up (a drag over the whole height
        /// scales by e^2).
        /// </summary>
        public Matrix4d GetMatrix()
        {
            Matrix4d m = Matrix4d.IdentityMatrix();
            switch (motion)
            {
                case MotionType.Rotation:
                    {
                        Vector3d a = MapToSphere(startPoint);
                        Vector3d b = MapToSphere(endPoint);
                        Vector3d axis = a.Cross(b);
                        double sin = axis.Length();
                        double cos = a.Dot(b);
                        if (sin < 1e-12) break;
                        double x = axis.x / sin, y = axis.y / sin, z = axis.z / sin;
                        double t = 1 - cos;
                        m[0, 0] = cos + t * x * x;
                        m[0, 1] = t * x * y - sin * z;
                        m[0, 2] = t * x * z + sin * y;
                        m[1, 0] = t * x * y + sin * z;
                        m[1, 1] = cos + t * y * y;
                        m[1, 2] = t * y * z - sin * x;
                        m[2, 0] = t * x * z - sin * y;
                        m[2, 1] = t * y * z + sin * x;
                        m[2, 2] = cos + t * z * z;
                    }
                    break;
                case MotionType.Pan:
                    m[0, 3] = endPoint.x - startPoint.x;
                    m[1, 3] = endPoint.y - startPoint.y;
                    break;
                case MotionType.Scale:
                    {
                        double s = Math.Exp(2 * (endPoint.y - startPoint.y) / height);
                        m[0, 0] = s;
                        m[1, 1] = s;
                        m[2, 2] = s;
                    }
                    break;
            }
            return m;
        }

        /// <summary>
        /// Unit vector to the point of the virtual sphere under a window point (z towards the
        /// viewer). Points outside the sphere's outline go to its rim.
        /// </summary>
        private Vector3d MapToSphere(Vector2d p)
        {
            double r = Math.Min(width, height) / 2;
            double x = (p.x - width / 2) / r;
            double y = (p.y - height / 2) / r;
            double d = x * x + y * y;
            if (d > 1)
            {
                double s = 1 / Math.Sqrt(d);
                return new Vector3d(x * s, y * s, 0);
            }
            return new Vector3d(x, y, Math.Sqrt(1 - d));
        }
    }

    /// <summary>
    /// Snapshot of the OpenGL modelview and projection matrices and the viewport, taken when it
    /// is created, for projecting points to the window the way gluProject does.
    /// </summary>
    public class OpenGLProjector
    {
        private double[] transform = new double[16]; // projection * modelview, column-major
        private int[] viewport = new int[4];
        private float[] depthBuffer = null;

        public OpenGLProjector()
        {
            double[] modelView = new double[16];
            double[] projection = new double[16];
            Gl.glGetDoublev(Gl.GL_MODELVIEW_MATRIX, modelView);
            Gl.glGetDoublev(Gl.GL_PROJECTION_MATRIX, projection);
            Gl.glGetIntegerv(Gl.GL_VIEWPORT, viewport);
            // OpenGL stores matrices column-major: row r, column c is at c * 4 + r.
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                        sum += projection[k * 4 + r] * modelView[c * 4 + k];
                    transform[c * 4 + r] = sum;
                }
            }
        }

        /// <summary>
        /// Window coordinates of the point at pos[offset], pos[offset + 1], pos[offset + 2]:
        /// x and y in pixels from the bottom left, z the depth in [0, 1] as stored in the depth
        /// buffer.
        /// </summary>
        public Vector3d Project(double[] pos, int offset)
        {
            return Project(pos[offset], pos[offset + 1], pos[offset + 2]);
        }

        public Vector3d Project(Vector3d p)
        {
            return Project(p.x, p.y, p.z);
        }

        private Vector3d Project(double x, double y, double z)
        {
            double[] m = transform;
            double cx = m[0] * x + m[4] * y + m[8] * z + m[12];
            double cy = m[1] * x + m[5] * y + m[9] * z + m[13];
            double cz = m[2] * x + m[6] * y + m[10] * z + m[14];
            double cw = m[3] * x + m[7] * y + m[11] * z + m[15];
            return new Vector3d(
                viewport[0] + viewport[2] * (cx / cw + 1) / 2,
                viewport[1] + viewport[3] * (cy / cw + 1) / 2,
                (cz / cw + 1) / 2);
        }

        /// <summary>
        /// Depth buffer value at window pixel (x, y), 1 (the far plane) outside the viewport. The
        /// whole buffer is read once, on the first call.
        /// </summary>
        public double GetDepthValue(int x, int y)
        {
            int w = viewport[2], h = viewport[3];
            if (depthBuffer == null)
            {
                depthBuffer = new float[Math.Max(w, 0) * Math.Max(h, 0)];
                if (depthBuffer.Length > 0)
                    Gl.glReadPixels(viewport[0], viewport[1], w, h, Gl.GL_DEPTH_COMPONENT, Gl.GL_FLOAT, depthBuffer);
            }
            int i = x - viewport[0], j = y - viewport[1];
            if (i < 0 || j < 0 || i >= w || j >= h) return 1.0;
            return depthBuffer[j * w + i];
        }
    }

    /// <summary>
    /// Natural cubic spline through 2D points, x and y each a cubic in the chord-length
    /// parameter with zero second derivative at both ends.
    /// </summary>
    public class CubicSplineFitter2d
    {
        private Vector2d[] points;
        private double[] h;   // parameter length of each segment
        private double[] mx;  // second derivative of x at each point
        private double[] my;  // second derivative of y at each point

        /// <summary>
        /// A point equal to the one before it is dropped, since it would give a segment of zero
        /// length.
        /// </summary>
        public CubicSplineFitter2d(Vector2d[] points)
        {
            List<Vector2d> list = new List<Vector2d>();
            foreach (Vector2d p in points)
            {
                if (list.Count == 0 || list[list.Count - 1].x != p.x || list[list.Count - 1].y != p.y)
                    list.Add(new Vector2d(p.x, p.y));
            }
            this.points = list.ToArray();
            int n = this.points.Length;
            h = new double[Math.Max(n - 1, 0)];
            double[] xs = new double[n];
            double[] ys = new double[n];
            for (int i = 0; i < n; i++)
            {
                xs[i] = this.points[i].x;
                ys[i] = this.points[i].y;
                if (i > 0)
                {
                    double dx = xs[i] - xs[i - 1], dy = ys[i] - ys[i - 1];
                    h[i - 1] = Math.Sqrt(dx * dx + dy * dy);
                }
            }
            mx = SecondDerivatives(xs);
            my = SecondDerivatives(ys);
        }

        /// <summary>
        /// Samples each segment between consecutive points at segmentSamples equal parameter
        /// steps, starting at the segment's first point, and ends with the last point: (points - 1)
        /// * segmentSamples + 1 points in all.
        /// </summary>
        public Vector2d[] GetCurvePoints(int segmentSamples)
        {
            int n = points.Length;
            if (n == 0) return new Vector2d[0];
            if (segmentSamples < 1) segmentSamples = 1;
            List<Vector2d> result = new List<Vector2d>();
            for (int i = 0; i + 1 < n; i++)
            {
                for (int k = 0; k < segmentSamples; k++)
                {
                    double t = (double)k / segmentSamples;
                    result.Add(new Vector2d(
                        Evaluate(points[i].x, points[i + 1].x, mx[i], mx[i + 1], h[i], t),
                        Evaluate(points[i].y, points[i + 1].y, my[i], my[i + 1], h[i], t)));
                }
            }
            result.Add(new Vector2d(points[n - 1].x, points[n - 1].y));
            return result.ToArray();
        }

        /// <summary>
        /// Value at fraction t of a segment of length len from value y0 to y1 with second
        /// derivatives m0 and m1 at its ends.
        /// </summary>
        private static double Evaluate(double y0, double y1, double m0, double m1, double len, double t)
        {
            double s = 1 - t;
            return s * y0 + t * y1 + ((s * s * s - s) * m0 + (t * t * t - t) * m1) * len * len / 6;
        }

        /// <summary>
        /// Solves the tridiagonal system h[i-1] M[i-1] + 2 (h[i-1] + h[i]) M[i] + h[i] M[i+1] =
        /// 6 ((y[i+1] - y[i]) / h[i] - (y[i] - y[i-1]) / h[i-1]) with M at both ends 0.
        /// </summary>
        private double[] SecondDerivatives(double[] y)
        {
            int n = y.Length;
            double[] m = new double[n];
            if (n < 3) return m;
            int k = n - 2; // unknowns M[1] .. M[n-2]
            double[] diag = new double[k];
            double[] rhs = new double[k];
            for (int i = 1; i <= k; i++)
            {
                diag[i - 1] = 2 * (h[i - 1] + h[i]);
                rhs[i - 1] = 6 * ((y[i + 1] - y[i]) / h[i] - (y[i] - y[i - 1]) / h[i - 1]);
            }
            // Forward elimination: row r has sub-diagonal h[r] and super-diagonal h[r + 1].
            for (int r = 1; r < k; r++)
            {
                double factor = h[r] / diag[r - 1];
                diag[r] -= factor * h[r];
                rhs[r] -= factor * rhs[r - 1];
            }
            m[k] = rhs[k - 1] / diag[k - 1];
            for (int r = k - 2; r >= 0; r--)
                m[r + 1] = (rhs[r] - h[r + 1] * m[r + 2]) / diag[r];
            return m;
        }
    }
}
