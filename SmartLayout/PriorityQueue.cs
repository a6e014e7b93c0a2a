using System;
using System.Collections;
using System.Collections.Generic;
using MyGeometry;

namespace SmartLayout
{
    /// <summary>
    /// An element of a PriorityQueue. The queue keeps the element's position in its heap in
    /// PQIndex (-1 once the element has left the queue); CompareTo orders the elements, the
    /// smallest first.
    /// </summary>
    public interface PriorityQueueElement : IComparable<PriorityQueueElement>
    {
        int PQIndex { get; set; }
    }

    /// <summary>
    /// Binary min-heap of PriorityQueueElements. Each element knows its own heap position, so an
    /// element whose key has changed can be moved to its new place with Update.
    /// </summary>
    public class PriorityQueue
    {
        private PriorityQueueElement[] heap;
        private int count = 0;

        public PriorityQueue(int capacity)
        {
            heap = new PriorityQueueElement[Math.Max(capacity, 1)];
        }

        public int Count()
        {
            return count;
        }

        public bool IsEmpty()
        {
            return count == 0;
        }

        public void Insert(PriorityQueueElement e)
        {
            if (count == heap.Length)
                Array.Resize(ref heap, heap.Length * 2);
            heap[count] = e;
            e.PQIndex = count;
            count++;
            SiftUp(e.PQIndex);
        }

        /// <summary>
        /// Removes and returns the smallest element, or null when the queue is empty.
        /// </summary>
        public PriorityQueueElement DeleteMin()
        {
            if (count == 0) return null;
            PriorityQueueElement min = heap[0];
            count--;
            if (count > 0)
            {
                Place(heap[count], 0);
                SiftDown(0);
            }
            heap[count] = null;
            min.PQIndex = -1;
            return min;
        }

        /// <summary>
        /// Restores the heap order after e's key changed. An element that is not in the queue
        /// (it was removed or never inserted) is left alone.
        /// </summary>
        public void Update(PriorityQueueElement e)
        {
            int i = e.PQIndex;
            if (i < 0 || i >= count || heap[i] != e) return;
            SiftUp(i);
            SiftDown(e.PQIndex);
        }

        private void Place(PriorityQueueElement e, int i)
        {
            heap[i] = e;
            e.PQIndex = i;
        }

        private void SiftUp(int i)
        {
            PriorityQueueElement e = heap[i];
            while (i > 0)
            {
                int parent = (i - 1) / 2;
                if (e.CompareTo(heap[parent]) >= 0) break;
                Place(heap[parent], i);
                i = parent;
            }
            Place(e, i);
        }

        private void SiftDown(int i)
        {
            PriorityQueueElement e = heap[i];
            while (true)
            {
                int child = 2 * i + 1;
                if (child >= count) break;
                if (child + 1 < count && heap[child + 1].CompareTo(heap[child]) < 0) child++;
                if (heap[child].CompareTo(e) >= 0) break;
                Place(heap[child], i);
                i = child;
            }
            Place(e, i);
        }
    }

    /// <summary>
    /// Singly linked list that can take over another list's items in constant time.
    /// </summary>
    public class SimpleList<T> : IEnumerable<T>
    {
        private class Node
        {
            public T value;
            public Node next;
        }

        private Node head = null;
        private Node tail = null;

        public void AddLast(T value)
        {
            Node node = new Node();
            node.value = value;
            if (tail == null) head = node;
            else tail.next = node;
            tail = node;
        }

