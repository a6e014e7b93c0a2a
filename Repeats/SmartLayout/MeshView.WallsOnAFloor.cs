/*
 * Turns the room rectangles of one floor into shared wall segments and 3D cuboids, and refits
 * those rectangles after a wall has been dragged. BuildWallOnAFloor snaps nearly equal room
 * coordinates, walks every room edge and either reuses walls already in walls[floor] or appends
 * new Wall and Cuboid entries that are linked to each other by index. OnMoveWall applies the move,
 * then runs GlobalOptim and a chain of gap, rounding, overlap and snap passes. It also copies the
 * moved floor's stair rectangle onto the stair of every other floor and refits those floors as
 * well. GetNeighborsOnAFloor must fill the shared neigbs array for a floor before GlobalOptim
 * reads it. GlobalOptim ends by replacing walls, cuboids and doors with empty lists, so BuildWalls
 * has to run again before any of them is read.
 */
namespace SmartLayout
{
    using System;
    using System.Collections.Generic;
    using Tao.OpenGl;
    using Tao.Platform.Windows;
    using MyGeometry;
    using Emgu.CV.Structure;
    using System.Drawing.Imaging;
    using Emgu.CV;


    public partial class MeshView : SimpleOpenGlControl
    {

        public void BuildWallOnAFloor(int floor)
        {
            // A null currTransformation falls back to the identity, so every cuboid built below
            // always receives a usable matrix.
            Matrix4d transformation = (currTransformation == null) ? Matrix4d.IdentityMatrix() : currTransformation;
            
            int x, y, yy, i, count;
            int wallIndex = 0;
            Vertex pt0 = new Vertex(0.0, 0.0, 0.0), pt1 = new Vertex(0.0, 0.0, 0.0);
            int type;

            Vertex v;
            Vertex vNew = new Vertex(0.0, 0.0, 0.0);
            Vector3d normal, direction;
            List<Vector3d> incPoints;
            List<Vertex> wallPoints;
            List<int> indersectVerIndex0, indersectVerIndex1;


            // Half the wall thickness; NewWall gets it as the offset from the centre line to each
            // face of the wall.
            double w = wallThickness / 2.0;
            double minX, maxY, posX;
            // Coordinates that differ by less than this are treated as the same line and forced to
            // be exactly equal.
            double threshValue = 1e-3;

            List<Wall> tempWalls = new List<Wall>();


            // Snaps vertices of later rooms onto vertices of earlier rooms so that shared edges
            // line up exactly. Example: room 0 has a vertex at (2.0, 3.0) and room 1 has one at
            // (2.0004, 5.0); the x values differ by 0.0004 < 1e-3, so room 1's vertex becomes
            // (2.0, 5.0). Only rooms with a higher index are changed, so room 0 keeps its
            // coordinates.
            for (x = 0; x < recRooms[floor].Count - 1; x++)
            {
                for (i = 0; i < recRooms[floor][x].vertex.Count; i++)
                {
                    for (y = x + 1; y < recRooms[floor].Count; y++)
                    {
                        for (yy = 0; yy < recRooms[floor][y].vertex.Count; yy++)
                        {
                            // The else-if snaps only one axis for each vertex pair; x wins when
                            // both axes are within the threshold.
                            if (Math.Abs(recRooms[floor][y].vertex[yy].x - recRooms[floor][x].vertex[i].x) < threshValue)
                                recRooms[floor][y].vertex[yy] = new Vector2d(recRooms[floor][x].vertex[i].x, recRooms[floor][y].vertex[yy].y);
                            else if (Math.Abs(recRooms[floor][y].vertex[yy].y - recRooms[floor][x].vertex[i].y) < threshValue)
                                recRooms[floor][y].vertex[yy] = new Vector2d(recRooms[floor][y].vertex[yy].x,recRooms[floor][x].vertex[i].y);
                        }
                    }
                }
            }


            // Splits every room edge at the points FindIncludedPoint returns and collects the
            // pieces in the local tempWalls list.
            for (x = 0; x < recRooms[floor].Count; x++)
            {
                count = recRooms[floor][x].vertex.Count;
                for (i = 0; i < count; i++)
                {
                    pt0 = new Vertex(recRooms[floor][x].vertex[i].x, recRooms[floor][x].vertex[i].y,0.0);
                    pt1 = new Vertex(recRooms[floor][x].vertex[(i + 1) % count].x, recRooms[floor][x].vertex[(i + 1) % count].y, 0.0);

                    incPoints = FindIncludedPoint(floor, pt0.Coord, pt1.Coord);
                    if (incPoints.Count == 0)
                    {
                        tempWalls.Add(new Wall(pt0, pt1));
                    }
                    else
                    {
                        // pt1 is appended so that the chain of pieces ends at the edge's far
                        // corner. Distinct drops a repeat when an included point already equals
                        // pt1.
                        incPoints.Add(pt1.Coord);
                        Distinct(incPoints);
                        for (int j = 0; j < incPoints.Count; j++)
                        {
                            // Each piece joins the previous point to the next one in list order,
                            // so the pieces follow the order of incPoints.
                            v = new Vertex(incPoints[j]);
                            tempWalls.Add(new Wall(pt0, v));
                            pt0 = v;
                        }
                    }
                }
            }
            

            // Main pass: for each room edge, either reuses walls that are already in walls[floor]
            // or appends new walls, so an edge shared by two rooms becomes a single wall listed
            // for both rooms.
            for (x = 0; x < recRooms[floor].Count; x++)
            {
                count = recRooms[floor][x].vertex.Count;

                for (i = 0; i < count; i++)
                {
                    wallPoints = new List<Vertex>();
                    pt0 = new Vertex(recRooms[floor][x].vertex[i].x, recRooms[floor][x].vertex[i].y, 0.0);
                    pt1 = new Vertex(recRooms[floor][x].vertex[(i + 1) % count].x, recRooms[floor][x].vertex[(i + 1) % count].y, 0.0);
                    // Unit vector from pt0 to pt1. Together with normal and type it is stored on
                    // every wall created for this edge.
                    direction = pt1.Coord - pt0.Coord;
                    direction = direction.Normalize();
                    normal = CalNormal(pt0, pt1);
                    type = WallType(pt0, pt1);

                    // Both flags are cleared before the two searches and read only after them.
                    // Between the two, only the SearchFormedWallVertices calls run, so those calls
                    // decide whether each end counts as already covered.
                    formed0 = false; formed1 = false;

                    

                    // Each call returns indices into walls[floor] of existing walls found at one
                    // end of the edge; the last argument tells pt0 (0) from pt1 (1).
                    indersectVerIndex0 = SearchFormedWallVertices(pt0, type, pt1, 0);
                    indersectVerIndex1 = SearchFormedWallVertices(pt1, type, pt0, 1);


                    // The current room is added to every wall met at either end. Repeated
                    // additions are removed by the Distinct pass after the main loop.
                    for (int j = 0; j < indersectVerIndex0.Count; j++)
                    {
                        walls[floor][indersectVerIndex0[j]].roomIndices.Add(x);
                    }
                    for (int j = 0; j < indersectVerIndex1.Count; j++)
                    {
                        walls[floor][indersectVerIndex1[j]].roomIndices.Add(x);
                    }

                    // When both ends are already formed, the edge is taken as built and nothing is
                    // added for it.
                    if (!formed0 || !formed1)
                    {

                        
                        // Only the pt0 end is covered, so pt0 is moved along the edge past the
                        // existing walls found there. The new wall then starts where they stop.
                        if (formed0)
                        {
                            if (type == 0 || type == 1)
                            {
                                // For types 0 and 1 the start moves to the endpoint with the
                                // largest coordinate, y for type 0 and x for type 1. Example: with
                                // type 0 and existing walls spanning y 0..3 and 3..5, maxY ends at
                                // 5 and pt0 becomes that endpoint.
                                maxY = Double.MinValue;
                                for (int j = 0; j < indersectVerIndex0.Count; j++)
                                {
                                    for (int k = 0; k < 2; k++)
                                    {
                                        if (type == 0) posX = walls[floor][indersectVerIndex0[j]].endPoints[k].Coord.y;
                                        else posX = walls[floor][indersectVerIndex0[j]].endPoints[k].Coord.x;
                                        if (posX > maxY)
                                        {
                                            maxY = posX;
                                            vNew = walls[floor][indersectVerIndex0[j]].endPoints[k];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Any other type uses the smallest coordinate instead: y for type
                                // 2, x otherwise.
                                minX = Double.MaxValue;
                                for (int j = 0; j < indersectVerIndex0.Count; j++)
                                {
                                    for (int k = 0; k < 2; k++)
                                    {
                                        if (type == 2) posX = walls[floor][indersectVerIndex0[j]].endPoints[k].Coord.y;
                                        else posX = walls[floor][indersectVerIndex0[j]].endPoints[k].Coord.x;
                                        if (posX < minX)
                                        {
                                            minX = posX;
                                            vNew = walls[floor][indersectVerIndex0[j]].endPoints[k];
                                        }
                                    }
                                }
                            }
                            // A new Vertex is made, so later changes to pt0 do not reach the
                            // endpoint stored in the existing wall.
                            pt0 = new Vertex(vNew);
                        }
                        else if (formed1)
                        {

                            // Only the pt1 end is covered, so pt1 is pulled back to the nearest
                            // extreme endpoint of the walls found there. The directions are the
                            // mirror of the pt0 case: the minimum for types 0 and 1, the maximum
                            // otherwise.
                            if (type == 0 || type == 1)
                            {
                                minX = Double.MaxValue;
                                for (int j = 0; j < indersectVerIndex1.Count; j++)
                                {
                                    if (type == 0) posX = walls[floor][indersectVerIndex1[j]].endPoints[0].Coord.y;
                                    else posX = walls[floor][indersectVerIndex1[j]].endPoints[0].Coord.x;
                                    if (posX < minX)
                                    {
                                        minX = posX;
                                        vNew = walls[floor][indersectVerIndex1[j]].endPoints[0];
                                    }

                                    if (type == 0) posX = walls[floor][indersectVerIndex1[j]].endPoints[1].Coord.y;
                                    else posX = walls[floor][indersectVerIndex1[j]].endPoints[1].Coord.x;
                                    if (posX < minX)
                                    {
                                        minX = posX;
                                        vNew = walls[floor][indersectVerIndex1[j]].endPoints[1];
                                    }
                                }
                            }
                            else
                            {
                                maxY = Double.MinValue;
                                for (int j = 0; j < indersectVerIndex1.Count; j++)
                                {
                                   

                                    if (type == 2) posX = walls[floor][indersectVerIndex1[j]].endPoints[0].Coord.y;
                                    else posX = walls[floor][indersectVerIndex1[j]].endPoints[0].Coord.x;
                                    if (posX > maxY)
                                    {
                                        maxY = posX;
                                        vNew = walls[floor][indersectVerIndex1[j]].endPoints[0];
                                    }


                                
                                    if (type == 2) posX = walls[floor][indersectVerIndex1[j]].endPoints[1].Coord.y;
                                    else posX = walls[floor][indersectVerIndex1[j]].endPoints[1].Coord.x;
                                    if (posX > maxY)
                                    {
                                        maxY = posX;
                                        vNew = walls[floor][indersectVerIndex1[j]].endPoints[1];
                                    }
                                }
                            }
                            // As with pt0, the chosen endpoint is copied rather than shared.
                            pt1 = new Vertex(vNew);
                        }



                        // Included points are searched again because pt0 or pt1 may have moved,
                        // which gives a shorter segment.
                        incPoints = FindIncludedPoint(floor, pt0.Coord, pt1.Coord);
                        Distinct(incPoints);
                        if (incPoints.Count == 0)
                        {
                            // No other corner lies on the segment, so a single wall is appended
                            // and its index is taken as the last position in walls[floor].
                            walls[floor].Add(new Wall(pt0, pt1));
                            wallIndex = walls[floor].Count - 1;
                            walls[floor][wallIndex].roomIndices.Add(x);
                            walls[floor][wallIndex].direction = direction;
                            walls[floor][wallIndex].normal = normal;
                            // vertexType is read straight after NewWall, so the two corner types
                            // copied here are the ones left by this call.
                            wallPoints = NewWall(floor, pt0, pt1, w, wallIndex);
                            walls[floor][wallIndex].vertexType[0] = vertexType[0];
                            walls[floor][wallIndex].vertexType[1] = vertexType[1];
                            walls[floor][wallIndex].type = type;
                            // The cuboid receives the same endpoints, offset points, thickness,
                            // height, elevation, direction, normal and transformation as the wall
                            // it stands for.
                            walls[floor][wallIndex].cuboid = new Cuboid(1, wallIndex, pt0, pt1, wallPoints, wallThickness, wallHeight, wallElevation, walls[floor][wallIndex].direction, walls[floor][wallIndex].normal, transformation);
                            walls[floor][wallIndex].cuboid.wallIndex = wallIndex;

                            // cuboidIndex and the cuboid's wallIndex link the wall and
                            // cuboids[floor] in both directions. Both lists therefore have to be
                            // appended in step.
                            cuboids[floor].Add(walls[floor][wallIndex].cuboid);
                            walls[floor][wallIndex].cuboidIndex = cuboids[floor].Count - 1;
                        }
                        else
                        {
                            // Corners lie on the segment, so it is split into a chain that ends at
                            // pt1.
                            incPoints.Add(pt1.Coord);
                            Distinct(incPoints);
                            // The candidates for reuse are walls found at both ends of the edge.
                            List<int> indersectVerIndex = Intersect(indersectVerIndex0, indersectVerIndex1);
                            for (int j = 0; j < incPoints.Count; j++)
                            {

                                Vertex pt = new Vertex(incPoints[j]);
                                bool temp = false;
                                for (int k = 0; k < indersectVerIndex.Count; k++)
                                {
                                    // A candidate matches when it joins pt0 and pt within thresh,
                                    // in either orientation, so a wall built by a neighbouring
                                    // room in the opposite direction is still recognised.
                                    if ((pt0.Coord - walls[floor][indersectVerIndex[k]].endPoints[0].Coord).Length() < thresh && (pt.Coord - walls[floor][indersectVerIndex[k]].endPoints[1].Coord).Length() < thresh || (pt0.Coord - walls[floor][indersectVerIndex[k]].endPoints[1].Coord).Length() < thresh && (pt.Coord - walls[floor][indersectVerIndex[k]].endPoints[0].Coord).Length() < thresh)
                                    {
                                        temp = true;
                                        pt0 = new Vertex(pt);

                                        walls[floor][indersectVerIndex[k]].roomIndices.Add(x);

                                        // A matched wall is removed from the candidates so it
                                        // cannot stand for a second piece of the same edge. The
                                        // loop then stops, which keeps removal during the loop
                                        // safe.
                                        indersectVerIndex.RemoveAt(k);
                                        break;
                                    }
                                }
                                if (!temp)
                                {
                                    // No existing wall covers this piece, so a new wall is
                                    // appended from pt0 to pt. The bookkeeping follows the
                                    // single-wall case above.
                                    walls[floor].Add(new Wall(new Vertex(pt0), pt));
                                    wallIndex = walls[floor].Count - 1;
                                    walls[floor][wallIndex].roomIndices.Add(x);
                                    wallPoints = NewWall(floor, pt0, pt, w, wallIndex);
                                    walls[floor][wallIndex].vertexType[0] = vertexType[0];
                                    walls[floor][wallIndex].vertexType[1] = vertexType[1];
                                    walls[floor][wallIndex].type = type;
                                    walls[floor][wallIndex].cuboid = new Cuboid(1, wallIndex, pt0, pt, wallPoints, wallThickness, wallHeight, wallElevation, walls[floor][wallIndex].direction, walls[floor][wallIndex].normal, transformation);
                                    cuboids[floor].Add(walls[floor][wallIndex].cuboid);
                                    
                                    walls[floor][wallIndex].direction = direction;
                                    walls[floor][wallIndex].normal = normal;




                                    walls[floor][wallIndex].cuboidIndex = cuboids[floor].Count - 1;
                                    // The chain advances: the next piece starts where this one
                                    // ended.
                                    pt0 = new Vertex(pt);
                                }
                            }
                        }

                        
                    }
                }
            }






            // Every room's wall list is cleared here and rebuilt from the final walls by
            // FindRoomWalls.
            for (x = 0; x < recRooms[floor].Count; x++)
            {
                recRooms[floor][x].wallIndices = new List<int>();
            }


            for (x = 0; x < walls[floor].Count; x++)
            {
               
                // Removes the duplicate room indices that can be added to a wall from both of its
                // ends and from several edges.
                Distinct(walls[floor][x].roomIndices);
            }

            // Must run after the Distinct pass so that each room's wallIndices are built from the
            // clean roomIndices.
            FindRoomWalls(floor);

        }

        #region move the rectangle

        /// <summary>
        /// Completes a wall drag. It applies the move, refits the floor's rectangles, repairs gaps
        /// and overlaps, aligns stairs on the other floors, and rebuilds walls and areas
        /// everywhere.
        /// </summary>
        public void OnMoveWall(int floor)
        {
            bool over = false;
            Vector2d p0, p1;
            int sInd = -1;

            // The method returns early unless a floor is active and a wall has been selected.
            // moveWall is reset to -1 below, so a second call without a new selection does
            // nothing.
            if (activeFloor == -1 || moveWall[1] == -1)
                return;

            p0 = new Vector2d(orv0.Coord.x, orv0.Coord.y);
            p1 = new Vector2d(orv1.Coord.x, orv1.Coord.y);
            // When the dragged wall's original segment lies on the floor boundary of the active
            // floor, the move is abandoned and nothing changes.
            over = OnBoundary(activeFloor, p0, p1);
            if (over)
                return;

            MoveWall(1);
            this.Refresh();
            // Clears the selection so the cuboid and wall indices cannot be reused after the
            // rebuild below renumbers walls and cuboids.
            moveCuboid[0] = -1;
            moveCuboid[1] = -1;
            moveWall[0] = -1;
            moveWall[1] = -1;

            //global optimization 
            limit = false;
            // tag false means the stair is not pinned during this fit. The rectangles come from
            // the current neigbs contents.
            GlobalOptim(floor, false);
            this.Refresh();

            // The repair passes run in a fixed order (boundary gaps, rounding, inner gaps,
            // overlaps, snapping), with a Refresh after each step so every stage is redrawn.
            FindGapOnBound(floor);
            this.Refresh();
            FixRounding(floor);
            this.Refresh();
            FindInsideGaps(floor);
            this.Refresh();

            FindOverlaps(floor);
            this.Refresh();

            SnapWall(floor);
            this.Refresh();

            // Building the stairs
            int k = 0;
            // sInd remains -1 if this floor has no room named "Stair". No other floor is then
            // aligned to it.
            for (; k < recRooms[floor].Count; k++)
            {

                // The name test is an exact, case-sensitive comparison, and the break keeps the
                // first matching room.
                if (recRooms[floor][k].name == "Stair")
                {

                    sInd = k;

                    break;

                }

            }



            // Each other floor has its stair copied from this floor's stair and is then refitted
            // by the same sequence as above, with the stair pinned.
            for (int i = 0; i < numFloor; i++)
            {
                if (i != floor && sInd != -1)
                {
                    for (int j = 0; j < recRooms[i].Count; j++)
                    {

                        if (recRooms[i][j].name == "Stair")
                        {
                            // Moves stair j on floor i to the size and position of stair sInd on
                            // this floor, and shifts the rooms next to it to follow.
                            AdjustStair(i, j, floor, sInd);
                            this.Refresh();
                            // Rebuilds walls at this point because the GlobalOptim call above
                            // replaced walls, cuboids and doors with empty lists.
                            BuildWalls();
                            this.Refresh();
                            UpdateArea(i);
                            // neigbs is a single shared array. It has to be refilled for floor i
                            // before GlobalOptim(i, true) reads it, otherwise floor i would be
                            // fitted with the adjacency of another floor.
                            GetNeighborsOnAFloor(i);
                            // tag true adds the location and size constraints that hold the stair
                            // close to where AdjustStair placed it.
                            GlobalOptim(i,true);
                            this.Refresh();
                            FindGapOnBound(i);
                            FixRounding(i);
                            this.Refresh();
                            FindInsideGaps(i);
                            this.Refresh();
                            FindOverlaps(i);
                            SnapWall(i);
                            this.Refresh();

                      


                            // Only the first room named Stair on each other floor is aligned.
                            break;
                        }
                    }
                }
            }
            // A final rebuild, because the last optimisation again left walls, cuboids and doors
            // empty.
            BuildWalls();

            for (int i = 0; i < recRooms.Count; i++)
            {
                UpdateArea(i);

                for (int j = 0; j < recRooms[i].Count; j++)
                {


                    // Runs after UpdateArea for each room on every floor, not only on the floors
                    // that were refitted.
                    ApproxRect(i, j);
                }
            }

       

            this.Refresh();
        }

        #endregion


        /// <summary>
        /// Fills neigbs for one floor with each room's touching rooms in four directions, each room
        /// kept in only one direction, and then runs FindBoundRoom.
        /// </summary>
        public void GetNeighborsOnAFloor(int floor)
        {
            // Flat layout: the list for room i in direction d sits at i * 4 + d, so the array
            // holds four entries per room.
            neigbs = new List<int>[recRooms[floor].Count * 4];

            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                int j;

                List<int>[] neighbors0 = new List<int>[4];
                neigbs[i * 4] = new List<int>(); 
                // repeat false asks NeighborInFourDir to keep a room that touches in two
                // directions in just one of them.
                neighbors0 = NeighborInFourDir(floor, i, false);

                // The lists are copied element by element into fresh lists, so later edits to
                // neigbs do not touch the lists NeighborInFourDir returned.
                for (j = 0; j < neighbors0[0].Count; j++)
                {
                    neigbs[i * 4].Add(neighbors0[0][j]);

                }

                neigbs[i * 4 + 1] = new List<int>();

                for (j = 0; j < neighbors0[1].Count; j++)
                {
                    neigbs[i * 4 + 1].Add(neighbors0[1][j]);
                }

                neigbs[i * 4 + 2] = new List<int>();

                for (j = 0; j < neighbors0[2].Count; j++)
                {
                    neigbs[i * 4 + 2].Add(neighbors0[2][j]);
                }

                neigbs[i * 4 + 3] = new List<int>();

                for (j = 0; j < neighbors0[3].Count; j++)
                {
                    neigbs[i * 4 + 3].Add(neighbors0[3][j]);
                }
            }
            // Runs after neigbs is complete for every room on the floor.
            FindBoundRoom(floor);
        }


        #region function

        //Adjust Rect
        public void AdjustStair(int floor, int ind, int fl, int s)
        {
            // Copies the size and position of stair s on floor fl onto stair ind on floor, then
            // moves the touching edges of that stair's neighbours so they follow its new sides.
            // pre and next keep the matched edge of each neighbour.
            int i, j, k;
            int pre = -1, next = -1;
            List<int>[] neighbors = new List<int>[4];
            bool isOnBound = false;
            double oldValue = 0.0;
            Vector2d dirX = new Vector2d(1.0, 0.0);
            Vector2d dirY = new Vector2d(0.0, 1.0);

            Vector2d v;
            List<Vector2d> vert = new List<Vector2d>();


            // repeat true keeps a neighbour in every direction it touches, so each of its sides
            // that met the stair can be moved.
            neighbors = NeighborInFourDir(floor, ind, true);
            // A copy of the stair's old corners. After ResetVertex the room's own vertices hold
            // the new position, and the neighbour edges still have to be found at the old one.
            for (i = 0; i < recRooms[floor][ind].vertex.Count; i++)
                vert.Add(new Vector2d(recRooms[floor][ind].vertex[i]));
            
            for (i = 0; i < recRooms[floor][ind].vertex.Count; i++)
            {
                for (j = 0; j < bounds[floor].Count; j++)
                {
                    isOnBound = OnBoundaryInd(floor, j, recRooms[floor][ind].vertex[i], recRooms[floor][ind].vertex[(i + 1) % recRooms[floor][ind].vertex.Count]);
                    if (isOnBound)
                        break;
                }
                if (isOnBound)
                    break;
            }

            v = new Vector2d();
            // The vertex sum is divided by 4.0, so the centre is the mean only for a four-vertex
            // room.
            for (i = 0; i < recRooms[fl][s].vertex.Count; i++)
                v += recRooms[fl][s].vertex[i];

            recRooms[fl][s].center = v / 4.0;
            // With the corner order GlobalOptim writes (right-bottom, right-top, left-top,
            // left-bottom), vertex 0 minus vertex 3 spans x, which gives the width, and vertex 0
            // minus vertex 1 spans y, which gives the length.
            recRooms[fl][s].width = (recRooms[fl][s].vertex[0] - recRooms[fl][s].vertex[3]).Length();
            recRooms[fl][s].length = (recRooms[fl][s].vertex[0] - recRooms[fl][s].vertex[1]).Length();

            // x is offset by space for each floor of difference while y is copied unchanged.
            // Example: space = 20, floor = 2, fl = 0 gives the source centre x plus 40.
            recRooms[floor][ind].center.x = recRooms[fl][s].center.x + space * (floor - fl);
            recRooms[floor][ind].center.y = recRooms[fl][s].center.y;

            recRooms[floor][ind].length = recRooms[fl][s].length;
            recRooms[floor][ind].width = recRooms[fl][s].width;


            // Called once center, length and width are set and before the stair's new vertex
            // coordinates are read below.
            ResetVertex(floor,ind);

            // Neighbours in direction 1 touch the stair's left side, the old x of vert[2]. Their
            // matching vertical edge moves to the new left x. Example: the edge was at 5 and the
            // new side is at 6, so oldValue = 1, both edge vertices go to x = 6, the width grows
            // by 1 and the centre moves +0.5 in x.
            for (j = 0; j < neighbors[1].Count; j++)
            {
                k = neighbors[1][j];
                for (i = 0; i < recRooms[floor][k].vertex.Count; i++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[i].x - recRooms[floor][k].vertex[(i + 1) % recRooms[floor][k].vertex.Count].x) < thresh &&
                        Math.Abs(recRooms[floor][k].vertex[i].x - vert[2].x) < thresh)
                    {
                        pre = i;
                        next = (i + 1) % recRooms[floor][k].vertex.Count;
                    }
                }

                oldValue = recRooms[floor][ind].vertex[2].x - recRooms[floor][k].vertex[pre].x;
                recRooms[floor][k].vertex[pre] = new Vector2d(recRooms[floor][ind].vertex[2].x, recRooms[floor][k].vertex[pre].y);
                recRooms[floor][k].vertex[next] = new Vector2d(recRooms[floor][ind].vertex[2].x, recRooms[floor][k].vertex[next].y);
                recRooms[floor][k].width += oldValue;
                recRooms[floor][k].center += oldValue / 2.0 * dirX;


            }
            // Neighbours in direction 0 touch the stair's right side, the old x of vert[0]. Moving
            // that edge by oldValue shrinks the width by the same amount. Example: from 10 to 11
            // the width drops by 1 and the centre still moves +0.5, since the far side stays put.
            for (j = 0; j < neighbors[0].Count; j++)
            {
                k = neighbors[0][j];
                for (i = 0; i < recRooms[floor][k].vertex.Count; i++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[i].x - recRooms[floor][k].vertex[(i + 1) % recRooms[floor][k].vertex.Count].x) < thresh &&
                        Math.Abs(recRooms[floor][k].vertex[i].x - vert[0].x) < thresh)
                    {
                        pre = i;
                        next = (i + 1) % recRooms[floor][k].vertex.Count;
                    }
                }

