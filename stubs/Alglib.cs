// Stands in for ALGLIB's BLEIC optimiser (minbleic*), which MeshView.9.cs GlobalOptim uses to fit
// the rooms: minimise a smooth function, given with its gradient, under linear equality and
// inequality constraints. This is a small solver of its own: a projection onto the constraints
// (Hildreth's method) finds a feasible start, or shows there is none; then an active-set
// quasi-Newton method (BFGS steps projected onto the active constraints, a ratio test that stops
// each step at the first constraint it meets, and a backtracking line search) moves within them.
using System;
using System.Collections.Generic;
using System.Globalization;

public class alglib
{
    public delegate void ndimensional_grad(double[] arg, ref double func, double[] grad, object obj);

    public delegate void ndimensional_rep(double[] arg, double func, object obj);

    public class minbleicstate
    {
        internal double[] x;
        internal double[,] c;
        internal int[] ct;
        internal double epsg, epsf, epsx;
        internal double outerEpsx, epsi;
        internal int terminationtype;
    }

    public class minbleicreport
    {
        // Negative: no point meets the constraints (-3). Positive: a point within them was found
        // and the stop was on the gradient (4), the change in f (1), the step (2), the iteration
        // limit (5), or no further decrease being possible (7).
        public int terminationtype;
    }

    public class ap
    {
        /// <summary>
        /// The values with dps decimals, as {a,b,c}.
        /// </summary>
        public static string format(double[] a, int dps)
        {
            string[] parts = new string[a.Length];
            for (int i = 0; i < a.Length; i++)
            {
                parts[i] = a[i].ToString("F" + dps, CultureInfo.InvariantCulture);
            }
            return "{" + string.Join(",", parts) + "}";
        }
    }

    /// <summary>
    /// Starts a problem in x.Length variables from the point x, with no constraints.
    /// </summary>
    public static void minbleiccreate(double[] x, out minbleicstate state)
    {
        state = new minbleicstate();
        state.x = (double[])x.Clone();
        state.c = new double[0, x.Length + 1];
        state.ct = new int[0];
    }

    /// <summary>
    /// Sets the linear constraints: row i of c is [a | b] and reads a.x &lt;= b when ct[i] is -1,
    /// a.x = b when it is 0, and a.x &gt;= b when it is 1.
    /// </summary>
    public static void minbleicsetlc(minbleicstate state, double[,] c, int[] ct)
    {
        state.c = (double[,])c.Clone();
        state.ct = (int[])ct.Clone();
    }

    /// <summary>
    /// Stops the moves within one set of active constraints when the projected gradient's norm is
    /// at most epsg, when f changes by at most epsf times max(|f|, 1), or when a step is at most
    /// epsx long. Zero turns a test off.
    /// </summary>
    public static void minbleicsetinnercond(minbleicstate state, double epsg, double epsf, double epsx)
    {
        state.epsg = epsg;
        state.epsf = epsf;
        state.epsx = epsx;
    }

    /// <summary>
    /// epsx: the solve ends when a pass between two releases of active constraints moved the
    /// point by at most epsx. epsi: the largest constraint violation accepted as feasible.
    /// </summary>
    public static void minbleicsetoutercond(minbleicstate state, double epsx, double epsi)
    {
        state.outerEpsx = epsx;
        state.epsi = epsi;
    }

    /// <summary>
    /// Minimises the function that grad evaluates (value and gradient at arg). There is no call
    /// to turn on progress reports, so rep is never called.
    /// </summary>
    public static void minbleicoptimize(minbleicstate state, ndimensional_grad grad, ndimensional_rep rep, object obj)
    {
        Solver solver = new Solver(state, grad, obj);
        if (!solver.FindFeasiblePoint())
        {
            state.terminationtype = -3;
            return;
        }
        state.terminationtype = solver.Minimise();
    }

    public static void minbleicresults(minbleicstate state, out double[] x, out minbleicreport rep)
    {
        x = (double[])state.x.Clone();
        rep = new minbleicreport();
        rep.terminationtype = state.terminationtype;
    }

    /// <summary>
    /// The constraints are kept as rows a.x &lt;= b (or a.x = b) with |a| = 1, so slacks are
    /// distances. The result is written to state.x.
    /// </summary>
    class Solver
    {
        const int MaxSweeps = 20000;
        const int MaxIterations = 5000;
        const double ActiveTolerance = 1e-9;