        /// <summary>
        /// Appends the items of other to this list by linking its nodes on; other is left
        /// empty, so the two lists never share nodes.
        /// </summary>
        public void ChainWith(SimpleList<T> other)
        {
            if (other == this || other.head == null) return;
            if (tail == null) head = other.head;
            else tail.next = other.head;
            tail = other.tail;
            other.head = null;
            other.tail = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (Node node = head; node != null; node = node.next)
                yield return node.value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Unordered collection of distinct items.
    /// </summary>
    public class Set<T> : HashSet<T>
    {
    }

    /// <summary>
    /// Convex hull of a subset of points, built incrementally: start from a tetrahedron of four
    /// extreme points, then for each further point outside the hull remove the faces it sees
    /// and join the rim of that hole to the point.
    /// </summary>
    public class ConvexHull
    {
        private double volume = 0;

        /// <summary>
        /// Hull of positions[i] for each i in indices (repeated indices count once). Fewer than
        /// four points, or points that all lie on one plane, give volume 0.
        /// </summary>
        public ConvexHull(Vector3d[] positions, IEnumerable<int> indices)
        {
            List<Vector3d> points = new List<Vector3d>();
            HashSet<int> seen = new HashSet<int>();
            foreach (int i in indices)
            {
                if (seen.Add(i)) points.Add(positions[i]);
            }
            volume = HullVolume(points);
        }

        public double Volume
        {
            get { return volume; }
        }

        private static double HullVolume(List<Vector3d> p)
        {
            int n = p.Count;
            if (n < 4) return 0;

            // Starting tetrahedron: a point, the point farthest from it, the point farthest from
            // their line and the point farthest from the plane of the three.
            int a = 0, b = 0, c = 0, d = 0;
            double best = 0;
            for (int i = 1; i < n; i++)
            {
                double dist = (p[i] - p[a]).Length();
                if (dist > best)
                {
                    best = dist;
                    b = i;
                }
            }
            double size = best;
            if (size == 0) return 0;
            double eps = 1e-10 * size;
            Vector3d ab = p[b] - p[a];
            best = 0;
            for (int i = 0; i < n; i++)
            {
                double dist = ab.Cross(p[i] - p[a]).Length() / size;
                if (dist > best)
                {
                    best = dist;
                    c = i;
                }
            }
            if (best <= eps) return 0;
            Vector3d normal = ab.Cross(p[c] - p[a]);
            normal = normal / normal.Length();
            best = 0;
            for (int i = 0; i < n; i++)
            {
                double dist = Math.Abs(normal.Dot(p[i] - p[a]));
                if (dist > best)
                {
                    best = dist;
                    d = i;
                }
            }
            if (best <= eps) return 0;

            Vector3d inside = (p[a] + p[b] + p[c] + p[d]) / 4;
            List<int[]> faces = new List<int[]>();
            faces.Add(OutwardFace(p, inside, a, b, c));
            faces.Add(OutwardFace(p, inside, a, b, d));
            faces.Add(OutwardFace(p, inside, a, c, d));
            faces.Add(OutwardFace(p, inside, b, c, d));

            for (int q = 0; q < n; q++)
            {
                List<int[]> visible = new List<int[]>();
                List<int[]> kept = new List<int[]>();
                foreach (int[] f in faces)
                {
                    Vector3d fn = (p[f[1]] - p[f[0]]).Cross(p[f[2]] - p[f[0]]);
                    if (fn.Dot(p[q] - p[f[0]]) > eps * fn.Length()) visible.Add(f);
                    else kept.Add(f);
                }
                if (visible.Count == 0) continue;

                // Each face lists its corners counter-clockwise seen from outside, so an edge
                // u->v of a visible face is on the rim exactly when no other visible face holds
                // v->u. The new face (u, v, q) keeps the direction u->v and so faces outwards.
                HashSet<long> edges = new HashSet<long>();
                foreach (int[] f in visible)
                {
                    for (int k = 0; k < 3; k++)
                        edges.Add((long)f[k] * n + f[(k + 1) % 3]);
                }
                foreach (int[] f in visible)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int u = f[k], v = f[(k + 1) % 3];
                        if (!edges.Contains((long)v * n + u))
                            kept.Add(new int[] { u, v, q });
                    }
                }
                faces = kept;
            }

            // Sum of the signed volumes of the tetrahedra joining each face to an inner point.
            double sum = 0;
            foreach (int[] f in faces)
            {
                Vector3d u = p[f[0]] - inside, v = p[f[1]] - inside, w = p[f[2]] - inside;
                sum += u.Dot(v.Cross(w));
            }
            return sum / 6;
        }

        /// <summary>
        /// Face (i, j, k) ordered so that its normal points away from the inner point.
        /// </summary>
        private static int[] OutwardFace(List<Vector3d> p, Vector3d inside, int i, int j, int k)
        {
            Vector3d fn = (p[j] - p[i]).Cross(p[k] - p[i]);
            if (fn.Dot(inside - p[i]) > 0) return new int[] { i, k, j };
            return new int[] { i, j, k };
        }
    }
}
