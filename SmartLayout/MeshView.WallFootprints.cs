/*
 * Builds and edits the flat footprints of straight walls on each floor so that walls meeting at a
 * shared point get matching corner vertices instead of overlapping boxes. Walls on a floor are
 * handled in list order. For each wall, NewVertices asks SearchNeighbors which walls touch each
 * end, RenewWall turns that answer into corner points and writes the shared corners into
 * neighbouring walls' cuboids, and a new Cuboid is built from the result. The newed array, with
 * two slots per wall and reset per floor, carries state between walls: 1 means a neighbour already
 * wrote that end's corners, and 3 means that end must take the three-corner form. DeleteOpenWalls
 * removes walls flagged open and rebuilds the rest, AddSideWallPlanes caps free wall ends, and
 * UpdateRelatedWall drags one endpoint and shifts the matching footprint vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tao.OpenGl;
using Tao.Platform.Windows;
using MyGeometry;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Moves endpoint p of wall ind on the active floor to newv along one axis. Only walls
        /// running along x or y are handled; any other direction returns with nothing changed.
        /// update is the axis scaled by the change: direction (1,0,0) or (-1,0,0), old x 2 and
        /// newv 5 give (3,0,0).
        /// </summary>
        public void UpdateRelatedWall(int ind, int p, Vector3d direction, double newv)
        {
            // A null currTransformation falls back to the identity so the transformed vertices can
            // still be refreshed further down.
            var transformation = (currTransformation == null) ?
                Matrix4d.IdentityMatrix() : currTransformation;
            int d = -1;
            // Absolute values make update point along +x or +y whatever the sign of direction; the
            // sign of the move comes from the scale applied below.
            Vector3d update = new Vector3d(Math.Abs(direction.x), Math.Abs(direction.y), 0);
            // The wall counts as running along x when the y part of direction is under thresh, and
            // along y when the x part is; a diagonal wall leaves d at -1.
            if (Math.Abs(direction.y) < thresh)
                d = 0;
            else if (Math.Abs(direction.x) < thresh)
                d = 1;
            else
            {
                // Diagonal walls are left untouched, endpoint included.
                return;
            }

            if (d == 0)
            {
               // The change is measured against the old coordinate, so it has to be taken before
               // the next line overwrites it; in the other order update would always scale to
               // zero.
               update *= newv - walls[activeFloor][ind].endPoints[p].Coord.x;
                walls[activeFloor][ind].endPoints[p].Coord.x = newv;
            }
            else
            {
               update *= newv - walls[activeFloor][ind].endPoints[p].Coord.y;
                walls[activeFloor][ind].endPoints[p].Coord.y = newv;
            }

            // The footprint vertices nearer end p than the other end shift by update; those at
            // the other end stay with it. Upper vertices, transformed vertices and the plane are
            // then refreshed from the moved footprint.
            Vector3d far = walls[activeFloor][ind].endPoints[1 - p].Coord;
            // endPoints[p] has already moved, so subtracting update gives its old position, and
            // span is the wall's old vector from the far end to end p.
            Vector3d span = walls[activeFloor][ind].endPoints[p].Coord - update - far;
            // A vertex counts as near end p when its projection on span passes the midpoint: far
            // (0,0,0) and old p (4,0,0) give span.Dot(span) 16, so a vertex at x 3 scores 12 > 8
            // and moves, while one at x 1 scores 4 and stays.
            for(int i=0;i<walls[activeFloor][ind].cuboid.planeVertices.Count; i++)
                if ((walls[activeFloor][ind].cuboid.planeVertices[i].Coord - far).Dot(span) > span.Dot(span) / 2)
                    walls[activeFloor][ind].cuboid.planeVertices[i].Coord += update;
            walls[activeFloor][ind].cuboid.UpdateUpperVertices();
            walls[activeFloor][ind].cuboid.UpdateCurrVertices(transformation);
            walls[activeFloor][ind].cuboid.UpdatePlane();

            // The signed length of the wall along its direction drops below thresh once end 1
            // reaches or passes end 0 on that axis: with direction (1,0,0) and ends at x 0 and 4
            // the value is 4, and dragging end 1 to x 0 makes it 0.
            if ((walls[activeFloor][ind].endPoints[1].Coord - walls[activeFloor][ind].endPoints[0].Coord).Dot(walls[activeFloor][ind].direction) < thresh)
            {
                // Each wall index is recorded once; relatedVerts gets the wall's other endpoint at
                // the matching position, so the two lists are read as pairs by index.
                if (deleteVertex.IndexOf(ind) == -1)
                {
                    relatedVerts.Add(walls[activeFloor][ind].endPoints[1 - p]);
                    deleteVertex.Add(ind);
                }
            }
            else
            {
                if (deleteVertex.IndexOf(ind) != -1)
                {
                    // The entry in relatedVerts is located through deleteVertex, so it has to be
                    // removed before ind leaves deleteVertex on the next line.
                    relatedVerts.RemoveAt(deleteVertex.IndexOf(ind));
                    deleteVertex.Remove(ind);
                }
            }

        }


        /// <summary>
        /// Linear search for the first vertex whose Euclidean distance to v is under thresh;
        /// returns -1 when none is that close, which includes an empty list.
        /// </summary>
        public int FindVertexIndex(List<Vector3d> vertices, Vector3d v)
        {
            int ind = -1;

            for (int i = 0; i < vertices.Count; i++)
            {
                if ((v - vertices[i]).Length() < thresh)
                {
                    ind = i;
                    // Breaking here keeps the first match when several vertices lie within thresh
                    // of v.
                    break;
                }
            }

            return ind;
        }
        /// <summary>
        /// Rebuilds every wall cuboid on every floor. cuboids[i] is replaced, so any other cuboids
        /// held for that floor are dropped, and newed gets two zeroed slots per wall: 2j for end 0
        /// and 2j+1 for end 1.
        /// </summary>
        public void BuildWallWithoutOverlap()
        {
            for (int i = 0; i < numFloor; i++)
            {
                cuboids[i] = new List<Cuboid>();
                newed = new int[walls[i].Count * 2];

                // Walls go in index order because each call may write shared corners into later
                // walls and flag them in newed; the later wall then reuses those corners instead
                // of computing its own.
                for (int j = 0; j < walls[i].Count; j++)
                {
                    NewVertices(i, j);
                }
            }
        }
        /// <summary>
        /// Removes walls flagged open from every floor, records their endpoints in jointVertices
        /// tagged with the floor index, rebuilds the remaining wall cuboids and keeps the floor's
        /// other cuboids after them.
        /// </summary>
        public void DeleteOpenWalls()
        {
            List<Cuboid> originalCuboids;
            // jointVertices is replaced on each call, so it holds only endpoints of walls removed
            // by this call.
            jointVertices = new List<Pair<Vector3d, int>>();
            for (int i= 0; i < numFloor; i++)
            {
                originalCuboids = new List<Cuboid>();
                // wallCount is taken before any removal; cuboids past this index are treated as
                // not belonging to walls and are carried over below.
                int wallCount = this.walls[i].Count;
                for (int j = 0; j < walls[i].Count; j++)
                {
                    if(walls[i][j].open)
                    {
                        // Both endpoints are recorded before the wall leaves the list.
                        jointVertices.Add(new Pair<Vector3d, int>(new Vector3d(walls[i][j].endPoints[0].Coord), i));
                        jointVertices.Add(new Pair<Vector3d, int>(new Vector3d(walls[i][j].endPoints[1].Coord), i));

                        // Each room drops index j and lowers every higher index by one, so its
                        // entries keep naming the same walls after RemoveAt shifts the list: a
                        // room holding 2, 5, 7 with j 5 ends up holding 2, 6.
                        for (int k = 0; k < recRooms[i].Count; k++)
                        {
                            recRooms[i][k].wallIndices.Remove(j);
                            for (int l = 0; l < recRooms[i][k].wallIndices.Count; l++)
                                if (recRooms[i][k].wallIndices[l] > j)
                                    recRooms[i][k].wallIndices[l]--;
                        }

                        this.walls[i].RemoveAt(j);

                        // Stepping back revisits slot j, which now holds the wall that followed
                        // the removed one; without it the second of two adjacent open walls would
                        // be skipped.
                        j--;
                    }
                }
                // Uses the count from before removal: with 5 walls at first and 7 cuboids, entries
                // 5 and 6 are kept.
                for (int j = wallCount; j < this.cuboids[i].Count; j++)
                    originalCuboids.Add(this.cuboids[i][j]);

                // The wall cuboids are rebuilt with fresh newed state and the kept cuboids are
                // appended afterwards, so one cuboid per remaining wall again comes first, in wall
                // order.
                cuboids[i] = new List<Cuboid>();
                newed = new int[walls[i].Count * 2];

                for (int j = 0; j < walls[i].Count; j++)
                {
                    NewVertices(i, j);
                }
                for (int j = 0; j < originalCuboids.Count; j++)
                {
                    cuboids[i].Add(originalCuboids[j]);
                }

                // Side wall planes are built only when floor i has no list yet; an existing list
                // for this floor is not rebuilt after walls were removed.
                if ((sideWallPlanes == null)||(sideWallPlanes.Count<i+1))
                {
                    if (sideWallPlanes == null)
                        sideWallPlanes = new List<List<Plane>>();
                    this.sideWallPlanes.Add(new List<Plane>());
                    AddSideWallPlanes(i);
                }
            }
        }

        /// <summary>
        /// Replaces floor f's side wall planes with one upright quad per free wall end, meaning
        /// vertexType 3, which RenewWall sets when no neighbour touches that end. sideWallPlanes
        /// must already have an entry at index f, since that entry is assigned rather than added.
        /// </summary>
        public void AddSideWallPlanes(int f)
        {
            sideWallPlanes[f] = new List<Plane> ();
            for (int k = 0; k < this.walls[f].Count; k++)
            {
                if (walls[f][k].vertexType[0] == 3)
                {
                    //no vertex before [0]
                    //a single wall around
                    List<Vertex> vs = new List<Vertex>();
                    // End 0's corners are the first two footprint vertices, because RenewWall
                    // lists end 0 first.
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[0]));
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[1]));
                    // The top corners are the base corners raised along +z by the cuboid's height;
                    // the order base 0, base 1, top 1, top 0 walks round the quad's edge.
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[1].Coord + new Vector3d(0, 0, 1) * this.walls[f][k].cuboid.height));
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[0].Coord + new Vector3d(0, 0, 1) * this.walls[f][k].cuboid.height));
                    sideWallPlanes[f].Add(new Plane(vs, vs));
                    // wallInd ties the plane just added, the last in the list, back to wall k.
                    sideWallPlanes[f][sideWallPlanes[f].Count - 1].wallInd = k;
                }
                // A wall that is free at both ends gets two planes.
                if (walls[f][k].vertexType[1] == 3)
                {
                    //no vertex after [1]
                    //a single wall around
                    List<Vertex> vs = new List<Vertex>();
                    // With a free end 1 that end has exactly two corners, which sit at the end of
                    // the footprint list.
                    int pvCount = this.walls[f][k].cuboid.planeVertices.Count;
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[pvCount - 2]));
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[pvCount - 1]));
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[pvCount - 1].Coord + new Vector3d(0, 0, 1) * this.walls[f][k].cuboid.height));
                    vs.Add(new Vertex(this.walls[f][k].cuboid.planeVertices[pvCount - 2].Coord + new Vector3d(0, 0, 1) * this.walls[f][k].cuboid.height));
                    
                    sideWallPlanes[f].Add(new Plane(vs, vs));
                    sideWallPlanes[f][sideWallPlanes[f].Count - 1].wallInd = k;
                }
                
            }
        }

        /// <summary>
        /// Builds wall i's cuboid on the given floor: finds the neighbours at each end, passing the
        /// opposite end so the search skips this wall, lets RenewWall produce the footprint, then
        /// replaces the wall's cuboid and appends it to cuboids[floor]. Expects newed to have been
        /// sized for this floor by the caller.
        /// </summary>
        public void NewVertices(int floor, int i)
        {
            var transformation = (currTransformation == null) ?
                Matrix4d.IdentityMatrix() : currTransformation;
            Vertex p0, p1;
            // Corners are offset by half the thickness on each side, so the footprint is
            // wallThickness wide across the centre line.
            double thick = wallThickness / 2;

			p0 = walls[floor][i].endPoints[0];
			p1 = walls[floor][i].endPoints[1];


			// l0 and r0 each hold nine ints: three found flags, the matching wall indices, and
			// which end of each of those walls touches the point.
			int[] l0 = SearchNeighbors(floor, p0, walls[floor][i].type, walls[floor][i].normal, p1);
			int[] r0 = SearchNeighbors(floor, p1, walls[floor][i].type, walls[floor][i].normal, p0);
			List<Vertex> ps = RenewWall(floor, walls[floor][i].type, l0, p0, r0, p1, thick, i);
            
            // Both ends are flagged only after RenewWall has read newed for this wall.
            this.newed[i * 2] = 1;
            this.newed[i * 2 + 1] = 1;

            // Walls processed after this one can still insert or overwrite corners in this
            // cuboid's planeVertices when they share an end with it.
            walls[floor][i].cuboid = new Cuboid(1, i, p0, p1, ps, this.wallThickness, this.wallHeight, this.wallElevation, walls[floor][i].direction, walls[floor][i].normal, transformation);
            walls[floor][i].cuboid.wallIndex = i;
            cuboids[floor].Add(walls[floor][i].cuboid);
            walls[floor][i].cuboid.UpdateCurrVertices(transformation);
        }



        /// <summary>
        /// Reports which walls on the floor touch point v, in nine slots: 0 to 2 are found flags, 3
        /// to 5 wall indices, and 6 to 8 which end (0 or 1) of that wall lies at v. Slots 0 and 1
        /// take walls whose direction is parallel to normal, split by which side of v their far end
        /// lies on for the given type; slot 2 takes a touching wall in any other direction. When
        /// several walls fit one slot, the last in the list wins.
        /// </summary>
        public int[] SearchNeighbors(int floor, Vertex v, int type, Vector3d normal, Vertex v0)
        {
            // An unused slot stays 0, so a 0 flag with index 0 means nothing was found, not wall
            // 0.
            int[] ns = new int[3 * 3];

            for (int i = 0; i < this.walls[floor].Count; i++)
            {
                // Zero-length walls have no direction to compare, so they are skipped.
                if ((this.walls[floor][i].endPoints[0].Coord - this.walls[floor][i].endPoints[1].Coord).Length() < thresh)
                {
                    continue;
                }

                // This is the wall from v to v0 in either orientation, the one the caller is
                // building.
                if (((walls[floor][i].endPoints[0].Coord - v.Coord).Length() < thresh &&
                    (walls[floor][i].endPoints[1].Coord - v0.Coord).Length() < thresh) ||
                    ((walls[floor][i].endPoints[0].Coord - v0.Coord).Length() < thresh &&
                    (walls[floor][i].endPoints[1].Coord - v.Coord).Length() < thresh))
                {
                    continue;
                }

				// A near-zero cross product means this wall runs along normal, across the axis of
				// the wall being built.
				if (walls[floor][i].direction.Cross(normal).Length() < thresh)
				{

					bool cond1;
					if ((walls[floor][i].endPoints[0].Coord - v.Coord).Length() < thresh)
					{
						// The far end is tested by type: 0 beyond v in +x, 2 in -x, 1 in -y, 3 in
						// +y. With type 0, v at (0,0,0) and a wall from v to (3,0,0), 3 > 0 puts
						// it in slot 0 with end 0.
						cond1 = (type == 0 && walls[floor][i].endPoints[1].Coord.x > v.Coord.x) ||
							(type == 2 && walls[floor][i].endPoints[1].Coord.x < v.Coord.x) ||
							(type == 1 && walls[floor][i].endPoints[1].Coord.y < v.Coord.y) ||
							(type == 3 && walls[floor][i].endPoints[1].Coord.y > v.Coord.y);
					}
					else
					{
						cond1 = false;
					}

					if (cond1)
					{
						ns[0] = 1; ns[3] = i; ns[6] = 0;
					}
                    else
                    {

						bool cond2;
						// The same test with this wall's end 1 at v, so end 0 is the far end and
						// slot 6 records 1.
						if ((walls[floor][i].endPoints[1].Coord - v.Coord).Length() < thresh)
						{
							cond2 = (type == 0 && walls[floor][i].endPoints[0].Coord.x > v.Coord.x) ||
								(type == 2 && walls[floor][i].endPoints[0].Coord.x < v.Coord.x) ||
								(type == 1 && walls[floor][i].endPoints[0].Coord.y < v.Coord.y) ||
								(type == 3 && walls[floor][i].endPoints[0].Coord.y > v.Coord.y);
						}
						else
						{
							cond2 = false;
						}


						if (cond2)
						{
							ns[0] = 1; ns[3] = i; ns[6] = 1;
						}
                        else
                        {

							bool cond3;
							// cond3 and cond4 are the mirror tests, far end on the other side of
							// v, and fill slot 1; a wall only reaches them after failing both
							// slot-0 tests.
							if ((walls[floor][i].endPoints[0].Coord - v.Coord).Length() < thresh)
							{
								cond3 = (type == 0 && walls[floor][i].endPoints[1].Coord.x < v.Coord.x) ||
									(type == 2 && walls[floor][i].endPoints[1].Coord.x > v.Coord.x) ||
									(type == 1 && walls[floor][i].endPoints[1].Coord.y > v.Coord.y) ||
									(type == 3 && walls[floor][i].endPoints[1].Coord.y < v.Coord.y);
							}
							else
							{
								cond3 = false;
							}
							if (cond3)
							{
								ns[1] = 1; ns[4] = i; ns[7] = 0;
							}
                            else
                            {

								bool cond4;
								if ((walls[floor][i].endPoints[1].Coord - v.Coord).Length() < thresh)
								{
									cond4 = (type == 0 && walls[floor][i].endPoints[0].Coord.x < v.Coord.x) ||
										(type == 2 && walls[floor][i].endPoints[0].Coord.x > v.Coord.x) ||
										(type == 1 && walls[floor][i].endPoints[0].Coord.y > v.Coord.y) ||
										(type == 3 && walls[floor][i].endPoints[0].Coord.y < v.Coord.y);
								}
								else
								{
									cond4 = false;
								}
								if (cond4)
								{
									ns[1] = 1; ns[4] = i; ns[7] = 1;
								}
                            }
                        }
                    }
				}
				else
				{
					// A touching wall in any other direction counts for slot 2 only when
					// Point_In_Line returns false for its far end against v and v0; otherwise it
					// is ignored.
					if ((walls[floor][i].endPoints[0].Coord - v.Coord).Length() < thresh && !Point_In_Line(v.Coord, v0.Coord, walls[floor][i].endPoints[1].Coord))
                    {

						ns[2] = 1; ns[5] = i; ns[8] = 0;
					}

					else if ((walls[floor][i].endPoints[1].Coord - v.Coord).Length() < thresh && !Point_In_Line(v.Coord, v0.Coord, walls[floor][i].endPoints[0].Coord))
                    {

						ns[2] = 1; ns[5] = i; ns[8] = 1;
					}
				}
            }
			return ns;
        }

        /// <summary>
        /// Lists walls on currFloor, not on a passed floor, tied to the segment v to v0: walls with
        /// both ends accepted by Point_In_Line, the wall matching the segment in either
        /// orientation, and walls with one end at v whose other end Point_In_Line accepts. The last
        /// two kinds also set formed0 when e is 0 and formed1 otherwise; type is not read.
        /// </summary>
        public List<int> SearchFormedWallVertices(Vertex v, int type, Vertex v0, int e)
        {
            List<int> ns = new List<int>();
            // A null or empty wall list gives an empty result.
            if (this.walls[currFloor] == null || this.walls[currFloor].Count == 0)
                return ns;

            for (int i = 0; i < this.walls[currFloor].Count; i++)
            {
                if(Point_In_Line(v.Coord,v0.Coord,walls[currFloor][i].endPoints[0].Coord)&& Point_In_Line(v.Coord, v0.Coord, walls[currFloor][i].endPoints[1].Coord))
                {
					ns.Add(i);
                    // continue keeps such a wall from the tests below, so it is added once and
                    // sets neither flag.
                    continue;
				}

				if (((walls[currFloor][i].endPoints[0].Coord-v.Coord).Length()<thresh &&
                    (walls[currFloor][i].endPoints[1].Coord - v0.Coord).Length() < thresh) ||
                    ((walls[currFloor][i].endPoints[0].Coord - v0.Coord).Length() < thresh &&
                    (walls[currFloor][i].endPoints[1].Coord - v.Coord).Length() < thresh))
                {
                    ns.Add(i);
                    // e picks the flag: 0 sets formed0, any other value sets formed1.
                    if (e == 0)
                        formed0 = true;
                    else
                        formed1 = true;
                }
                else if ((walls[currFloor][i].endPoints[0].Coord - v.Coord).Length() < thresh &&
                    Point_In_Line(v.Coord, v0.Coord, walls[currFloor][i].endPoints[1].Coord))
                {
                    ns.Add(i);
                    if (e == 0)
                        formed0 = true;
                    else
                        formed1 = true;
                }
                else if ((walls[currFloor][i].endPoints[1].Coord - v.Coord).Length() < thresh &&
                    Point_In_Line(v.Coord, v0.Coord, walls[currFloor][i].endPoints[0].Coord))
                {
                    ns.Add(i);
                    if (e==0)
                        formed0 = true;
                    else
                        formed1 = true;
                }
            }
            return ns;
        }

        /// <summary>
        /// Builds wall nw's footprint corners as one loop. End-0 corners come first, -normal side
        /// before +normal side, then end-1 corners, +normal side before -normal side. ind0 and ind1
        /// are the nine-slot results of SearchNeighbors at p0 and p1, and dist is half the wall
        /// thickness. Besides returning ps, it writes shared corners into neighbouring cuboids and
        /// sets newed so those neighbours reuse them.
        /// </summary>
        public List<Vertex> RenewWall(int floor, int type, int[] ind0, Vertex p0, int[] ind1, Vertex p1, double dist, int nw)
        {
            List<Vertex> ps = new List<Vertex>();
            // s0 and s1 count the filled neighbour slots at each end, 0 to 3. Together with newed
            // they pick the end's form: vertexType 1 is two corners, 2 is three corners with the
            // endpoint itself in the middle, 3 is a free end.
            int s0 = ind0[0] + ind0[1] + ind0[2];
            int s1 = ind1[0] + ind1[1] + ind1[2];

            // newed 1 means a neighbour already wrote this end's corners into the wall's current
            // cuboid, so the stored entries themselves are added; a three-corner end adds a third.
            if (newed[nw * 2] == 1)
            {
                ps.Add(this.walls[floor][nw].cuboid.planeVertices[0]);
                ps.Add(this.walls[floor][nw].cuboid.planeVertices[1]);
                if (this.walls[floor][nw].vertexType[0] == 2)
                {
                    ps.Add(this.walls[floor][nw].cuboid.planeVertices[2]);
                }
            }
            else
            {
                // One neighbour: this wall gets two corners, and copies of them go into the
                // neighbour at its end touching p0 so both footprints meet on the same points.
                if (s0 == 1 && newed[nw * 2] != 3)
                {
                    this.walls[floor][nw].vertexType[0] = 1;

                    int nt, cndn;
                    if (ind0[0] == 1)
                    {
                        // With p0 (0,0,0), normal (0,1,0), direction (1,0,0) and dist 0.1, slot 0
                        // gives (0.1,-0.1,0) and (-0.1,0.1,0), a diagonal across the joint.
                        ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                        ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                        nt = ind0[3];
                        cndn = ind0[6];
                    }
                    else if (ind0[1] == 1)
                    {
                        // The same example for slot 1 flips the direction part: (-0.1,-0.1,0) and
                        // (0.1,0.1,0).
                        ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                        ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                        nt = ind0[4];
                        cndn = ind0[7];
                    }
                    else
                    {
                        // A slot-2 neighbour gives a square end on the line through p0: (0,-0.1,0)
                        // and (0,0.1,0).
                        ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal));
                        ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal));
                        nt = ind0[5];
                        cndn = ind0[8];
                    }

                    // cndn tells which end of neighbour nt lies at p0; flagging that end in newed
                    // makes nt reuse these corners if it is built after this wall.
                    if (cndn == 0)
                    {
                        newed[nt * 2] = 1;
                        
                        // A three-corner end loses its first entry before the shared corners go in
                        // front.
                        if (this.walls[floor][nt].vertexType[0] == 2)
                        {
                            this.walls[floor][nt].cuboid.planeVertices.RemoveAt(0);
                        };
                        if (ind0[0] == 1)
                        {
                            // Inserting ps[0] and then ps[1] at index 0 leaves ps[1] first, the
                            // reverse of this wall's order.
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(ps[0]));
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(ps[1]));
                        }
                        else
                        {
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(ps[0]));
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(ps[1]));
                        }

                        this.walls[floor][nt].vertexType[0] = 1;
                    }
                    else
                    {
                        // When the neighbour's end 1 is at p0, the corners go at its tail in
                        // reverse order, ps[1] then ps[0].
                        newed[nt * 2 + 1] = 1;
                        int num = this.walls[floor][nt].cuboid.planeVertices.Count;
                        if (this.walls[floor][nt].vertexType[1] == 2)
                        {
                            this.walls[floor][nt].cuboid.planeVertices.RemoveAt(num - 1);
                            num--;
                        }
                        // Fewer than four entries means the neighbour's end-1 corners are not
                        // there yet, so they are appended; otherwise the last two are overwritten.
                        if (this.walls[floor][nt].cuboid.planeVertices.Count < 4)
                        {
                            this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(ps[1]));
                            this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(ps[0]));
                        }
                        else
                        {
                            this.walls[floor][nt].cuboid.planeVertices[num - 2] = new Vertex(ps[1]);
                            this.walls[floor][nt].cuboid.planeVertices[num - 1] = new Vertex(ps[0]);
                        }
                        this.walls[floor][nt].vertexType[1] = 1;
                    }
                }
                else if (s0 == 2 && newed[nw * 2] != 3)
                {
                    // Slots 0 and 1 both filled means walls run both ways from p0 across this
                    // wall's axis; this end takes the three-corner form, in the example
                    // (0.1,-0.1,0), p0, (0.1,0.1,0).
                    if (ind0[0] == 1 && ind0[1] == 1)
                    {
                        this.walls[floor][nw].vertexType[0] = 2;
                        ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                        ps.Add(new Vertex(p0));
                        ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                        int nt, mt, cndn, cndm;
                        nt = ind0[3];
                        mt = ind0[4];
                        cndn = ind0[6];
                        cndm = ind0[7];

                        // The slot-0 neighbour receives two corners and is flagged to reuse them;
                        // the slot-1 neighbour is only flagged 3, so it builds its own
                        // three-corner end if its turn comes later.
                        newed[nt * 2 + cndn] = 1;
                        newed[mt * 2 + cndm] = 3;

                        

                        if (cndn == 0)
                        {
                            if (this.walls[floor][nt].vertexType[0] == 2)
                            {
                                this.walls[floor][nt].cuboid.planeVertices.RemoveAt(0);
                            };
                            // These corners use nt's own normal and direction, not this wall's.
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(p0.Coord + dist * this.walls[floor][nt].normal + dist * this.walls[floor][nt].direction));
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(p0.Coord - dist * this.walls[floor][nt].normal - dist * this.walls[floor][nt].direction));


                            this.walls[floor][nt].vertexType[0] = 1;
                        }
                        else
                        {
                            int num = this.walls[floor][nt].cuboid.planeVertices.Count;
                            if (this.walls[floor][nt].vertexType[1] == 2)
                            {
                                this.walls[floor][nt].cuboid.planeVertices.RemoveAt(num - 1);
                                num--;
                            }
                            if (this.walls[floor][nt].cuboid.planeVertices.Count < 4)
                            {
                                this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(p0.Coord + dist * this.walls[floor][nt].normal + dist * this.walls[floor][nt].direction));
                                this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(p0.Coord - dist * this.walls[floor][nt].normal - dist * this.walls[floor][nt].direction));
                            }
                            else
                            {
                                this.walls[floor][nt].cuboid.planeVertices[num - 2] = new Vertex(p0.Coord + dist * this.walls[floor][nt].normal + dist * this.walls[floor][nt].direction);
                                this.walls[floor][nt].cuboid.planeVertices[num - 1] = new Vertex(p0.Coord - dist * this.walls[floor][nt].normal - dist * this.walls[floor][nt].direction);
                            }
                            this.walls[floor][nt].vertexType[1] = 1;
                        }
                    }
                    else
                    {

                        // One neighbour across the axis plus one in slot 2: this end keeps the
                        // two-corner shape of the single-neighbour case, writes nothing into
                        // either neighbour and flags both for the three-corner form.
                        this.walls[floor][nw].vertexType[0] = 1;
                        int nt, mt, cndn, cndm;
                        if (ind0[0] == 1)
                        {
                            ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                            ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                            nt = ind0[3];
                            mt = ind0[5];
                            cndn = ind0[6];
                            cndm = ind0[8];
                        }
                        else
                        {
                            ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                            ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                            nt = ind0[4];
                            mt = ind0[5];
                            cndn = ind0[7];
                            cndm = ind0[8];
                        }

                        newed[nt * 2 + cndn] = 3;
                        newed[mt * 2 + cndm] = 3;
                    }
                }
                else if (s0 == 3 || newed[nw * 2] == 3)
                {
                    // Reached with three neighbours, or with flag 3 for any s0, since the one- and
                    // two-neighbour branches require newed not to be 3; no neighbour is written
                    // here.
                    this.walls[floor][nw].vertexType[0] = 2;
                    ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                    ps.Add(new Vertex(p0));
                    ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                }
                else if (s0 == 0)
                {
                    // No neighbour: a free end. Both corners step back by dist, so the wall
                    // reaches half its thickness past p0, which in the example gives (-0.1,-0.1,0)
                    // and (-0.1,0.1,0).
                    this.walls[floor][nw].vertexType[0] = 3;
                    ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                    ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                }
            }

            // Reuse at end 1 takes the last two stored entries, or the last three for a
            // three-corner end.
            if (newed[nw * 2 + 1] == 1)
            {
                int num = this.walls[floor][nw].cuboid.planeVertices.Count;
                if (this.walls[floor][nw].vertexType[1] == 2)
                    ps.Add(this.walls[floor][nw].cuboid.planeVertices[num - 3]);

                ps.Add(this.walls[floor][nw].cuboid.planeVertices[num - 2]);
                ps.Add(this.walls[floor][nw].cuboid.planeVertices[num - 1]);
            }
            else
            {
                if (s1 == 1 && newed[nw * 2 + 1] != 3)
                {
                    // End 1 mirrors end 0 with the signs on normal reversed, so the loop runs on
                    // from the +normal side back to the -normal side.
                    this.walls[floor][nw].vertexType[1] = 1;

                    int nt, cndn;
                    if (ind1[0] == 1)
                    {
                        // With p1 (4,0,0), normal (0,1,0), direction (1,0,0) and dist 0.1, slot 0
                        // gives (4.1,0.1,0) then (3.9,-0.1,0).
                        ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                        ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                        nt = ind1[3];
                        cndn = ind1[6];
                    }
                    else if (ind1[1] == 1)
                    {
                        ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                        ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                        nt = ind1[4];
                        cndn = ind1[7];
                    }
                    else
                    {
                        ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal));
                        ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal));
                        nt = ind1[5];
                        cndn = ind1[8];
                    }

                    // ps[ps.Count - 2] and ps[ps.Count - 1] are the two corners just added for end
                    // 1; the neighbour receives them last first.
                    if (cndn == 0)
                    {
                        newed[nt * 2] = 1;
                        if (this.walls[floor][nt].vertexType[0] == 2)
                            this.walls[floor][nt].cuboid.planeVertices.RemoveAt(0);

                        // Fewer than four vertices means that end is still empty, so both
                        // corners are inserted; otherwise the first two entries are overwritten.
                        if (this.walls[floor][nt].cuboid.planeVertices.Count < 4)
                        {
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(ps[ps.Count - 2]));
                            this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(ps[ps.Count - 1]));
                        }
                        else
                        {
                            this.walls[floor][nt].cuboid.planeVertices[0] = new Vertex(ps[ps.Count - 1]);
                            this.walls[floor][nt].cuboid.planeVertices[1] = new Vertex(ps[ps.Count - 2]);
                        }

                        this.walls[floor][nt].vertexType[0] = 1;
                        
                    }
                    else
                    {
                        // The neighbour's end 1 gets the same pair appended, or has its last two
                        // entries overwritten when it already has four or more.
                        newed[nt * 2 + 1] = 1;
                        int num = this.walls[floor][nt].cuboid.planeVertices.Count;
                        if (this.walls[floor][nt].vertexType[1] == 2)
                        {
                            this.walls[floor][nt].cuboid.planeVertices.RemoveAt(num - 1);
                            num--;
                        }
                        if (this.walls[floor][nt].cuboid.planeVertices.Count < 4)
                        {
                            this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(ps[ps.Count - 1]));
                            this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(ps[ps.Count - 2]));
                        }
                        else
                        {
                            this.walls[floor][nt].cuboid.planeVertices[num - 2] = new Vertex(ps[ps.Count - 1]);
                            this.walls[floor][nt].cuboid.planeVertices[num - 1] = new Vertex(ps[ps.Count - 2]);
                        }
                        this.walls[floor][nt].vertexType[1] = 1;
                    }
                }
                else if (s1 == 2 && newed[nw * 2+1] != 3)
                {
                    if (ind1[0] == 1 && ind1[1] == 1)
                    {
                        // Three-corner end at p1: in the example (3.9,0.1,0), p1, (3.9,-0.1,0).
                        this.walls[floor][nw].vertexType[1] = 2;
                        ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                        ps.Add(new Vertex(p1));
                        ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                        int nt, mt, cndn, cndm;
                        nt = ind1[3];
                        mt = ind1[4];
                        cndn = ind1[6];
                        cndm = ind1[7];

                        // As at end 0, the slot-0 neighbour is written and flagged 1 while the
                        // slot-1 neighbour is only flagged 3.
                        newed[nt * 2 + cndn] = 1;
                        newed[mt * 2 + cndm] = 3;
                        if (cndn == 0)
                        {

                            if (this.walls[floor][nt].vertexType[0] == 2)
                                this.walls[floor][nt].cuboid.planeVertices.RemoveAt(0);

                            if (this.walls[floor][nt].cuboid.planeVertices.Count < 4)
                            {
                                this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(p1.Coord + dist * this.walls[floor][nt].normal - dist * this.walls[floor][nt].direction));
                                this.walls[floor][nt].cuboid.planeVertices.Insert(0, new Vertex(p1.Coord - dist * this.walls[floor][nt].normal + dist * this.walls[floor][nt].direction));
                            }
                            else
                            {
                                this.walls[floor][nt].cuboid.planeVertices[0] = new Vertex(p1.Coord - dist * this.walls[floor][nt].normal + dist * this.walls[floor][nt].direction);
                                this.walls[floor][nt].cuboid.planeVertices[1] = new Vertex(p1.Coord + dist * this.walls[floor][nt].normal - dist * this.walls[floor][nt].direction);
                            }

                            this.walls[floor][nt].vertexType[0] = 1;

                            
                        }
                        else
                        {
                            int num = this.walls[floor][nt].cuboid.planeVertices.Count;
                            if (this.walls[floor][nt].vertexType[1] == 2)
                            {
                                this.walls[floor][nt].cuboid.planeVertices.RemoveAt(num - 1);
                                num--;
                            }
                            if (this.walls[floor][nt].cuboid.planeVertices.Count < 4)
                            {
                                this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(p1.Coord + dist * this.walls[floor][nt].normal - dist * this.walls[floor][nt].direction));
                                this.walls[floor][nt].cuboid.planeVertices.Add(new Vertex(p1.Coord - dist * this.walls[floor][nt].normal + dist * this.walls[floor][nt].direction));
                            }
                            else
                            {
                                this.walls[floor][nt].cuboid.planeVertices[num - 2] = new Vertex(p1.Coord + dist * this.walls[floor][nt].normal - dist * this.walls[floor][nt].direction);
                                this.walls[floor][nt].cuboid.planeVertices[num - 1] = new Vertex(p1.Coord - dist * this.walls[floor][nt].normal + dist * this.walls[floor][nt].direction);
                            }

                            this.walls[floor][nt].vertexType[1] = 1;
                        }
                    }
                    else
                    {
                        // Two-corner end with both neighbours flagged 3 and nothing written into
                        // them.
                        this.walls[floor][nw].vertexType[1] = 1;
                        int nt, mt, cndn, cndm;
                        if (ind1[0] == 1)
                        {
                            ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                            ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                            nt = ind1[3];
                            mt = ind1[5];
                            cndn = ind1[6];
                            cndm = ind1[8];
                        }
                        else
                        {
                            ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                            ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                            nt = ind1[4];
                            mt = ind1[5];
                            cndn = ind1[7];
                            cndm = ind1[8];
                        }

                        newed[nt * 2 + cndn] = 3;
                        newed[mt * 2 + cndm] = 3;
                    }
                }
                else if (s1 == 3|| newed[nw * 2+1] == 3)
                {
                    // Three neighbours or flag 3 at end 1: three corners, no neighbour written.
                    this.walls[floor][nw].vertexType[1] = 2;
                    ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                    ps.Add(new Vertex(p1));
                    ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
                }
                else if (s1 == 0)
                {
                    // Free end 1: corners step forward by dist, in the example (4.1,0.1,0) and
                    // (4.1,-0.1,0).
                    this.walls[floor][nw].vertexType[1] = 3;
                    ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                    ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
                }
            }

            // Each end contributes two or three vertices, so the loop usually has four to six.
            return ps;
        }
        /// <summary>
        /// Builds a plain rectangle for wall nw with no neighbour handling: both ends reach dist
        /// past the endpoints, listed in RenewWall's loop order. With p0 (0,0,0), p1 (4,0,0),
        /// normal (0,1,0), direction (1,0,0) and dist 0.1 it gives (-0.1,-0.1,0), (-0.1,0.1,0),
        /// (4.1,0.1,0), (4.1,-0.1,0). It sets this control's vertexType entries, not the wall's,
        /// and touches neither newed nor any neighbour.
        /// </summary>
        public List<Vertex> NewWall(int floor, Vertex p0, Vertex p1, double dist, int nw)
        {
            List<Vertex> ps = new List<Vertex>();

            ps.Add(new Vertex(p0.Coord - dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
            ps.Add(new Vertex(p0.Coord + dist * this.walls[floor][nw].normal - dist * this.walls[floor][nw].direction));
            vertexType[0] = 1;


            ps.Add(new Vertex(p1.Coord + dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
            ps.Add(new Vertex(p1.Coord - dist * this.walls[floor][nw].normal + dist * this.walls[floor][nw].direction));
            vertexType[1] = 1;

            return ps;
        }
    }
}
