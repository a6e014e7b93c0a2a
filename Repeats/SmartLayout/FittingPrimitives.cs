/*
 * Builds a hierarchical segmentation of a triangle mesh by greedily merging neighbouring face
 * clusters, scoring each merge by how well the union fits a plane, sphere or cylinder plus
 * weighted boundary terms. The constructors run Precomputation, CreateDualNodes, CreateQueue,
 * MainLoop and PostProcess in that order. Per-face and per-edge data come first, then one
 * dual-graph node per face and a priority queue keyed on each node's cheapest merge. The merge
 * loop appends tree nodes, and PostProcess adds parent links, levels and a first segmentation.
 * treeNodes holds the face leaves at indices 0..FaceCount-1, then merged nodes in merge order.
 * FindSegmentation cuts that list by DisplayLevel, and segmentation with mapSegmentNode is shared
 * state that split, merge and Display all use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using MyGeometry;
using Tao.OpenGl;

namespace SmartLayout
{
    public class FittingPrimitives : MeshView.IMeshDisplay
{
		/// <summary>
		/// Undirected edge key: the constructor orders the two vertex indices, so (5,2) and (2,5)
		/// both store index1=2, index2=5 and compare equal, letting either face of an edge find the
		/// same HashSet or Dictionary entry.
		/// </summary>
		public class EdgeRecord
		{
			public int index1, index2;

			public EdgeRecord(int e1, int e2)
			{
				if(e1 > e2)
				{
					int et = e1;
					e1 = e2;
					e2 = et;
				}
				
				index1 = e1;
				index2 = e2;
			}

			public override bool Equals(Object obj)
			{
				EdgeRecord rec = obj as EdgeRecord;

				return index1 == rec.index1 && index2 == rec.index2;
			}

			public override int GetHashCode()
			{
				// The sum ignores vertex order and agrees with Equals; distinct edges with the
				// same sum, such as (2,5) and (3,4), share hash 7 and are told apart by Equals.
				return index1 + index2;
			}
		};

		/// <summary>
		/// BoundaryAngleWeight and BoundaryLengthWeight scale the boundary terms in
		/// ComputeCollapseCost, and NumofComponents becomes the first DisplayLevel in PostProcess.
		/// </summary>
		public class GeneralOptions
		{
			[Category("General Deformation Options")]
			public bool UsingWire
			{
				get;
				set;
			}

			[Category("General Deformation Options")]
			public bool UsingProxy
			{
				get;
				set;
			}

			[Category("Segmentation Options")]
			public double BoundaryAngleWeight
			{
				get;
				set;
			}

			[Category("Segmentation Options")]
			public double BoundaryLengthWeight
			{
				get;
				set;
			}

			[Category("Segmentation Options")]
			public int NumofComponents
			{
				get;
				set;
			}

			public GeneralOptions()
			{
				UsingWire = false;
				UsingProxy = true;
				BoundaryAngleWeight = 1.0;
				BoundaryLengthWeight = 0.01;
				NumofComponents = 1;
			}
		}

		/// <summary>
		/// A face cluster in the dual graph. Its accumulators are sums, so the fit for a merged
		/// pair is computed from n1+n2 without revisiting faces. collapseCost, collapseTo and
		/// collapseType hold the best merge partner found so far, and pqIndex is the node's slot in
		/// the priority queue.
		/// </summary>
		public class DualGraphNode : PriorityQueueElement
		{
			public int id;
			public SimpleList<int> vertices, faces;
			public HashSet<EdgeRecord> edges;

			public HashSet<DualGraphNode> adjNodes = new HashSet<DualGraphNode>();

			public Vector3d center;
			public SymMatrix3d cov_v, cov_c;
			public SymMatrix4d ATA;
			public Vector4d ATb;
			public double totArea;
			public double convexHullVolume;

			public double collapseCost = Double.MaxValue;
			public DualGraphNode collapseTo;
			public PrimitiveType collapseType;

			public PrimitiveTreeNode treeNode;

			public int pqIndex;

			// constructor for single face;
			public DualGraphNode(Mesh mesh, int index)
			{
				double area = mesh.ComputeFaceArea(index);

				id = index;
				faces = new SimpleList<int>();
				faces.AddLast(index);
				totArea = area;

				// The leaf tree node is carried along and replaced by a new parent each time this
				// cluster absorbs another in MergeNode.
				treeNode = new PrimitiveTreeNode(index);

				vertices = new SimpleList<int>();
				edges = new HashSet<EdgeRecord>();

				int idx = index * 3;
				int v1 = mesh.FaceIndex[idx + 0];
				int v2 = mesh.FaceIndex[idx + 1];
				int v3 = mesh.FaceIndex[idx + 2];

				vertices.AddLast(v1);
				vertices.AddLast(v2);
				vertices.AddLast(v3);

				edges.Add(new EdgeRecord(v1, v2));
				edges.Add(new EdgeRecord(v2, v3));
				edges.Add(new EdgeRecord(v3, v1));

				var p1 = new Vector3d(mesh.VertexPos, v1 * 3);
				var p2 = new Vector3d(mesh.VertexPos, v2 * 3);
				var p3 = new Vector3d(mesh.VertexPos, v3 * 3);

				// Stores the centroid times the area, not the centroid, so summed nodes divided by
				// totArea give an area-weighted centroid; a triangle of area 2 with centroid
				// (1,0,0) stores (2,0,0).
				center = (p1 + p2 + p3) / 3 * totArea;
				// Each vertex gets a third of the face area as weight; FitPlane subtracts
				// SymMatrix3d(center)*totArea from the summed matrices to get the spread about the
				// merged centroid.
				cov_v = (new SymMatrix3d(p1) + new SymMatrix3d(p2) + new SymMatrix3d(p3)) * (totArea / 3);

				Vector3d fn = new Vector3d(mesh.FaceNormal, idx);

				cov_c = new SymMatrix3d();
				// For each neighbour, the shared edge is found by vertex membership. -(fn ×
				// vFace)·edge is a signed bend across that edge, and the edge direction's matrix
				// is added weighted by length times bend. FitCylinder reads the axis from these
				// sums. At most one of the three tests should match a neighbour sharing a single
				// edge.
				foreach (int adjface in mesh.AdjFF[index])
				{
					Vector3d vFace = new Vector3d(mesh.FaceNormal, adjface * 3);
					Vector3d vEdge = new Vector3d();

					var vset = new HashSet<int>();
					vset.Add(mesh.FaceIndex[adjface * 3 + 0]);
					vset.Add(mesh.FaceIndex[adjface * 3 + 1]);
					vset.Add(mesh.FaceIndex[adjface * 3 + 2]);

					if (vset.Contains(v1) && vset.Contains(v2))
					{
						vEdge = p2 - p1;
					}
					if (vset.Contains(v2) && vset.Contains(v3))
					{
						vEdge = p3 - p2;
					}
					if (vset.Contains(v3) && vset.Contains(v1))
					{
						vEdge = p1 - p3;
					}

					Vector3d edge = vEdge.Normalize();
					double length = vEdge.Length();
					double angle = -fn.Cross(vFace).Dot(edge);

					cov_c += new SymMatrix3d(edge) * (length * angle);
				}

				// Sphere fit in linear form: |p|² = 2c·p + (r² − |c|²), so each vertex gives row
				// (2p, 1) with right side |p|². ATA and ATb are the normal-equation sums, weighted
				// by area squared.
				var v4 = new Vector4d(p1 * 2, 1.0);
				var v5 = new Vector4d(p2 * 2, 1.0);
				var v6 = new Vector4d(p3 * 2, 1.0);
				double area2 = totArea * totArea;

				ATA = (new SymMatrix4d(v4) + new SymMatrix4d(v5) + new SymMatrix4d(v6)) * area2;
				ATb = (v4 * p1.Dot(p1) + v5 * p2.Dot(p2) + v6 * p3.Dot(p3)) * area2;
			}

			#region PQElement Implementation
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
			/// Orders by collapse cost, cheapest first for DeleteMin. Equal costs put the node with
			/// fewer neighbours first.
			/// </summary>
			public int CompareTo(PriorityQueueElement obj)
			{
				DualGraphNode obj2 = obj as DualGraphNode;

				if (collapseCost < obj2.collapseCost)
					return -1;
				if (collapseCost > obj2.collapseCost)
					return 1;
				return adjNodes.Count - obj2.adjNodes.Count;
			}
			#endregion
		};

		public enum PrimitiveType
		{
			Unknown,
			Plane,
			Sphere,
			Cylinder,
		}

		/// <summary>
		/// Binary merge tree. Leaves hold one face in faceIndex. Merged nodes leave faceIndex null
		/// and have two children, which is how FindSegmentation and SplitNode decide to descend.
		/// PostProcess sets index to the node's position in treeNodes, BFSTreeTravesal sets level,
		/// and collapseCost is the merge cost that created the node.
		/// </summary>
		public class PrimitiveTreeNode
		{
			public PrimitiveTreeNode parent;
			public PrimitiveTreeNode child1, child2;
			public PrimitiveType primitiveType;



			public int[] faceIndex;
			public bool flag;
			public int index = -1;
			public int level = -1;

			public double collapseCost = Double.MaxValue;

			public PrimitiveTreeNode(int index)
			{
				faceIndex = new int[] { index };
			}

			public PrimitiveTreeNode(SimpleList<int> indexList)
			{
				faceIndex = indexList.ToArray();
			}

			public PrimitiveTreeNode(PrimitiveTreeNode node1, PrimitiveTreeNode node2, PrimitiveType type, double cost)
			{
				child1 = node1;
				child2 = node2;
				primitiveType = type;
				
				collapseCost = cost;
			}
		}

		private int displayLevel = 1;
		/// <summary>
		/// Clamps to 1..MaxDisplayLevel and rebuilds segmentation, which drops any manual splits or
		/// merges. Setting 0 gives 1, and FaceCount+5 gives FaceCount.
		/// </summary>
		public int DisplayLevel
		{
			get { return displayLevel; }
			set
			{
				displayLevel = value;

				if (displayLevel < 1)
					displayLevel = 1;
				if (displayLevel > MaxDisplayLevel)
					displayLevel = MaxDisplayLevel;

				segmentation = FindSegmentation();
			}
		}

		private int maxDisplayLevel;
		public int MaxDisplayLevel
		{
			get { return maxDisplayLevel; }
		}

        /// <summary>
        /// Finds the lowest tree node covering all given faces and returns the DisplayLevel whose
        /// cut starts at that node, because FindSegmentation starts at N − DisplayLevel. With 199
        /// tree nodes and ancestor index 150, it returns 49.
        /// </summary>
        public int WhatLevel(List<int> faceNodes)
        {
            if (treeNodes == null)
                return -1;

            Queue<PrimitiveTreeNode> queue = new Queue<PrimitiveTreeNode>();

            // Face indices are also leaf indices in treeNodes, because CreateDualNodes appends the
            // leaves in face order.
            int level = Int32.MaxValue;
            foreach (var node in faceNodes)
            {
                PrimitiveTreeNode tnode = treeNodes[node];
                if (level > tnode.level)
                    level = tnode.level;
            }

            foreach (var node in faceNodes)
            {
                var tnode = treeNodes[node];
                // Lifts each face to the shallowest level among them, so all queue entries start
                // at the same depth.
                while (tnode.level != level)
                    tnode = tnode.parent;
                queue.Enqueue(tnode);
            }

            bool flag = false;
            int index = -1;
            // Each round swaps every node for its parent; the set folds shared parents together,
            // so the loop ends when one common ancestor remains.
            while (!flag && queue.Count > 0)
            {
                Set<PrimitiveTreeNode> tochildren = new Set<PrimitiveTreeNode>();
                while (queue.Count > 0)
                {
                    PrimitiveTreeNode current = queue.Dequeue();

                    tochildren.Add(current.parent);
                }

                if (tochildren.Count == 1)
                {
                    foreach (PrimitiveTreeNode c in tochildren)
                        index = c.index;
                    flag = true;
                }
                else
                {
                    foreach (PrimitiveTreeNode c in tochildren)
                        queue.Enqueue(c);
                }
            }

            PrimitiveTreeNode node0 = treeNodes[index];
            // Climbs past merges cheaper than 0.1, so near-free merges are not left as separate
            // segments.
            while (node0.collapseCost < 0.1 && node0.parent != null)
            {
                node0 = node0.parent;
            }

            return treeNodes.Count - node0.index;

        }

        /// <summary>
        /// WhatLevel returns -1 when no tree exists, and the level is then left unchanged.
        /// </summary>
        public void SetLevel(List<int> faceNodes)
        {
            int level = WhatLevel(faceNodes);
            Program.OutputText("user setted level: " + level.ToString(), true);

            if (level != -1)
            {
                DisplayLevel = level;
            }
        }

        /// <summary>
        /// Maps segment index to the tree node index whose subtree produced it. FindSegmentation
        /// fills it, and the split and merge methods keep it in step with segmentation.
        /// </summary>
        Dictionary<int, int> mapSegmentNode = new Dictionary<int,int>();
        /// <summary>
        /// Splits the segment holding the first listed face into its two tree children. child1's
        /// faces replace it in place and child2's faces are appended as the new last segment. With
        /// 3 segments and the face in segment 1, segment 1 becomes child1 and segment 3 becomes
        /// child2. Single-face leaf segments are left as they are.
        /// </summary>
        public void SplitSegment(List<int> faceIndexes)
        {
            if (faceIndexes.Count < 1) return;

            int fid = faceIndexes[0];
            int nodeid = -1;
            int segid = -1;
            int originalLength = segmentation.Length;
            for (int i = 0; i < segmentation.Length; ++i)
            {
                List<int> list = segmentation[i].ToList();
                if (list.Contains(fid))
                {
                    nodeid = mapSegmentNode[i];
                    segid = i;
                    break;
                }
            }

            if (nodeid != -1 && treeNodes[nodeid].child1 != null)
            {
                int[][] seg = new int[2][];
                SplitNode(nodeid, out seg[0], out seg[1]);
                int node1 = treeNodes[nodeid].child1.index;
                int node2 = treeNodes[nodeid].child2.index;

                mapSegmentNode[segid] = node1;
                mapSegmentNode.Add(originalLength, node2);
                int[][] newSegmentation = new int[originalLength + 1][];
                for (int i = 0; i < originalLength; ++i)
                {
                    if (i != segid)
                        newSegmentation[i] = segmentation[i];
                    else
                        newSegmentation[i] = seg[0];
                }
                newSegmentation[originalLength] = seg[1];

                segmentation = newSegmentation;
            }
        }

        /// <summary>
        /// Merges the segments holding the first and last listed faces. The joined faces go to the
        /// lower slot, and the old last segment moves into the higher slot so the array shrinks by
        /// one. With 5 segments, merging 1 and 3 gives new[1]=seg1+seg3 and new[3]=old[4].
        /// </summary>
        public void MergeSegments(List<int> faceIndexes)
        {
            if (faceIndexes.Count < 2)
                return;

            int fid1 = faceIndexes[0];
            int fid2 = faceIndexes[faceIndexes.Count-1];
            int originalLength = segmentation.Length;
            int segid1 = -1;
            int segid2 = -1;

            int i;
            for (i = 0; i < originalLength; ++i)
            {
                List<int> list = segmentation[i].ToList();
                // A segment holding both faces only sets segid1, so segid2 stays -1 and the method
                // returns without change.
                if (list.Contains(fid1))
                    segid1 = i;
                else if (list.Contains(fid2))
                    segid2 = i;

                if (segid1 != -1 && segid2 != -1)
                    break;
            }

            if (segid1 == -1 || segid2 == -1)
                return;

            int[] seg1 = segmentation[segid1];
            int[] seg2 = segmentation[segid2];
            int[] mseg = new int[seg1.Length + seg2.Length];
            for (i = 0; i < seg1.Length; ++i)
                mseg[i] = seg1[i];
            for (i = 0; i < seg2.Length; ++i)
                mseg[i + seg1.Length] = seg2[i];

            int[][] newSegmentation = new int[originalLength - 1][];
            if (segid1 > segid2)
            {
                int tid = segid1;
                segid1 = segid2;
                segid2 = tid;
            }

            for (i = 0; i < segid2; ++i)
            {
                if (i != segid1)
                    newSegmentation[i] = segmentation[i];
                else
                    newSegmentation[i] = mseg;
            }
            for (i = segid2 + 1; i < originalLength - 1; ++i)
                newSegmentation[i] = segmentation[i];

            // When segid2 is already the last slot, nothing moves and that slot is simply dropped.
            if (segid2 < originalLength - 1)
                newSegmentation[segid2] = segmentation[originalLength - 1];

            // Keeps the map matching the moved last segment; the merged slot keeps its previous
            // entry.
            mapSegmentNode[segid2] = mapSegmentNode[originalLength - 1];
            mapSegmentNode.Remove(originalLength - 1);
            
            segmentation = newSegmentation;
        }

        /// <summary>
        /// Merges every segment touched by any listed face. Untouched segments keep their order,
        /// and the merged one is appended last, mapped to the tree node of the lowest-index touched
        /// segment. With 4 segments and faces in 0 and 2, the result is old1, old3, then old0's and
        /// old2's faces together. Fewer than two distinct segments leaves everything unchanged.
        /// </summary>
        public void MergeSegments2(List<int> faceIndexes)
        {
            if (faceIndexes.Count < 2)
                return;

            int originalLength = segmentation.Length;

            Set<int> setSegIndexes = new Set<int>();
            bool[] flags = new bool[originalLength];

            foreach (int fid in faceIndexes)
            {
                for (int i = 0; i < segmentation.Length; ++i)
                {
                    List<int> list = segmentation[i].ToList();
                    if (list.Contains(fid))
                    {
                        setSegIndexes.Add(i);
                        flags[i] = true;
                        break;
                    }
                }
            }

            if (setSegIndexes.Count < 2)
                return;

            List<int> newSeg = new List<int>();
            foreach (int segI in setSegIndexes)
            {
                List<int> seg = segmentation[segI].ToList();
                newSeg.AddRange(seg);
            }

            List<int[]> newSegmentation = new List<int[]>();
            Dictionary<int, int> newMap = new Dictionary<int, int>();
            int firstNode = -1;
            for (int i = 0; i < originalLength; ++i)
            {
                if (!flags[i])
                {
                    newMap.Add(newSegmentation.Count, mapSegmentNode[i]);
                    newSegmentation.Add(segmentation[i]);
                }
                else if (firstNode == -1)
                    firstNode = mapSegmentNode[i];
            }

            newMap.Add(newSegmentation.Count, firstNode);
            newSegmentation.Add(newSeg.ToArray());

            mapSegmentNode = newMap;
            segmentation = newSegmentation.ToArray();
        }


        private PrimitiveTreeNode rootTreeNode = null;

        [Browsable(false)]
        public List<PrimitiveTreeNode> PrimitiveTreeNodes
        {
            get { return treeNodes; }
        }

        private List<PrimitiveTreeNode> treeNodes = null;
        [Browsable(false)]
        public PrimitiveTreeNode RootTreeNode
        {
            get
            {
                return rootTreeNode;
            }
        }

		private GeneralOptions options;

		private Mesh mesh;
		/// <summary>
		/// Per-face caches filled in Precomputation and indexed by face number in the fitting
		/// loops.
		/// </summary>
		private Vector3d[] faceCenter;
		private Vector3d[] faceNormal;
		private double[] faceArea;

		private DualGraphNode[] remainDualNodes;

		public int[][] segmentation = null;

		private Vector3d[] vertexPos;
		/// <summary>
		/// edgeNormalDiff covers only interior edges and may be zero; edgeLength also covers
		/// boundary edges, which BoundaryLengthCost needs.
		/// </summary>
		private Dictionary<EdgeRecord, double> edgeNormalDiff;
		private Dictionary<EdgeRecord, double> edgeLength;

        private double avgFaceArea = 0;

		// For fitting primitives
		public FittingPrimitives(Mesh mesh)
		{
			int vnum = mesh.VertexCount;
			int fnum = mesh.FaceCount;

			this.mesh = mesh;
			options = new GeneralOptions();

			// With one merge tree, DisplayLevel d yields d segments, so FaceCount gives one
			// segment per face.
			maxDisplayLevel = mesh.FaceCount;

			// Precompution
			Precomputation();

			// create N nodes
			DualGraphNode[] set = CreateDualNodes();
			// create PQ
			PriorityQueue Q = CreateQueue(set);

			// Main iterations
			MainLoop(Q);

			// Postprocess
			PostProcess(Q);
		}

		// For fitting primitives
		public FittingPrimitives(Mesh mesh, GeneralOptions options)
		{
			int vnum = mesh.VertexCount;
			int fnum = mesh.FaceCount;
			this.mesh = mesh;
			// Same pipeline as the one-argument constructor, but with caller options, which set
			// the boundary weights and the first segment count.
			this.options = options;

			maxDisplayLevel = mesh.FaceCount;

			// Precompution
			Precomputation();

			// create N nodes
			DualGraphNode[] set = CreateDualNodes();
			// create PQ
			PriorityQueue Q = CreateQueue(set);

			// Main iterations
			MainLoop(Q);

			// Postprocess
			PostProcess(Q);


		}

		#region Init
		private void Precomputation()
		{
			Program.OutputText("precomputation...", true);

			int vnum = mesh.VertexCount;
			int fnum = mesh.FaceCount;
			faceCenter = new Vector3d[fnum];
			faceNormal = new Vector3d[fnum];
			faceArea = new double[fnum];
			vertexPos = new Vector3d[vnum];

			treeNodes = new List<PrimitiveTreeNode>(fnum);

			edgeNormalDiff = new Dictionary<EdgeRecord, double>();
			edgeLength = new Dictionary<EdgeRecord, double>();
			for (int i = 0; i < fnum; i++)
			{
				int p0 = mesh.FaceIndex[i * 3], p1 = mesh.FaceIndex[i * 3 + 1], p2 = mesh.FaceIndex[i * 3 + 2];

				Vector3d v0 = new Vector3d(mesh.VertexPos, p0 * 3);
				Vector3d v1 = new Vector3d(mesh.VertexPos, p1 * 3);
				Vector3d v2 = new Vector3d(mesh.VertexPos, p2 * 3);

				var n1 = new Vector3d(mesh.FaceNormal, i * 3);

				// From the neighbour's side the normals swap and ev reverses, so (n1×n2)·ev keeps
				// its sign and both faces compute the same weight; the first one stored is kept.
				foreach (int face in mesh.AdjFF[i])
				{
					var n2 = new Vector3d(mesh.FaceNormal, face * 3);

					var ev = new Vector3d();
					var vset = new HashSet<int>();
					vset.Add(mesh.FaceIndex[face * 3 + 0]);
					vset.Add(mesh.FaceIndex[face * 3 + 1]);
					vset.Add(mesh.FaceIndex[face * 3 + 2]);

					int ei1 = -1, ei2 = -1;
					if (vset.Contains(p0) && vset.Contains(p1))
					{
						ev = v1 - v0;
						ei1 = p0;
						ei2 = p1;
					}
					if (vset.Contains(p1) && vset.Contains(p2))
					{
						ev = v2 - v1;
						ei1 = p1;
						ei2 = p2;
					}
					if (vset.Contains(p2) && vset.Contains(p0))
					{
						ev = v0 - v2;
						ei1 = p2;
						ei2 = p0;
					}

					var dn = n1 - n2;
					double d = n1.Cross(n2).Dot(ev);
					double l = ev.Length();
					// For unit normals |n1−n2|² = 2−2cosθ, so normals 90° apart give 2. Edges
					// whose bend test d is positive get 0, so only one bend direction is
					// penalised.
					double weight = dn.Dot(dn);
					if (d > 0)
						weight = 0;

					var edge = new EdgeRecord(ei1, ei2);

					if (!edgeNormalDiff.ContainsKey(edge))
						edgeNormalDiff.Add(edge, weight);
					if (!edgeLength.ContainsKey(edge))
						edgeLength.Add(edge, l);
				}

				// Faces with fewer than three neighbours record all three edge lengths, because
				// their boundary edges are never reached by the neighbour loop.
				if (mesh.AdjFF[i].Length != 3)
				{
					double l1 = (v0 - v1).Length();
					double l2 = (v1 - v2).Length();
					double l3 = (v2 - v0).Length();
					var v1v2 = new EdgeRecord(p0, p1);
					var v2v3 = new EdgeRecord(p1, p2);
					var v3v1 = new EdgeRecord(p2, p0);

					if (!edgeLength.ContainsKey(v1v2))
						edgeLength.Add(v1v2, l1);
					if (!edgeLength.ContainsKey(v2v3))
						edgeLength.Add(v2v3, l2);
					if (!edgeLength.ContainsKey(v3v1))
						edgeLength.Add(v3v1, l3);
				}
			}

			avgFaceArea = 0;
			for (int i = 0; i < fnum; i++)
			{
				faceArea[i] = mesh.ComputeFaceArea(i);
				faceNormal[i] = new Vector3d(mesh.FaceNormal, i * 3);
				faceCenter[i] = mesh.ComputeDualPosition(i);
                avgFaceArea += faceArea[i];
			}
			for (int i = 0; i < vnum; i++)
			{
				vertexPos[i] = new Vector3d(mesh.VertexPos, i * 3);
            }
            avgFaceArea /= fnum;

		}

		private DualGraphNode[] CreateDualNodes()
		{
			Program.OutputText("create dual nodes...", true);

			int fnum = mesh.FaceCount;
			// Leaves are appended in face order so treeNodes[i] is face i's leaf; WhatLevel and
			// PostProcess rely on this.
			var nodes = new DualGraphNode[fnum];


			for (int i = 0; i < fnum; i++)
			{
				nodes[i] = new DualGraphNode(mesh, i);
				treeNodes.Add(nodes[i].treeNode);

			}

			// Adjacency is filled in a second pass because nodes[adjnode] must already exist.
			for (int i = 0; i < fnum; i++)
			{
				var adjset = mesh.AdjFF[i];
				foreach (var adjnode in adjset)
				{
					nodes[i].adjNodes.Add(nodes[adjnode]);
				}
			}

			return nodes;
		}

		/// <summary>
		/// Finds each node's cheapest neighbour before inserting it. The strict &lt; keeps the
		/// first neighbour on ties. The face count is passed as count, so on large meshes the size
		/// gates in ComputeCollapseCost leave sphere and cylinder out at first.
		/// </summary>
		private PriorityQueue CreateQueue(DualGraphNode[] nodes)
		{
			Program.OutputText("create queue...", true);

			var Q = new PriorityQueue(nodes.Length);
			for (int i = 0; i < nodes.Length; i++)
			{
				var collapseCost = Double.MaxValue;
				foreach (DualGraphNode node2 in nodes[i].adjNodes)
				{
					PrimitiveType ptype;
					double cost = ComputeCollapseCost(nodes[i], node2, nodes.Length, out ptype);
					if (cost < collapseCost)
					{
						collapseCost = cost;
						nodes[i].collapseCost = cost;
						nodes[i].collapseTo = node2;
						nodes[i].collapseType = ptype;
					}
				}

				Q.Insert(nodes[i]);
			}

			return Q;
		}
		#endregion

		#region Main Loop
		private void MainLoop(PriorityQueue Q)
		{
			Program.OutputText("main loop...", true);

			int vnum = mesh.VertexCount;
			int fnum = mesh.FaceCount;

			int count = 0;

			while (Q.Count() > 1)
			{
				// The popped node n1 is absorbed into its partner n2 and leaves the queue; a node
				// with no partner is dropped without a merge.
				var n1 = Q.DeleteMin() as DualGraphNode;

				var n2 = n1.collapseTo;
				if (n2 != null)
				{
					// merge n1 to n2
					MergeNode(n2, n1);

					// update n2
					UpdateNodeCost(Q, n2, fnum - count);

					foreach (var node3 in n2.adjNodes)
					{
                        // Neighbours aimed at n2 or n1 are fully rescanned because their target
                        // changed. Others only test the enlarged n2 against their current best.
                        if (node3.collapseTo == n2 || node3.collapseTo == n1)
                        {
                            UpdateNodeCost(Q, node3, Q.Count());
                        }
                        else {
                            UpdateNodeCost(Q, node3, n2, Q.Count());
                        }
					}

					count++;

					if (count % 1000 == 0)
						Program.OutputText("" + count, true);
				} 
			}

            Program.OutputText("finish main loop...", true);
		}

		private void PostProcess(PriorityQueue Q)
		{
			Program.OutputText("postprocess...", true);

			var list = new List<DualGraphNode>();
			while (!Q.IsEmpty())
			{
				list.Add(Q.DeleteMin() as DualGraphNode);
			}
			remainDualNodes = list.ToArray();

            var fnum = mesh.FaceCount;

			// remainDualNodes is in queue order, so the root is taken from the cheapest remaining
			// node.
			rootTreeNode = remainDualNodes[0].treeNode;

			// assin index
			for (int i = 0; i < treeNodes.Count; i++)
				treeNodes[i].index = i;

			// assign parent
			for (int i = mesh.FaceCount; i < treeNodes.Count; i++)
			{
				treeNodes[i].child1.parent = treeNodes[i];
				treeNodes[i].child2.parent = treeNodes[i];
			}

			// Runs after indices and parents are set, because FindSegmentation records tree
			// indices in mapSegmentNode.
			DisplayLevel = options.NumofComponents;

			BFSTreeTravesal();


            // Writes each merge's cost in merge order, one per line, to cost.txt in the working
            // directory, replacing any earlier file.
            StreamWriter cmWriter = new StreamWriter("cost.txt");
            for (int i = fnum; i < treeNodes.Count; ++i)
            {
                cmWriter.WriteLine(treeNodes[i].collapseCost.ToString());
            }
            cmWriter.Close();
		}
        #endregion

        #region Graph Merging
        /// <summary>
        /// Called as MergeNode(survivor, absorbed). Sums add directly, because every accumulator is
        /// a sum over faces.
        /// </summary>
        private void MergeNode(DualGraphNode n1, DualGraphNode n2)
		{
			// merge n2 to n1
			n1.vertices.ChainWith(n2.vertices);
			n1.faces.ChainWith(n2.faces);

			n1.center += n2.center;
			n1.totArea += n2.totArea;
			n1.cov_v += n2.cov_v;
			n1.cov_c += n2.cov_c;
			n1.ATA += n2.ATA;
			n1.ATb += n2.ATb;

			// edges
			foreach (var edge in n2.edges)
			{
				if (n1.edges.Contains(edge))
					n1.edges.Remove(edge);
				else
					n1.edges.Add(edge);
			}

			// The new parent records the absorbed node's chosen primitive and cost.
			var treeNode = new PrimitiveTreeNode(n1.treeNode, n2.treeNode, n2.collapseType, n2.collapseCost);
			n1.treeNode = treeNode;
			treeNodes.Add(treeNode);

			// adjacency nodes
			foreach (var node in n2.adjNodes)
			{
				if (node != n1)
				{
					n1.adjNodes.Add(node);
					node.adjNodes.Add(n1);
				}

				node.adjNodes.Remove(n2);
			}


		}

		/// <summary>
		/// Full rescan of all neighbours, then Q.Update moves the node to match its new cost.
		/// </summary>
		private void UpdateNodeCost(PriorityQueue Q, DualGraphNode node, int count)
		{
			node.collapseTo = null;
			node.collapseCost = Double.MaxValue;

			foreach (var node2 in node.adjNodes)
			{
				PrimitiveType ptype;
				double cost = Double.MaxValue;
				cost = ComputeCollapseCost(node, node2, count, out ptype);

				if (cost < node.collapseCost)
                {
					node.collapseCost = cost;
					node.collapseTo = node2;
					node.collapseType = ptype;
				}
			}
			Q.Update(node);
		}

		/// <summary>
		/// Only replaces the current best if node2 is cheaper, so a cost increase toward node2 is
		/// not seen here.
		/// </summary>
		private void UpdateNodeCost(PriorityQueue Q, DualGraphNode node, DualGraphNode node2, int count)
		{
			PrimitiveType ptype;
			double cost = Double.MaxValue;
            cost = ComputeCollapseCost(node, node2, count, out ptype);
			if (cost < node.collapseCost)
			{
				node.collapseCost = cost;
				node.collapseTo = node2;
				node.collapseType = ptype;
			}

			Q.Update(node);
		}

		private double ComputeCollapseCost(DualGraphNode n1, DualGraphNode n2, int count, out PrimitiveType type)
		{
			// Plane needs count > 1; sphere and cylinder only run at count ≤ 5000 and boundary
			// length at ≤ 1000, where it otherwise adds 0.
			double costP = (count > 1) ? FitPlane(n1, n2) : Double.MaxValue;

			double costS = count <= 5000 ? FitSphere(n1, n2) : Double.MaxValue;

			double costC = count <= 5000 ? FitCylinder(n1, n2) : Double.MaxValue;

			double costB = BoundaryCost(n1, n2);

			double costBL = count <= 1000 ? BoundaryLengthCost(n1, n2) : 0;

			double cost = 0;

			// The plane error is scaled by 10 before comparison. For example, plane 0.02 becomes
			// 0.2, so a sphere at 0.15 beats it and a cylinder at 0.3.
			costP *= 10;

			// BoundaryCost is 0/0 when no shared edge has a normal-difference entry; that NaN is
			// treated as 0.
			if (Double.IsNaN(costB))
				costB = 0;
			if (Double.IsNaN(costBL))
				costBL = 0;


			if (costP <= costS && costP <= costC)
			{
				type = PrimitiveType.Plane;
				// The 1e-16 area term only breaks near-ties, favouring smaller merges; ties
				// between fits prefer plane, then sphere.
				cost = costP + (1e-16) * (n1.totArea + n2.totArea);
			}
			else if (costS <= costC)
			{
				type = PrimitiveType.Sphere;

				cost = costS + (1e-16) * (n1.totArea + n2.totArea);
			}
			else
			{
				type = PrimitiveType.Cylinder;
				cost = costC + (1e-16) * (n1.totArea + n2.totArea);
			}

			return cost + costB * options.BoundaryAngleWeight + costBL * options.BoundaryLengthWeight;
		}

		/// <summary>
		/// Scores a merge by how much convex hull volume the union adds over the nodes' stored hull
		/// volumes, with no primitive type.
		/// </summary>
		private double ComputeCollapseCost2(DualGraphNode n1, DualGraphNode n2, out PrimitiveType type)
		{
			type = PrimitiveType.Unknown;
			double conCost = ConcavityCost(n1, n2);
			double cost = conCost + (1e-16) * (n1.totArea + n2.totArea);
			return cost;
		}

		private double FitPlane(DualGraphNode n1, DualGraphNode n2)
		{
			double diff = 0;

			double totArea = n1.totArea + n2.totArea;
			Vector3d center = (n1.center + n2.center) / totArea;
			SymMatrix3d cov = n1.cov_v + n2.cov_v;
			cov -= new SymMatrix3d(center) * totArea;

			// The normal is the least-spread direction of the area-weighted vertex covariance
			// about the merged centroid; a null result means no usable direction.
			Vector3d normal = cov.GetMinEigenvector();
            if (normal.IsNull())
                return Double.MaxValue;

			Vector3d avgNormal = new Vector3d();
			foreach (int face in n1.faces)
				avgNormal += faceNormal[face] * faceArea[face];
			foreach (int face in n2.faces)
				avgNormal += faceNormal[face] * faceArea[face];


			// Flips the fitted normal toward the area-weighted face normals, so the error compares
			// like-facing vectors.
			if (normal.Dot(avgNormal) < 0)
			    normal *= -1;

			double c = normal.Dot(center);

			foreach (int face in n1.faces)
			{
				var area = faceArea[face];

				// cosine distance
				var hn = faceNormal[face] - normal;
				// |n_f − n|² = 2 − 2cosθ; a face tilted 60° from the plane adds its area × 1.
				double sina = hn.Dot(hn);

				diff += (sina) * area;
			}
			foreach (int face in n2.faces)
			{
				var area = faceArea[face];

				// cosine distance
				var hn = faceNormal[face] - normal;
				double sina = hn.Dot(hn);

				diff += (sina) * area;
			}

			return diff;
		}

		private double FitSphere(DualGraphNode n1, DualGraphNode n2)
		{
			double totArea = n1.totArea + n2.totArea;

			SymMatrix4d A = n1.ATA + n2.ATA;
			Vector4d b = n1.ATb + n2.ATb;

			// A singular system means no sphere can be solved, so the merge gets the maximum cost.
			if (!A.Invert())
				return Double.MaxValue;

			Vector4d x = A * b;
			Vector3d center = new Vector3d(x.x, x.y, x.z);
			// Recovers r² = w + |c|² from the linear form; a negative value means no real sphere.
			double ww = x.w + center.Dot(center);
			if (ww < 0)
				return Double.MaxValue;

			double r = Math.Sqrt(ww);

			double diff = 0;

			foreach (int face in n1.faces)
			{
				var area = faceArea[face];
				// hn is normal computed by position
				var hn = (faceCenter[face] - center).Normalize();

				// cosine distance
				var dn = faceNormal[face] - hn;
				double sina = dn.Dot(dn);

				diff += sina * area;
			}
			foreach (int face in n2.faces)
			{
				var area = faceArea[face];
				var hn = (faceCenter[face] - center).Normalize();

				// cosine distance
				var dn = faceNormal[face] - hn;
				double sina = dn.Dot(dn);

				diff += sina * area;
			}

			return diff;
		}

		private double FitCylinder(DualGraphNode n1, DualGraphNode n2)
		{
			double totArea = n1.totArea + n2.totArea;

			Vector3d center = (n1.center + n2.center) / totArea;

			SymMatrix3d cov = n1.cov_c + n2.cov_c;
			// The strongest direction of the bend tensor is taken as the cylinder axis dir1; dir2
			// and dir3 span the cross-section plane.
			Vector3d axis1 = cov.GetMaxEigenvector();
			Vector3d dir1 = axis1.Normalize();
			Vector3d axis2 = cov.GetMinEigenvector();
			Vector3d dir2 = axis2.Normalize();

			Vector3d dir3 = dir1.Cross(dir2);

			#region fit cylinder
			// Circle fit in (dir2, dir3) coordinates: x²+y² = 2ax + 2by + k, one row (2x, 2y, 1)
			// per face, weighted by area squared. The scalings below turn the raw sums into those
			// normal equations.
			SymMatrix3d A = new SymMatrix3d();
			Vector3d b = new Vector3d();
			foreach (int face in n1.faces)
			{
				double area = faceArea[face];
				Vector3d p = faceCenter[face] - center;

				double x = p.Dot(dir2);
				double y = p.Dot(dir3);
				double area2 = area * area;

				A.a += x * x * area2;
				A.b += x * y * area2;
				A.c += x * area2;
				A.d += y * y * area2;
				A.e += y * area2;
				A.f += area2;

				double r2 = (x * x + y * y) * area2;
				b.x += x * r2;
				b.y += y * r2;
				b.z += r2;
			}
			foreach (int face in n2.faces)
			{
				double area = faceArea[face];
				Vector3d p = faceCenter[face] - center;

				double x = p.Dot(dir2);
				double y = p.Dot(dir3);
				double area2 = area * area;

				A.a += x * x * area2;
				A.b += x * y * area2;
				A.c += x * area2;
				A.d += y * y * area2;
				A.e += y * area2;
				A.f += area2;

				double r2 = (x * x + y * y) * area2;
				b.x += x * r2;
				b.y += y * r2;
				b.z += r2;
			}
			A.a *= 4;
			A.b *= 4;
			A.c *= 2;
			A.d *= 4;
			A.e *= 2;
			b.x *= 2;
			b.y *= 2;


			// Ax=b
			if (!A.Invert())
				return Double.MaxValue;
			Vector3d x = A * b;

			// r² = k + a² + b² from the fitted circle, and newCenter is the circle centre moved
			// back to 3D on the axis.
			double ww = x.z + x.x * x.x + x.y * x.y;
			if (ww < 0)
				return Double.MaxValue;

			double r = Math.Sqrt(ww);
			Vector3d newCenter = center + dir2 * x.x + dir3 * x.y;
			#endregion

			#region Compute Error
			double diff = 0;
			foreach (int face in n1.faces)
			{
				double area = faceArea[face];
				Vector3d pp = faceCenter[face] - newCenter;
				// Projects the face centre onto the axis line, so the face's expected normal
				// points radially away from the axis.
				Vector3d circleCenter = pp.Dot(dir1) * dir1 + newCenter;

				// hn is normal computed by position
				var hn = (faceCenter[face] - circleCenter).Normalize();

				// cosine distance
				var dn = faceNormal[face] - hn;
				double cos = dn.Dot(dn);

				diff += cos * area;

			}
			foreach (int face in n2.faces)
			{
				double area = faceArea[face];
				Vector3d pp = faceCenter[face] - newCenter;
				Vector3d circleCenter = pp.Dot(dir1) * dir1 + newCenter;

				// hn is normal computed by position
				var hn = (faceCenter[face] - circleCenter).Normalize();

				// cosine distance
				var dn = faceNormal[face] - hn;
				double cos = dn.Dot(dn);

				diff += cos * area;
			}
			#endregion

			return diff;
		}

		private double ConcavityCost(DualGraphNode n1, DualGraphNode n2)
		{
			var vSet = n1.vertices.Concat(n2.vertices);
			var combinedHull = new ConvexHull(vertexPos, vSet);

			double vCost = combinedHull.Volume - (n1.convexHullVolume + n2.convexHullVolume);

			return vCost;
		}

		private double BoundaryCost(DualGraphNode n1, DualGraphNode n2)
		{
			double diff = 0;
			double sum = 0;

			// Only edges shared by both clusters count, and edges without a normal-difference
			// entry are skipped.
			var set = n1.edges.Intersect(n2.edges);

			foreach (var edge in set)
			{
				if (edgeNormalDiff.ContainsKey(edge))
				{
					double l = edgeLength[edge];

					diff += edgeNormalDiff[edge] * l;
					sum += l;
				}
			}


			// Length-weighted mean edge weight times the combined area. Shared edges of length 1
			// and 3 with weights 2 and 0 give (2·1 + 0·3)/4 = 0.5 × area.
			return diff / sum * (n1.totArea + n2.totArea);
		}

		private double BoundaryLengthCost(DualGraphNode n1, DualGraphNode n2)
		{
			// Sums the lengths of edges found in only one cluster, which is the merged region's
			// perimeter, and squares it; a perimeter of 4 gives 16.
			double diff = 0;
			foreach (var edge in n1.edges)
			{
                if (!n2.edges.Contains(edge))
                    diff += edgeLength[edge];
			}
			foreach (var edge in n2.edges)
			{
                if (!n1.edges.Contains(edge))
                    diff += edgeLength[edge];
			}

            return diff * diff;
		}

		#endregion

		#region Create Segmentation
        /// <summary>
        /// Sets levels by breadth-first passes from the root. Children take the level of the pass
        /// that finds them, so the root's children share level 0 with the root and depth d ≥ 1 gets
        /// d − 1. The set stops a node being queued twice.
        /// </summary>
        private void BFSTreeTravesal()
		{
			if (rootTreeNode == null)
				return;

			int level = 0;

			var nextLevel = new Queue<PrimitiveTreeNode>();
			nextLevel.Enqueue(rootTreeNode);
			rootTreeNode.level = level;
			do
			{
				var toChildren = new Set<PrimitiveTreeNode>();

				while (nextLevel.Count > 0)
				{
					var node = nextLevel.Dequeue();

					// has 2 children
					if (node.child1 != null) toChildren.Add(node.child1);
					if (node.child2 != null) toChildren.Add(node.child2);
				}

				// go to children
				foreach (var child in toChildren)
				{
					nextLevel.Enqueue(child);
					child.level = level;
				}

				level++;
			} while (nextLevel.Count != 0);

			Program.OutputText("totoal tree level: " + level, true);
		}

		private int[][] FindSegmentation()
		{
			if (treeNodes == null)
				return null;

			int N = treeNodes.Count;

			var segments = new List<int[]>();
			// create segmentation

			// clear map
			mapSegmentNode.Clear();
			foreach (var treenode in treeNodes)
				treenode.flag = false;

			int counter = 0;

			// Scanning down from index N − displayLevel, each unflagged node is a cut subtree
			// root, since ancestors have higher indices. With 7 tree nodes and level 2, it starts
			// at index 5.
			for (int i = N - displayLevel; i >= 0; i--)
			{
				if (treeNodes[i].flag == false)
				{
					var faceIndex = new List<int>();
					var nextLevel = new Queue<PrimitiveTreeNode>();
					nextLevel.Enqueue(treeNodes[i]);

					while (nextLevel.Count > 0)
					{
						var node = nextLevel.Dequeue();
						node.flag = true;
						// Leaves contribute their face; merged nodes hand both children to the
						// queue.
						if (node.faceIndex != null)
						{
							foreach (int ind in node.faceIndex)
								faceIndex.Add(ind);
						}
						else
						{
							nextLevel.Enqueue(node.child1);
							nextLevel.Enqueue(node.child2);
						}
					}

					// The tree index is recorded so later splits know which node to open.
					mapSegmentNode.Add(counter++, i);

					segments.Add(faceIndex.ToArray());
				}
			}

			return segments.ToArray();
		}

		/// <summary>
		/// Collects the leaf faces under each child of the node, child1 into segment1 and child2
		/// into segment2; the node must have children.
		/// </summary>
		private void SplitNode(int nodeIndex, out int[] segment1, out int[] segment2)
		{
			segment1 = segment2 = null;
			int child1 = treeNodes[nodeIndex].child1.index;
			int child2 = treeNodes[nodeIndex].child2.index;

			int[] children = new int[] { child1, child2 };
			// flag
			for (int i = 0; i < 2; ++i)
			{
				PrimitiveTreeNode node = treeNodes[children[i]];
				node.flag = false;
			}


			for (int i = 0; i < 2; i++)
			{
				PrimitiveTreeNode treenode = treeNodes[children[i]];
				// if the node has not been visit before
				if (treenode.flag == false)
				{
					var faceIndex = new List<int>();
					var nextLevel = new Queue<PrimitiveTreeNode>();
					nextLevel.Enqueue(treenode);

					while (nextLevel.Count > 0)
					{
						var node = nextLevel.Dequeue();
						node.flag = true;
						if (node.faceIndex != null)
						{
							foreach (int ind in node.faceIndex)
								faceIndex.Add(ind);
						}
						else
						{
							nextLevel.Enqueue(node.child1);
							nextLevel.Enqueue(node.child2);
						}
					}

					if (i == 0)
						segment1 = faceIndex.ToArray();
					else
						segment2 = faceIndex.ToArray();
				}
			}
		}
        #endregion

        #region MeshView.IMeshDisplay
        public unsafe void Display()
		{
			if (segmentation == null)
				return;

			Gl.glShadeModel(Gl.GL_FLAT);

			Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
			Gl.glEnable(Gl.GL_LIGHTING);
			Gl.glEnable(Gl.GL_NORMALIZE);
			// Flat shading with lighting draws each face with one normal, so facets and segment
			// colours stay distinct.
			Random random = new Random(0);

			Mesh mesh1 = this.mesh;

			// fixed pins the arrays, so the pointers passed to the GL calls stay valid while the
			// loops run.
			fixed (double* pPos = mesh1.VertexPos)
			{
				fixed (double* pNormal = mesh1.FaceNormal)
				{
					fixed (int* pIndex = mesh1.FaceIndex)
					{
						int c = 0;
				        for(int s = 0; s < segmentation.Length; ++s)
				        {
				            // Colours are chosen by segment index and cycle through 33 entries, so
				            // segments 0 and 33 share a colour.
				            System.Drawing.Color color = Program.ColorMall[c % 33];
				            Gl.glColor3ub(color.R, color.G, color.B);
				            Gl.glBegin(Gl.GL_TRIANGLES);
				            foreach (int faceI in segmentation[s])
				            {
					            int fi = faceI * 3;
					            Gl.glNormal3dv(new IntPtr(pNormal + fi));
					            Gl.glVertex3dv(new IntPtr(pPos + pIndex[fi + 0] * 3));
					            Gl.glVertex3dv(new IntPtr(pPos + pIndex[fi + 1] * 3));
					            Gl.glVertex3dv(new IntPtr(pPos + pIndex[fi + 2] * 3));
				            }
				            Gl.glEnd();
				            c++;
				        }
					}
				}
			}

			// Lighting is turned off again after drawing; the shade model and polygon mode are
			// left as set.
			Gl.glDisable(Gl.GL_LIGHTING);
		}

		public void SetData() { }
        #endregion
    }
}
