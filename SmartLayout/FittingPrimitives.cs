/*
 * Segments a triangle mesh into regions that a plane, sphere or cylinder fits well, and draws each
 * region in its own colour with OpenGL. Each face starts as a dual-graph node, and the nodes sit
 * in a priority queue keyed by the cheapest merge with a neighbour. The construction order is
 * Precomputation, CreateDualNodes, CreateQueue, MainLoop, then PostProcess. MainLoop merges the
 * cheapest pair again and again, and each merge appends a binary tree node to treeNodes after the
 * face leaves. A display level then cuts that tree into the segmentation arrays. SplitSegment,
 * MergeSegments and MergeSegments2 edit those arrays, with mapSegmentNode tracking which tree node
 * each segment came from.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.CvEnum;
using System.Linq;
using MyGeometry;
using Tao.OpenGl;

namespace SmartLayout
{
    /// <summary>
    /// using fitting primitive technology to do the reconstruction 
    /// </summary>
    public class FittingPrimitives : MeshView.IMeshDisplay
    {
        #region General Options

        /// <summary>
        /// Settings shown in a property grid, where the Category attributes group them. The
        /// constructor that takes no options uses a fresh instance.
        /// </summary>
        public class GeneralOptions
        {
            // default setting
            public GeneralOptions()
            {
                UsingWire = false;
                UsingProxy = true;
                // BoundaryAngleWeight and BoundaryLengthWeight scale the eb and el terms in
                // ComputeCollapseCost, and NumofComponents becomes the first DisplayLevel in
                // PostProcess.
                BoundaryAngleWeight = 1;
                BoundaryLengthWeight = 0.01;
                NumofComponents = 1;
            }
            private bool usingWire;
            [System.ComponentModel.Category("General Deformation Options")]
            public bool UsingWire
            {
                get { return usingWire; }
                set { usingWire = value; }
            }
            private bool usingProxy;
            [System.ComponentModel.Category("General Deformation Options")]
            public bool UsingProxy
            {
                get { return usingProxy; }
                set {usingProxy = value;}
            }
            #region IO
            private double boundaryAngleWeight;
            [System.ComponentModel.Category("Segmentation Options")]
            public double BoundaryAngleWeight
            {
                get { return boundaryAngleWeight; }
                set { boundaryAngleWeight = value; }
            }
            private double boundaryLengthWeight;
            [System.ComponentModel.Category("Segmentation Options")]
            public double BoundaryLengthWeight
            {
                get { return boundaryLengthWeight; }
                set { boundaryLengthWeight = value; }
            }
            private int numofComponents;
            [System.ComponentModel.Category("Segmentation Options")]
            public int NumofComponents
            {
                get { return numofComponents; }
                set { numofComponents = value; }
            }
            #endregion
        }

        #endregion General Options

        #region data structures 

        /// <summary>
        /// Undirected mesh edge used as a key in HashSets and dictionaries. The constructor stores
        /// the endpoints sorted, so EdgeRecord(5, 2) and EdgeRecord(2, 5) both hold index1 = 2,
        /// index2 = 5 and compare equal.
        /// </summary>
        public class EdgeRecord
        {
            public int index1, index2;
            public EdgeRecord(int e1, int e2)
            {
                // The swap keeps index1 <= index2, which Equals depends on, because it compares
                // fields position by position.
                if (e1 > e2)
                {
                    int t = e1;
                    e1 = e2;
                    e2 = t;
                }
                index1 = e1;
                index2 = e2;
            }

            public override bool Equals(object obj)
            {
                EdgeRecord b = obj as EdgeRecord;
                return ((index1 == b.index1) && (index2 == b.index2));
            }

            /// <summary>
            /// The hash is the sum of the sorted endpoints. Records that are equal have the same
            /// sum, which is what HashSet and Dictionary need.
            /// </summary>
            public override int GetHashCode()
            {
                return index1 + index2;
            }
        }

        /// <summary>
        /// A region of faces in the dual graph. Every fitting quantity is a running sum that
        /// MergeNode adds to the surviving node, so fitting the union of two regions reuses these
        /// sums. CompareTo orders nodes in the priority queue by collapseCost.
        /// </summary>
        public class DualGraphNode : PriorityQueueElement, IComparable<PriorityQueueElement>
        {
            public int id;
            public SimpleList<int> vertices, faces;
            /// <summary>
            /// Starts with the face's three edges. MergeNode removes any edge that both halves
            /// contain and adds the rest, so edges shared inside a region cancel and the set keeps
            /// the region's boundary.
            /// </summary>
            public HashSet<EdgeRecord> edges;
            /// <summary>
            /// Sum of the face centroids, each multiplied by its face area, without dividing.
            /// FitPlane and FitCylinder divide the summed value by the total area to get the
            /// weighted centroid.
            /// </summary>
            public Vector3d center;
            // fit plane
            public SymMatrix3d cov_v;
            // fit cylinder
            public SymMatrix3d cov_c;
            // fit sphere
            public SymMatrix4d ATA;
            /// <summary>
            /// ATA and ATb are the normal equations of a linear sphere fit. Each vertex p gives a
            /// row (2p, 1) with right side |p|², scaled by area squared, and FitSphere solves the
            /// summed system.
            /// </summary>
            public Vector4d ATb;

            public double totArea;
            public double convexHullVolume = 0;

            public HashSet<DualGraphNode> adjNodes = new HashSet<DualGraphNode>();
            /// <summary>
            /// collapseTo, collapseCost and collapseType describe the cheapest known merge with a
            /// neighbour. UpdateNodeCost sets them, and MainLoop uses them when the node comes out
            /// of the queue.
            /// </summary>
            public DualGraphNode collapseTo = null;
            public double collapseCost = double.MaxValue;
            public PrimitiveType collapseType = PrimitiveType.Unknown;
            /// <summary>
            /// Tree node that stands for the whole region right now. MergeNode replaces it with a
            /// new internal node that has the old one as a child.
            /// </summary>
            public PrimitiveTreeNode treeNode = null;

            /// <summary>
            /// for priority queue indexing
            /// </summary>
            public int pqIndex;

            /// <summary>
            /// dual graph node
            /// </summary>
            public DualGraphNode(Mesh mesh, int index)
            {
                // Builds a single-face region from face index. It also creates the face's leaf
                // tree node and seeds every accumulator from the face's three vertices and its
                // neighbours.
                double area = mesh.ComputeFaceArea(index);

                id = index;
                faces = new SimpleList<int>();
                faces.AddLast(index);
                totArea = area;

                treeNode = new PrimitiveTreeNode(index);

                vertices = new SimpleList<int>();
                edges = new HashSet<EdgeRecord>();
                // FaceIndex stores three vertex indexes per face, so face 4 reads entries 12, 13
                // and 14. FaceNormal is read at the same offset.
                int offset = index * 3;
                int i1 = mesh.FaceIndex[offset], i2 = mesh.FaceIndex[offset + 1], i3 = mesh.FaceIndex[offset + 2];
                vertices.AddLast(i1);
                vertices.AddLast(i2);
                vertices.AddLast(i3);
                edges.Add(new EdgeRecord(i1, i2));
                edges.Add(new EdgeRecord(i2, i3));
                edges.Add(new EdgeRecord(i3, i1));

                Vector3d p1 = new Vector3d(mesh.VertexPos, i1 * 3);
                Vector3d p2 = new Vector3d(mesh.VertexPos, i2 * 3);
                Vector3d p3 = new Vector3d(mesh.VertexPos, i3 * 3);
                // Centroid times area: a face with vertices averaging (1, 0, 0) and area 2 stores
                // (2, 0, 0).
                center = (p1 + p2 + p3) / 3 * totArea;
                // Area-weighted sum of vertex outer products. FitPlane subtracts totArea times the
                // centroid's outer product from it to get a covariance.
                cov_v = (new SymMatrix3d(p1) + new SymMatrix3d(p2) + new SymMatrix3d(p3)) * (totArea / 3);
                Vector3d fn = new Vector3d(mesh.FaceNormal, offset);
                cov_c = new SymMatrix3d();

                // For each neighbouring face, the loop finds the edge the two faces share by
                // checking which vertex pair of this face is in the neighbour's vertex set. If
                // more than one pair matches, the last match sets edgeVec.
                foreach (int idx in mesh.AdjFF[index])
                {
                    Vector3d fn2 = new Vector3d(mesh.FaceNormal, idx * 3);
                    Vector3d edgeVec = new Vector3d();
                    HashSet<int> tset = new HashSet<int>();
                    tset.Add(mesh.FaceIndex[idx * 3]);
                    tset.Add(mesh.FaceIndex[idx * 3 + 1]);
                    tset.Add(mesh.FaceIndex[idx * 3 + 2]);
                    if (tset.Contains(i1) && tset.Contains(i2))
                    {
                        edgeVec = p2 - p1;
                    }
                    if (tset.Contains(i2) && tset.Contains(i3))
                    {
                        edgeVec = p3 - p2;
                    }
                    if (tset.Contains(i3) && tset.Contains(i1))
                    {
                        edgeVec = p1 - p3;
                    }
                    Vector3d edgevec_normalized = edgeVec.Normalize();
                    double edgelength = edgeVec.Length();
                    // Component of the cross product of the two face normals along the shared
                    // edge, with the sign flipped. It is zero for coplanar faces and its size
                    // grows with the bend, so flat edges add nothing to cov_c.
                    double crossProduct = -fn.Cross(fn2).Dot(edgevec_normalized);
                    cov_c += new SymMatrix3d(edgevec_normalized) * (edgelength * crossProduct);
                }

                // On a sphere with centre c, |p − c|² = r² rearranges to 2p·c + (r² − |c|²) =
                // |p|². That is why each vertex becomes the row (2p, 1) and the unknown vector's w
                // holds r² − |c|².
                Vector4d v0 = new Vector4d(p1 * 2, 1);
                Vector4d v1 = new Vector4d(p2 * 2, 1);
                Vector4d v2 = new Vector4d(p3 * 2, 1);
                // Rows are weighted by area squared: a face of area 0.5 contributes with weight
                // 0.25.
                double area2 = totArea * totArea;
                ATA = (new SymMatrix4d(v0) + new SymMatrix4d(v1) + new SymMatrix4d(v2)) * area2;
                ATb = (v0 * p1.Dot(p1) + v1 * p2.Dot(p2) + v2 * p3.Dot(p3)) * area2;
            }

            public int PQIndex
            {
                get
                {
                    return pqIndex;
                }
                set
                {
                    pqIndex = value;
                }
            }

            /// <summary>
            /// The lower collapseCost comes first. On equal cost, the node with fewer neighbours
            /// comes first: costs 0.5 and 0.5 with 3 and 5 neighbours give 3 − 5 = −2.
            /// </summary>
            public int CompareTo(PriorityQueueElement obj)
            {
                // returns 1 if the current instance follows obj in the sort order, -1 if this instance precedes obj, and 0 if equal
                DualGraphNode gn = obj as DualGraphNode;
                if (collapseCost < gn.collapseCost) return -1;
                else if (collapseCost > gn.collapseCost) return 1;
                else return adjNodes.Count - gn.adjNodes.Count;
            }
        }

        /// <summary>
        /// Unknown is the starting value before any fit and the type that ComputeCollapseCost2
        /// returns. The other three are chosen in ComputeCollapseCost.
        /// </summary>
        public enum PrimitiveType
        {
            Unknown,
            Plane,
            Sphere,
            Cylinder
        }

        /// <summary>
        /// Node of the binary merge tree. Leaves hold face indexes. Internal nodes hold two
        /// children plus the primitive type and cost of the merge that made them. PostProcess sets
        /// index to the node's position in treeNodes, and BFSTreeTravesal sets level.
        /// </summary>
        public class PrimitiveTreeNode
        {
            /// <summary>
            /// in the tree list
            /// </summary>
            public int index = -1;
            /// <summary>
            /// the level in the tree
            /// </summary>
            public int level = -1;
            public PrimitiveTreeNode parent = null;
            public PrimitiveTreeNode child1 = null;
            public PrimitiveTreeNode child2 = null;
            public PrimitiveType primitiveType = PrimitiveType.Unknown;
            public double collapseCost = double.MaxValue;
            /// <summary>
            /// only leaf node has the face index
            /// </summary>
            public int[] faceIndex = null;

            /// <summary>
            /// Visit mark set by the traversals in FindSegmentation and SplitNode. Each traversal
            /// clears the marks it relies on before it starts.
            /// </summary>
            public bool flag = false;

            /// <summary>
            /// leaf node
            /// </summary>
            public PrimitiveTreeNode(int index)
            {
            	this.faceIndex = new []{index};
            }

            /// <summary>
            /// leaf node
            /// </summary>
            public PrimitiveTreeNode(SimpleList<int> indexList)
            {
                faceIndex = indexList.ToArray();
            }

            /// <summary>
            /// Internal node. faceIndex stays null, and the traversals use that to tell internal
            /// nodes from leaves.
            /// </summary>
            public PrimitiveTreeNode(PrimitiveTreeNode node1, PrimitiveTreeNode node2, PrimitiveType type, double cost)
            {
                this.child1 = node1;
                this.child2 = node2;
                this.primitiveType = type;
                this.collapseCost = cost;
            }
        }

        /// <summary>
        /// Leaf nodes come first in face order, so treeNodes[i] is the leaf of face i. Internal
        /// nodes follow in the order MainLoop merged them.
        /// </summary>
        private List<PrimitiveTreeNode> treeNodes;
        private PrimitiveTreeNode rootTreeNode;
        private int maxDisplayLevel;
        #endregion data structures

        #region data
        /// <summary>
        /// Each entry is the list of face indexes of one displayed segment. Display draws them, and
        /// the split and merge methods edit them.
        /// </summary>
        public int[][] segmentation; // segmentation for one component
        private Mesh mesh;
        private GeneralOptions options;

        private Vector3d[] faceCenter;
        private Vector3d[] faceNormal;
        private double[] faceArea;
        private DualGraphNode[] remainDualNodes;
        private Vector3d[] vertexPos;
        private Dictionary<EdgeRecord, double> edgeNormalDiff;   // <nd diff, length>
        private Dictionary<EdgeRecord, double> edgeLength;
        private double avgFaceArea;
        private int displayLevel = 1; // level = 1, whole mesh
        
        /// <summary>
        /// Maps a segment's position in segmentation to the index in treeNodes of the tree node it
        /// was taken from. Every method that rebuilds or edits segmentation keeps it in step.
        /// </summary>
        private Dictionary<int, int> mapSegmentNode = new Dictionary<int, int>();

        public int DisplayLevel
        {
            get { return displayLevel; }
            // The value is clamped to 1..MaxDisplayLevel: 0 becomes 1, and a level above the face
            // count becomes the face count. Setting it rebuilds segmentation and mapSegmentNode
            // from the tree, which drops earlier splits and merges.
            set
            {
                displayLevel = value;
                if (displayLevel < 1) displayLevel = 1;
                if (displayLevel > MaxDisplayLevel) displayLevel = MaxDisplayLevel;
                segmentation = FindSegmentation();
            }
        }

        /// <summary>
        /// Set to the mesh face count in the constructor.
        /// </summary>
        public int MaxDisplayLevel
        {
            // maximum segmentation number corresponding nt level
            get { return maxDisplayLevel; }
        }

        /// <summary>
        /// give a list of mesh face indexes, return the node level that contains all of these faces
        /// </summary>
        public int WhatLevel(List<int> faceNodes)
        {
            if (treeNodes == null) return -1;

            Queue<PrimitiveTreeNode> queue = new Queue<PrimitiveTreeNode>();

            // find the lower level node first
            int lowestLevel = Int32.MaxValue;
            // Face indexes index treeNodes directly because leaves come first. This pass finds the
            // smallest level number among the given faces, which is the one nearest the root.
            foreach (int idx in faceNodes)
            {
                int index = idx;
                PrimitiveTreeNode node = treeNodes[index];
                if (lowestLevel > node.level) lowestLevel = node.level;
            }
            foreach (int idx in faceNodes)
            {
                int index = idx;
                PrimitiveTreeNode node = treeNodes[index];
                // Each face's node climbs its parent chain until it reaches that shared level, so
                // all the queued nodes start at the same depth.
                while (node.level != lowestLevel)
                {
                    node = node.parent;
                }
                queue.Enqueue(node);
            }

            // find the containing node
            bool flag = false;
            int level = -1;
            // The queued nodes are replaced by their set of parents again and again until one
            // parent remains. That node contains all the given faces. Even nodes that already
            // coincide move up one step first.
            while (!flag && queue.Count > 0)
            {
                Set<PrimitiveTreeNode> parents = new Set<PrimitiveTreeNode>();
                while (queue.Count > 0)
                {
                    PrimitiveTreeNode node = queue.Dequeue();
                    parents.Add(node.parent);
                }
                if (parents.Count == 1)
                {
                    foreach (PrimitiveTreeNode p in parents)
                    {
                        PrimitiveTreeNode node = p;
                        // level holds a treeNodes index here, not a display level.
                        level = node.index;
                    }
                    flag = true;
                }
                else
                {
                    foreach (PrimitiveTreeNode node in parents)
                    {
                        queue.Enqueue(node);
                    }
                }
            }
            if (level == -1) return -1;

            #region consider the LOD option here
            PrimitiveTreeNode tmp = treeNodes[level];
            // The search climbs past ancestors whose merge cost is below 0.1. For example, with
            // the found node's cost 0.02, its parent's 0.05 and the grandparent's 0.3, it stops at
            // the grandparent.
            while (tmp.collapseCost < 0.1 && tmp.parent != null)
            {
                tmp = tmp.parent;
            }
            #endregion

            // return the setting to userinterface, the range: [1, CollapseCounter]
            return treeNodes.Count - tmp.index;
        }

        /// <summary>
        /// Moves the display to the level WhatLevel finds for the selected faces and leaves it
        /// unchanged when WhatLevel returns −1.
        /// </summary>
        public void SetLevel(List<int> faceNodes)
        {
            int level = WhatLevel(faceNodes);
            Program.OutputText("user setted level: " + level, true);
            if (level == -1) return;// -1 represents wrong
            else DisplayLevel = level;
        }

        public void SplitSegment(List<int> faceIndexes)
        {
            // get the selected segment and split it
            if (faceIndexes.Count < 1) return;
            // Only the first given face picks the segment. Its tree node comes from
            // mapSegmentNode, and its two children become the two new segments.
            int faceIndex = faceIndexes[0];
            int nodeIndex = -1;
            int listIndex = -1;
            int currentSegNum = segmentation.Length;
            for (int i = 0; i < currentSegNum; i++)
            {
                List<int> list = segmentation[i].ToList<int>();
                if (list.Contains(faceIndex))
                {
                    nodeIndex = mapSegmentNode[i];
                    listIndex = i;
                    break;
                }
            }
            // A segment that is a single leaf face has no children and is not split.
            if (nodeIndex == -1 || treeNodes[nodeIndex].child1 == null) return;

            int[][] segs = new int[2][];
            // SplitNode collects the faces under the first and second child into segs[0] and
            // segs[1].
            SplitNode(nodeIndex, out segs[0], out segs[1]);

            int index1 = treeNodes[nodeIndex].child1.index;
            int index2 = treeNodes[nodeIndex].child2.index;
            // The first child takes over the split segment's slot, and the second child's faces
            // are appended as a new last segment. Splitting segment 1 of [s0, s1, s2] gives [s0,
            // c1, s2, c2], with entries 1 and 3 of the map pointing at the children.
            mapSegmentNode[listIndex] = index1;
            mapSegmentNode.Add(currentSegNum, index2);

            int[][] seg = new int[currentSegNum + 1][];
            for (int i = 0; i < currentSegNum; i++)
            {
                if (i != listIndex) seg[i] = segmentation[i];
                else seg[i] = segs[0];
            }
            seg[currentSegNum] = segs[1];

            segmentation = seg;
        }
        public void MergeSegments(List<int> faceIndexes)
        {
            if (faceIndexes.Count < 2) return;
            // Merges the segment holding the first given face with the segment holding the last
            // one. The joined faces take the lower of the two positions.
            int faceIndex0 = faceIndexes[0];
            int faceIndex1 = faceIndexes[faceIndexes.Count - 1];
            int currentSegNum = segmentation.Length;
            int listIndex1 = -1;
            int listIndex2 = -1;
            for (int i = 0; i < currentSegNum; i++)
            {
                List<int> list = segmentation[i].ToList<int>();
                if (list.Contains(faceIndex0))
                {
                    listIndex1 = i;
                }
                else if (list.Contains(faceIndex1))
                {
                    listIndex2 = i;
                }
                if (listIndex1 != -1 && listIndex2 != -1)
                {
                    break;
                }
            }
            if (listIndex1 == -1 || listIndex2 == -1) return;

            int[] seg1 = segmentation[listIndex1];
            int[] seg2 = segmentation[listIndex2];
            int[] seg = new int[seg1.Length + seg2.Length];
            for (int i = 0; i < seg1.Length; i++)
            {
                seg[i] = seg1[i];
            }
            for (int i = 0; i < seg2.Length; i++)
            {
                seg[i + seg1.Length] = seg2[i];
            }

            // The array is compacted by one entry. Positions below listIndex2 are kept, with the
            // joined faces at listIndex1, and the old last segment moves into listIndex2. Merging
            // 1 and 3 of six segments gives [s0, s1+s3, s2, s5, s4].
            int[][] newSeg = new int[currentSegNum - 1][];
            if (listIndex1 > listIndex2)
            {
                int t = listIndex1;
                listIndex1 = listIndex2;
                listIndex2 = t;
            }
            for (int i = 0; i < listIndex2; i++)
            {
                if (i != listIndex1) newSeg[i] = segmentation[i];
                else
                {
                    newSeg[i] = seg;
                }
            }
             
            for (int i = listIndex2 + 1; i < currentSegNum - 1; i++)
            {
                newSeg[i] = segmentation[i];
            }
            if (listIndex2 < currentSegNum - 1)
            {
                newSeg[listIndex2] = segmentation[currentSegNum - 1];
            }
            // The map follows the segment that moved: the old last entry's node goes to listIndex2
            // and the last key is dropped. The joined segment keeps the node already mapped at
            // listIndex1.
            mapSegmentNode[listIndex2] = mapSegmentNode[currentSegNum - 1];
            mapSegmentNode.Remove(currentSegNum - 1);


            segmentation = newSeg;
                
        }
        /// <summary>
        /// Merges every segment touched by any given face into one segment appended at the end.
        /// Untouched segments keep their order but may shift to lower indices, and mapSegmentNode
        /// follows them; the merged segment takes the node of the first one merged.
        /// </summary>
        public void MergeSegments2(List<int> faceIndexes)
        {
            if (faceIndexes.Count < 2) return;
           
            int currentSegNum = segmentation.Length;
            Set<int> segIdx = new Set<int>();
            bool[] seg_mark = new bool[currentSegNum];
            // Each face marks the first segment that contains it. Faces lying in one segment mark
            // it once, so two distinct segments must be hit before anything merges.
            foreach (int faceIndex in faceIndexes)
            {
                for (int i = 0; i < segmentation.Length; i++)
                {
                    List<int> list = segmentation[i].ToList<int>();
                    if (list.Contains(faceIndex))
                    {
                        segIdx.Add(i);
                        seg_mark[i] = true;
                        break;
                    }
                }
            }
            if (segIdx.Count < 2)
                return;
            List<int> seg_newfaces = new List<int>();
            foreach (int idx in segIdx)
            {
                List<int> temppart = segmentation[idx].ToList<int>();
               
                seg_newfaces.AddRange(temppart);
            }
            List<int[]> newsegment = new List<int[]>();
            Dictionary<int, int> newMap = new Dictionary<int, int>();
            int firstNode = -1;
            // The new list is rebuilt in one pass. Unmarked segments are copied in order with
            // their map entries renumbered, and the first marked segment's node is remembered for
            // the merged segment appended at the end.
            for (int i = 0; i < currentSegNum; ++i)
            {
                if (!seg_mark[i])
                {
                    newMap.Add(newsegment.Count, mapSegmentNode[i]);
                    newsegment.Add(segmentation[i]);
                }
                else if (firstNode == -1)
                    firstNode = mapSegmentNode[i];
            }
            newMap.Add(newsegment.Count, firstNode);
            newsegment.Add(seg_newfaces.ToArray());
            mapSegmentNode = newMap;

            segmentation = newsegment.ToArray();
        }


        #endregion data

        #region interface

        [System.ComponentModel.Browsable(false)]
        public List<PrimitiveTreeNode> PrimitiveTreeNodes { get { return treeNodes; } }
        [System.ComponentModel.Browsable(false)]
        public PrimitiveTreeNode RootTreeNode { get { return rootTreeNode; } }
        #endregion interface

        #region construction
        /// <summary>
        /// The order matters: Precomputation creates treeNodes and the per-face arrays that the
        /// next steps read, and PostProcess needs the queue MainLoop leaves behind.
        /// </summary>
        public FittingPrimitives(Mesh mesh)
        {
            int n = mesh.VertexCount;
            int f = mesh.FaceCount;
            this.mesh = mesh;
            options = new GeneralOptions();
            // Face count is the highest display level: one segment per face.
            maxDisplayLevel = mesh.FaceCount;
            Precomputation();
            DualGraphNode[] nodes = CreateDualNodes();
            PriorityQueue Q = CreateQueue(nodes);
            MainLoop(Q);
            PostProcess(Q);
        }

        public FittingPrimitives(Mesh mesh, GeneralOptions options)
        {
            int n = mesh.VertexCount;
            int f = mesh.FaceCount;
            this.mesh = mesh;
            this.options = options;
            maxDisplayLevel = mesh.FaceCount;
            Precomputation();
            DualGraphNode[] nodes = CreateDualNodes();
            PriorityQueue Q = CreateQueue(nodes);
            MainLoop(Q);
            PostProcess(Q);
        }

        private void Precomputation()
        {
            // Fills the per-face, per-vertex and per-edge tables that the cost functions read, so
            // it must run before any collapse cost is computed.
            Program.OutputText("precomputation...", true);
            int vCount = mesh.VertexCount;
            int fCount = mesh.FaceCount;
            faceCenter = new Vector3d[fCount];
            faceNormal = new Vector3d[fCount];
            faceArea = new double[fCount];

            vertexPos = new Vector3d[vCount];

            treeNodes = new List<PrimitiveTreeNode>(fCount);

            edgeNormalDiff = new Dictionary<EdgeRecord, double>();
            edgeLength = new Dictionary<EdgeRecord, double>();
            for (int i = 0; i < fCount; ++i)
            {
                int p1 = mesh.FaceIndex[i * 3];
                int p2 = mesh.FaceIndex[i * 3 + 1];
                int p3 = mesh.FaceIndex[i * 3 + 2];
                Vector3d vp1 = new Vector3d(mesh.VertexPos, p1 * 3);
                Vector3d vp2 = new Vector3d(mesh.VertexPos, p2 * 3);
                Vector3d vp3 = new Vector3d(mesh.VertexPos, p3 * 3);
                Vector3d fn1 = new Vector3d(mesh.FaceNormal, i * 3);
                #region calculate the edge continuousity
                foreach (int idx in mesh.AdjFF[i])
                {
                    Vector3d fn2 = new Vector3d(mesh.FaceNormal, idx * 3);
                    Vector3d edgeVec = new Vector3d();
                    HashSet<int> tset = new HashSet<int>();
                    tset.Add(mesh.FaceIndex[idx * 3]);
                    tset.Add(mesh.FaceIndex[idx * 3 + 1]);
                    tset.Add(mesh.FaceIndex[idx * 3 + 2]);
                    int t1 = -1, t2 = -1;
                    // The vertex pair the neighbour shares gives the edge vector and its
                    // endpoints, in this face's vertex order.
                    if (tset.Contains(p1) && tset.Contains(p2))
                    {
                        edgeVec = vp2 - vp1;
                        t1 = p1;
                        t2 = p2;
                    }
                    if (tset.Contains(p2) && tset.Contains(p3))
                    {
                        edgeVec = vp3 - vp2;
                        t1 = p2;
                        t2 = p3;
                    }
                    if (tset.Contains(p3) && tset.Contains(p1))
                    {
                        edgeVec = vp1 - vp3;
                        t1 = p3;
                        t2 = p1;
                    }
                    Vector3d dn = fn1 - fn2;
                    // Triple product of the two normals and the edge. When it is positive, ndiff
                    // is set to 0, so those edges carry no normal difference. Otherwise ndiff is
                    // |fn1 − fn2|²: 0 for equal unit normals and 2 for perpendicular ones.
                    double cosAlpha = fn1.Cross(fn2).Dot(edgeVec);
                    double edgeLen = edgeVec.Length();
                    double ndiff = dn.Dot(dn);
                    if (cosAlpha > 0) ndiff = 0;
                    EdgeRecord record = new EdgeRecord(t1, t2);
                    // Each shared edge is seen once from each of its two faces. The first visit
                    // stores its values, and the second visit changes nothing.
                    if (!edgeNormalDiff.ContainsKey(record))
                        edgeNormalDiff.Add(record, ndiff);
                    if (!edgeLength.ContainsKey(record))
                        edgeLength.Add(record, edgeLen);
                }
                // Faces with fewer than three neighbours also store the lengths of all their own
                // edges. Open edges then have a length entry for BoundaryLengthCost, while
                // edgeNormalDiff holds only shared edges.
                if (mesh.AdjFF[i].Length != 3) // no triangle neighbor
                {
                    double length1 = (vp1 - vp2).Length();
                    double length2 = (vp2 - vp3).Length();
                    double length3 = (vp3 - vp1).Length();
                    EdgeRecord r1 = new EdgeRecord(p1, p2);
                    EdgeRecord r2 = new EdgeRecord(p2, p3);
                    EdgeRecord r3 = new EdgeRecord(p3, p1);
                    if (!edgeLength.ContainsKey(r1)) edgeLength.Add(r1, length1);
                    if (!edgeLength.ContainsKey(r2)) edgeLength.Add(r2, length2);
                    if (!edgeLength.ContainsKey(r3)) edgeLength.Add(r3, length3);
                }
                #endregion calculate the edge continuousity
            }


            avgFaceArea = 0;
            for (int i = 0; i < fCount; ++i)
            { 
                faceArea[i] = mesh.ComputeFaceArea(i);
                faceNormal[i] = new Vector3d(mesh.FaceNormal, i * 3);
                // faceCenter is the dual position of each face. The sphere and cylinder error
                // terms measure directions from a fitted centre to it.
                faceCenter[i] = mesh.ComputeDualPosition(i);

                avgFaceArea += faceArea[i];
            }
            for (int i = 0; i < vCount; ++i)
            { 
                vertexPos[i] = new Vector3d(mesh.VertexPos, i * 3);
            }
            avgFaceArea /= fCount;
        }

        private DualGraphNode[] CreateDualNodes()
        {
            Program.OutputText("create dual nodes...", true);
            int faceCount = mesh.FaceCount;
            DualGraphNode[] nodes = new DualGraphNode[faceCount];
            // Leaves are added in face order, which keeps treeNodes[i] as face i's leaf.
            for (int i = 0; i < faceCount; ++i)
            {
                nodes[i] = new DualGraphNode(mesh, i);
                treeNodes.Add(nodes[i].treeNode); // add leaf nodes
            }
            for (int i = 0; i < faceCount; ++i)
            {
                // Dual adjacency copied from the mesh's face-to-face adjacency. MergeNode keeps it
                // up to date later.
                foreach (int idx in mesh.AdjFF[i])
                {
                    nodes[i].adjNodes.Add(nodes[idx]);
                }
            }
            return nodes;
        }

        private PriorityQueue CreateQueue(DualGraphNode[] nodes)
        {
            Program.OutputText("create queue...", true);
            //create a priority queue
            PriorityQueue res = new PriorityQueue(nodes.Length);

            // Each node's best partner is the neighbour with the lowest cost, with count equal to
            // the face count. For a mesh above 5000 faces this first pass therefore fits planes
            // only.
            for (int i = 0; i < nodes.Length; ++i)
            {
                double mincost = double.MaxValue;
                PrimitiveType type;
                
                foreach (DualGraphNode node in nodes[i].adjNodes)
                {
                    double v = ComputeCollapseCost(nodes[i], node, nodes.Length, out type);
                    if (v < mincost)
                    {
                        mincost = v;
                        nodes[i].collapseCost = v;
                        nodes[i].collapseTo = node;
                        nodes[i].collapseType = type;
                    }
                }
                res.Insert(nodes[i]);
            }
            return res;
        }

        private void MainLoop(PriorityQueue Q)
        {
            Program.OutputText("main loop...", true);
            int vCount = mesh.VertexCount;
            int fCount = mesh.FaceCount;
            int collapseCounter = 0;
            // Runs until at most one node is left in the queue. Each pass takes the cheapest node
            // out and merges it into its chosen neighbour, which stays in the queue as the merged
            // region.
            while (Q.Count() > 1)
            {
                DualGraphNode node1 = Q.DeleteMin() as DualGraphNode; // get the 'best' node
                DualGraphNode node2 = node1.collapseTo;               // get the node to be merged with
                // A node with no partner is taken out of the queue without merging and gets no
                // tree node.
                if (node2 == null) continue;

                // node2 survives and absorbs node1. node1 is already out of the queue, so
                // MergeNode only has to unlink it from its neighbours.
                MergeNode(node2, node1); // merge node1 to node2 here, use node2 to represent the merged node
                
                // update node2's collapseIndex and collapseCost here
                UpdateNodeCost(Q, node2, fCount - collapseCounter);
                // update other nodes's collapseIndex and collapseCost here
                foreach (DualGraphNode node in node2.adjNodes)
                {
                    // A neighbour whose chosen partner was one of the merged nodes needs a full
                    // search, since that partner changed. Any other neighbour only checks whether
                    // the grown node2 is now cheaper than its current choice.
                    if (node.collapseTo == node2 || node.collapseTo == node1)
                        UpdateNodeCost(Q, node, Q.Count());
                    else
                        UpdateNodeCost(Q, node, node2, Q.Count());
                }
                collapseCounter++;
                if (collapseCounter % 1000 == 0)
                    Program.OutputText(collapseCounter.ToString(), true);
            }
            Program.OutputText("finish main loop...", true);
        }

        private void PostProcess(PriorityQueue Q)
        {
            Program.OutputText("postprocess...", true);
            #region
            // the last node is what we want
            List<DualGraphNode> tmp = new List<DualGraphNode>();
            while (!Q.IsEmpty()) tmp.Add(Q.DeleteMin() as DualGraphNode);
            // Whatever remains in the queue is drained in cost order. The first node drained
            // supplies the root used by BFSTreeTravesal.
            remainDualNodes = tmp.ToArray();
            rootTreeNode = remainDualNodes[0].treeNode;

            // Each tree node's index becomes its position in treeNodes, which WhatLevel,
            // SplitSegment and mapSegmentNode rely on.
            int idx = 0;
            for (; idx < treeNodes.Count; ++idx)
            {
                treeNodes[idx].index = idx;
            }
            // Parent links are set only for internal nodes, at positions from the face count on.
            // Their children can be leaves or earlier internal nodes.
            for (idx = mesh.FaceCount; idx < treeNodes.Count; ++idx)
            {
                treeNodes[idx].child1.parent = treeNodes[idx];
                treeNodes[idx].child2.parent = treeNodes[idx];
            }

            // Setting the property, rather than the field, clamps the value and builds the first
            // segmentation.
            DisplayLevel = options.NumofComponents; // default setting

            BFSTreeTravesal();
            // Writes one merge cost per line, in merge order, to cost.txt in the current working
            // directory.
            StreamWriter sw1 = new StreamWriter("cost.txt");
            for (idx = mesh.FaceCount; idx < treeNodes.Count; ++idx)
            {
                sw1.WriteLine(treeNodes[idx].collapseCost.ToString());
            }
            sw1.Close();
            #endregion
        }

        #endregion construction

        #region major functions
        /// <summary>
        /// Adds every running sum of n2 into n1, so the fits for the union come from the sums
        /// alone. It also records the merge as a new tree node and hands n2's neighbours over to
        /// n1.
        /// </summary>
        private void MergeNode(DualGraphNode n1, DualGraphNode n2)
        {
            // merge n2 into n1, used by greedy technology
            n1.vertices.ChainWith(n2.vertices); // simple list
            n1.faces.ChainWith(n2.faces); // simple list
            n1.center += n2.center;
            n1.totArea += n2.totArea;
            n1.cov_v += n2.cov_v;
            n1.cov_c += n2.cov_c;
            n1.ATA += n2.ATA;
            n1.ATb += n2.ATb;
            #region update edges
            // Toggling keeps only edges that appear in one of the two regions. Two triangles
            // sharing edge (2, 5) start with six edges and end with four boundary edges.
            foreach (EdgeRecord rec in n2.edges)
            {
                if (n1.edges.Contains(rec)) n1.edges.Remove(rec);
                else n1.edges.Add(rec);
            }
            #endregion
            #region record this merge relation
            // The type and cost stored come from n2, the node taken out of the queue, whose
            // collapse fields describe this very merge.
            PrimitiveTreeNode newnode = new PrimitiveTreeNode(n1.treeNode, n2.treeNode, n2.collapseType,
                n2.collapseCost);
            n1.treeNode = newnode;
            treeNodes.Add(newnode);
            #endregion

            #region update adjancy information
            // Each of n2's neighbours other than n1 is linked to n1 in both directions. n2 is
            // removed from every neighbour's set, including n1's, so nothing points at the
            // absorbed node afterwards.
            foreach (DualGraphNode node in n2.adjNodes)
            {
                if (node != n1)
                {
                    n1.adjNodes.Add(node);// new edges
                    node.adjNodes.Add(n1); // new edges too
                }
                node.adjNodes.Remove(n2);
            }
            #endregion
        }

        /// <summary>
        /// Full search: resets the node's choice, then picks the cheapest merge over all current
        /// neighbours. A node with no neighbours ends with collapseTo null and cost
        /// double.MaxValue.
        /// </summary>
        private void UpdateNodeCost(PriorityQueue Q, DualGraphNode node, int count)
        {
            // update collapseTo and collapseCost
            node.collapseTo = null;
            node.collapseCost = double.MaxValue;
            PrimitiveType type; // the primitive type that the merged node belongs to
            #region fit primitive localy
            foreach (DualGraphNode adj in node.adjNodes)
            {
                double newCost = double.MaxValue;
                newCost = ComputeCollapseCost(node, adj, count, out type);
                if (newCost < node.collapseCost)
                {
                    node.collapseCost = newCost;
                    node.collapseTo = adj;
                    node.collapseType = type;
                }
            }
            #endregion
            // The cost may have gone up or down, so the queue repositions the node either way.
            Q.Update(node);
        }

        /// <summary>
        /// Partial update: tests only node2 and switches to it only if it is strictly cheaper.
        /// Otherwise the earlier partner and cost are kept.
        /// </summary>
        private void UpdateNodeCost(PriorityQueue Q, DualGraphNode node, DualGraphNode node2, int count)
        {
            PrimitiveType type; // the primitive type that the merged node belongs to
            double newCost = double.MaxValue;
            newCost = ComputeCollapseCost(node, node2, count, out type);
            if (newCost < node.collapseCost)
            {
                node.collapseCost = newCost;
                node.collapseTo = node2;
                node.collapseType = type;
            }
            Q.Update(node);
        }

        /// <summary>
        /// Total cost is the smallest primitive error, plus a tiny area term, plus the
        /// boundary-angle and boundary-length terms scaled by the options. The chosen primitive
        /// type is returned through type.
        /// </summary>
        private double ComputeCollapseCost(DualGraphNode n1, DualGraphNode n2, int count, out PrimitiveType type)
        {
            // primitive fiting error
            double ef = (count > 1) ? FitPlane(n1, n2) : double.MaxValue;
            // Size thresholds on count: the plane fit needs count > 1, the sphere and cylinder
            // fits need count <= 5000, and the length term needs count <= 1000 and is 0 otherwise.
            // A primitive that is skipped counts as double.MaxValue.
            double es = (count <= 5000) ? FitSphere(n1, n2) : double.MaxValue;
            double ec = (count <= 5000) ? FitCylinder(n1, n2) : double.MaxValue;

            // boundary smoothness
            double eb = BoundaryCost(n1, n2); // boundary continuity

            // length
            double el = (count <= 1000) ? BoundaryLengthCost(n1, n2) : 0;

            double result = 0;
            // favor of plane
            ef *= 10;

            // eb error
            if (Double.IsNaN(eb)) eb = 0;
            // BoundaryCost returns NaN when the regions share no edge with a normal-difference
            // entry (0/0), and such terms count as 0 here.
            if (Double.IsNaN(el)) el = 0;

            // The smallest error wins, and ties go to plane, then sphere. For example, ef 0.3
            // becomes 3.0 after scaling, and with es = 2.5 and ec = 4 the sphere is chosen.
            if (ef <= es && ef <= ec)
            {
                type = PrimitiveType.Plane;
                // The 1e-16 term only matters when errors are equal: it then favours the pair with
                // less total area.
                result = ef + 1e-16 * (n1.totArea + n2.totArea);
            }
            else if (es <= ec)
            {
                type = PrimitiveType.Sphere;
                result = es + 1e-16 * (n1.totArea + n2.totArea);
            }
            else
            {
                type = PrimitiveType.Cylinder;
                result = ec + 1e-16 * (n1.totArea + n2.totArea);
            }
            return result + eb * options.BoundaryAngleWeight + el * options.BoundaryLengthWeight;
        }

        /// <summary>
        /// A cost based only on convex-hull volume growth. It returns type Unknown.
        /// </summary>
        private double ComputeCollapseCost2(DualGraphNode n1, DualGraphNode n2, out PrimitiveType type)
        {
            type = PrimitiveType.Unknown;
            return ConcavityCost(n1, n2) + 1e-16 * (n1.totArea + n2.totArea);
        }

        /// <summary>
        /// Fits a plane to the vertex distribution of both regions, then scores how far each face
        /// normal is from the plane normal.
        /// </summary>
        private double FitPlane(DualGraphNode n1, DualGraphNode n2)
        {
            double result = 0;
            double totArea = n1.totArea + n2.totArea;
            Vector3d center = (n1.center + n2.center) / totArea;
            SymMatrix3d cov = n1.cov_v + n2.cov_v;
            // Subtracting totArea times the centroid's outer product turns the summed second
            // moments into a covariance about the weighted centroid.
            cov -= new SymMatrix3d(center) * totArea;
            // The direction of least spread is the plane normal. A null result makes the plane
            // unusable, and the cost becomes double.MaxValue.
            Vector3d normal = cov.GetMinEigenvector();

            if (normal.IsNull()) return double.MaxValue;

            // judge the orientation of normal depending on normals of faces that belongs to this node
            Vector3d tnormal = new Vector3d();
            foreach (int index in n1.faces)
            {
                int idx = index;
                tnormal += faceNormal[idx] * faceArea[idx];
            }
            foreach (int index in n2.faces)
            {
                int idx = index;
                tnormal += faceNormal[idx] * faceArea[idx];
            }
            // An eigenvector's sign is arbitrary, so the normal is flipped to agree with the
            // area-weighted sum of the faces' own normals.
            if (normal.Dot(tnormal) < 0) normal *= -1;

            double d = -normal.Dot(center);
            // The error is the sum over faces of area × |face normal − plane normal|², which
            // depends on normals only, not on distances to the plane. With unit normals, a face at
            // right angles adds 2 × area and a reversed face adds 4 × area.
            foreach (int index in n1.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                Vector3d diff = faceNormal[idx] - normal;
                double diffNorm = diff.Dot(diff);
                result += diffNorm * area;
            }
            foreach (int index in n2.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                Vector3d diff = faceNormal[idx] - normal;
                double diffNorm = diff.Dot(diff);
                result += diffNorm * area;
            }
            return result;
        }

        /// <summary>
        /// Solves the summed sphere system for the centre, then scores how far each face normal is
        /// from the outward direction from that centre.
        /// </summary>
        private double FitSphere(DualGraphNode n1, DualGraphNode n2)
        {
            double totArea = n1.totArea + n2.totArea;
            SymMatrix4d ATA = n1.ATA + n2.ATA;
            Vector4d ATb = n1.ATb + n2.ATb;
            // If the summed matrix cannot be inverted, the sphere fit fails and the cost is
            // double.MaxValue.
            if (!ATA.Invert())
            {
                return double.MaxValue;
            }

            Vector4d res = ATA * ATb;
            Vector3d center = new Vector3d(res.x, res.y, res.z);
            // The solution's w is r² − |c|², so adding |c|² recovers r². A negative result means
            // no real sphere fits.
            double radiusSquare = res.w + center.Dot(center);
            if (radiusSquare < 0) // incorrect parameters
            {
                return double.MaxValue;
            }
            double radius = Math.Sqrt(radiusSquare);
            double result = 0;
            foreach (int index in n1.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                // Compares the face normal with the unit direction from the centre to the face's
                // dual position. A face facing straight away from the centre adds 0, and one
                // facing the centre adds 4 × area.
                Vector3d diff = faceNormal[idx] - (faceCenter[idx] - center).Normalize();
                double diffNorm = diff.Dot(diff);
                result += diffNorm * area;
            }
            foreach (int index in n2.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                Vector3d diff = faceNormal[idx] - (faceCenter[idx] - center).Normalize();
                double diffNorm = diff.Dot(diff);
                result += diffNorm * area;
            }
            return result;
        }

        /// <summary>
        /// Fits a cylinder axis from cov_c, fits a circle to the face positions across that axis,
        /// and scores the normals against radial directions.
        /// </summary>
        private double FitCylinder(DualGraphNode n1, DualGraphNode n2)
        {
            double totArea = n1.totArea + n2.totArea;
            Vector3d center = (n1.center + n2.center) / totArea;
            SymMatrix3d cov = n1.cov_c + n2.cov_c;

            // The eigenvector of the largest eigenvalue of cov_c becomes the axis w, and the
            // smallest gives n. l = w × n completes the frame that the circle is fitted in.
            Vector3d w = cov.GetMaxEigenvector().Normalize();
            Vector3d n = cov.GetMinEigenvector().Normalize();
            Vector3d l = w.Cross(n);
            SymMatrix3d CTC = new SymMatrix3d();
            Vector3d rhs = new Vector3d();

            #region object-space least square fitting
            // Each face's dual position, taken relative to the centroid, has coordinates (an, al)
            // in the n-l plane. On a circle with centre (u, v) these satisfy 2an·u + 2al·v + (r² −
            // u² − v²) = an² + al², and the loops sum that system's normal equations with weight
            // area squared.
            foreach (int index in n1.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                Vector3d dv = faceCenter[idx] - center;
                double an = dv.Dot(n);
                double al = dv.Dot(l);
                double av = area * area;

                CTC.a += an * an * av;
                CTC.b += an * al * av;
                CTC.c += an * av;
                CTC.d += al * al * av;
                CTC.e += al * av;
                CTC.f += av;

                double tmp = (an * an + al * al) * av;
                rhs.x += an * tmp;
                rhs.y += al * tmp;
                rhs.z += tmp;
            }
            foreach (int index in n2.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                Vector3d dv = faceCenter[idx] - center;
                double an = dv.Dot(n);
                double al = dv.Dot(l);
                double av = area * area;

                CTC.a += an * an * av;
                CTC.b += an * al * av;
                CTC.c += an * av;
                CTC.d += al * al * av;
                CTC.e += al * av;
                CTC.f += av;

                double tmp = (an * an + al * al) * av;
                rhs.x += an * tmp;
                rhs.y += al * tmp;
                rhs.z += tmp;
            }
            // The scaling turns the sums into the entries for rows (2an, 2al, 1): a = 4an², b =
            // 4an·al, c = 2an, d = 4al², e = 2al, f = 1. The right side becomes (2an·s, 2al·s, s)
            // with s = an² + al².
            CTC.a *= 4;
            CTC.b *= 4;
            CTC.c *= 2;
            CTC.d *= 4;
            CTC.e *= 2;
            rhs.x *= 2;
            rhs.y *= 2;
            #endregion
            if (!CTC.Invert()) return double.MaxValue;

            Vector3d result = CTC * rhs;
            double u = result.x;
            double v = result.y;
            // result.z is r² − u² − v², so adding u² + v² gives r². A negative value makes the fit
            // fail.
            double rSquare = result.z + u * u + v * v;
            if (rSquare < 0) return double.MaxValue;
            double r = Math.Sqrt(rSquare);

            // Moves the centre from the centroid to the fitted circle centre, so the axis is the
            // line through it along w.
            center = center + n * u + l * v; // center position
            double errSum = 0;
            #region compute error
            foreach (int index in n1.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                // Projects the face's dual position onto the axis line. The vector from that
                // projection to the face is the radial direction its normal is compared with.
                Vector3d sphereProj = (faceCenter[idx] - center).Dot(w) * w + center;
                Vector3d diff = faceNormal[idx] - (faceCenter[idx] - sphereProj).Normalize();
                double diffNorm = diff.Dot(diff);
                errSum += diffNorm * area;
            }
            foreach (int index in n2.faces)
            {
                int idx = index;
                double area = faceArea[idx];
                Vector3d sphereProj = (faceCenter[idx] - center).Dot(w) * w + center;
                Vector3d diff = faceNormal[idx] - (faceCenter[idx] - sphereProj).Normalize();
                double diffNorm = diff.Dot(diff);
                errSum += diffNorm * area;
            }
            #endregion
            return errSum;
        }

        /// <summary>
        /// Extra convex-hull volume from joining the two vertex sets: the combined hull's volume
        /// minus the volumes stored on the two nodes, which start at 0.
        /// </summary>
        private double ConcavityCost(DualGraphNode n1, DualGraphNode n2)
        {
            #region If 3D model is largely concave, concavity property will help ease the problem
            IEnumerable<int> nvertices = n1.vertices.Concat(n2.vertices);
            ConvexHull hull = new ConvexHull(this.vertexPos, nvertices);
            return hull.Volume - (n1.convexHullVolume + n2.convexHullVolume);
            #endregion
        }

        /// <summary>
        /// Length-weighted average normal difference along the edges the two regions share, times
        /// their total area. For shared edges of length 1 and 3 with differences 2 and 0, it gives
        /// (2·1 + 0·3) / 4 = 0.5 times the area sum.
        /// </summary>
        private double BoundaryCost(DualGraphNode n1, DualGraphNode n2)
        {
            double normalDiff = 0;
            double edgeLength = 0;
            IEnumerable<EdgeRecord> intersect = n1.edges.Intersect(n2.edges);
            foreach (EdgeRecord rec in intersect)
            {
                if (this.edgeNormalDiff.ContainsKey(rec))
                {
                    double length = this.edgeLength[rec];
                    normalDiff += this.edgeNormalDiff[rec] * length;
                    edgeLength += length;
                }
            }
            // When no shared edge has an entry, this is 0/0 and gives NaN, which
            // ComputeCollapseCost treats as 0.
            return normalDiff / edgeLength * (n1.totArea + n2.totArea);
        }

        /// <summary>
        /// Sums the lengths of edges in exactly one region's boundary set, which is the merged
        /// region's boundary length, and returns its square.
        /// </summary>
        private double BoundaryLengthCost(DualGraphNode n1, DualGraphNode n2)
        {
            #region try to make region boundary seperated as few as possible
            double result = 0;
            foreach (EdgeRecord rec in n1.edges)
            {
                if (!n2.edges.Contains(rec))
                    result += this.edgeLength[rec];
            }
            foreach (EdgeRecord rec in n2.edges)
            {
                if (!n1.edges.Contains(rec))
                    result += this.edgeLength[rec];
            }
            // Squaring punishes long boundaries more: two unit triangles sharing one edge leave 4
            // outer edges, so the cost is 16.
            double tmp = result * result;
            return tmp;
            #endregion
        }

        /// <summary>
        /// Walks the tree from rootTreeNode one depth at a time and stores a level number on each
        /// node, which WhatLevel reads. Nodes reached in the same pass get the same value.
        /// </summary>
        private void BFSTreeTravesal()
        {
            if (rootTreeNode == null) return;
            #region travesal through the primitive tree to gather informations
            int level = 0; // record the level of the tree
            Queue<PrimitiveTreeNode> queue = new Queue<PrimitiveTreeNode>();
            queue.Enqueue(rootTreeNode);
            rootTreeNode.level = level; // root level is 0
            while (true)
            {
                Set<PrimitiveTreeNode> localqueue = new Set<PrimitiveTreeNode>();
                while (queue.Count > 0)
                {
                    PrimitiveTreeNode e = queue.Dequeue();
                    if (e.child1 != null) localqueue.Add(e.child1);
                    if (e.child2 != null) localqueue.Add(e.child2);
                }
                foreach (PrimitiveTreeNode node in localqueue)
                {
                    PrimitiveTreeNode e = node;
                    queue.Enqueue(e);
                    // Nodes reached in a pass get the count before it is raised. The root and its
                    // children therefore both get 0, grandchildren get 1, and so on.
                    e.level = level;
                }
                ++level;
                if (queue.Count == 0)
                {
                    break;
                }
            }
            Program.OutputText("totoal tree level: " + level, true);
            #endregion
        }

        /// <summary>
        /// Cuts the tree for the current displayLevel. It starts at treeNodes[nodeCount −
        /// displayLevel] and walks down through lower indexes, and each node not yet covered
        /// becomes one segment with all the leaf faces below it.
        /// </summary>
        private int[][] FindSegmentation()
        {
            if (treeNodes == null) return null;
            int nodeCount = treeNodes.Count;
            // mark the nodes that have been processed
            foreach (PrimitiveTreeNode n in treeNodes)
            {
                PrimitiveTreeNode node = n;
                node.flag = false;
            }
            mapSegmentNode.Clear();
            List<int[]> list = new List<int[]>();
            int mapIndex = 0;
            // Tree nodes always come after their children, so a node reached here is either inside
            // an earlier segment and already marked, or a new segment. With one tree of F faces
            // and 2F − 1 nodes, level 1 starts at the root and gives one segment, and level 2
            // starts one node lower and gives two.
            for (int i = nodeCount - displayLevel; i >= 0; --i)
            {
                if (treeNodes[i].flag) continue;// processed? if yes, skip to the next loop
                List<int> faceList = new List<int>();
                Queue<PrimitiveTreeNode> queue = new Queue<PrimitiveTreeNode>();
                queue.Enqueue(treeNodes[i]);
                while (queue.Count > 0)
                {
                    PrimitiveTreeNode node = queue.Dequeue();
                    node.flag = true;
                    // Only leaves carry faceIndex. Internal nodes pass their two children on to
                    // the queue.
                    if (node.faceIndex != null)
                    {
                        foreach (int idx in node.faceIndex)
                            faceList.Add(idx);
                    }
                    else
                    {
                        queue.Enqueue(node.child1);
                        queue.Enqueue(node.child2);
                    }
                }
                // Segment positions are numbered in the order found, each mapped to the tree node
                // it started from.
                mapSegmentNode.Add(mapIndex++, i);
                list.Add(faceList.ToArray());
            }
            return list.ToArray();
        }


        /// <summary>
        /// split the node into two parts
        /// </summary>
        private void SplitNode(int nodeIndex, out int[] segment1, out int[] segment2)
        {
            // Collects, in order, the faces under the given node's first child and under its
            // second child. The node must be internal, since both children are read straight away.
            segment1 = null; segment2 = null;
            // get two children
            int index1 = treeNodes[nodeIndex].child1.index;
            int index2 = treeNodes[nodeIndex].child2.index;
            int[] idx = new[] { index1, index2 };

            // mark the nodes that have been processed
            for (int i = 0; i < 2; i++)
            {
                // Only the two children's marks are cleared. Deeper nodes are queued whatever
                // their mark, so the marks left by FindSegmentation do not affect this walk.
                PrimitiveTreeNode node = treeNodes[idx[i]];
                node.flag = false;
            }
            // search for the segmentations and store them into 'list'
            int[] nodeSplit = new int[2];
            for (int j = 0; j < 2; j++)
            {
                PrimitiveTreeNode tempNode = treeNodes[idx[j]];
                if (tempNode.flag) continue;// processed? if yes, skip to the next loop
                List<int> faceList = new List<int>();
                Queue<PrimitiveTreeNode> queue = new Queue<PrimitiveTreeNode>();
                queue.Enqueue(tempNode);
                while (queue.Count > 0)
                {
                    PrimitiveTreeNode node = queue.Dequeue();
                    node.flag = true;
                    if (node.faceIndex != null)
                    {
                        foreach (int i in node.faceIndex)
                            faceList.Add(i);
                    }
                    else
                    {
                        queue.Enqueue(node.child1);
                        queue.Enqueue(node.child2);
                    }
                }
                if (j == 0) segment1 = faceList.ToArray();
                else segment2 = faceList.ToArray();
            }
        }

        #endregion major functions


        #region displaying
        // ***** IMeshDisplay members' implementation *******
        public unsafe void Display()
        {
            // Draws every segment as flat-shaded lit triangles with one colour per segment.
            // Nothing is drawn until a segmentation exists.
            if (segmentation == null) return;
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            Mesh m = this.mesh;
            Random ranColor = new Random(0);
            // The arrays are pinned so raw pointers into them can go to the OpenGL vector calls
            // without the garbage collector moving them.
            fixed (double* mvPtr = m.VertexPos)
            fixed (double* mnPtr = m.FaceNormal)
            fixed (int* mfPtr = m.FaceIndex)
            {

                int c = 0;
                foreach (int[] seg in segmentation)
                {
                    // Colours are taken in turn from a 33-entry table, so segment 33 reuses the
                    // colour of segment 0.
                    System.Drawing.Color color = Program.ColorMall[c % 33];
                    Gl.glColor3ub(color.R, color.G, color.B);
                    Gl.glBegin(Gl.GL_TRIANGLES);
                    foreach (int index in seg)
                    {
                        int i = index, j = i * 3;

                        #region default render mode
                        // j = face × 3 indexes both the face's normal and its three vertex
                        // indexes, and each vertex index times 3 points at that vertex's
                        // coordinates.
                        Gl.glNormal3dv(new IntPtr(mnPtr + j));
                        Gl.glVertex3dv(new IntPtr(mvPtr + mfPtr[j] * 3));
                        Gl.glVertex3dv(new IntPtr(mvPtr + mfPtr[j + 1] * 3));
                        Gl.glVertex3dv(new IntPtr(mvPtr + mfPtr[j + 2] * 3));
                        #endregion
                    }
                    Gl.glEnd();
                    ++c;
                }
            }
            // Lighting is switched off again so drawing done after this call is not lit by it.
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        public void SetData()
        {
        }
        #endregion displaying
    }
}
