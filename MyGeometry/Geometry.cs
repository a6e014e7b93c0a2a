#region FormattingPreferences
// vim: set expandtab ts=4 sw=4: //
#endregion
#region References
using System;
using System.Collections.Generic;
#endregion
namespace MyGeometry
{
#region draw face
	/// <summary>
	/// Holds one planar polygon twice, as world vertices and as local vertices in the current
	/// coordinate frame. For each copy it keeps a centre, a unit normal and, for the local copy,
	/// three axes. It also keeps a 4×n homogeneous matrix of the world vertices and projected
	/// screen points with their mean depth.
	/// </summary>
	public class Face
	{
		public List<Vertex3> vertices = new List<Vertex3>();
		public List<Vertex3> currVertices = new List<Vertex3>();
		public Vector3d normal, currNormal;
		public int index;
		public int verticesNum;
		public Vector3d center, currCenter;
		public MatrixNd mat;
		/// <summary>
		/// Local axes of the face, rebuilt by getCurrCoord: index 0 points from vertex 0 toward
		/// currCenter, index 2 is currNormal, and index 1 is their cross product.
		/// </summary>
		public Vector3d[] currCoord = new Vector3d[3];
		public Matrix3d H = new Matrix3d();
		public double depth = 0;
		public List<Vertex3> screenCoord = new List<Vertex3>();
		public Vector3d centroid = new Vector3d(0.0, 0.0, 0.0);

		/// <summary>
		/// The Vertex3 objects themselves are shared with the caller, so later in-place edits
		/// through either list show up in both places. pnts needs at least two points, and currPnts
		/// at least as many as pnts.
		/// </summary>
		public Face(List<Vertex3> pnts, List<Vertex3> currPnts, int indFace)
		{
			for (int i = 0; i < pnts.Count; i++)
			{
				vertices.Add (pnts [i]);
				currVertices.Add (currPnts [i]);
			}
			this.index = indFace;
			int centerInd = pnts.Count / 2;
			// The midpoint of vertex 0 and the vertex halfway round gives the true centre only for
			// a parallelogram. For 4 points centerInd is 2, so the centre is the midpoint of the
			// diagonal from v0 to v2.
			center = (pnts[0].vertexCoord + pnts[centerInd].vertexCoord) / 2f;
			currCenter = (currPnts[0].vertexCoord + currPnts[centerInd].vertexCoord) / 2f;
			verticesNum = vertices.Count;
			// The normals must exist before getCurrCoord, which reads currNormal and currCenter.
			ComputeFaceNormal ();
			getCurrCoord();
			for (int i = 0; i < verticesNum; i++) {
				// New Vertex3 objects, so screen positions written by setScreen never move the
				// geometry.
				screenCoord.Add (new Vertex3 (pnts [i].vertexCoord));
			}
			// Each column is one vertex in homogeneous form (x, y, z, 1), ready for 4×4
			// transforms.
			double[,] matX = new double[4, verticesNum];
			for (int i = 0; i < verticesNum; i++){
				matX [0, i] = vertices [i].vertexCoord.x;
				matX [1, i] = vertices [i].vertexCoord.y;
				matX [2, i] = vertices [i].vertexCoord.z;
				matX [3, i] = 1.0;
			}
			mat = new MatrixNd (matX, 4, verticesNum);
		}

		/// <summary>
		/// Same as the other constructor, but also stores the centroid of the enclosing shape.
		/// </summary>
		public Face(List<Vertex3> pnts, List<Vertex3> currPnts, int indFace, Vector3d shapeCentroid){
			for (int i = 0; i < pnts.Count; i++)
			{
				vertices.Add (pnts [i]);
				currVertices.Add (currPnts [i]);
			}
			this.index = indFace;
			int centerInd = pnts.Count / 2;
			center = (pnts[0].vertexCoord + pnts[centerInd].vertexCoord) / 2f;
			currCenter = (currPnts[0].vertexCoord + currPnts[centerInd].vertexCoord) / 2f;
			verticesNum = vertices.Count;
			centroid = shapeCentroid;
			ComputeFaceNormal ();
			getCurrCoord();
			for (int i = 0; i < verticesNum; i++)
				screenCoord.Add (new Vertex3 (pnts [i].vertexCoord));
			double[,] matX = new double[4, verticesNum];
			for (int i = 0; i < verticesNum; i++){
				matX [0, i] = vertices [i].vertexCoord.x;
				matX [1, i] = vertices [i].vertexCoord.y;
				matX [2, i] = vertices [i].vertexCoord.z;
				matX [3, i] = 1.0;
			}
			mat = new MatrixNd (matX, 4, verticesNum);
		}