                oldValue = recRooms[floor][ind].vertex[0].x - recRooms[floor][k].vertex[pre].x;
                recRooms[floor][k].vertex[pre] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][k].vertex[pre].y);
                recRooms[floor][k].vertex[next] = new Vector2d(recRooms[floor][ind].vertex[0].x, recRooms[floor][k].vertex[next].y);
                recRooms[floor][k].width -= oldValue;
                recRooms[floor][k].center += oldValue / 2.0 * dirX;

            }
            // Neighbours in direction 2 touch the top side, the old y of vert[1]. Their horizontal
            // edge moves to the new top y, the length shrinks by the shift and the centre moves
            // half of it in y.
            for (j = 0; j < neighbors[2].Count; j++)
            {
                k = neighbors[2][j];
                for (i = 0; i < recRooms[floor][k].vertex.Count; i++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[i].y - recRooms[floor][k].vertex[(i + 1) % recRooms[floor][k].vertex.Count].y) < thresh &&
                        Math.Abs(recRooms[floor][k].vertex[i].y - vert[1].y) < thresh)
                    {
                        pre = i;
                        next = (i + 1) % recRooms[floor][k].vertex.Count;
                    }
                }

                oldValue = recRooms[floor][ind].vertex[1].y - recRooms[floor][k].vertex[pre].y;
                recRooms[floor][k].vertex[pre] = new Vector2d(recRooms[floor][k].vertex[pre].x, recRooms[floor][ind].vertex[1].y);
                recRooms[floor][k].vertex[next] = new Vector2d(recRooms[floor][k].vertex[next].x, recRooms[floor][ind].vertex[1].y);
                recRooms[floor][k].length -= oldValue;
                recRooms[floor][k].center += oldValue / 2.0 * dirY;

            }
            // Neighbours in direction 3 touch the bottom side. Their vertices 1 and 2, the top
            // corners in the GlobalOptim order, move to the stair's new bottom y, the length grows
            // by the shift and the centre moves half of it.
            for (j = 0; j < neighbors[3].Count; j++)
            {
                k = neighbors[3][j];
                for (i = 0; i < recRooms[floor][k].vertex.Count; i++)
                {
                    if (Math.Abs(recRooms[floor][k].vertex[i].y - recRooms[floor][k].vertex[(i + 1) % recRooms[floor][k].vertex.Count].y) < thresh &&
                        Math.Abs(recRooms[floor][k].vertex[i].y - vert[0].y) < thresh)
                    {
                        pre = i;
                        next = (i + 1) % recRooms[floor][k].vertex.Count;
                    }
                }

                oldValue = recRooms[floor][ind].vertex[0].y - recRooms[floor][k].vertex[(1)].y;
                recRooms[floor][k].vertex[(1)] = new Vector2d(recRooms[floor][k].vertex[(1)].x, recRooms[floor][ind].vertex[0].y);
                recRooms[floor][k].vertex[(2)] = new Vector2d(recRooms[floor][k].vertex[(2)].x, recRooms[floor][ind].vertex[0].y);
                recRooms[floor][k].length += oldValue;
                recRooms[floor][k].center += oldValue / 2.0 * dirY;

            }

            // Runs after all neighbour edges have moved, so overlaps caused by the shifts are
            // handled on the floor that was changed.
            FindOverlaps(floor);
        }


        /// <summary>
        /// Returns four lists of touching rooms for room ind, one for each direction as Neighbors
        /// reports them. When repeat is false, a room found in two directions is kept in only one
        /// of them.
        /// </summary>
        public List<int>[] NeighborInFourDir(int floor, int ind, Boolean repeat)
        {
            List<int>[] neighbors = new List<int>[4];
            neighbors[0] = Neighbors(floor, ind, 0);
            neighbors[1] = Neighbors(floor, ind, 1);
            neighbors[2] = Neighbors(floor, ind, 2);
            neighbors[3] = Neighbors(floor, ind, 3);

            if (repeat == true)
                return neighbors;
            else
            {
                List<int> intersec;
                // Checks each of the six direction pairs (i < j). The intersection is computed
                // before any removal for that pair.
                for (int i = 0; i < 3; i++)
                {
                    for (int j = i + 1; j < 4; j++)
                    {
                        intersec = Intersect(neighbors[i], neighbors[j]);
                        if (intersec.Count > 0)
                        {
                            for (int k = 0; k < intersec.Count; k++)
                            {
                                // When the centres are further apart in x than in y, the room is
                                // kept in direction 0 or 1, which constrain x in GlobalOptim;
                                // otherwise it is kept in 2 or 3. Example: offsets dx = 5, dy = 1
                                // with the room in lists 0 and 2 remove it from list 2. For the
                                // pairs (0,1) and (2,3) the rule removes it from 0 or 1 and from 3
                                // or 2.
                                if (Math.Abs(recRooms[floor][ind].center.x - recRooms[floor][intersec[k]].center.x) > Math.Abs(recRooms[floor][ind].center.y - recRooms[floor][intersec[k]].center.y))
                                {
                                    if (j == 2 || j == 3)
                                        neighbors[j].Remove(intersec[k]);
                                    else
                                        neighbors[i].Remove(intersec[k]);
                                }
                                else
                                {
                                    if (j == 0 || j == 1)
                                        neighbors[j].Remove(intersec[k]);
                                    else
                                        neighbors[i].Remove(intersec[k]);
                                }
                            }
                        }
                    }
                }
            }
            return neighbors;
        }
           

        /// <summary>
        /// This fits all room rectangles on a floor at once using ALGLIB's bound and linear
        /// constrained optimizer, with GlobalFunction as the objective. Before calling it, neigbs
        /// must have been filled for this floor by GetNeighborsOnAFloor.
        /// </summary>
        public void GlobalOptim(int floor, Boolean tag)
        {

            int i, j, k, n;
            int staInd = -1;
            Double dis0, dis1;
            List<Double[]> matrixGlobalConstraint = new List<Double[]>();
            List<int> bop = new List<int>();
            currentFloor = floor;

            // Four unknowns per room at i * 4: centre x, centre y, length (the y extent) and width
            // (the x extent). Each constraint row has n coefficients plus the right-hand side in
            // column n.
            n = recRooms[floor].Count * 4;
            initialv = new Double[n];
            List<int>[] neighbors = new List<int>[4];
            Double[,] parameters;
            int[] bopParameters;
            Double[] startPoint, boundPoint;
            Double rpar;
            Double min, max;
            alglib.minbleicstate state;
            alglib.minbleicreport rep;
            Double info, inbest;
            Double e0, ee;

            // dis0 and dis1 are the lengths of the two boundary sides that meet at boundary vertex
            // 0.
            Vector2d vv = bounds[floor][0] - bounds[floor][1];
            dis0 = vv.Length();
            vv = bounds[floor][0] - bounds[floor][bounds[floor].Count - 1];
            dis1 = vv.Length();



            for (i = 0; i < recRooms[floor].Count; i++)
            {
                // There is no break, so when several rooms are named Stair the last one sets
                // staInd.
                if (String.Compare(recRooms[floor][i].name, "Stair") == 0)
                {
                    staInd = i;
                }

                initialv[i * 4] = recRooms[floor][i].center.x;
                initialv[i * 4 + 1] = recRooms[floor][i].center.y;
                initialv[i * 4 + 2] = recRooms[floor][i].length;
                initialv[i * 4 + 3] = recRooms[floor][i].width;


                neighbors = new List<int>[4];

                neighbors[0] = neigbs[i * 4];
                neighbors[1] = neigbs[i * 4 + 1];
                neighbors[2] = neigbs[i * 4 + 2];
                neighbors[3] = neigbs[i * 4 + 3];

                // For each room j in direction 0, two rows give -cx_i + cx_j - w_i/2 - w_j/2 <=
                // thresh and >= -thresh. So j's centre sits half of both widths to the right,
                // within thresh. Example: cx_i = 0, w_i = 4, w_j = 6 places cx_j within thresh of
                // 5.
                for (j = 0; j < neighbors[0].Count; j++)
                {
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4] = -1.0;
                    matrixGlobalConstraint[k][neighbors[0][j] * 4] = 1.0;
                    matrixGlobalConstraint[k][i * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][neighbors[0][j] * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][n] = thresh;
                    bop.Add(-1);
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4] = -1.0;
                    matrixGlobalConstraint[k][neighbors[0][j] * 4] = 1.0;
                    matrixGlobalConstraint[k][i * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][neighbors[0][j] * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][n] = -thresh;
                    bop.Add(1);
                }
                // Direction 1 is the same pair of rows with the signs of the centres swapped,
                // which places the neighbour on the left side.
                for (j = 0; j < neighbors[1].Count; j++)
                {
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4] = 1.0;
                    matrixGlobalConstraint[k][neighbors[1][j] * 4] = -1.0;
                    matrixGlobalConstraint[k][i * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][neighbors[1][j] * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][n] = thresh;
                    bop.Add(-1);
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4] = 1.0;
                    matrixGlobalConstraint[k][neighbors[1][j] * 4] = -1.0;
                    matrixGlobalConstraint[k][i * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][neighbors[1][j] * 4 + 3] = -0.5;
                    matrixGlobalConstraint[k][n] = -thresh;
                    bop.Add(1);

                }
                // Direction 2 applies the same rule to y and the lengths (index 2), so the
                // neighbour sits directly above.
                for (j = 0; j < neighbors[2].Count; j++)
                {
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4 + 1] = -1.0;
                    matrixGlobalConstraint[k][neighbors[2][j] * 4 + 1] = 1.0;
                    matrixGlobalConstraint[k][i * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][neighbors[2][j] * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][n] = thresh;
                    bop.Add(-1);
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4 + 1] = -1.0;
                    matrixGlobalConstraint[k][neighbors[2][j] * 4 + 1] = 1.0;
                    matrixGlobalConstraint[k][i * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][neighbors[2][j] * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][n] = -thresh;
                    bop.Add(1);
                }
                // Direction 3 places the neighbour directly below, using y and the lengths.
                for (j = 0; j < neighbors[3].Count; j++)
                {
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4 + 1] = 1.0;
                    matrixGlobalConstraint[k][neighbors[3][j] * 4 + 1] = -1.0;
                    matrixGlobalConstraint[k][i * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][neighbors[3][j] * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][n] = thresh;
                    bop.Add(-1);
                    matrixGlobalConstraint.Add(new Double[n + 1]);
                    k = matrixGlobalConstraint.Count - 1;
                    matrixGlobalConstraint[k][i * 4 + 1] = 1.0;
                    matrixGlobalConstraint[k][neighbors[3][j] * 4 + 1] = -1.0;
                    matrixGlobalConstraint[k][i * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][neighbors[3][j] * 4 + 2] = -0.5;
                    matrixGlobalConstraint[k][n] = -thresh;
                    bop.Add(1);
                }
            }

            // Each room's length and width must be at least minLenOfWall, so no rectangle can
            // shrink to nothing.
            for (i = 0; i < recRooms[floor].Count; i++)        //bounds for width and length of a rectangle
            {
                matrixGlobalConstraint.Add(new Double[n + 1]);
                k = matrixGlobalConstraint.Count - 1;
                matrixGlobalConstraint[k][i * 4 + 2] = 1.0;
                matrixGlobalConstraint[k][n] = minLenOfWall;
                bop.Add(1);
                matrixGlobalConstraint.Add(new Double[n + 1]);
                k = matrixGlobalConstraint.Count - 1;
                matrixGlobalConstraint[k][i * 4 + 3] = 1.0;
                matrixGlobalConstraint[k][n] = minLenOfWall;
                bop.Add(1);

            } 

            // With tag true, a room named Stair must exist; otherwise staInd stays -1 and the
            // indices below are negative. Each stair row is one-sided: x and length are bounded
            // above by the start value plus thresh, y and width below by the start value minus
            // thresh.
            if (tag == true)
            {
                matrixGlobalConstraint.Add(new Double[n + 1]);   //location constraint
                k = matrixGlobalConstraint.Count - 1;
                matrixGlobalConstraint[k][staInd * 4] = 1.0;
                matrixGlobalConstraint[k][n] = initialv[staInd * 4] + thresh;
                bop.Add(-1);
                matrixGlobalConstraint.Add(new Double[n + 1]);   //location constraint
                k = matrixGlobalConstraint.Count - 1;
                matrixGlobalConstraint[k][staInd * 4 + 1] = 1.0;
                matrixGlobalConstraint[k][n] = initialv[staInd * 4 + 1] - thresh;
                bop.Add(1);
                matrixGlobalConstraint.Add(new Double[n + 1]);   //location constraint
                k = matrixGlobalConstraint.Count - 1;
                matrixGlobalConstraint[k][staInd * 4 + 2] = 1.0;
                matrixGlobalConstraint[k][n] = initialv[staInd * 4 + 2] + thresh;
                bop.Add(-1);
                matrixGlobalConstraint.Add(new Double[n + 1]);   //location constraint
                k = matrixGlobalConstraint.Count - 1;
                matrixGlobalConstraint[k][staInd * 4 + 3] = 1.0;
                matrixGlobalConstraint[k][n] = initialv[staInd * 4 + 3] - thresh;
                bop.Add(1);
            }


            
            // Signs follow ALGLIB's constraint types: -1 means the row is <= its right-hand side
            // and 1 means >=.
            bopParameters = bop.ToArray();
            // minbleicsetlc expects a rectangular matrix, so the jagged rows are copied into a
            // two-dimensional array of the same shape.
            parameters = new Double[matrixGlobalConstraint.Count, n + 1];

            for (i = 0; i < matrixGlobalConstraint.Count; i++)
            {
                for (j = 0; j < matrixGlobalConstraint[i].Length; j++)
                {
                    parameters[i, j] = matrixGlobalConstraint[i][j];
                }
            }


            startPoint = new Double[n];
            boundPoint = new Double[n];

               
            // startPoint caps each room size at minLenOfWall and boundPoint at the shorter of the
            // two boundary sides; the centre entries stay zero.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                startPoint[i * 4 + 2] = Math.Min(minLenOfWall, recRooms[floor][i].length);
                startPoint[i * 4 + 3] = Math.Min(minLenOfWall, recRooms[floor][i].width);
                boundPoint[i * 4 + 2] = Math.Min(dis0, dis1);
                boundPoint[i * 4 + 3] = Math.Min(dis0, dis1);
            }

            // The objective at the current layout is printed so it can be compared with the value
            // after the fit.
            e0 = GlobalFuncValue(initialv);
            Console.WriteLine("{0}: {1}", "The objective function values is", e0);

            

            // The stopping thresholds: 1e-9 for the inner gradient condition with the other two
            // inner limits at 0, and 1e-6 for both outer conditions.
            rpar = 1e-9;
            min = 0;
            max = 0;
            info = 1e-6;
            inbest = 1e-6;
            Double[] start = initialv;

            // The call order is create from the current layout, set the linear constraints, set
            // the stopping conditions, optimise with GlobalFunction as the objective and gradient
            // callback, then read the result.
            alglib.minbleiccreate(start, out state);
            alglib.minbleicsetlc(state, parameters, bopParameters);
            alglib.minbleicsetinnercond(state, rpar, min, max);
            alglib.minbleicsetoutercond(state, info, inbest);
            alglib.minbleicoptimize(state, GlobalFunction, null, null);
            // start receives the fitted vector; the termination type and the values are written to
            // the console.
            alglib.minbleicresults(state, out start, out rep);
            Console.WriteLine("{0}", rep.terminationtype);
            Console.WriteLine("{0}", alglib.ap.format(start, 2));


            ee = GlobalFuncValue(start);
            Console.WriteLine("{0}: {1}", "The objective function values is", ee);

            // Writes the fitted values back and rebuilds each room as an axis-aligned four-corner
            // rectangle.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                recRooms[floor][i].center.x = start[i * 4];
                recRooms[floor][i].center.y = start[i * 4 + 1];
                recRooms[floor][i].length = start[i * 4 + 2];
                recRooms[floor][i].width = start[i * 4 + 3];
           

                recRooms[floor][i].vertex = new List<Vector2d>();
                recRooms[floor][i].vertex.Add(new Vector2d());
                var w = recRooms[floor][i].width * 0.5;
                var h = recRooms[floor][i].length * 0.5;
                // Corner order is right-bottom, right-top, left-top, left-bottom, which is the
                // order AdjustStair relies on. Example: centre (0,0), width 4, length 2 gives
                // (2,-1), (2,1), (-2,1), (-2,-1).
                recRooms[floor][i].vertex[0] = new Vector2d(recRooms[floor][i].center.x + w, recRooms[floor][i].center.y - h);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[1] = new Vector2d(recRooms[floor][i].center.x + w, recRooms[floor][i].center.y + h);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[2] = new Vector2d(recRooms[floor][i].center.x - w, recRooms[floor][i].center.y + h);
                recRooms[floor][i].vertex.Add(new Vector2d());
                recRooms[floor][i].vertex[3] = new Vector2d(recRooms[floor][i].center.x - w, recRooms[floor][i].center.y - h);
            }
                // All floors lose their walls, cuboids and doors, not only this one, so callers
                // rebuild them next, as OnMoveWall does with BuildWalls.
                walls = new List<List<Wall>>(); 
                cuboids = new List<List<Cuboid>>();
                doors = new List<List<Door>>();
        }
        #endregion
    }
}
