/*
 * Handles mouse picking and precast-panel ("cast") editing for a building model stored as
 * walls[floor][wall]. SelectCuboid finds the room under the cursor and sets activeFloor.
 * ReBuildWalls spreads a vertex move through walls joined at moved points. PrecastConcrete builds
 * casts per floor through CastAfloor and extrudes each front cast into six faces in castPlanes.
 * SelectCasts and MergeCasts fill the shared pickCasts list; OrderCasts then splits pickCasts into
 * touching chains in orderCasts. Each chain is copied back into pickCasts before MergeGivenCasts
 * runs, so pickCasts must hold the right casts before each OrderCasts call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyGeometry;
using AutoDiff;
using IO = System.IO;

namespace SmartLayout
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        //button down, cast only: find the room's index where the mouse is
        int[] SelectCuboid()
        {
            // Result is {floor, room}; it stays {-1, -1} when no room footprint contains the
            // cursor, or when the hit room fails the boundary test below.
            int[] res = { -1, -1 };
            bool found = false;
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;

            // This early return skips the activeFloor update at the end, so activeFloor keeps its
            // previous value.
            if (walls == null || walls.Count == 0)
                return res;

            for (int i = 0; i < numFloor; i++)
            {
                //system boundary           
                if (walls[i] != null)
                {
                    //for each room
                    for ( int j = 0; j < walls[i].Count; j++)
                    {
                        // cuboids[i] is indexed with the same j as walls[i], so each wall slot j
                        // is assumed to have a matching cuboid.
                        List<Vector2d> polyVertex = new List<Vector2d>();

                        //create polyVertex
                        for (int k = 0; k < cuboids[i][j].vertices.Count / 2; k++)
                        {
                            // Only the first half of the cuboid's vertex list is projected; the
                            // polygon tested is those vertices in screen x and y, with the depth
                            // dropped.
                            Vector3d v = projector.Project(cuboids[i][j].vertices[k].Coord);
                            polyVertex.Add(new Vector2d(v.x, v.y));
                        }
                        // found is reassigned for every room, so it only reports the last room
                        // tested when the loops exit.
                        found = PointInPoly(currMousePosition, polyVertex);

                        if (found)
                        {
                            Vector2d e0 = new Vector2d(walls[i][j].endPoints[0].Coord.x, walls[i][j].endPoints[0].Coord.y);
                            Vector2d e1 = new Vector2d(walls[i][j].endPoints[1].Coord.x, walls[i][j].endPoints[1].Coord.y);
                         
                            //if the wall is on boundary, or only wall, can not recast
                            bool on_boundary = OnBoundary(i, e0, e1);

                            // A room whose wall OnBoundary reports true is not selected, but the
                            // search still stops at it.
                            if (!on_boundary)
                            {
                                res[0] = i;
                                res[1] = j;
                            }

                            // The search stops at the first polygon that contains the cursor, even
                            // one rejected above, so a neighbouring room under the same point is
                            // never tested.
                            break; //two adjacent rooms
                        }
                    }

                    if (found)
                        break;
                }                
            }

            // activeFloor becomes -1 whenever no room was selected, including the case of a hit
            // rejected by the boundary test.
            activeFloor = res[0];
            
            return res;
        }

                
        //floor is the floor's index that we slice
        //ind is the wall's index that we slice
        //type is the wall's ending type: 0 indicate that its endpoint 0 intersects with the other wall; 1 indicates that  its end point 1 intersects with other wall
        public int[] GetNeighborWall(int floor, int ind, int type)
        {
            // Layout: [0] is the wall touching endpoint 0 of wall ind, [1] is which of that wall's
            // endpoints touches it, and [2] and [3] are the same for endpoint 1. Entries never
            // matched stay 0.
            int[] inds = new int[4];
         
            bool get0 = false;
            bool get1 = false;
            for (int b = 0; b < walls[floor].Count; b++)
            {
                if (get0 && get1)
                    break;
                // Distinct is applied to every wall's roomIndices before the shared-room test on
                // the next line.
                Distinct(walls[floor][b].roomIndices);

                //This is not neighbor
                var t = Intersect(walls[floor][b].roomIndices, walls[floor][ind].roomIndices);
 
                // A candidate must share at least one room with wall ind; the wall itself is
                // skipped.
                if (b == ind || t.Count() == 0)
                { //skip itself, which is the original slicing wall
                    continue;
                }

                //they should have perpendicular or near-perpendicular direction
                if (Math.Abs(walls[floor][b].direction.Dot(walls[floor][ind].direction)) < thresh)
                {
                    //First type: both end should connect with another wall       
                    if (get0 == false)
                    {
                        // The first perpendicular wall, in index order, with either endpoint
                        // within thresh of endpoint 0 of wall ind wins; later matches are ignored
                        // because get0 is then true.
                        if ((walls[floor][b].endPoints[0].Coord - walls[floor][ind].endPoints[0].Coord).Length() < thresh)
                        {
                            inds[0] = b;
                            inds[1] = 0; //left to left
                            get0 = true;
                        }
                        else if ((walls[floor][b].endPoints[1].Coord - walls[floor][ind].endPoints[0].Coord).Length() < thresh)
                        {
                            inds[0] = b;
                            inds[1] = 1; //right to left
                            get0 = true;
                        }
                    } //good both end connects
                    // This check is independent of the one above, so a single wall b can fill both
                    // slots when it touches both ends of wall ind.
                    if (get1 == false) {
                        if ((walls[floor][b].endPoints[0].Coord - walls[floor][ind].endPoints[1].Coord).Length() < thresh)
                        {
                            inds[2] = b;
                            inds[3] = 0;//left to left
                            get1 = true; 
                        }
                        else if ((walls[floor][b].endPoints[1].Coord - walls[floor][ind].endPoints[1].Coord).Length() < thresh)
                        {
                            inds[2] = b;
                            inds[3] = 1;//right to left
                            get1 = true; 
                        }
                    }
                }
            }
         
            // The loop ends early once both ends are matched, so the remaining walls are not
            // scanned.
            return inds;
        }


        /// <summary>
        /// Linear search using a Euclidean distance tolerance of 1e-10, so only near-identical
        /// points count; an empty list gives false.
        /// </summary>
        public bool VertexInSet (List<Vector3d> verts, Vector3d v)
        {
            bool res = false;
            for (int i = 0; i < verts.Count; i++)
            {
                if ((verts[i] - v).Length() < 1e-10)
                {
                    res = true;
                    break;
                }
            }

            return res;
        }


        /// <summary>
        /// Moves every wall connected to point v0 by translate. It works in two passes: a flood
        /// fill that records which wall endpoints must move, then a pass that applies the move to
        /// endpoints, plane vertices, doors and casts.
        /// </summary>
        public void ReBuildWalls(int floor, Vector3d v0, int label, Vector3d translate, int ind )
        {           
            int i, j, k, n;
            int h = 0;
         
            // Flat list of (wall index, endpoint 0 or 1) pairs to move, stored as consecutive
            // ints.
            List<int> pairs = new List<int>();
            List<int> indices = new List<int>();
            List<Vector3d> pointsToChange = new List<Vector3d>();
            Vector3d p1 = new Vector3d();
            Vector3d p2 = new Vector3d();
            pointsToChange.Add(v0);
            // Wall ind is seeded as already chosen, so the flood fill never records it in pairs
            // and the second pass never moves it.
            indices.Add(ind);

            // h holds the count from the previous pass; the loop repeats until a full pass over
            // the walls adds no new wall.
            while (indices.Count > h)
            {
                h = indices.Count;
                for (i = 0; i < walls[floor].Count; i++)
                {
                    if (indices.IndexOf(i) != -1) //chosen before
                        continue;

                    // isVertical means translate is perpendicular to the wall's direction, so the
                    // whole wall slides sideways instead of stretching.
                    bool isVertical = false;          
                  
                    if (Math.Abs(translate.Dot( walls[floor][i].direction)) < thresh)
                        isVertical = true;

                    //2 pts not in the setup, skip
                    bool get0 = VertexInSet(pointsToChange, walls[floor][i].endPoints[0].Coord);
                    bool get1 = VertexInSet(pointsToChange, walls[floor][i].endPoints[1].Coord);

                    if (!get0  && !get1 )
                        continue;
               
                                      
                    if (isVertical) //means the set up has the same direction
                    {
                        // Both endpoints are recorded and the far endpoint joins pointsToChange.
                        // For example, translate (0, 0.5, 0) on a wall with direction (1, 0, 0)
                        // gives a dot product of 0, so the whole wall shifts up 0.5, and walls
                        // meeting its other end are pulled in on the next pass.
                        if (get0 || get1)
                        { //one pt will be changed
                            pairs.Add(i);
                            pairs.Add(0);
                            pairs.Add(i);
                            pairs.Add(1);
                          
                            if (get0)
                                pointsToChange.Add(walls[floor][i].endPoints[1].Coord);
                            else
                                pointsToChange.Add(walls[floor][i].endPoints[0].Coord);

                            indices.Add(i);
                        }                      

                    }
                    else
                    {
                        // A wall running along translate only has its touching endpoint moved, so
                        // it stretches or shrinks; no new point is added, and propagation stops
                        // there.
                        if (get0)
                        {
                            pairs.Add(i); //wall index
                            pairs.Add(0); //concerning wall's end point 0 needs to be changed
                            indices.Add(i);
                        }
                        else if (get1)
                        {
                            pairs.Add(i);
                            pairs.Add(1); 
                            indices.Add(i);
                        }
                    }

                    //only the one that is the same as the selected vertex will change
                    if (get0 && (walls[floor][i].endPoints[0].Coord - v0).Length () < thresh )
                    {
                        // Endpoints lying exactly on v0 get both visit flags set.
                        walls[floor][i].visit_v[0] = true;
                        walls[floor][i].visit_h[0] = true;
                        //visit this node, no inequality decomposition needed for Ax >= b
                    }
                    if (get1 && (walls[floor][i].endPoints[1].Coord - v0).Length() < thresh)
                    {
                        walls[floor][i].visit_v[1] = true;
                        walls[floor][i].visit_h[1] = true;
                        //visit this node, no inequality decomposition needed for Ax >= b
                    }
                    
                    //if the new constraint will impact these vertices
                    if ( Math.Abs(translate.x) < thresh )
                    {                      
                        // translate.x near zero is treated as a move along y and marks visit_v;
                        // any other move marks visit_h. A sliding wall marks both of its
                        // endpoints, and a stretching wall marks only the touching one.
                        if (isVertical)
                        {
                            walls[floor][i].visit_v[0] = true;
                            walls[floor][i].visit_v[1] = true;
                        }
                        else
                        {
                            if (get0 )
                                walls[floor][i].visit_v[0] = true;
                            else if (get1)
                                walls[floor][i].visit_v[1] = true;
                        }
                    }
                    else
                    {
                        if (isVertical)
                        {
                            walls[floor][i].visit_h[0] = true;
                            walls[floor][i].visit_h[1] = true;
                        }
                        else
                        {
                            if (get0)
                                walls[floor][i].visit_h[0] = true;
                            else if (get1 )
                                walls[floor][i].visit_h[1] = true;
                        }
                    }

                }
            }

            // Second pass: apply translate to every recorded (wall, endpoint) pair in the order it
            // was found.
            int nWallsTocheck = pairs.Count / 2;
            j = 0;
            int planeCount = 0;
            while (j < nWallsTocheck)
            {
                i = pairs[j * 2];
                k = pairs[j * 2 + 1];

                // A sliding wall was recorded as two consecutive pairs; the second is skipped
                // because the first already moves the whole wall.
                if (j > 0 && i == pairs[ (j-1) *2])
                {
                    j++;
                    continue;
                }

                bool isVertical = false;
                if (Math.Abs( translate.Dot(walls[floor][i].direction)) < thresh)
                    isVertical = true;

                // The recorded endpoint always moves; what else moves depends on whether the wall
                // slides or stretches.
                walls[floor][i].endPoints[k].Coord = walls[floor][i].endPoints[k].Coord + translate;
                planeCount = walls[floor][i].cuboid.planeVertices.Count;

                if (isVertical)
                {
                    // For a sliding wall, the other endpoint and every plane vertex shift as well.
                    walls[floor][i].endPoints[1 - k].Coord = walls[floor][i].endPoints[1 - k].Coord + translate;
                    for (n = 0; n < planeCount; n++)
                        walls[floor][i].cuboid.planeVertices[n].Coord =  walls[floor][i].cuboid.planeVertices[n].Coord + translate;                     
                }
                else
                {
                    if ( k  == 0 )
                    {
                        // For a stretching wall, endpoint 0 corresponds to the first two plane
                        // vertices and endpoint 1 to the last two. p1 and p2 are read before the
                        // shift so that cast vertices at those spots can be found below.
                        p1 = walls[floor][i].cuboid.planeVertices[0].Coord;
                        p2 = walls[floor][i].cuboid.planeVertices[1].Coord;
                        walls[floor][i].cuboid.planeVertices[0].Coord += translate;
                        walls[floor][i].cuboid.planeVertices[1].Coord += translate;
                    }
                    else
                    {
                        p1 = walls[floor][i].cuboid.planeVertices[planeCount - 1].Coord;
                        p2 = walls[floor][i].cuboid.planeVertices[planeCount - 2].Coord;
                        walls[floor][i].cuboid.planeVertices[planeCount - 1].Coord += translate;
                        walls[floor][i].cuboid.planeVertices[planeCount - 2].Coord += translate;
                    }

                    //it is double check,  double check the case of when the type is 2, for which the slicing is not 90 degree
                    if (walls[floor][i].vertexType[k] == 2)
                    {
                        // When vertexType is 2, one more plane vertex at that end (index 2, or
                        // planeCount - 3) moves too, and p2 is re-aimed at it. Its old value
                        // replaces the second vertex as a match point for casts.
                        if (k == 0 )
                        {
                            p2 = walls[floor][i].cuboid.planeVertices[2].Coord;
                            walls[floor][i].cuboid.planeVertices[2].Coord += translate;
                        }
                        else
                        {
                            p2 = walls[floor][i].cuboid.planeVertices[planeCount - 3].Coord;
                            walls[floor][i].cuboid.planeVertices[planeCount - 3].Coord += translate;
                        }
                    }
                                     
                }

                // Called after every coordinate change so the cuboid's derived geometry follows
                // the moved plane vertices.
                walls[floor][i].cuboid.UpdatePlaneVertices();

                // double check the wall
                if (isVertical)
                {
                    // k is reused as a loop counter from here on; it is reloaded from pairs at the
                    // top of the next iteration.
                    for (n = 0; n < walls[floor][i].doors.Count; n++)
                    {
                        walls[floor][i].doors[n].endPoints[0].Coord += translate;
                        walls[floor][i].doors[n].endPoints[1].Coord += translate;
                        for (k = 0; k < walls[floor][i].doors[n].cuboid.vertices.Count; k++)
                            walls[floor][i].doors[n].cuboid.vertices[k].Coord += translate;
                    }

                    if (walls[floor][i].casts != null && walls[floor][i].casts.Count > 0)
                    {
                        for (n = 0; n < walls[floor][i].casts.Count; n++)
                        {
                            for (k = 0; k < walls[floor][i].casts[n].vertices.Count; k++)
                                walls[floor][i].casts[n].vertices[k].Coord += translate;
                        }
                    }
                }
                else
                {
                    if (walls[floor][i].casts != null && walls[floor][i].casts.Count > 0)
                    {
                        // Only cast vertices within thresh of the old p1 or p2 in x and y move,
                        // which stretches the casts at the moved end and leaves the far end fixed.
                        Vector2d p = new Vector2d(p1.x, p1.y);
                        Vector2d q = new Vector2d(p2.x, p2.y);                       
                        for (n = 0; n < walls[floor][i].casts.Count; n++)
                        {
                            for (k = 0; k < walls[floor][i].casts[n].vertices.Count; k++)
                            {
                                Vector2d t = new Vector2d(walls[floor][i].casts[n].vertices[k].Coord.x, walls[floor][i].casts[n].vertices[k].Coord.y);
                                if ((p - t).Length() < thresh || (q - t).Length() < thresh)
                                    walls[floor][i].casts[n].vertices[k].Coord += translate;
                            }
                        }
                    }
                }

                j++;
            }
        }
       
        //when first slicing, perform precast rebuild
        public double PrecastConcrete(int ind)
        {
            //create precased panel for each slicing 
            double area;
            // Summed area returned by CastAfloor over all floors; every early return gives 0.
            double precast_area = 0.0;

            int floor, i, j;

            //judge whether it is a precasted panel
            if (walls[0][0].casts != null && walls[0][0].casts.Count > 0)
                return precast_area;


            // types is recreated on every call, with two counters per block.
            types = new int[blocks.Length * 2];
          
          // When wall ind on activeFloor already has casts, its own slabType is copied into types
          // and no casting is done.
          if ( ind >= 0  &&  walls[activeFloor][ind].casts.Count > 0)
          {         
              for (i = 0; i < blocks.Length * 2; i++)
              {
                  types[i] = walls[activeFloor][ind].slabType[i];
              }

              return 0.0;
          }
                
            // Both counters are reset before the floors are cast; CastAfloor is left to update
            // them.
            ncuts = 0;
            wcuts = 0;
            for (floor = 0; floor < numFloor; floor++)
            {
                area = CastAfloor(floor);
                precast_area += area;
            }

            //sum up the slab types of all walls
            for (floor = 0; floor < numFloor; floor++)
            {
                // Adds each wall's slabType into types slot by slot, giving floor-wide totals for
                // SetSlabText.
                for (i = 0; i < walls[floor].Count; i++)
                {
                    for (j = 0; j < walls[floor][i].slabType.Length; j++)
                        types[j] += walls[floor][i].slabType[j];
                }
            }

            Program.SetSlabText(types, 0);

            Vector3d minimalSlice = new Vector3d();

            //mark each block for front and back cast
            for (floor = 0; floor < numFloor; floor++)
            {
                for (i = 0; i < walls[floor].Count; i++)
                {
                    // Only the first num_front_cast entries of casts are extruded into solid
                    // panels.
                    for (j = 0; j < walls[floor][i].num_front_cast; j++)  //walls[floor][i].num_front_cast >= 1  since walls[floor][i].casts > 0 already judged
                    {
                        List<Vector3d> allV = new List<Vector3d>();

                        // For a wall running along y, the offset axis is x, taken from the sign of
                        // cuboid vertex 0 minus vertex 1. The branch below uses y for walls
                        // running along x.
                        if (Math.Abs(walls[floor][i].direction.x) < thresh)
                        {
                            minimalSlice = new Vector3d(walls[floor][i].cuboid.vertices[0].Coord.x - walls[floor][i].cuboid.vertices[1].Coord.x, 0, 0);
                            minimalSlice = minimalSlice.Normalize();

                            //to check the normal direction
                            if (Math.Abs( walls[floor][i].casts[j].vertices[0].Coord.x - (walls[floor][i].cuboid.endPoints[0].Coord.x - minimalSlice.x * wallThickness / 2)) < thresh )
                            {
                                // If the cast's first vertex sits at the wall endpoint minus half
                                // a thickness along minimalSlice, the direction is flipped. Either
                                // way it ends up pointing from the wall centre line toward the
                                // face the cast is on. Example: minimalSlice (1, 0, 0), endpoint x
                                // = 5, wallThickness 0.2, cast x = 4.9, so the cast is on the -x
                                // face and the direction becomes (-1, 0, 0).
                                minimalSlice = new Vector3d(-minimalSlice.x, -minimalSlice.y, -minimalSlice.z);
                            }
                        }
                        else if (Math.Abs(walls[floor][i].direction.y) < thresh)
                        {
                            minimalSlice = new Vector3d(0, walls[floor][i].cuboid.vertices[0].Coord.y - walls[floor][i].cuboid.vertices[1].Coord.y, 0);                                
                            minimalSlice = minimalSlice.Normalize();

                            //to check the normal direction
                            if (Math.Abs(walls[floor][i].casts[j].vertices[0].Coord.y - (walls[floor][i].cuboid.endPoints[0].Coord.y - minimalSlice.y * wallThickness / 2)) < thresh)
                            {
                                minimalSlice = new Vector3d(-minimalSlice.x, -minimalSlice.y, -minimalSlice.z);
                            }
                        }

                        // allV[0..3] hold the cast's vertices and allV[4..7] the same vertices
                        // offset by castThickness; the face code below assumes exactly four cast
                        // vertices.
                        for (int k = 0; k < walls[floor][i].casts[j].vertices.Count; k++)
                            allV.Add(new Vector3d (walls[floor][i].casts[j].vertices[k].Coord));

                        List<Vertex> newVertices = new List<Vertex>();
                        for (int k = 0; k < walls[floor][i].casts[j].vertices.Count; k++)
                        {
                            // Each copy is pushed castThickness along minimalSlice, which gives
                            // the panel its thickness.
                            Vector3d v =  walls[floor][i].casts[j].vertices[k].Coord + minimalSlice * castThickness;
                            allV.Add(new Vector3d (v));
                            newVertices.Add(new Vertex(v));
                        }

                        //to be consistent with previous code framework, we want to create planes to represent casts, each plane has 4 vertices in order,  so create a plane for the cast itself in the first iteration
                        walls[floor][i].castPlanes.Add(new List<Plane>());
                        // Index of the list just added; it holds this cast's six faces.
                        int ind2 = walls[floor][i].castPlanes.Count - 1; //has been increased by 1
                        walls[floor][i].castPlanes[ind2].Add(new Plane(walls[floor][i].casts[j]));

                        //the offset face of the cast
                        walls[floor][i].castPlanes[ind2].Add(new Plane(newVertices, newVertices));
                     
                        //create the closed faces
                        List<Vertex> l = new List<Vertex>();
                        // The four side quads join edge (a, b) of the cast to the offset edge
                        // (a+4, b+4): faces (0,1,5,4), (1,2,6,5), (2,3,7,6) and (3,0,4,7).
                        l.Add(new Vertex(allV[0]));
                        l.Add(new Vertex(allV[1]));
                        l.Add(new Vertex(allV[5]));
                        l.Add(new Vertex(allV[4]));
                        walls[floor][i].castPlanes[ind2].Add(new Plane(l, l));

                        l = new List<Vertex>();
                        l.Add(new Vertex(allV[1]));
                        l.Add(new Vertex(allV[2]));
                        l.Add(new Vertex(allV[6]));
                        l.Add(new Vertex(allV[5]));
                        walls[floor][i].castPlanes[ind2].Add(new Plane(l, l));

                        l = new List<Vertex>();
                        l.Add(new Vertex(allV[2]));
                        l.Add(new Vertex(allV[3]));
                        l.Add(new Vertex(allV[7]));
                        l.Add(new Vertex(allV[6]));
                        walls[floor][i].castPlanes[ind2].Add(new Plane(l, l));

                        l = new List<Vertex>();
                        l.Add(new Vertex(allV[3]));
                        l.Add(new Vertex(allV[0]));
                        l.Add(new Vertex(allV[4]));
                        l.Add(new Vertex(allV[7]));
                        walls[floor][i].castPlanes[ind2].Add(new Plane(l, l));
                    }
                }
            }

            // Set once casting finishes.
            drawLabel = true;

            return precast_area;
        }

        /// <summary>
        /// Adds to pickCasts the {floor, wall, cast} nearest the viewer among the casts whose
        /// screen polygon contains mouseDownPosition.
        /// </summary>
        public void SelectCasts()
        {
            int floor, i, j;
            int[] inds = new int[3];
            Vector3d V, V_;
            
            List<Vector2d> polyVertex = new List<Vector2d>();


            bool found = false;
            // minz tracks the smallest average projected depth found so far; an overlapping cast
            // farther away loses.
            double minz = Double.MaxValue;

            ObtainGLProjector();
            double depth;
            OpenGLProjector projector = glProjector;  
            MouseMovePos(XYPlane);

            V_ = projector.Project(releasePoint);

            for (floor = 0; floor < walls.Count; floor++)
            {
                for (i = 0; i < walls[floor].Count; i++)
                {
                    for (j = 0; j < walls[floor][i].casts.Count; j++)
                    {                                       
                        polyVertex = new List<Vector2d>();
                        V = new Vector3d();
                        depth = 0.0;
                      
                        // Every cast vertex is projected; x and y form the screen polygon, and z
                        // is summed for the depth.
                        for (int k = 0; k < walls[floor][i].casts[j].vertices.Count; k++)
                        {
                            V = projector.Project(walls[floor][i].casts[j].vertices[k].Coord);
                            polyVertex.Add(new Vector2d(V.x, V.y));
                            depth += V.z;
                        }
                        // Average projected z of the cast's vertices; a cast with no vertices
                        // would divide by zero here.
                        depth /= walls[floor][i].casts[j].vertices.Count;
                        V /= walls[floor][i].casts[j].vertices.Count;

                        found = PointInPoly(mouseDownPosition, polyVertex);

                        if (found)
                        {
                            // Strict less-than, so among equal depths the first cast scanned is
                            // kept.
                            if ( depth < minz)
                            {
                                inds[0] = floor;
                                inds[1] = i;
                                inds[2] = j;
                                minz = depth;
                            }
                            
                        }
                    }
                }
            }

            //the new added cast should not intersect with the previous casts
            for (i = 0; i < pickCasts.Count(); i++)
            {
                // Rejects a cast already in pickCasts, so clicking the same cast twice does not
                // add it twice.
                floor = pickCasts[i][0];
                j = pickCasts[i][1];
                int k = pickCasts[i][2];

                if (inds[0] == floor && inds[1] == j && inds[2] == k)
                {
                    // i = -1 marks a duplicate; a loop that finishes normally leaves i equal to
                    // pickCasts.Count, which is never -1.
                    i = -1;
                    break;
                }
            }
          
            // If nothing was hit, inds stays {0,0,0} and minz stays at Double.MaxValue, so nothing
            // is added.
            if (i != -1 && minz < Double.MaxValue)
                pickCasts.Add(inds);
        }

        /// <summary>
        /// Merges runs of casts on a floor in two stages. It first takes casts on the inner face of
        /// each outer boundary side, then casts on walls meeting at joint vertices. Each stage
        /// fills pickCasts, splits it into chains with OrderCasts, and merges each chain.
        /// </summary>
        public void MergeCasts(int floor)
        {
            int i, j, k, ind1, ind2, n;
            double val, compare;
            // A local thresh of 0.01 hides the field of the same name for the whole method.
            double thresh = 0.01;//more tolerance

            List<int[]> temp = new List<int[]>();
            for (i = 0; i < bdInds.Count(); i++)
            {
                // Sides 0 and 2 are treated as x lines (n = 1) and the others as y lines (n = 2);
                // n is also the label passed to OrderCasts.
                if (i == 0 || i == 2)
                {
                    n = 1;
                    val = bounds[floor][i].x;
                }
                else
                {
                    n = 2;
                    val = bounds[floor][i].y;
                }

                // Sides 0 and 1 look half a wall thickness toward +, the others toward -. Example:
                // bounds x = 0 on side 0 and wallThickness 0.2 give compare = 0.1.
                if (i == 0 || i == 1)
                    compare = val + wallThickness / 2;
                else
                    compare = val - wallThickness / 2; //negative value               

                for (j = 0; j < bdInds[i].Count(); j++)
                {
                    // bdInds[i] lists room indices on side i; every wall of those rooms is a
                    // candidate.
                    ind1 = bdInds[i][j];
                    for (k = 0; k < recRooms[floor][ind1].wallIndices.Count; k++)
                    {
                        ind2 = recRooms[floor][ind1].wallIndices[k];

                        // Only walls running along y whose endpoint 0 lies on the side line within
                        // thresh qualify for an x side.
                        if (n == 1 && Math.Abs(walls[floor][ind2].direction.x) < thresh)
                        {
                            //make sure two walls on the boundary of this same pair 
                            if (Math.Abs(walls[floor][ind2].endPoints[0].Coord.x - val) > thresh)
                                continue;
                            for (int q = 0; q < walls[floor][ind2].casts.Count(); q++)
                            {
                                // Skips a cast that starts at ground level (z under thresh) and
                                // whose first edge is shorter than slabHeight - thresh.
                                if ((walls[floor][ind2].casts[q].vertices[0].Coord - walls[floor][ind2].casts[q].vertices[1].Coord).Length()  < this.slabHeight - thresh && walls[floor][ind2].casts[q].vertices[0].Coord.z < thresh)
                                    continue;

                                // A cast is picked when vertices 0 and 3 share an x value equal to
                                // compare, meaning it lies on the inner face of the boundary wall.
                                if (Math.Abs(walls[floor][ind2].casts[q].vertices[0].Coord.x - walls[floor][ind2].casts[q].vertices[3].Coord.x) < thresh &&
                                    Math.Abs(walls[floor][ind2].casts[q].vertices[0].Coord.x - compare) < thresh)
                                {
                                    int[] temp2 = new int[3];
                                    temp2[0] = floor;
                                    temp2[1] = ind2;
                                    temp2[2] = q;
                                    this.pickCasts.Add(temp2);
                                }
                            }
                        }
                        else if (n == 2 && Math.Abs(walls[floor][ind2].direction.y) < thresh)
                        {
                            //make sure two walls on the boundary of this same pair
                            if (Math.Abs(walls[floor][ind2].endPoints[0].Coord.y - val) > thresh)
                                continue;
                            for (int q = 0; q < walls[floor][ind2].casts.Count(); q++)
                            {
                                if ((walls[floor][ind2].casts[q].vertices[0].Coord - walls[floor][ind2].casts[q].vertices[1].Coord).Length() < this.slabHeight - thresh && walls[floor][ind2].casts[q].vertices[0].Coord.z < thresh)
                                    continue;


                                if (Math.Abs(walls[floor][ind2].casts[q].vertices[0].Coord.y - walls[floor][ind2].casts[q].vertices[3].Coord.y) < thresh &&
                                Math.Abs(walls[floor][ind2].casts[q].vertices[0].Coord.y - compare) < thresh)
                                {
                                    int[] temp2 = new int[3];
                                    temp2[0] = floor;
                                    temp2[1] = ind2;
                                    temp2[2] = q;
                                    this.pickCasts.Add(temp2);
                                }
                            }

                        }

                    }
                }

                // pickCasts now holds this side's casts; OrderCasts splits them into touching
                // chains in orderCasts.
                OrderCasts(n);

                // Each chain in turn becomes pickCasts, because MergeGivenCasts reads pickCasts.
                while (orderCasts != null && orderCasts.Count() > 0)
                {
                    pickCasts = orderCasts[0];
                    MergeGivenCasts();
                    orderCasts.RemoveAt(0);
                }
                // Cleared so the next side starts empty.
                pickCasts = new List<int[]>();

            }


            //when the floor has less walls, we cant continue wall use this method, since it may violates equal constraint at the joint vertex
            Vector3d p;
            bool find = false;
            double d;


            int[] temp3;

           
            // Second stage: jointVertices holds (point, floor) tuples stored in pairs, entries 2m
            // and 2m+1.
            for ( i = 0; i < jointVertices.Count; i++)
            {
                if (jointVertices[i].Item2 != floor)
                    continue;

                // p is the unit direction from this joint toward its paired joint.
                if (i % 2 == 0)
                    p = ( jointVertices[i + 1].Item1 - jointVertices[i].Item1).Normalize();
                else
                    p = (jointVertices[i - 1].Item1 - jointVertices[i].Item1).Normalize();

                List<int> check = new List<int>();

                //get the wall indices perpendicular to p
                for (j = 0; j < walls[floor].Count; j++)
                {
                    // Keeps walls perpendicular to p that have an endpoint at the joint within
                    // thresh.
                    d = p.Dot(walls[floor][j].direction);
                    if ( Math.Abs(d) > thresh   )
                        continue;

                    if ((walls[floor][j].endPoints[0].Coord - jointVertices[i].Item1).Length () < thresh || (walls[floor][j].endPoints[1].Coord - jointVertices[i].Item1).Length () < thresh)
                        check.Add(j);
                }



                // At least two such walls are needed to form a pair to merge across.
                if (check.Count < 2)
                    continue;
                int iter = -1;
                find = false;
                // Finds the first pair (j, iter) where wall j's direction is perpendicular to wall
                // iter's normal, that is, two parallel walls meeting at the joint.
                for (j = 0; j < check.Count - 1; j++)
                {
                    iter = j + 1;
                    while (iter < check.Count)
                    {
                        if (Math.Abs(walls[floor][check[j]].direction.Dot(walls[floor][check[iter]].normal)) < thresh)
                        {
                            find = true;
                            break;
                        }
                        iter++;
                    }
                    if (find == true)
                        break;
                }
                // When no pair is found, the loops end with iter equal to check.Count, so this
                // condition skips the joint.
                if (j >= check.Count || iter >= check.Count || check[j] == check[iter]) //not found
                    continue;

                // p along y selects n = 2 and a y line; otherwise n = 1 and an x line, half a wall
                // thickness from the joint toward its pair. Example: joint (5, 3), pair (5, 7),
                // wallThickness 0.2 give p = (0, 1), n = 2, val = 3.1.
                if (Math.Abs(p.x) < thresh)
                {
                    n = 2;
                    val = jointVertices[i].Item1.y + p.y * wallThickness / 2;
                }
                else
                {
                    n = 1;
                    val = jointVertices[i].Item1.x + p.x * wallThickness / 2;
                }


                temp3 = new int[2];
                temp3[0] = check[j];
                temp3[1] = check[iter];

                int ind = 0;
                while (ind < 2)
                {
                    for (k = 0; k < walls[floor][temp3[ind]].casts.Count(); k++)
                    {
                        // Casts of the two walls lying on that line are collected: vertex 0 y for
                        // n = 2, vertex 1 x for n = 1.
                        if ((n == 2 && Math.Abs(walls[floor][temp3[ind]].casts[k].vertices[0].Coord.y - val) < thresh) || (n == 1 && Math.Abs(walls[floor][temp3[ind]].casts[k].vertices[1].Coord.x - val) < thresh))
                        {
                            int[] temp2 = new int[3];
                            temp2[0] = floor;
                            temp2[1] = temp3[ind];
                            temp2[2] = k;
                            this.pickCasts.Add(temp2);
                        }
                    }

                    ind++;
                }

                // Same chain-and-merge step as in the first stage; pickCasts is cleared after each
                // joint.
                OrderCasts(n);

                while (orderCasts.Count() > 0)
                {
                    pickCasts = orderCasts[0];
                    MergeGivenCasts();
                    orderCasts.RemoveAt(0);
                }
                pickCasts = new List<int[]>();   
            }

        }

        /// <summary>
        /// Splits pickCasts into chains of casts joined end to end along y (label 1) or x (label 2)
        /// and stores them in orderCasts. Matched casts are removed from pickCasts; casts no chain
        /// reaches are left in it.
        /// </summary>
        public void OrderCasts(int label)
        {
            int i, j, k, k_;

            int ind = -1;
            double val = Double.MaxValue;
            double min = Double.MaxValue;

            List<int[]> s = new List<int[]>();

            // Returns with orderCasts unchanged when nothing is picked.
            if (pickCasts.Count == 0)
                return;

            orderCasts = new List<List<int[]>>();
            int[] temp = new int[3];
            // The floor of the first pick is used for every entry.
            j = pickCasts[0][0];
            for (i = 0; i < pickCasts.Count; i++)
            {
                k = pickCasts[i][1];
                k_ = pickCasts[i][2];
               
                System.Console.WriteLine(walls[j][k].casts[k_].vertices[0].Coord.x);
                System.Console.WriteLine(walls[j][k].casts[k_].vertices[3].Coord.x);

                // Finds the cast with the lowest end coordinate, where a cast's ends are its
                // vertices 0 and 3 along the chosen axis; min is that end and val the other one.
                if ((label == 1 && (walls[j][k].casts[k_].vertices[0].Coord.y < min || walls[j][k].casts[k_].vertices[3].Coord.y < min))
                 || (label == 2 && (walls[j][k].casts[k_].vertices[0].Coord.x < min || walls[j][k].casts[k_].vertices[3].Coord.x < min)))
                {
                    temp[0] = j;
                    temp[1] = k;
                    temp[2] = k_;

                    if (label == 1 && walls[j][k].casts[k_].vertices[0].Coord.y < min)
                    {
                        min = walls[j][k].casts[k_].vertices[0].Coord.y;
                        val = walls[j][k].casts[k_].vertices[3].Coord.y;
                    }
                    else if (label == 1 && walls[j][k].casts[k_].vertices[3].Coord.y < min)
                    {
                        min = walls[j][k].casts[k_].vertices[3].Coord.y;
                        val = walls[j][k].casts[k_].vertices[0].Coord.y;
                    }
                    else if (label == 2 && walls[j][k].casts[k_].vertices[0].Coord.x < min)
                    {
                        min = walls[j][k].casts[k_].vertices[0].Coord.x;
                        val = walls[j][k].casts[k_].vertices[3].Coord.x;
                    }
                    else
                    {
                        min = walls[j][k].casts[k_].vertices[3].Coord.x;
                        val = walls[j][k].casts[k_].vertices[0].Coord.x;
                    }
                    ind = i;
                }
            }
            s.Add(temp);
            pickCasts.RemoveAt(ind);

            // Ensures val is the larger end of the first cast. Example: ends 2 (vertex 0) and 0
            // (vertex 3) give min = 2 and val = 0, so val is reset to 2.
            if (val < min)
                val = min;

            i = 0;
            // Grows the chain: any remaining cast with an end within thresh of val is appended,
            // and the scan restarts from index 0.
            while (pickCasts.Count > 0 && i < pickCasts.Count)
            {

                j = pickCasts[i][0];
                k = pickCasts[i][1];
                k_ = pickCasts[i][2];

                // Either end may touch, so casts stored in either orientation connect.
                if ((label == 1 && (Math.Abs(walls[j][k].casts[k_].vertices[0].Coord.y - val) < thresh || Math.Abs(walls[j][k].casts[k_].vertices[3].Coord.y - val) < thresh))
                    || (label == 2 && (Math.Abs(walls[j][k].casts[k_].vertices[0].Coord.x - val) < thresh || Math.Abs(walls[j][k].casts[k_].vertices[3].Coord.x - val) < thresh))  )
                {
                    temp = new int[3];
                    temp[0] = j;
                    temp[1] = k;
                    temp[2] = k_;
                    s.Add(temp);
                    pickCasts.RemoveAt(i);
                    i = 0;

                    // val moves to the newly added cast's other end, so the next match extends the
                    // chain further.
                    if (label == 1 && Math.Abs(walls[j][k].casts[k_].vertices[0].Coord.y - val) < thresh)
                        val = walls[j][k].casts[k_].vertices[3].Coord.y;
                    else if (label == 1 && Math.Abs(walls[j][k].casts[k_].vertices[3].Coord.y - val) < thresh)
                        val = walls[j][k].casts[k_].vertices[0].Coord.y;
                    else if (label == 2 && Math.Abs(walls[j][k].casts[k_].vertices[0].Coord.x - val) < thresh)
                        val = walls[j][k].casts[k_].vertices[3].Coord.x;
                    else
                        val = walls[j][k].casts[k_].vertices[0].Coord.x;


                    // When the cast before the new one spans less than slabHeight in z between
                    // vertices 0 and 1, the chain breaks there.
                    if (s.Count > 1)
                    {
                        int a = s[s.Count - 2][0];
                        int b = s[s.Count - 2][1];
                        int c = s[s.Count - 2][2];



                        //remove it from this set, and put into the next set
                        if ( Math.Abs(walls[a][b].casts[c].vertices[0].Coord.z - walls[a][b].casts[c].vertices[1].Coord.z) < slabHeight)
                        {
                            // Both the short cast and the new cast are removed; the rest is kept
                            // only if more than one cast remains, and the new cast starts a fresh
                            // chain.
                            s.RemoveAt(s.Count - 1);                            
                            s.RemoveAt(s.Count - 1);

                            //it means s has at least one cast
                            if (s.Count > 1)
                                orderCasts.Add(s);

                            s = new List<int[]>();
                            s.Add(temp);
                        }
                    }
                }
                else
                    i++;
            }

            // The last chain is kept even when it holds a single cast.
            if (s.Count > 0)
                orderCasts.Add(s);
        }


        //check whether calculated casts for a wall has matched previous casting
        public int Dismatch()
        {         
            // Returns the index, within its floor, of the first wall whose casts and castType
            // counts differ, or -1 if every wall matches; the floor itself is not returned.
            int res = -1;
            for (int i = 0; i < numFloor; i++)
            {
                for (int j = 0; j < walls[i].Count; j++)
                {
                    // Floors are scanned in order and the first mismatch ends both loops.
                    if (walls[i][j].casts.Count != walls[i][j].castType.Count)
                    {
                        res = j;
                        break;
                    }
                }

                if (res != -1)
                    break;
            }

            return res;
        }
    }
}