		public void ComputeFaceNormal()
		{
			verticesNum = vertices.Count;
			// The normal is the cross product of edge v0→v1 with edge v0→v(n−1), normalized. Its
			// direction therefore follows the order of the vertices around the face.
			Vector3d v1 = vertices[1].vertexCoord - vertices[0].vertexCoord;
			Vector3d v2 = vertices[verticesNum - 1].vertexCoord - vertices[0].vertexCoord;
			Vector3d crossSum = v1.Cross(v2);
			crossSum = crossSum.Normalize();
			normal = new Vector3d(crossSum.x, crossSum.y, crossSum.z);
			// localCoordSys
			v1 = currVertices[1].vertexCoord - currVertices[0].vertexCoord;
			v2 = currVertices[verticesNum - 1].vertexCoord - currVertices[0].vertexCoord;
			crossSum = v1.Cross(v2);
			crossSum = crossSum.Normalize();
			currNormal = new Vector3d(crossSum.x, crossSum.y, crossSum.z);
		}

		/// <summary>
		/// Rewrites the existing matrix in place. It assumes verticesNum has not grown since mat
		/// was built.
		/// </summary>
		public void updateMatrix(){
			for (int i = 0; i < verticesNum; i++){
				this.mat [0, i] = vertices [i].vertexCoord.x;
				this.mat [1, i] = vertices [i].vertexCoord.y;
				this.mat [2, i] = vertices [i].vertexCoord.z;
				this.mat [3, i] = 1.0;
			}
		}

		/// <summary>
		/// Copies coordinates into the existing Vertex3 objects rather than replacing them, so
		/// shapes and faces that share those objects move too. pnts must not be longer than this
		/// face's vertex lists.
		/// </summary>
		public void updateVertices(List<Vertex3> pnts, List<Vertex3> currPnts){ // in appliction it must be parallelogram
			for (int i = 0; i < pnts.Count; i++)
			{
				this.vertices [i].vertexCoord.x = pnts [i].vertexCoord.x;
				this.vertices [i].vertexCoord.y = pnts [i].vertexCoord.y;
				this.vertices [i].vertexCoord.z = pnts [i].vertexCoord.z;
				this.currVertices[i].vertexCoord.x = currPnts[i].vertexCoord.x;
				this.currVertices[i].vertexCoord.y = currPnts[i].vertexCoord.y;
				this.currVertices[i].vertexCoord.z = currPnts[i].vertexCoord.z;
			}
			int centerInd = pnts.Count / 2;
			center = (pnts [0].vertexCoord + pnts [centerInd].vertexCoord) / 2f;
			currCenter = (currPnts [0].vertexCoord + currPnts [centerInd].vertexCoord) / 2f;
			ComputeFaceNormal ();
			verticesNum = vertices.Count;
			updateMatrix ();
			getCurrCoord();
		}

		/// <summary>
		/// Recomputes the derived data after the shared vertices have been moved directly, as
		/// moveShapes does.
		/// </summary>
		public void updateVertices2(){ // in appliction it must be parallelogram
			int centerInd = verticesNum / 2;
			center = (vertices [0].vertexCoord + vertices [centerInd].vertexCoord) / 2f;
			currCenter = (currVertices [0].vertexCoord + currVertices [centerInd].vertexCoord) / 2f;
			ComputeFaceNormal ();
			updateMatrix ();
			getCurrCoord();
		}

		public void updateLocalInfo(MatrixNd newMat)
		{
			for (int i = 0; i < verticesNum; i++)
			{
				// Divides by w to leave homogeneous form, e.g. the column (2, 4, 6, 2) becomes (1,
				// 2, 3). A w of zero would yield infinities.
				currVertices[i].vertexCoord.x = newMat[0, i] / newMat[3, i];
				currVertices[i].vertexCoord.y = newMat[1, i] / newMat[3, i];
				currVertices[i].vertexCoord.z = newMat[2, i] / newMat[3, i];
			}
			Vector3d v1 = currVertices[1].vertexCoord - currVertices[0].vertexCoord;
			Vector3d v2 = currVertices[currVertices.Count - 1].vertexCoord - currVertices[0].vertexCoord;
			Vector3d crossSum = v1.Cross(v2);
			crossSum = crossSum.Normalize();
			currNormal = new Vector3d(crossSum.x, crossSum.y, crossSum.z);
			int centerInd = currVertices.Count / 2;
			currCenter = (currVertices[0].vertexCoord + currVertices[centerInd].vertexCoord) / 2f;
			getCurrCoord ();
		}

		public void getCurrCoord()
		{ // these are the right-handed axises
			this.currCoord [0] = (currCenter - currVertices [0].vertexCoord).Normalize ();
			this.currCoord [2] = currNormal;
			this.currCoord [1] = currCoord[0].Cross (currCoord [2]).Normalize ();
		}

