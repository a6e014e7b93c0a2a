/*
 * Holds a room either as an axis-aligned rectangle built from a center, length and width, or as a
 * set of points or endpoints, and keeps its walls as a closed ring in walls. UpdateRoom is the
 * entry point for a layout change to one wall. It calls UpdateTheWall, which rebuilds that wall
 * and, when a neighbour is tagged NodeType.Door, reassigns the WALLTYPE kinds of the walls up to
 * two steps away by comparing positions along the wall normal. UpdateRoom then looks three steps
 * away for doors and adjusts the walls two steps away. Every index is taken modulo walls.Count, so
 * walls must not be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyGeometry
{
    //! Represents the Room as a node in the scene graph
    public class Room
    {
        /// <summary>
        /// Filled only by the constructor that takes current points, index by index alongside
        /// currEndPoints.
        /// </summary>
        public List<Vertex> endPoints = new List<Vertex>();
        public List<Vertex> currEndPoints = new List<Vertex>();
        public List<Polygon> tiles = new List<Polygon>();
        public Floor floor;
        /// <summary>
        /// Treated as a ring by UpdateRoom and UpdateTheWall, so the wall after the last one is the
        /// first.
        /// </summary>
        public List<Wall> walls=new List<Wall>();
        public List<bool> wallType;
        public List<int> wallIndices;
        public string name;
        public Vector2d center;
        public double area;
        public double length, width, asratio;
        public double weight = 0;
        public List<Vertex> vertices = new List<Vertex>();
        /// <summary>
        /// Four rectangle corners, set by the center-based constructor, the copy constructor and
        /// UpdateVertex; empty for rooms built from points.
        /// </summary>
        public List<Vector2d> vertex = new List<Vector2d>();
        public List<int> conns = new List<int>();
        public List<int> types = new List<int>();
        public Vector2d[] rect = new Vector2d[4];
        public Room()
        {
        }
        /// <summary>
        /// Builds an axis-aligned rectangle in which wid spans x and len spans y, so asratio is len
        /// over wid and area is their product. A zero wid makes asratio infinite or NaN rather than
        /// throwing.
        /// </summary>
        public Room(string name, Vector2d center, double len, double wid, List<int> conns, List<int> types)
        {
            Vector2d pt = new Vector2d(1.0, 0.0);
            Vector2d dir = new Vector2d(0.0, 1.0);
            this.name = name;
            this.center = center;
            length = len; width = wid;
            asratio = len / wid;
            area = len * wid;
            // Corners run lower-right, upper-right, upper-left, lower-left, which is
            // counter-clockwise with y pointing up; for center (0,0), len 4 and wid 2 they are
            // (1,-2), (1,2), (-1,2), (-1,-2).
            vertex.Add(new Vector2d(center.x + wid / 2.0, center.y - len / 2.0));
            vertex.Add(new Vector2d(center.x + wid / 2.0, center.y + len / 2.0));
            vertex.Add(new Vector2d(center.x - wid / 2.0, center.y + len / 2.0));
            vertex.Add(new Vector2d(center.x - wid / 2.0, center.y - len / 2.0));
            // The lists are stored by reference, so later changes the caller makes to them show in
            // this room.
            this.conns = conns;
            this.types = types;
        }
        /// <summary>
        /// Recomputes the same four corners from the current center, length and width. It
        /// overwrites by index, so vertex must already hold four entries or the indexer throws.
        /// </summary>
        public void UpdateVertex()
        {
            vertex[0] = new Vector2d(center.x + width / 2.0, center.y - length / 2.0);
            vertex[1] = new Vector2d(center.x + width / 2.0, center.y + length / 2.0);
            vertex[2] = new Vector2d(center.x - width / 2.0, center.y + length / 2.0);
            vertex[3] = new Vector2d(center.x - width / 2.0, center.y - length / 2.0);
        }
        /// <summary>
        /// Copies the corner list element by element but shares conns and types with the source
        /// room. Walls, endpoints, vertices and floor are not carried over and keep their field
        /// defaults.
        /// </summary>
        public Room(Room room)
        {
            center = room.center;
            name = room.name;
            length = room.length;
            width = room.width;
            asratio = room.asratio;
            area = room.area;
            vertex = new List<Vector2d>();
            for (int i = 0; i < room.vertex.Count; i++)
                vertex.Add(new Vector2d(room.vertex[i]));
            conns = room.conns;
            types = room.types;
        }
        //! Constructor from a list of vertices
        public Room(List<Vertex> pnts)
        {
            // Stores the caller's Vertex objects themselves, so moving one of them moves it in
            // both places.
            for (int i = 0; i < pnts.Count; i++)
                vertices.Add(pnts[i]);
        }
        //! Another one overloaded
        /*! Takes the endpoints and their current positions.
        */
        public Room(List<Vertex> pnts, List<Vertex> currPnts, double thickness, double height, double elevation, Matrix4d mat)
        {
            // Pairs pnts with currPnts by index, so currPnts must have at least as many entries as
            // pnts or the indexer throws.
            for (int i = 0; i < pnts.Count; i++)
            {
                endPoints.Add(pnts[i]);
                currEndPoints.Add(currPnts[i]);
            }

        }

        /*! Main wall's updating function used for layout optimization which takes thisRoom and index value
         */
        public void UpdateRoom(int ind, Matrix4d mat)
        {
            // Adding walls.Count before the modulo keeps the result non-negative for ind 0 and 1,
            // because C# % keeps the sign of the left operand. With 6 walls and ind 0, left is 5,
            // right is 1, left2 is 4 and right2 is 2.
            int left = (ind - 1 + walls.Count) % walls.Count;
            int right = (ind + 1) % walls.Count;
            int left2 = (ind - 2 + walls.Count) % walls.Count;
            int right2 = (ind + 2) % walls.Count;
            // This call must come first because it may reassign the kinds of walls ind-2 through
            // ind+2, and the checks below read the kinds of walls left2 and right2.
            UpdateTheWall(ind, mat);
            // Looks three walls to the left. With 6 walls and ind 0 this is (4-1+6)%6 = 3, which
            // is the same wall the right-hand check reaches with (2+1)%6.
            if (walls[(left2 - 1 + walls.Count) % walls.Count].tag == (int)NodeType.Door)//door
            {
                // Only a door of kind Parallell triggers a change here: wall left2 is switched
                // from Counter to Gap or from Parallell to Parallell_C and then rebuilt; any other
                // kind is left alone.
                if (walls[(left2 - 1 + walls.Count) % walls.Count].cuboid.kind == (int)Wall.WALLTYPE.Parallell)
                {
                    if(walls[left2].cuboid.kind == (int)Wall.WALLTYPE.Counter)
                    {
                        walls[left2].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                        walls[left2].UpdateWall(mat);
                    }
                    else if (walls[left2].cuboid.kind == (int)Wall.WALLTYPE.Parallell)
                    {
                        walls[left2].cuboid.kind = (int)Wall.WALLTYPE.Parallell_C;
                        walls[left2].UpdateWall(mat);
                    }
                }
            }
            // Mirrors the left-hand check three walls to the right, keyed on a door of kind Gap.
            // Wall right2 goes from Gap to Parallell_C or from Counter to Parallell and is
            // rebuilt.
            if (walls[(right2 + 1) % walls.Count].tag == (int)NodeType.Door)//door
            {
                if (walls[(right2 + 1) % walls.Count].cuboid.kind == (int)Wall.WALLTYPE.Gap)
                {
                    if (walls[right2].cuboid.kind == (int)Wall.WALLTYPE.Gap)
                    {
                        walls[right2].cuboid.kind = (int)Wall.WALLTYPE.Parallell_C;
                        walls[right2].UpdateWall(mat);
                    }
                    else if (walls[right2].cuboid.kind == (int)Wall.WALLTYPE.Counter)
                    {
                        walls[right2].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                        walls[right2].UpdateWall(mat);
                    }
                }
            }
        }
        //! Main method for the updaing layout optimization on the walls.
        /*! If a neighbouring wall is a door, the kinds of the walls around the door are set by comparing
         * the position of this wall along its normal with the positions of the walls beyond the door.
         * 
         * If the tag is a wall, then we just update the wall
        */
        public void UpdateTheWall(int ind, Matrix4d mat)
        {
            // The wall is rebuilt before any kinds change. When both neighbours are doors it is
            // rebuilt again after its new kind is set.
            walls[ind].UpdateWall(mat);
            int left = (ind - 1 + walls.Count) % walls.Count;
            int right = (ind + 1) % walls.Count;
            // ordinal is this wall's position along its own normal. Each branch negates the
            // coordinate when the normal is not +1 on its axis, so for an axis-aligned unit normal
            // a larger value means further along it.
            double ordinal = 0.0, rightOrdinal = 0.0, leftOrdinal = 0.0;
            // Both neighbours are doors. The comparison uses endPoints[0] of the wall past the
            // right door and endPoints[1] of the wall past the left door.
            if (walls[right].tag == (int)NodeType.Door && walls[left].tag == (int)NodeType.Door)
            {
                if (walls[ind].cuboid.normal.y != 0)
                {
                    if (walls[ind].cuboid.normal.y == 1)
                    {
                        ordinal = walls[ind].endPoints[0].Coord.y;
                        rightOrdinal = walls[(right + 1) % walls.Count].endPoints[0].Coord.y;
                        leftOrdinal = walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.y;
                    }
                    else
                    {
                        ordinal = -walls[ind].endPoints[0].Coord.y;
                        rightOrdinal = -walls[(right + 1) % walls.Count].endPoints[0].Coord.y;
                        leftOrdinal = -walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.y;
                    }

                }
                else
                {
                    if (walls[ind].cuboid.normal.x == 1)
                    {
                        ordinal = walls[ind].endPoints[0].Coord.x;
                        rightOrdinal = walls[(right + 1) % walls.Count].endPoints[0].Coord.x;
                        leftOrdinal = walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.x;
                    }
                    else
                    {
                        ordinal = -walls[ind].endPoints[0].Coord.x;
                        rightOrdinal = -walls[(right + 1) % walls.Count].endPoints[0].Coord.x;
                        leftOrdinal = -walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.x;
                    }

                }
                // Worked case: normal (0,-1,0), this wall at y 2, the wall past the right door at
                // y 3 and the wall past the left door at y 1 give ordinal -2, rightOrdinal -3 and
                // leftOrdinal -1, so the third branch runs. Equal ordinals match none of the four
                // branches and leave every kind as it was.
                if (ordinal > rightOrdinal && ordinal > leftOrdinal)
                {
                    // Cuboid.UpdateThickness reads kind and keeps endpoints only for kind 0, so
                    // the kinds set here decide how these walls move at the next thickness change.
                    walls[right].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[left].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[(right + 1) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[(left - 1 + walls.Count) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Parallell;

                    // Each changed wall is rebuilt in turn. UpdateWall does not read direction or
                    // normal, so UpdateDirection refreshes them from the cuboid endpoints for
                    // later calls that do read them, such as SetBaseVertices and UpdateWidth.
                    walls[right].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(right + 1) % walls.Count].UpdateWall(mat);
                    walls[right].cuboid.UpdateDirection();
                    walls[left].UpdateWall(mat);
                    walls[(left - 1 + walls.Count) % walls.Count].UpdateWall(mat);
                }
                else if (ordinal < rightOrdinal && ordinal < leftOrdinal)
                {
                    walls[right].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[left].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Parallell_C;
                    walls[(right + 1) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[(left - 1 + walls.Count) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[right].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(right + 1) % walls.Count].UpdateWall(mat);
                    walls[right].cuboid.UpdateDirection();
                    walls[left].UpdateWall(mat);
                    walls[(left - 1 + walls.Count) % walls.Count].UpdateWall(mat);
                }
                else if (ordinal > rightOrdinal && ordinal < leftOrdinal)
                {
                    walls[right].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[left].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[(right + 1) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Parallell_C;
                    // If wall right+2 is Counter or Parallell, it overrides the Parallell_C just
                    // given to the wall past the right door and turns that wall into Gap.
                    if (walls[(right + 2) % walls.Count].cuboid.kind == (int)Wall.WALLTYPE.Counter || walls[(right + 2) % walls.Count].cuboid.kind == (int)Wall.WALLTYPE.Parallell)
                        walls[(right + 1) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[(left - 1 + walls.Count) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Counter;

                    walls[right].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(right + 1) % walls.Count].UpdateWall(mat);
                    walls[right].cuboid.UpdateDirection();
                    walls[left].cuboid.UpdateDirection();
                    walls[left].UpdateWall(mat);
                    walls[(left - 1 + walls.Count) % walls.Count].UpdateWall(mat);
                }
                else if (ordinal < rightOrdinal && ordinal > leftOrdinal)
                {
                    walls[right].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[left].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[(right + 1) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[(left - 1 + walls.Count) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Parallell;

                    walls[right].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(right + 1) % walls.Count].UpdateWall(mat);
                    walls[right].cuboid.UpdateDirection();
                    walls[left].cuboid.UpdateDirection();
                    walls[left].UpdateWall(mat);
                    walls[(left - 1 + walls.Count) % walls.Count].UpdateWall(mat);
                }
            }
            else if (walls[right].tag == (int)NodeType.Door)//door
            {
                if (walls[ind].cuboid.normal.y != 0)
                {
                    if (walls[ind].cuboid.normal.y == 1)
                    {
                        ordinal = walls[ind].endPoints[0].Coord.y;
                        rightOrdinal = walls[(right + 1) % walls.Count].endPoints[1].Coord.y;
                    }
                    else
                    {
                        ordinal = -walls[ind].endPoints[0].Coord.y;
                        rightOrdinal = -walls[(right + 1) % walls.Count].endPoints[1].Coord.y;
                    }

                }
                else
                {
                    if (walls[ind].cuboid.normal.x == 1)
                    {
                        ordinal = walls[ind].endPoints[0].Coord.x;
                        rightOrdinal = walls[(right + 1) % walls.Count].endPoints[1].Coord.x;
                    }
                    else
                    {
                        ordinal = -walls[ind].endPoints[0].Coord.x;
                        rightOrdinal = -walls[(right + 1) % walls.Count].endPoints[1].Coord.x;
                    }

                }
                if (ordinal > rightOrdinal)
                {
                    walls[right].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[(right + 1) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[right].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(right + 1) % walls.Count].UpdateWall(mat);
                    walls[right].cuboid.UpdateDirection();
                    walls[left].cuboid.UpdateDirection();
                    // The left neighbour is a plain wall that still shares a corner, so its
                    // direction is refreshed and it is rebuilt as well.
                    walls[left].UpdateWall(mat);
                }
                else
                {
                    walls[right].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[(right + 1) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[right].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(right + 1) % walls.Count].UpdateWall(mat);
                    walls[right].cuboid.UpdateDirection();
                    walls[left].cuboid.UpdateDirection();
                    walls[left].UpdateWall(mat);
                }
            }
            else if (walls[left].tag == (int)NodeType.Door)
            {
                if (walls[ind].cuboid.normal.y != 0)
                {
                    if (walls[ind].cuboid.normal.y == 1)
                    {
                        ordinal = walls[ind].endPoints[0].Coord.y;
                        leftOrdinal = walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.y;
                    }
                    else
                    {
                        ordinal = -walls[ind].endPoints[0].Coord.y;
                        leftOrdinal = -walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.y;
                    }

                }
                else
                {
                    if (walls[ind].cuboid.normal.x == 1)
                    {
                        ordinal = walls[ind].endPoints[0].Coord.x;
                        leftOrdinal = walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.x;
                    }
                    else
                    {
                        ordinal = -walls[ind].endPoints[0].Coord.x;
                        leftOrdinal = -walls[(left - 1 + walls.Count) % walls.Count].endPoints[1].Coord.x;
                    }

                }
                if (ordinal < leftOrdinal)
                {
                    walls[left].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[(left - 1 + walls.Count) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[left].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(left - 1 + walls.Count) % walls.Count].UpdateWall(mat);
                    walls[left].cuboid.UpdateDirection();
                    walls[right].cuboid.UpdateDirection();
                    walls[right].UpdateWall(mat);
                }
                else
                {
                    walls[left].cuboid.kind = (int)Wall.WALLTYPE.Gap;
                    walls[ind].cuboid.kind = (int)Wall.WALLTYPE.Counter;
                    walls[(left - 1 + walls.Count) % walls.Count].cuboid.kind = (int)Wall.WALLTYPE.Parallell;
                    walls[left].UpdateWall(mat);
                    walls[ind].UpdateWall(mat);
                    walls[(left - 1 + walls.Count) % walls.Count].UpdateWall(mat);
                    walls[left].cuboid.UpdateDirection();
                    walls[right].cuboid.UpdateDirection();
                    walls[right].UpdateWall(mat);
                }
            }
            else//wall
            {
                // With no door beside it, both neighbours are rebuilt so their upper and current
                // vertices follow the change, and no kinds change.
                walls[left].UpdateWall(mat);
                walls[right].UpdateWall(mat);
            }
        }


    }
}