        minbleicstate state;
        ndimensional_grad grad;
        object obj;
        int n;
        List<double[]> rows = new List<double[]>();
        List<double> rhs = new List<double>();
        List<bool> equality = new List<bool>();

        // Working set: indices of active rows, an orthonormal basis q of their span and the upper
        // triangular r with row working[k] = sum over j <= k of r[j][k] q[j].
        List<int> working = new List<int>();
        List<double[]> q = new List<double[]>();
        List<double[]> r = new List<double[]>();

        public Solver(minbleicstate state, ndimensional_grad grad, object obj)
        {
            this.state = state;
            this.grad = grad;
            this.obj = obj;
            n = state.x.Length;
            for (int i = 0; i < state.ct.Length; i++)
            {
                double sign = state.ct[i] > 0 ? -1 : 1;
                double[] a = new double[n];
                double norm = 0;
                for (int j = 0; j < n; j++)
                {
                    a[j] = sign * state.c[i, j];
                    norm += a[j] * a[j];
                }
                norm = Math.Sqrt(norm);
                double b = sign * state.c[i, n];
                for (int j = 0; j < n; j++)
                {
                    a[j] /= norm;
                }
                b /= norm;
                // A repeated row (each neighbour pair gives its rows twice) would only slow the
                // projection down.
                if (!Contains(a, b, state.ct[i] == 0))
                {
                    rows.Add(a);
                    rhs.Add(b);
                    equality.Add(state.ct[i] == 0);
                }
            }
        }

        bool Contains(double[] a, double b, bool isEquality)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rhs[i] == b && equality[i] == isEquality)
                {
                    int j = 0;
                    while (j < n && rows[i][j] == a[j])
                    {
                        j++;
                    }
                    if (j == n)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves state.x to its projection onto the constraints by Hildreth's method: coordinate
        /// ascent on the dual of min |x - x0|^2, one row at a time. Returns whether the largest
        /// violation left is within epsi (or a round-off tolerance if that is larger).
        /// </summary>
        public bool FindFeasiblePoint()
        {
            double[] x = state.x;
            int m = rows.Count;
            double[] lambda = new double[m];
            double tolerance = 1e-12;
            for (int i = 0; i < m; i++)
            {
                tolerance = Math.Max(tolerance, 1e-12 * Math.Abs(rhs[i]));
            }
            List<int>[] nonzero = new List<int>[m];
            for (int i = 0; i < m; i++)
            {
                nonzero[i] = new List<int>();
                for (int j = 0; j < n; j++)
                {
                    if (rows[i][j] != 0)
                    {
                        nonzero[i].Add(j);
                    }
                }
            }
            double lastViolation = double.PositiveInfinity;
            for (int sweep = 0; sweep < MaxSweeps; sweep++)
            {
                double worst = 0;
                for (int i = 0; i < m; i++)
                {
                    double[] a = rows[i];
                    double excess = -rhs[i];
                    foreach (int j in nonzero[i])
                    {
                        excess += a[j] * x[j];
                    }
                    double next = equality[i] ? lambda[i] + excess : Math.Max(0, lambda[i] + excess);
                    double change = next - lambda[i];
                    lambda[i] = next;
                    foreach (int j in nonzero[i])
                    {
                        x[j] -= change * a[j];
                    }
                    worst = Math.Max(worst, equality[i] ? Math.Abs(excess) : excess);
                }
                if (worst <= tolerance)
                {
                    break;
                }
                // When the constraints cannot all be met, the violation settles at a level it
                // does not leave.
                if (sweep % 1000 == 999)
                {
                    double violation = MaxViolation(x);
                    if (violation > 0.99 * lastViolation)
                    {
                        break;
                    }
                    lastViolation = violation;
                }
            }
            return MaxViolation(x) <= Math.Max(tolerance, state.epsi);
        }

        double MaxViolation(double[] x)
        {
            double worst = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                double excess = Dot(rows[i], x) - rhs[i];
                worst = Math.Max(worst, equality[i] ? Math.Abs(excess) : excess);
            }
            return worst;
        }