		/// <summary>
		/// screenPos needs at least verticesNum entries; depth becomes the mean of their z values.
		/// </summary>
		public void setScreen(Vector3d[] screenPos)
		{
			double depthSum = 0.0;
			for (int i = 0; i < verticesNum; i++)
			{
				screenCoord[i].vertexCoord.x = screenPos[i].x;
				screenCoord[i].vertexCoord.y = screenPos[i].y;
				screenCoord[i].vertexCoord.z = screenPos[i].z;
				depthSum += screenPos[i].z;
			}
			depth = depthSum / verticesNum;
		}
	}	
#endregion
	
#region shapes
	/// <summary>
	/// Starts as a single flat base face; ReShapes then extrudes it into a prism with a top face
	/// and one quad side face per base edge.
	/// </summary>
	public class Shapes {
		public List<Face> faces = new List<Face>();
		public int faceNum;
		public List<Vertex3> vertices = new List<Vertex3>();
		public int vertexNum;
		public List<Vertex3> currVertices = new List<Vertex3>();
		public int index;
		public Vector3d centroid = new Vector3d(0.0, 0.0, 0.0);
		public List<int> components = new List<int> ();

		public Shapes(List<Vertex3> pnts, List<Vertex3> currPnts, int indBuild) {
			for (int i = 0; i < pnts.Count; i++)
			{
				vertices.Add(pnts[i]);
				currVertices.Add(currPnts[i]);
			}
			vertexNum = pnts.Count;
			// Face 0 shares the shape's Vertex3 objects, so moving vertices through it also moves
			// the shape's vertices.
			faces.Add(new Face(vertices, currVertices, 0));
			faceNum = 1;
			this.index = indBuild;
		}

		/// <summary>
		/// Appends tmp top vertices, offset by liftDist along the base normal, at indices tmp to
		/// 2·tmp−1. It then adds the top as face 1 and the sides as faces 2 to tmp+1. Calling it
		/// again would extrude from faces[0] using the enlarged vertexNum.
		/// </summary>
		public void ReShapes(double liftDist){// this function is responsible for extrusion operation
			int tmp = this.vertexNum;
			this.vertexNum *= 2;
			List<Vertex3> tmpVertices = new List<Vertex3> (), tmpCurVertices = new List<Vertex3> ();
			for (int vi = 0; vi < tmp; vi++)
			{ // update vertices
				var translatei = vertices[vi].vertexCoord + liftDist * faces[0].normal;
				Vertex3 currPntTop = new Vertex3(translatei);
				vertices.Add(currPntTop);
				tmpVertices.Add (currPntTop);
				var currTranslatei = currVertices[vi].vertexCoord + liftDist * faces[0].currNormal;
				Vertex3 currLocalPntTop = new Vertex3(currTranslatei);
				currVertices.Add(currLocalPntTop);
				tmpCurVertices.Add (currLocalPntTop);
			}
			// Runs after vertexNum is doubled and the top vertices are added, so it averages all
			// 2·tmp points.
			computeCentroid ();
			faces.Add (new Face(tmpVertices, tmpCurVertices, 1));
			// update faces
			for (var fi = 0; fi < tmp; fi++) {
				// Quad order is bottom i, bottom i+1, top i+1, top i, which keeps the winding
				// consistent for the normal. For tmp = 4 and fi = 3 this gives {3, 0, 4, 7},
				// wrapping back to the first edge.
				int[] vesInd = new int[4] { fi, (fi + 1) % tmp, tmp + (fi + 1 + tmp) % tmp, tmp + (fi + tmp) % tmp };
				List<Vertex3> newFacePnts = new List<Vertex3> ();
				for (int t = 0; t < 4; t++)
					newFacePnts.Add (this.vertices [vesInd[t]]);
				List<Vertex3> currNewFacePnts = new List<Vertex3> ();
				for (int t = 0; t < 4; t++)
					currNewFacePnts.Add (this.currVertices [vesInd[t]]);
				faces.Add (new Face(newFacePnts, currNewFacePnts, fi + 2));
			}
			faceNum = tmp + 2;
		} // reShapes end

		public void moveShapes(double liftDist, int indexFace, Vector3d direction, Vector3d localDirection){
			double close2zero = 0.00001;
			// A direction whose components all have magnitude below 1e-5 counts as zero, and the
			// face's own normals are used instead.
			if (Math.Abs (direction.x) < close2zero && Math.Abs (direction.y) < close2zero && Math.Abs (direction.z) < close2zero) { // direction with normal if direction is zero vector
				direction = faces [indexFace].normal;
				localDirection = faces [indexFace].currNormal;
			}
			for (int vi = 0; vi < faces[indexFace].verticesNum; vi++)
			{ // update vertices
				faces[indexFace].vertices[vi].vertexCoord += liftDist * direction;
				faces[indexFace].currVertices[vi].vertexCoord += liftDist * localDirection;
			}
			// Every face's centre, normal, matrix and axes are refreshed, since neighbouring faces
			// share the moved vertices.
			for (int fi = 0; fi < faces.Count; fi++)
				faces [fi].updateVertices2 ();
		} 

		/// <summary>
		/// Adds the first vertexNum vertices onto the current centroid value and divides the total
		/// by vertexNum.
		/// </summary>
		public void computeCentroid(){
			for (int i = 0; i < vertexNum; i++)
				centroid += vertices [i].vertexCoord;
			centroid /= vertexNum;

		}
	}

#endregion

}
