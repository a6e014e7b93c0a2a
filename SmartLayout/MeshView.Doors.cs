/*
 * Assigns walls to rooms, snaps nearby room corners onto shared lines, drags a selected wall or
 * door, and creates the doors and open walls that link rooms on a floor. Everything is held per
 * floor: recRooms[floor] holds rooms with vertex, wallIndices and the parallel conns/types lists;
 * walls[floor] holds endPoints, roomIndices, doors and the open flag; doors[floor] and
 * cuboids[floor] hold the door objects and their drawable boxes. RoomBelong fills a wall's
 * roomIndices, FindRoomWalls inverts those into each room's wallIndices, and AddConnection reads
 * both to place doors. ConnectionRepeatCheck then deletes redundant doors, expecting each floor's
 * cuboids to list wall boxes first and door boxes after them in door order.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Tao.Platform.Windows;
using System.Windows.Forms;
using MyGeometry;
using System.Linq;
namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// For the wall at index ind on activeFloor, adds to its roomIndices every room that has
        /// both of the wall's endpoints lying on that room's walls, tested with Point_On_Line. The
        /// two endpoints may sit on two different walls of the room. Nothing is removed first and
        /// duplicates are not checked here, so a repeated call can add the same room again;
        /// FindRoomWalls later passes these lists through Distinct.
        /// </summary>
        public void RoomBelong(int ind){ //finds the room of the wall
            bool bool1, bool2;
            for (int i = 0; i < recRooms[activeFloor].Count; i++) {
                // Both flags are reset for each room, so a match found in one room never carries
                // over to the next.
                bool1 = false;
                bool2 = false;

                for (int j = 0; j < recRooms[activeFloor][i].wallIndices.Count; j++) {
                    int jj = recRooms[activeFloor][i].wallIndices[j];
                    if (Point_On_Line(walls[activeFloor][jj].endPoints[0].Coord,walls[activeFloor][jj].endPoints[1].Coord, walls[activeFloor][ind].endPoints[0].Coord)) bool1 = true;
                    if (Point_On_Line(walls[activeFloor][jj].endPoints[0].Coord,walls[activeFloor][jj].endPoints[1].Coord,walls[activeFloor][ind].endPoints[1].Coord)) bool2 = true;
                }
                // A wall that touches a room at only one endpoint, such as one meeting it at a
                // corner, is not assigned to that room.
                if (bool1 && bool2)
                    walls[activeFloor][ind].roomIndices.Add(i);
            }
        }




        /// <summary>
        /// Moves corners of rooms on one floor so that corners lying close together line up
        /// exactly. For each pair of rooms i &lt; j it takes the first vertex pair lying between
        /// 0.001 and two wall thicknesses apart. It copies room i's coordinate onto that vertex of
        /// room j and onto the neighbouring vertex that shares its old coordinate, so a whole edge
        /// slides. Any other room with a vertex on the old coordinate gets the same shift. A final
        /// pass drops coincident consecutive vertices from rooms with more than four corners.
        /// </summary>
        public void SnapWall(int floor) { //snapping rooms together
            int dir = -1; //0 vertical
            int ind1 = -1;
            int ind2 = -1;
            int tmpind;
            double diff, w, val;
            // Corners farther apart than two wall thicknesses are treated as unrelated rooms and
            // are never snapped.
            double threshold = this.wallThickness * 2;
            // Tolerance used both for "already coincident" and for "same coordinate" comparisons
            // below.
            double thres2 = 0.001;
            Vector2d tmpV;
            bool bol;
            // Rooms that have already been moved in this call; they are never moved again, though
            // they can still serve as the fixed room i.
            List<int> index = new List<int>();
            List<Vector2d> distX = new List<Vector2d>();

            tmpV = new Vector2d();

            for (int i = 0; i < recRooms[floor].Count - 1; i++)
                for (int j = i + 1; j < recRooms[floor].Count; j++) {
                    if (index.IndexOf(j) != -1) continue;
                    bol = false;
                    for (int p = 0; p < recRooms[floor][i].vertex.Count; p++) {
                        for (int q = 0; q < recRooms[floor][j].vertex.Count; q++) {
                            // Skips vertex pairs that are too far apart, and pairs that already
                            // coincide (distance under 0.001), which need no snapping.
                            if ((recRooms[floor][j].vertex[q] - recRooms[floor][i].vertex[p]).Length() > threshold 
                                || (recRooms[floor][j].vertex[q] - recRooms[floor][i].vertex[p]).Length() < thres2) continue;
                            diff = Math.Abs(recRooms[floor][i].vertex[p].y - recRooms[floor][j].vertex[q].y);
                            w = Math.Abs(recRooms[floor][i].vertex[p].x - recRooms[floor][j].vertex[q].x);
                            // Equal y means the corners are offset only horizontally, so dir 0
                            // snaps x. Any other case, including a diagonal offset, is dir 1 and
                            // snaps only y.
                            if (diff < thres2) dir = 0;
                            else
                                dir = 1;
                            
                            // Keeps the first qualifying pair and leaves both loops, so each room
                            // pair snaps at most one corner.
                            bol = true;
                            ind1 = p;
                            ind2 = q;   
                            bol = true;
                            break;
                        }
                        if (bol) {
                            break;
                        }
                    }


                    
                    if (bol ) {
                        index.Add(j);
                        // Copy of room j's corner before it moves. It is used to find the
                        // neighbouring vertex and other rooms' vertices that still sit on the old
                        // coordinate.
                        tmpV = new Vector2d(recRooms[floor][j].vertex[ind2]);

                        if (dir == 0) {
                            // Example: wallThickness 0.1 gives a threshold of 0.2. Room i has
                            // (3,0) and room j has (3.15,0), so diff is 0 and dir is 0. Room j's
                            // corner becomes (3,0), and its neighbour (3.15,2) becomes (3,2).
                            val = recRooms[floor][i].vertex[ind1].x;
                            recRooms[floor][j].vertex[ind2] = new Vector2d(val, recRooms[floor][j].vertex[ind2].y);
                            // Takes the next vertex in the ring. If its x differs from the old x,
                            // it is not on the same vertical edge, so the previous vertex is used
                            // instead. This assumes the polygon's edges are axis-aligned.
                            tmpind = (ind2 + 1) % recRooms[floor][j].vertex.Count;
                            if (Math.Abs(recRooms[floor][j].vertex[tmpind].x - tmpV.x) > thres2) tmpind = (ind2 - 1 + recRooms[floor][j].vertex.Count) % recRooms[floor][j].vertex.Count;
                            recRooms[floor][j].vertex[tmpind] = new Vector2d(val, recRooms[floor][j].vertex[tmpind].y);
                            // Spreads the same shift to every other room not yet moved, so walls
                            // shared with room j stay joined.
                            for (int ii = 0; ii < recRooms[floor].Count; ii++) {
                                if (ii == i || ii == j || index.IndexOf(ii) != -1) continue;
                                for (int jj = 0; jj < recRooms[floor][ii].vertex.Count; jj++)
                                    if (Math.Abs(recRooms[floor][ii].vertex[jj].x - tmpV.x) < thres2) {
                                        index.Add(ii);
                                        recRooms[floor][ii].vertex[jj] = new Vector2d(val, recRooms[floor][ii].vertex[jj].y);
                                        tmpind = (jj + 1) % recRooms[floor][ii].vertex.Count;
                                        if (Math.Abs(recRooms[floor][ii].vertex[tmpind].x - tmpV.x) > thres2) tmpind = (jj - 1 + recRooms[floor][ii].vertex.Count) % recRooms[floor][ii].vertex.Count;
                                        recRooms[floor][ii].vertex[tmpind] = new Vector2d(val, recRooms[floor][ii].vertex[tmpind].y);
                                        // Only the first matching vertex of each room and its one
                                        // neighbour move; the room is then marked in index.
                                        break;
                                    }
                            }
                        }
                        else {
                            // Horizontal case: mirrors the vertical branch using y. Room j's
                            // corner and its neighbour on the same horizontal edge take room i's
                            // y, and other rooms on the old y follow.
                            val = recRooms[floor][i].vertex[ind1].y;
                            recRooms[floor][j].vertex[ind2] = new Vector2d(recRooms[floor][j].vertex[ind2].x, val);

                            tmpind = (ind2 + 1) % recRooms[floor][j].vertex.Count;

                            if (Math.Abs(recRooms[floor][j].vertex[tmpind].y - tmpV.y) > thres2) tmpind = (ind2 - 1 + recRooms[floor][j].vertex.Count) % recRooms[floor][j].vertex.Count;
                            recRooms[floor][j].vertex[tmpind] = new Vector2d(recRooms[floor][j].vertex[tmpind].x, val);

                            for (int ii = 0; ii < recRooms[floor].Count; ii++) {
                                if (ii == i || ii == j || index.IndexOf(ii) != -1) continue;
                                for (int jj = 0; jj < recRooms[floor][ii].vertex.Count; jj++)
                                    if (Math.Abs(recRooms[floor][ii].vertex[jj].y - tmpV.y) < thres2) {
                                        index.Add(ii);
                                        recRooms[floor][ii].vertex[jj] = new Vector2d(recRooms[floor][ii].vertex[jj].x, val);
                                        tmpind = (jj + 1) % recRooms[floor][ii].vertex.Count;
                                        if (Math.Abs(recRooms[floor][ii].vertex[tmpind].y - tmpV.y) > thres2) tmpind = (jj - 1 + recRooms[floor][ii].vertex.Count) % recRooms[floor][ii].vertex.Count;
                                        recRooms[floor][ii].vertex[tmpind] = new Vector2d(recRooms[floor][ii].vertex[tmpind].x, val);
                                        break;
                                    }
                            }

                        }

                    }
                }

            // Cleanup pass. Rectangles (four vertices or fewer) are left alone. In larger
            // polygons, two consecutive vertices closer than 0.001 are both removed. Pairs are
            // compared in list order, so the last-to-first pair is not examined.
            for (int i = 0; i < recRooms[floor].Count; i++) {
                if (recRooms[floor][i].vertex.Count <= 4) continue;
                for (int j = 0; j < recRooms[floor][i].vertex.Count - 1; j++) {
                    if ((recRooms[floor][i].vertex[j] - recRooms[floor][i].vertex[j + 1]).Length() < thres2) {
                        
                        recRooms[floor][i].vertex.RemoveAt(j + 1);
                        recRooms[floor][i].vertex.RemoveAt(j);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one step of a drag to the cuboid selected in moveCuboid, given as (floor, cuboid
        /// index). A wall cuboid is handed to MoveWall after checks. A door cuboid slides along its
        /// own axis by the change in mouse travel since the previous call, and lastMoveDist carries
        /// that running total between calls.
        /// </summary>
        private void MoveCuboid() {
            Matrix4d mToW;
            // Without a current transformation the door is rebuilt in identity space.
            if (currTransformation == null) mToW = Matrix4d.IdentityMatrix();
            else mToW = currTransformation;
            if (moveCuboid[0] == -1 || moveCuboid[1] == -1) return;
            int ind1 = moveCuboid[0],ind2 = moveCuboid[1];
            int ind3 = -1;
            bool boun;
            bool bool1 = false;
            if (cuboids[ind1][ind2].label == (int)(CubType.CubWall)) {     //if is wall
                moveWall[0] = ind1;
                
                moveWall[1] = cuboids[ind1][ind2].wallIndex;


                int wIndex = moveWall[1];
                Vector2d v1 = new Vector2d(walls[ind1][wIndex].endPoints[0].Coord.x, walls[ind1][wIndex].endPoints[0].Coord.y);
                Vector2d v2 = new Vector2d(walls[ind1][wIndex].endPoints[1].Coord.x, walls[ind1][wIndex].endPoints[1].Coord.y);
                // The boundary test runs against the outline of activeFloor.
                boun = OnBoundary(activeFloor, v1, v2);
                // Finds the first room named "Stair" on the wall's floor; ind3 stays -1 when there
                // is none.
                for (int i = 0; i < recRooms[ind1].Count; i++) {
                    if (recRooms[ind1][i].name == "Stair") {
                        ind3 = i;
                        break;
                    }
                }
                if (walls[ind1][moveWall[1]].roomIndices.IndexOf(ind3)!= -1)
                    bool1 = true;
                // In isOpt mode, walls on the outer boundary or belonging to the stair room are
                // locked. Both selections are cleared so later drag steps do nothing, and a
                // message names the reason.
                if (isOpt) {    
                    if (boun || bool1  ) {
                        this.moveWall = new int[] { -1, -1 };
                        this.moveCuboid = new int[] { -1, -1 };
                        if (bool1)
                            MessageBox.Show("Stairs cannot be moved");
                        else if (boun)
                            MessageBox.Show("Boundary fixed");
                        return;
                    }
                }
                // Layout 5 only, and only once while movebegin is false: the stair room is lifted
                // out before walls move. Bounds points 1 and 2 drop in y by the stair's length;
                // for example y = 10 with a stair length of 3 gives 7. A copy is kept in StairRoom
                // and the room is removed from recRooms. This relies on ind3 having been found
                // above.
                if (LayoutInd == 5 && !movebegin ) {
                    bounds[ind1][1] = new Vector2d(bounds[ind1][1].x, bounds[ind1][1].y - recRooms[ind1][ind3].length);
                    bounds[ind1][2] = new Vector2d(bounds[ind1][2].x, bounds[ind1][2].y - recRooms[ind1][ind3].length);
                    this.StairRoom = new Room(recRooms[ind1][ind3]);
                    recRooms[ind1].RemoveAt(ind3);
                    movebegin = true;

                }
                MoveWall(0);
            }
            else { //move door
                // A door cuboid's index is its position in doors[floor], as set when the door was
                // added.
                int dInd = cuboids[ind1][ind2].index;
                            
                Vector3d d1 = doors[ind1][dInd].cuboid.direction;
                // Projects the mouse onto the plane of the wall holding the door, which sets
                // clickPoint and releasePoint for the offset below.
                MouseMovePos(walls[ind1][doors[ind1][dInd].belong].cuboid.planes[0]);

                Vector3d off = this.releasePoint - this.clickPoint;
                // Flips the axis when the drag points against it, so off.Dot(d1) is the
                // non-negative length of the drag along the door's line.
                if (off.Dot(doors[ind1][dInd].cuboid.direction) <= 0) d1 = -1 * d1;


                // Only the increment since the last call is applied. Example: lastMoveDist 0.3 and
                // a current projection of 0.5 move both endpoints 0.2 along d1.
                double moveDist = off.Dot(d1) - lastMoveDist;
                lastMoveDist = off.Dot(d1);
                for (int i = 0; i < 2; i++ )
                    doors[ind1][dInd].cuboid.endPoints[i].Coord += moveDist * d1;
                // Rebuilds the door's geometry from the moved endpoints in the current
                // transformation.
                doors[ind1][dInd].UpdateDoor(mToW);


            }
        }

        /// <summary>
        /// Creates a door on wall w of the given floor and registers it in doors[floor],
        /// cuboids[floor] and the wall's own door list. Room-to-room doors start two wall
        /// thicknesses along the wall with width wid (0 when wid is not positive). Outdoor doors
        /// sit near the wall's middle with width min(0.1, 0.4 × length). Example: a 2-unit wall
        /// gives offset 0.975 and width 0.1; a 0.2-unit wall gives width 0.08.
        /// </summary>
        public void AddDoor(int floor, int w , int wd,double wid) { //wd=1 for room to room connection, wd=2 for room to outdoor connection, wid is door width

            Matrix4d mToW;
            if (currTransformation == null) mToW = Matrix4d.IdentityMatrix();
            else mToW = currTransformation;
        
            Door door;
            double offset;
            double c = 0;
            double len = (walls[floor][w].endPoints[1].Coord - walls[floor][w].endPoints[0].Coord).Length();
            if (wid > 0 ) c = wid;
            if (wd == 1) {
                offset = wallThickness * 2;
                door = new Door(offset, walls[floor][w], w, doors.Count, mToW, c);
            }
            else {
                offset = len / 2 - 0.025;
                
                door = new Door(offset, walls[floor][w], w, doors.Count, mToW, Math.Min(0.1,len * 0.4),0.12,0.12);
            }
        
            // door.index must equal the door's position in doors[floor]. ConnectionRepeatCheck
            // uses it to find the door and its cuboid when deleting.
            door.index = doors[floor].Count;
            door.cuboid.wallIndex = w;
            door.texture = LoadImage((int)(ImageIndex.DoorImage));

          
            
            doors[floor].Add(door);
            cuboids[floor].Add(door.cuboid);
            // Links the new cuboid to its door so MoveCuboid can reach doors[floor][index] from a
            // picked cuboid.
            cuboids[floor][cuboids[floor].Count - 1].index = doors[floor].Count - 1;
            walls[floor][w].doors.Add(door);

        }
        /// <summary>
        /// Same registration as AddDoor, but always starts the door eight wall thicknesses along
        /// the wall and passes an extra argument of 1 to the Door constructor. Layout-specific
        /// entrances use it instead of AddDoor.
        /// </summary>
        public void AddDoor_5(int floor, int w, int wd, double wid) {

            Matrix4d mToW;
            if (currTransformation == null) mToW = Matrix4d.IdentityMatrix();
            else mToW = currTransformation;

            Door door;
            double offset;
            double c = 0;
            double len = (walls[floor][w].endPoints[1].Coord - walls[floor][w].endPoints[0].Coord).Length();
            if (wid > 0) c = wid;
         
            offset = wallThickness * 8;
            door = new Door(offset, walls[floor][w], w, doors.Count, mToW, c,1);
                     
            door.cuboid.wallIndex = w;
            door.texture = LoadImage((int)(ImageIndex.DoorImage));



       

            doors[floor].Add(door);
            cuboids[floor].Add(door.cuboid);
            cuboids[floor][cuboids[floor].Count - 1].index = doors[floor].Count - 1;
            walls[floor][w].doors.Add(door);
        }
        /// <summary>
        /// Rebuilds all doors and open walls for one floor. On the first call it also writes
        /// name-based connection requirements into each room's conns/types; type 1 means a door and
        /// type 2 means an open wall. It then realises each connection on a shared wall, adds
        /// exterior entrances, and, on the first call, opens or doors any room left unreachable. It
        /// finishes by giving boundary rooms one outdoor door each.
        /// </summary>
        public void AddConnection(int floor, bool isFirstcall) {
            List<int> outRooms = new List<int>();
            // Doors and open flags are cleared so a repeated call starts from bare walls. The
            // conns lists on rooms are kept and reused.
            doors[floor] = new List<Door>();

            for (int i = 0; i < walls[floor].Count; i++) {
                walls[floor][i].doors = new List<Door>();
                walls[floor][i].open = false;
            }
            if (isFirstcall) {
                for (int i = 0; i < recRooms[floor].Count; i++) {
                    // Only the first room named exactly "Living" is processed. It gets open (type
                    // 2) links to Dining, Stair, every room whose name starts with "Hall", and,
                    // for layouts above 3, Entry. Substring(0,4) requires every room name to have
                    // at least four characters.
                    if (String.Compare(recRooms[floor][i].name, "Living") == 0) {
                        for (int j = 0; j < recRooms[floor].Count; j++)
                            if (String.Compare(recRooms[floor][j].name, "Dining") == 0||String.Compare(recRooms[floor][j].name,"Stair") == 0 ||recRooms[floor][j].name.Substring(0,4) == "Hall" ||  (LayoutInd >3 && recRooms[floor][j].name == "Entry")) {
                                // Checks only Living's side, so running this again does not
                                // duplicate the pair in Living's list.
                                if (recRooms[floor][i].conns.IndexOf(j) == -1) {
                                    
                                    recRooms[floor][i].conns.Add(j);
                                    recRooms[floor][i].types.Add(2);
                                    recRooms[floor][j].conns.Add(i);
                                    recRooms[floor][j].types.Add(2);
                                }
                            
                            
                            }
                        break;

                    }
                }

                // Layouts 4 and 6: open areas, entries, halls and nooks are linked openly to each
                // other and to Dining. Each pair is met twice, and the IndexOf check skips the
                // second visit.
                if (this.LayoutInd == 4 || this.LayoutInd == 6 ) { //connect area，entry
                    for (int i = 0; i < recRooms[floor].Count; i++) {
                        if (recRooms[floor][i].name == "Open area" || recRooms[floor][i].name == "Entry"|| recRooms[floor][i].name.Substring(0,4) == "Hall"||
                            recRooms[floor][i].name == "Nook")
                        {
                            for (int j = 0; j < recRooms[floor].Count; j++) {
                                if (j == i) continue;
                                if (recRooms[floor][j].name == "Open area" || recRooms[floor][j].name == "Entry" || recRooms[floor][j].name.Substring(0, 4) == "Hall" ||
                                    recRooms[floor][j].name == "Dining" || recRooms[floor][j].name == "Nook")
                                    if (recRooms[floor][i].conns.IndexOf(j) == -1) {
                                        recRooms[floor][i].conns.Add(j);
                                        recRooms[floor][i].types.Add(2);
                                        recRooms[floor][j].conns.Add(i);
                                        recRooms[floor][j].types.Add(2);
                                    }
                            }
                        }


                    }
                }
                // Layout 5: bedrooms, Kitchen and Dining are linked to every hall. Dining is open
                // (type 2), while bedrooms and Kitchen get doors (type 1).
                if (this.LayoutInd == 5) {
                    for (int i = 0; i < recRooms[floor].Count; i++) {
                        if (recRooms[floor][i].name.Substring(0,3) == "Bed" ||  recRooms[floor][i].name == "Kitchen" || recRooms[floor][i].name == "Dining") {
                            for (int j = 0; j < recRooms[floor].Count; j++) {
                                if (j == i) continue;
                                if (recRooms[floor][j].name.Substring(0,4) == "Hall")
                                    if (recRooms[floor][i].conns.IndexOf(j) == -1) {
                                        if (recRooms[floor][i].name == "Dining") {
                                            recRooms[floor][i].conns.Add(j);
                                            recRooms[floor][i].types.Add(2);
                                            recRooms[floor][j].conns.Add(i);
                                            recRooms[floor][j].types.Add(2);
                                        }
                                        else {
                                            recRooms[floor][i].conns.Add(j);
                                            recRooms[floor][i].types.Add(1);
                                            recRooms[floor][j].conns.Add(i);
                                            recRooms[floor][j].types.Add(1);
                                        }
                                       
                                    }
                            }
                        }


                    }
                }

            }
            int count,ntimes,rmInd2;
            double dis;
            bool outBol;
            List<int> comInd;
            Vector2d intPoint1, intPoint2;
            int ind, ind2;
            // Each pair is handled once, from the room with the lower index. types[count] is read
            // in step with conns[count].
            for (int i = 0; i < recRooms[floor].Count; i++) { //add connections
                count = 0;
                while (count < recRooms[floor][i].conns.Count) {
                    rmInd2 = recRooms[floor][i].conns[count];
                    if (rmInd2 < i) {
                        ++count;
                        continue;
                    }

                    //what walls they have in common
                    comInd = Intersect(recRooms[floor][i].wallIndices, recRooms[floor][rmInd2].wallIndices);
                    // Rooms without a shared wall get nothing, even if they are listed as
                    // connected.
                    if (comInd.Count == 0) { ++count; continue; }
                    ind = -1;
                    // Picks the first shared wall longer than 0.12 for the door. If none is that
                    // long, ind ends as the last shared wall.
                    for (int j = 0; j < comInd.Count; j++) {
                        ind = comInd[j];
                        if ((walls[floor][ind].endPoints[1].Coord - walls[floor][ind].endPoints[0].Coord).Length() > 0.12 ) {
                            break;
                        }
                    }
                    if (recRooms[floor][i].types[count] == 1) {
                        AddDoor(floor, ind, 1, 0);
                    }
                    else if (recRooms[floor][i].types[count] == 2 && isFirstcall) {//open
                        for (int j = 0; j < comInd.Count; j++) 
                            walls[floor][comInd[j]].open = true;
                       
                    }



                    count++;
                }

            }
            // A garage gets a door on its first exterior wall (one owning room) at 0.6 of that
            // wall's length. Example: a 5-unit wall gives a 3-unit-wide door.
            for (int i = 0; i < recRooms[floor].Count; i++) { //add garages,connect to house
                if (recRooms[floor][i].name == "Garage") {
                    for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                        rmInd2 = recRooms[floor][i].wallIndices[j];
                        if (walls[floor][rmInd2].roomIndices.Count == 1) {
                            var width = (walls[floor][rmInd2].endPoints[0].Coord - walls[floor][rmInd2].endPoints[1].Coord).Length();
                            width *= 0.6;
                            AddDoor(floor, rmInd2, 1, width);
                            break;
                        }
                    }
                }
                if (LayoutInd == 5) {
                    // && binds tighter than ||, so this means Living on floor 1 or Hall_3 on floor
                    // 2. Floor 2 uses AddDoor_5 at 0.3 of the wall length; floor 1 uses AddDoor
                    // with its default width.
                    if (floor == 1 && recRooms[floor][i].name == "Living" || floor == 2 && recRooms[floor][i].name == "Hall_3") {
                        for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                            rmInd2 = recRooms[floor][i].wallIndices[j];
                            if (walls[floor][rmInd2].roomIndices.Count == 1) {
                                var width = (walls[floor][rmInd2].endPoints[0].Coord - walls[floor][rmInd2].endPoints[1].Coord).Length();
                                width *= 0.3;
                                if (floor == 2) AddDoor_5(floor, rmInd2, 1, width);
                                    else AddDoor(floor, rmInd2, 1, 0);
                                break;
                            }
                        }
                    }
                }
                // Layout 6: the foyer gets an AddDoor_5 entrance on its first exterior wall at 0.3
                // of its length.
                if (LayoutInd == 6) {
                    if (recRooms[floor][i].name == "Foyer" ) {
                        for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                            rmInd2 = recRooms[floor][i].wallIndices[j];
                            if (walls[floor][rmInd2].roomIndices.Count == 1) {
                                var width = (walls[floor][rmInd2].endPoints[0].Coord - walls[floor][rmInd2].endPoints[1].Coord).Length();
                                width *= 0.3;
                                AddDoor_5(floor, rmInd2, 1, width);
                                break;
                            }
                        }
                    }
                }

            }

            if (isFirstcall) {
                for (int i = 0; i < recRooms[floor].Count; i++) {
                    // Entry and porch rooms are opened to the outside on every exterior wall.
                    if (recRooms[floor][i].name == "Entry" || recRooms[floor][i].name == "Porch") {
                        for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                            rmInd2 = recRooms[floor][i].wallIndices[j];
                            if (walls[floor][rmInd2].roomIndices.Count == 1) {
                                walls[floor][rmInd2].open = true;
                            }
                        }
                    }
                }

                // Reachability pass. A room counts as connected if any of its walls is open or
                // holds a door. Rooms are visited in order, so a door added for an earlier
                // neighbour already counts for a later one. Stairs are exempt in layouts above 3.
                for (int i = 0; i < recRooms[floor].Count; i++) { //esnure all rooms are well connected
                    if (LayoutInd > 3 && recRooms[floor][i].name == "Stair") continue;
                    outBol = false;

                    List<int> indx = new List<int>();
                    for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                        rmInd2 = recRooms[floor][i].wallIndices[j];
                        if (walls[floor][rmInd2].open || walls[floor][rmInd2].doors.Count > 0 ) {
                            outBol = true;
                            break;
                        }
                        // Collects (neighbour, wall) pairs for halls and Living; indx stores them
                        // flattened, so indx[0] is a room and indx[1] its wall.
                        for (int k = 0; k < walls[floor][rmInd2].roomIndices.Count; k++) {
                            ind = walls[floor][rmInd2].roomIndices[k];
                            if (ind == i) continue;
                            if (recRooms[floor][ind].name.Substring(0, 4) == "Hall" || String.Compare(recRooms[floor][ind].name, "Living") == 0) {
                                indx.Add(ind);
                                indx.Add(rmInd2);
                            }

                        }
                    }

                    if (!outBol) {
                        ind = -1;
                        ind2 = -1;

                        // A hall or Living neighbour is preferred. Otherwise the loop below keeps
                        // the last wall in list order that is shared with another room.
                        if (indx.Count > 0) {
                            ind = indx[0];
                            ind2 = indx[1];

                        }
                        else {
                            for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                                rmInd2 = recRooms[floor][i].wallIndices[j];
                                if (walls[floor][rmInd2].roomIndices.Count>1) {
                                    ntimes = 0;
                                    // Finds the first room on the wall other than room i itself.
                                    for (; ntimes < walls[floor][rmInd2].roomIndices.Count;ntimes++)
                                        if (walls[floor][rmInd2].roomIndices[ntimes] != i)
                                        {
                                            break;
                                        }
                                    if (ntimes < walls[floor][rmInd2].roomIndices.Count) {
                                        ind = walls[floor][rmInd2].roomIndices[ntimes];
                                        ind2 = rmInd2;
                                    }


                                }
                            }
                        }
                        // A room whose walls touch no other room is left as it is.
                        if (ind2 == -1) continue;




                        // Foyers, halls and stairs are joined by an open wall rather than a door.
                        // The link is recorded on both rooms as type 2.
                        if (recRooms[floor][i].name == "Foyer"||recRooms[floor][i].name.Substring(0,4) == "Hall" || recRooms[floor][i].name == "Stair"  ) {
                            walls[floor][ind2].open = true;

                            recRooms[floor][i].conns.Add(ind);
                            recRooms[floor][i].types.Add(2);
                            recRooms[floor][ind].conns.Add(i);
                            recRooms[floor][ind].types.Add(2);
                            continue;

                        }

                        dis = wallThickness * 2;
                        
                        // Every other room gets an interior door, recorded on both sides as type
                        // 1.
                        AddDoor(floor, ind2,1,0);
                        
                      
                        recRooms[floor][i].conns.Add(ind);
                        recRooms[floor][i].types.Add(1);
                        recRooms[floor][ind].conns.Add(i);
                        recRooms[floor][ind].types.Add(1);

                    }
                }
                // Only the first Foyer is processed. Each of its interior walls without a door
                // opens onto the first Living, Dining or hall neighbour found. The link is
                // recorded on the foyer's side only.
                for (int i = 0; i < recRooms[floor].Count; i++) { //esnure all foyer doors are well connected

                    if( recRooms[floor][i].name == "Foyer") {
                        for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                            rmInd2 = recRooms[floor][i].wallIndices[j];
                            if (walls[floor][rmInd2].doors.Count > 0 || walls[floor][rmInd2].roomIndices.Count == 1) continue;
                            for (int k = 0; k < walls[floor][rmInd2].roomIndices.Count; k++) {
                                ind = walls[floor][rmInd2].roomIndices[k];
                                if (ind == i) continue;
                                if (recRooms[floor][ind].name == "Living" || recRooms[floor][ind].name == "Dining" ||
                                    recRooms[floor][ind].name.Substring(0, 4) == "Hall") {

                                    walls[floor][rmInd2].open = true;
                                    recRooms[floor][i].conns.Add(ind);
                                    recRooms[floor][i].types.Add(2);
                                    break;

                                }

                            }
                        }

                        break;
                    }
                }

                // Balconies are opened on all their exterior walls.
                for (int i = 0; i < recRooms[floor].Count; i++) { //esnure all balconies are well connected 
                    if (String.Compare(recRooms[floor][i].name, "Balcony") == 0) {
                        for (int j = 0; j < recRooms[floor][i].wallIndices.Count; j++) {
                            rmInd2 = recRooms[floor][i].wallIndices[j];
                            if (walls[floor][rmInd2].roomIndices.Count == 1)
                                walls[floor][rmInd2].open = true;
                        }
                    }
                }
            }


            // Fills bdInds, read below as one list of room indices for each boundary edge j of
            // bounds[floor].
            FindBoundRoom(floor);

            for (int j = 0; j < bdInds.Length;j++) {
                for (int i = 0; i < bdInds[j].Count; i++) {
                    ind = bdInds[j][i];
                    // Halls, stairs and rooms that already got an outdoor door in this loop are
                    // skipped, so each room gets at most one.
                    if (recRooms[floor][ind].name.Substring(0, 4) == "Hall" || recRooms[floor][ind].name == "Stair" || outRooms.IndexOf(ind) != -1) continue;
                    for (int k = 0; k < recRooms[floor][ind].wallIndices.Count; k++) {
                        ind2 = recRooms[floor][ind].wallIndices[k];
                        if (walls[floor][ind2].open || ( walls[floor][ind2].doors != null && walls[floor][ind2].doors.Count > 0)) continue;
                        intPoint1 = new Vector2d(walls[floor][ind2].endPoints[0].Coord.x, walls[floor][ind2].endPoints[0].Coord.y);
                        intPoint2 = new Vector2d(walls[floor][ind2].endPoints[1].Coord.x, walls[floor][ind2].endPoints[1].Coord.y);

                        // A wall lies on boundary edge j when both endpoints are on that edge.
                        // Walls already open or holding a door are passed over.
                        if (Point_On_Line(bounds[floor][j], bounds[floor][(j + 1) % bounds[floor].Count], intPoint1) &&
                            Point_On_Line(bounds[floor][j], bounds[floor][(j + 1) % bounds[floor].Count], intPoint2)) {
                                AddDoor(floor, ind2, 2, 0);
                                outRooms.Add(ind);
                                break;
                                
                            }
                        
                    }

                }
            }
            
        }

        /// <summary>
        /// Removes surplus low doors from ordinary rooms on every floor. Halls, Living, Entry,
        /// Porch and Foyer are left as they are. A room that already has an open wall loses its
        /// doors to halls, Living and Entry. Among a room's remaining interior walls with low
        /// doors, a door is dropped when each other room on that wall keeps another low door. If
        /// every such wall leads to a hall, all but the last door are removed.
        /// </summary>
        public void ConnectionRepeatCheck() {//delete doors and open walls
            int ind, wInd, wInd2,wInd3;
            List<int> commonRooms;
            int[] tags;
            
            for (int i = 0; i < numFloor; i++) { 
                for (int j = 0; j < recRooms[i].Count; j++) {
                    if (recRooms[i][j].name.Substring(0,4) == "Hall" || recRooms[i][j].name == "Living" || recRooms[i][j].name == "Entry" ||
                        recRooms[i][j].name == "Porch" || recRooms[i][j].name == "Foyer") continue;
                    bool onOut = false;
                    for (int p = 0; p < recRooms[i][j].wallIndices.Count; p++) {
                        wInd = recRooms[i][j].wallIndices[p];
                        if (walls[i][wInd].open) {
                            onOut = true;
                            break;
                        }
                    }

                    if (onOut) {
                        for (int p = 0; p < recRooms[i][j].wallIndices.Count; p++) {
                            wInd = recRooms[i][j].wallIndices[p];
                            // Only interior walls (two or more rooms) that carry a door are
                            // considered, and only the wall's first door.
                            if (walls[i][wInd].roomIndices.Count < 2 || walls[i][wInd].doors.Count == 0) continue;
                            // Doors with elevation above thresh are kept; only those at or below
                            // it are candidates.
                            if (walls[i][wInd].doors[0].elevation > this.thresh) continue;  
                            for (int k = 0; k < walls[i][wInd].roomIndices.Count; k++) { //Only open indoor wall has connection overleap
                                wInd2 = walls[i][wInd].roomIndices[k];
                                if (recRooms[i][wInd2].name.Substring(0, 4) == "Hall" ||  recRooms[i][wInd2].name == "Living" || recRooms[i][wInd2].name == "Entry") {
                                    int dInd = walls[i][wInd].doors[0].index;
                                    // Cuboids hold the floor's wall boxes first, then door boxes
                                    // in door order. Example: 10 walls and door index 2 remove
                                    // cuboid 12.
                                    cuboids[i].RemoveAt(walls[i].Count + dInd);
                                    doors[i].RemoveAt(dInd);
                                    // Shifts later doors' index down by one so each still matches
                                    // its position in doors[i].
                                    for (int m = 0; m < doors[i].Count; m++) {
                                        if (doors[i][m].index > dInd) doors[i][m].index--;
                                    }
                                    walls[i][wInd].doors = new List<Door>();
                                    break;
                                }
                            }
                            

                            
                        }
                    }
                    
                    // Wall indices (despite the name) of the room's interior walls whose first
                    // door is below thresh.
                    commonRooms =new List<int>();
                    
                    for (int p = 0; p < recRooms[i][j].wallIndices.Count; p++) {
                        wInd = recRooms[i][j].wallIndices[p];
                        if (walls[i][wInd].roomIndices.Count < 2 || walls[i][wInd].doors.Count == 0) continue;
                        if (walls[i][wInd].doors[0].elevation < this.thresh)
                            commonRooms.Add(wInd);
                    }
                    // With fewer than two such doors there is nothing to thin out.
                    if (commonRooms.Count < 2) continue;
                    tags = new int[commonRooms.Count];
                    
                    for (int p = 0; p < commonRooms.Count; p++) {
                        tags[p] = 0;
                        wInd = commonRooms[p];
                        for (int k = 0; k < walls[i][wInd].roomIndices.Count; k++) {
                            wInd2 = walls[i][wInd].roomIndices[k];
                            if (wInd2 == j) continue;
                            // Tag 1 marks a wall whose other side is a hall.
                            if (recRooms[i][wInd2].name.Substring(0, 4) == "Hall") {
                                tags[p] = 1;
                                break;
                            }
                        }
                    }
                    for (int p = 0; p < commonRooms.Count; p++) {
                        { 
                            bool mark = true;
                            if (tags[p] == 0) {
                                for (int k = 0; k < walls[i][commonRooms[p]].roomIndices.Count; k++) {
                                    wInd2 = walls[i][commonRooms[p]].roomIndices[k];
                                    if (wInd2 == j) continue;
                                    // count4 counts the neighbour's other low doors. If any
                                    // neighbour has none, this door is its only one, so it is
                                    // kept.
                                    int count4 = 0;
                                    for (int m = 0; m < recRooms[i][wInd2].wallIndices.Count; m++) {
                                        wInd3 = recRooms[i][wInd2].wallIndices[m];
                                        if (wInd3 == commonRooms[p]) continue;
                                        if (walls[i][wInd3].doors.Count > 0 && walls[i][wInd3].doors[0].elevation < this.thresh)
                                            count4++;
                                    }
                                    if (count4 == 0) { mark = false; break; }
                                }
                                if (!mark) continue;
                                ind = walls[i][commonRooms[p]].doors[0].index;
                                cuboids[i].RemoveAt(walls[i].Count + ind);
                                doors[i].RemoveAt(ind);
                                for (int k = 0; k < doors[i].Count; k++) {
                                    if (doors[i][k].index > ind) doors[i][k].index--;
                                }
                                walls[i][commonRooms[p]].doors = new List<Door>();
                            }
                        }
                      
                    }
                    // When every door leads to a hall, none were removed in the loop above. This
                    // removes all but the last one in commonRooms order.
                    if (Sum(tags) == tags.Length) { //only keeps one door
                        for (int p = 0; p < commonRooms.Count - 1; p++) {
                            ind = walls[i][commonRooms[p]].doors[0].index;
                            cuboids[i].RemoveAt(walls[i].Count + ind);
                            doors[i].RemoveAt(ind);
                            for (int k = 0; k < doors[i].Count; k++) {
                                if (doors[i][k].index > ind) doors[i][k].index--;
                            }
                            walls[i][commonRooms[p]].doors = new List<Door>();
                        }

                    }
                }
            }
            
        }
        /// <summary>
        /// Builds each room's wallIndices from the walls' roomIndices, deduplicating both sides
        /// with Distinct. Entries are appended to the existing wallIndices, so earlier contents
        /// remain and Distinct drops repeats.
        /// </summary>
        public void FindRoomWalls(int floor) {
            for (int i = 0; i < walls[floor].Count; i++)
                Distinct(walls[floor][i].roomIndices);
            int ind;
            for (int i = 0; i < walls[floor].Count; i++) {
                for (int j = 0; j < walls[floor][i].roomIndices.Count; j++) {
                    ind = walls[floor][i].roomIndices[j];
                    recRooms[floor][ind].wallIndices.Add(i);
                }
            }
            for (int i = 0; i < recRooms[floor].Count; i++)
                Distinct(recRooms[floor][i].wallIndices);
        }
        /// <summary>
        /// True when both wall endpoints lie on a single outline edge, including the closing edge
        /// from the last point back to the first. A wall spanning two edges is not counted.
        /// </summary>
        public bool OnBoundary(int indF,Vector2d v1,Vector2d v2) { //Find if a wall is on the boundary
            bool bol = false;
            for (int i = 0; i < bounds[indF].Count; i++) {
                if ( Point_On_Line(bounds[indF][i],bounds[indF][(i+1)%bounds[indF].Count],v1) && Point_On_Line(bounds[indF][i],bounds[indF][(i+1)%bounds[indF].Count],v2)) {
                    bol = true;
                    break;
                }
            }
            return bol;
        }
        /// <summary>
        /// Same test restricted to outline edge ind. Example: with four bounds points, ind 3 tests
        /// the edge from point 3 to point 0.
        /// </summary>
        public bool OnBoundaryInd(int indF,int ind,Vector2d v1, Vector2d v2) {
            bool bol = false;
            int ind1, ind2;
            ind1 = ind;
            ind2 = (ind + 1) % bounds[indF].Count;
            if (Point_On_Line(bounds[indF][ind1], bounds[indF][ind2 % bounds[indF].Count], v1) && Point_On_Line(bounds[indF][ind1], bounds[indF][ind2 % bounds[indF].Count], v2))
                bol = true;
            return bol;
        }
        /// <summary>
        /// Resets room r to an axis-aligned rectangle around its center, with width along x and
        /// length along y, discarding any extra or snapped vertices. Example: center (2,3), length
        /// 4 and width 2 give (3,1), (3,5), (1,5), (1,1).
        /// </summary>
        public void UpdateVertex(int floor,int r) {


            double  l, w;

            l = recRooms[floor][r].length / 2;
            w = recRooms[floor][r].width / 2;
            
            recRooms[floor][r].vertex = ( new List<Vector2d>());
            recRooms[floor][r].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][r].vertex[0] = new MyGeometry.Vector2d(recRooms[floor][r].center.x + w, recRooms[floor][r].center.y - l);
            recRooms[floor][r].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][r].vertex[1] = new MyGeometry.Vector2d(recRooms[floor][r].center.x + w, recRooms[floor][r].center.y +l);
            recRooms[floor][r].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][r].vertex[2] = new MyGeometry.Vector2d(recRooms[floor][r].center.x - w, recRooms[floor][r].center.y +l);
            recRooms[floor][r].vertex.Add(new MyGeometry.Vector2d());
            recRooms[floor][r].vertex[3] = new MyGeometry.Vector2d(recRooms[floor][r].center.x - w, recRooms[floor][r].center.y - l);
        }
       


    }
}