        /// <summary>
        /// Active-set minimisation from the feasible state.x. Each step moves along the BFGS
        /// direction projected onto the null space of the working set, as far as the first
        /// inactive row it would cross, and a line search shortens it until f falls enough. A row
        /// that stops a step joins the working set. When the moves within the working set stop,
        /// a row whose Lagrange multiplier is negative is released and the moves go on; the solve
        /// ends when none is. Returns the termination type.
        /// </summary>
        public int Minimise()
        {
            double[] x = state.x;
            double[] g = new double[n];
            double f = Evaluate(x, g);
            for (int i = 0; i < rows.Count; i++)
            {
                if (equality[i] || Dot(rows[i], x) - rhs[i] >= -ActiveTolerance)
                {
                    AddToWorkingSet(i);
                }
            }
            double[,] h = null;
            double[] passStart = (double[])x.Clone();
            bool released = false;
            int iterations = 0;
            while (true)
            {
                int stop = 0;
                if (iterations >= MaxIterations)
                {
                    return 5;
                }
                double[] p = Project(g);
                double pNorm = Math.Sqrt(Dot(p, p));
                if (pNorm <= state.epsg)
                {
                    stop = 4;
                }
                else
                {
                    // Without a Hessian estimate the first step is a unit step down the gradient.
                    double[] d = Scale(p, -1 / pNorm);
                    if (h != null)
                    {
                        double[] hp = Scale(Project(Multiply(h, p)), -1);
                        if (Dot(hp, g) < 0)
                        {
                            d = hp;
                        }
                    }
                    double dNorm = Math.Sqrt(Dot(d, d));
                    double alphaMax = double.PositiveInfinity;
                    int blocking = -1;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (equality[i] || working.Contains(i))
                        {
                            continue;
                        }
                        double rate = Dot(rows[i], d);
                        if (rate > 1e-7 * dNorm)
                        {
                            double alpha = Math.Max(0, (rhs[i] - Dot(rows[i], x)) / rate);
                            if (alpha < alphaMax)
                            {
                                alphaMax = alpha;
                                blocking = i;
                            }
                        }
                    }
                    iterations++;
                    if (alphaMax == 0)
                    {
                        AddToWorkingSet(blocking);
                        continue;
                    }
                    double step = Math.Min(1, alphaMax);
                    double slope = Dot(g, d);
                    double[] xNew = new double[n];
                    double[] gNew = new double[n];
                    double fNew = 0;
                    bool accepted = false;
                    for (int trial = 0; trial < 60 && !accepted; trial++)
                    {
                        bool moved = false;
                        for (int j = 0; j < n; j++)
                        {
                            xNew[j] = x[j] + step * d[j];
                            moved |= xNew[j] != x[j];
                        }
                        if (!moved)
                        {
                            break;
                        }
                        fNew = Evaluate(xNew, gNew);
                        if (fNew <= f + 1e-4 * step * slope)
                        {
                            accepted = true;
                        }
                        else
                        {
                            step /= 2;
                        }
                    }
                    // A decrease at the level of round-off in f is no progress.
                    if (accepted && f - fNew <= 1e-15 * Math.Abs(f))
                    {
                        accepted = false;
                    }
                    if (!accepted)
                    {
                        if (h != null)
                        {
                            // The quasi-Newton model may be off: retry along the gradient.
                            h = null;
                            continue;
                        }
                        stop = 7;
                    }
                    else
                    {
                        // The step lies in the working set's null space, and so does the
                        // curvature the update learns: y is projected before a blocking row
                        // joins the set.
                        double[] s = new double[n];
                        double[] y = new double[n];
                        for (int j = 0; j < n; j++)
                        {
                            s[j] = xNew[j] - x[j];
                            y[j] = gNew[j] - g[j];
                        }
                        y = Project(y);
                        if (step == alphaMax)
                        {
                            AddToWorkingSet(blocking);
                        }
                        h = UpdateInverseHessian(h, s, y);
                        double fOld = f;
                        Array.Copy(xNew, x, n);
                        Array.Copy(gNew, g, n);
                        f = fNew;
                        if (state.epsf > 0 && Math.Abs(fOld - f) <= state.epsf * Math.Max(1, Math.Max(Math.Abs(fOld), Math.Abs(f))))
                        {
                            stop = 1;
                        }
                        if (state.epsx > 0 && Math.Sqrt(Dot(s, s)) <= state.epsx)
                        {
                            stop = 2;
                        }
                    }
                }
                if (stop == 0)
                {
                    continue;
                }
                // The moves within the working set have stopped: release the inequality row with
                // the most negative multiplier, if any, unless the pass since the last release
                // moved the point by no more than the outer epsx. The projected gradient left
                // over measures how exact the multipliers are, so only a multiplier well below
                // minus that counts.
                int release = MostNegativeMultiplier(g, 10 * pNorm);
                if (release < 0)
                {
                    return stop;
                }
                double[] pass = new double[n];
                for (int j = 0; j < n; j++)
                {
                    pass[j] = x[j] - passStart[j];
                }
                if (released && Math.Sqrt(Dot(pass, pass)) <= state.outerEpsx)
                {
                    return 2;
                }
                RemoveFromWorkingSet(release);
                released = true;
                passStart = (double[])x.Clone();
                h = null;
            }
        }

        double Evaluate(double[] x, double[] g)
        {
            double f = 0;
            grad((double[])x.Clone(), ref f, g, obj);
            return f;
        }

        /// <summary>
        /// The working-set inequality row whose multiplier mu is most negative and below
        /// -tolerance, or -1. The multipliers solve g + sum of mu_k a_k = 0 in least squares,
        /// that is r mu = -q g.
        /// </summary>
        int MostNegativeMultiplier(double[] g, double tolerance)
        {
            int k = working.Count;
            double[] mu = new double[k];
            for (int i = k - 1; i >= 0; i--)
            {
                double sum = -Dot(q[i], g);
                for (int j = i + 1; j < k; j++)
                {
                    sum -= r[j][i] * mu[j];
                }
                mu[i] = sum / r[i][i];
            }
            double gNorm = Math.Sqrt(Dot(g, g));
            int release = -1;
            double lowest = -Math.Max(tolerance, 1e-10 * Math.Max(1, gNorm));
            for (int i = 0; i < k; i++)
            {
                if (!equality[working[i]] && mu[i] < lowest)
                {
                    lowest = mu[i];
                    release = working[i];
                }
            }
            return release;
        }

        /// <summary>
        /// Adds row i to the working set unless it lies in the span of the rows already there.
        /// </summary>
        void AddToWorkingSet(int i)
        {
            double[] v = (double[])rows[i].Clone();
            double[] column = new double[q.Count + 1];
            // Gram-Schmidt twice, for an orthogonal result in floating point.
            for (int pass = 0; pass < 2; pass++)
            {
                for (int j = 0; j < q.Count; j++)
                {
                    double c = Dot(q[j], v);
                    column[j] += c;
                    for (int l = 0; l < n; l++)
                    {
                        v[l] -= c * q[j][l];
                    }
                }
            }
            double norm = Math.Sqrt(Dot(v, v));
            if (norm < 1e-8)
            {
                return;
            }
            column[q.Count] = norm;
            working.Add(i);
            q.Add(Scale(v, 1 / norm));
            r.Add(column);
        }

        void RemoveFromWorkingSet(int i)
        {
            List<int> rest = new List<int>(working);
            rest.Remove(i);
            working.Clear();
            q.Clear();
            r.Clear();
            foreach (int row in rest)
            {
                AddToWorkingSet(row);
            }
        }

        /// <summary>
        /// v less its part in the span of the working set.
        /// </summary>
        double[] Project(double[] v)
        {
            double[] p = (double[])v.Clone();
            for (int j = 0; j < q.Count; j++)
            {
                double c = Dot(q[j], p);
                for (int l = 0; l < n; l++)
                {
                    p[l] -= c * q[j][l];
                }
            }
            return p;
        }

        /// <summary>
        /// BFGS update of the inverse Hessian h from step s and gradient change y, skipped unless
        /// s.y &gt; 0. A null h stands for the identity scaled by s.y / y.y.
        /// </summary>
        double[,] UpdateInverseHessian(double[,] h, double[] s, double[] y)
        {
            double sy = Dot(s, y);
            double yy = Dot(y, y);
            if (sy <= 1e-12 * Math.Sqrt(Dot(s, s) * yy))
            {
                return h;
            }
            if (h == null)
            {
                h = new double[n, n];
                for (int j = 0; j < n; j++)
                {
                    h[j, j] = sy / yy;
                }
            }
            double rho = 1 / sy;
            double[] hy = Multiply(h, y);
            double yhy = Dot(y, hy);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    h[i, j] += -rho * (s[i] * hy[j] + hy[i] * s[j]) + (rho * rho * yhy + rho) * s[i] * s[j];
                }
            }
            return h;
        }

        double[] Multiply(double[,] h, double[] v)
        {
            double[] result = new double[n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    result[i] += h[i, j] * v[j];
                }
            }
            return result;
        }

        static double[] Scale(double[] v, double factor)
        {
            double[] result = new double[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                result[i] = v[i] * factor;
            }
            return result;
        }

        static double Dot(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum += a[i] * b[i];
            }
            return sum;
        }
    }
}
