/*
 * Models room geometry: doors placed along walls as cuboids, a floor plane built from wall
 * corners, rooms held as 2D rectangles or as loops of walls, and closed polygons built from lines.
 * Each 3D object keeps local coordinates plus a copy transformed by a Matrix4d, and its update
 * methods recompute the local points before transforming them. Room.UpdateRoom handles a changed
 * wall: it calls UpdateTheWall, which compares that wall's position along its normal with the
 * walls two steps away and rewrites the cuboid.kind of up to five nearby walls, calling UpdateWall
 * on each. UpdateRoom then adjusts the walls two steps away based on the walls three steps away.
 * Wall indices wrap modulo walls.Count, so the wall list is treated as a closed loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MyGeometry
{
    /// <summary>
    /// A door is a cuboid set into a wall, with its base segment running along the wall's
    /// direction.
    /// </summary>
    public class Door
    {
        /// <summary>
        /// Has no initializer, so it stays 0 in the first two constructors, and they pass that 0 to
        /// Cuboid; only the third constructor assigns it.
        /// </summary>
        public double elevation;
        /// <summary>
        /// Defaults used by the first two constructors; the third constructor overwrites both.
        /// </summary>
        public double width = 0.06, height = 0.35;
        /// <summary>
        /// Copied from the host wall's cuboid, so the door is as deep as its wall.
        /// </summary>
        double thickness;

        public Vector3d location;

        public int belong, index;

        public Cuboid cuboid;

        public int texture, kind;

        /// <summary>
        /// Each parameterized constructor adds exactly two entries to endPoints; the parameterless
        /// constructor leaves all three lists empty.
        /// </summary>
        public List<Vertex> vertices = new List<Vertex>(), currVertices = new List<Vertex>(), endPoints = new List<Vertex>();

        public Door() { }

        /// <summary>
        /// Projects an arbitrary point onto the wall line. For example, with wall start (0,0,0),
        /// cuboid direction (1,0,0) and locate (1.5,0.3,0), len is 1.5 and the first endpoint is
        /// (1.5,0,0); with thickness 0.02 and the default width 0.06, the second endpoint is
        /// (1.54,0,0).
        /// </summary>
        public Door(Vector3d locate, Wall wall, int belong, int index, Matrix4d mat)
        {
            Vector3d dir = wall.cuboid.direction;

            this.index = index;
            this.belong = belong;
            this.thickness = wall.cuboid.thickness;
            // Signed distance along the wall from its first endpoint; a point before the start
            // gives a negative len.
            double len = (locate - wall.endPoints[0].Coord).Dot(dir);
            endPoints.Add(new Vertex(wall.endPoints[0].Coord + len * dir));
            // The two endpoints are width minus thickness apart; if width is smaller than
            // thickness, the second endpoint lies behind the first.
            endPoints.Add(new Vertex(endPoints[0].Coord + (width - thickness) * dir));

            // Zero vectors are passed for both direction arguments, unlike the other two
            // constructors, which pass the wall's direction and normal.
            cuboid = new Cuboid(0, 2, index, endPoints[0], endPoints[1], thickness, height, elevation, new Vector3d(0, 0, 0), new Vector3d(0, 0, 0), mat);

            // A new colour array is made per door and applied to every plane of the cuboid.
            float[] color = new float[] { 0.8f, 1.0f, 1.0f, 1.0f };
            for (int i = 0; i < cuboid.planes.Count; i++)
            {
                Plane plane = cuboid.planes[i];
                plane.UpdateColor(color);
            }
        }

        /// <summary>
        /// Places the door at a given distance along wall.direction (not wall.cuboid.direction)
        /// from the wall's first endpoint, without projecting a point.
        /// </summary>
        public Door(double dist, Wall wall, int belong, int index, Matrix4d mat)
        {
            Vector3d dir = wall.direction;

            this.index = index;
            this.belong = belong;
            this.thickness = wall.cuboid.thickness;

            endPoints.Add(new Vertex(wall.endPoints[0].Coord + dist * dir));
            endPoints.Add(new Vertex(endPoints[0].Coord + (width - thickness) * dir));

            cuboid = new Cuboid(0, 2, index, endPoints[0], endPoints[1], thickness, height, elevation, wall.direction, wall.normal, mat);

            float[] color = new float[] { 0.8f, 1.0f, 1.0f, 1.0f };
            for (int i = 0; i < cuboid.planes.Count; i++)
            {
                Plane plane = cuboid.planes[i];
                plane.UpdateColor(color);
            }
        }

        /// <summary>
        /// Same as the distance constructor, but with caller-supplied width, height and elevation.
        /// </summary>
        public Door(double dist, Wall wall, int belong, int index, Matrix4d mat, double width, double height, double elevation)
        {
            Vector3d dir = wall.direction;

            this.index = index;
            this.belong = belong;
            this.thickness = wall.cuboid.thickness;

            endPoints.Add(new Vertex(wall.endPoints[0].Coord + dist * dir));
            // Here width is the parameter, which hides the field, so the span uses the caller's
            // width even though this.width is only assigned below.
            endPoints.Add(new Vertex(endPoints[0].Coord + (width - thickness) * dir));
            // The base height is forced to the elevation, whatever z the wall's endpoint had.
            endPoints[0].Coord.z = elevation;
            endPoints[1].Coord.z = elevation;

            this.width = width;
            this.height = height;
            this.elevation = elevation;

            cuboid = new Cuboid(0, 2, index, endPoints[0], endPoints[1], thickness, height, elevation, wall.direction, wall.normal, mat);

            float[] color = new float[] { 0.8f, 1.0f, 1.0f, 1.0f };
            for (int i = 0; i < cuboid.planes.Count; i++)
            {
                Plane plane = cuboid.planes[i];
                plane.UpdateColor(color);
            }
        }

        /// <summary>
        /// The order matters: the local base and upper vertices are rebuilt first, then transformed
        /// by mat, and only then are the planes rebuilt from the new positions.
        /// </summary>
        public void UpdateDoor(Matrix4d mat)
        {
            cuboid.SetBaseVertices();
            cuboid.SetUpperVerticesDoor();
            cuboid.UpdateCurrVertices(mat);
            cuboid.UpdatePlane();
        }
    }

    /// <summary>
    /// A single plane spanning the room, with one corner per wall.
    /// </summary>
    public class Floor
    {
        public Plane plane;
        public List<Vertex> vertices = new List<Vertex>(), currVertices = new List<Vertex>();
        public float[] color = new float[] { 0.8f, 0.5f, 0.3f, 0.8f };

        /// <summary>
        /// Takes the first vertex of each wall's cuboid as a corner, in wall order, then stores a
        /// transformed copy of each; a room with no walls gives empty lists.
        /// </summary>
        public Floor(Room room, Matrix4d mat)
        {
            this.vertices = new List<Vertex>();
            this.currVertices = new List<Vertex> ();
            for(int i=0; i<room.walls.Count; i++)
            {
                Cuboid cuboid = room.walls[i].cuboid;
                Vector3d pos = cuboid.vertices[0].Coord;
                this.vertices.Add(new Vertex(pos));
            }
            for(int i=0; i<this.vertices.Count; i++)
            {
                // The point is extended with w = 1 so that the translation part of mat applies.
                Vector3d Coord = (mat * new Vector4d(this.vertices[i].Coord, 1)).ToVector3d();
                this.currVertices.Add(new Vertex(Coord));
            }

            this.plane = new Plane(this.vertices, this.currVertices);
            this.plane.UpdateColor(this.color);
        }

        /// <summary>
        /// Uses a fixed count of four, so both room.walls and this.vertices must hold at least four
        /// entries, or the list indexer throws.
        /// </summary>
        public void UpdateFloor(Room room, Matrix4d mat)
        {
            int N = 4;
            for(int i=0; i<N; i++)
            {
                Cuboid cuboid = room.walls[i].cuboid;
                // Wraps to the previous wall, so for i = 0 it reads wall 3.
                double preThickness = room.walls[(i - 1 + N) % N].cuboid.thickness;
                // Moves inward from the wall's start by half its own thickness and along it by
                // half the previous wall's thickness. For example, start (0,0,0), normal (0,1,0),
                // thickness 0.2, direction (1,0,0) and preThickness 0.1 give (0.05,-0.1,0).
                Vector3d pos = cuboid.endPoints[0].Coord - cuboid.normal * cuboid.thickness / 2 + cuboid.direction * preThickness / 2;
                // Changes the existing Vertex objects in place rather than replacing them.
                this.vertices[i].Coord = pos;
            }
            // Transforms every stored vertex, including any beyond the first four.
            for (int i = 0; i < this.vertices.Count; i++)
            {
                Vector3d Coord = (mat * new Vector4d(this.vertices[i].Coord, 1)).ToVector3d();
                this.currVertices[i].Coord = Coord;
            }
        }

        /// <summary>
        /// Assigns a new list instead of updating entries, so a reference taken to the previous
        /// currVertices keeps the old points.
        /// </summary>
        public void UpdateCurrVertices(Matrix4d mat)
        {
            this.currVertices = new List<Vertex>();
            for(int i=0; i<this.vertices.Count; i++)
            {
                Vector3d Coord = (mat * new Vector4d(this.vertices[i].Coord, 1)).ToVector3d();
                this.currVertices.Add(new Vertex(Coord));
            }
        }
    }

    /// <summary>
    /// A room as an axis-aligned rectangle in 2D (center, size, corners), or as a loop of walls
    /// with a floor.
    /// </summary>
    public class Room
    {
        public string name;
        public Floor floor;
        public Vector2d center;
        public double area;
        /// <summary>
        /// Four corners, filled by the constructor and rewritten in place by UpdateVertex.
        /// </summary>
        public List<Vector2d> vertex = new List<Vector2d>();
        /// <summary>
        /// asratio is length divided by width.
        /// </summary>
        public double length, width, asratio;
        /// <summary>
        /// Connection and type lists; the copy constructor shares these lists rather than copying
        /// them.
        /// </summary>
        public List<int> conns = new List<int>();
        public List<int> types = new List<int>();
        /// <summary>
        /// No initializer, so it is null until assigned elsewhere; the same holds for wallIndices.
        /// </summary>
        public List<bool> wallType;
        public double weight;
        public Vector2d[] rect = new Vector2d[4];
        public List<Vertex> endPoints = new List<Vertex>(), currEndPoints = new List<Vertex>();
        public List<Polygon> tiles = new List<Polygon>();
        public List<Wall> walls = new List<Wall>();
        public List<Vertex> vertices = new List<Vertex>();
        public List<int> wallIndices;

        public Room()
        {
        }

        /// <summary>
        /// Width spans x and length spans y, with corners counter-clockwise from (+x, −y). For
        /// example, center (0,0), len 4 and wid 2 give (1,−2), (1,2), (−1,2), (−1,−2). A wid of 0
        /// makes asratio infinite, or NaN if len is also 0.
        /// </summary>
        public Room(string name, Vector2d center, double len, double wid, List<int> conns, List<int> types)
        {
            this.name = name;
            this.center = center;
            this.length = len;
            this.width = wid;
            this.asratio = len / wid;
            this.area = len * wid;
            this.vertex.Add(new Vector2d(center.x + wid / 2, center.y - len / 2));
            this.vertex.Add(new Vector2d(center.x + wid / 2, center.y + len / 2));
            this.vertex.Add(new Vector2d(center.x - wid / 2, center.y + len / 2));
            this.vertex.Add(new Vector2d(center.x - wid / 2, center.y - len / 2));
            this.conns = conns;
            this.types = types;
        }

        /// <summary>
        /// As in the constructor, width spans x and length spans y. The list must already hold four corners, as the
        /// indexed assignments throw otherwise.
        /// </summary>
        public void UpdateVertex()
        {
            this.vertex[0] = new Vector2d(center.x + this.width / 2, center.y - this.length / 2);
            this.vertex[1] = new Vector2d(center.x + this.width / 2, center.y + this.length / 2);
            this.vertex[2] = new Vector2d(center.x - this.width / 2, center.y + this.length / 2);
            this.vertex[3] = new Vector2d(center.x - this.width / 2, center.y - this.length / 2);
        }

        /// <summary>
        /// Copies the rectangle data and makes new corner vectors, but shares conns and types with
        /// the source, and leaves floor, walls, tiles and the other lists at their defaults.
        /// </summary>
        public Room(Room room)
        {
            this.center = room.center;
            this.name = room.name;
            this.length = room.length;
            this.width = room.width;
            this.asratio = room.asratio;
            this.area = room.area;
            this.vertex = new List<Vector2d>();
            for (int i = 0; i < room.vertex.Count; i++)
            {
                this.vertex.Add(new Vector2d(room.vertex[i]));
            }
            this.conns = room.conns;
            this.types = room.types;
        }

        /// <summary>
        /// Stores the same Vertex objects rather than copies, so later edits to them show up in the
        /// room.
        /// </summary>
        public Room(List<Vertex> pnts)
        {
            for (int i = 0; i < pnts.Count; i++)
            {
                this.vertices.Add(pnts[i]);
            }
        }

        /// <summary>
        /// Stores references to the given points; currPnts must hold at least as many entries as
        /// pnts, or the indexer throws. The walls list stays empty.
        /// </summary>
        public Room(List<Vertex> pnts, List<Vertex> currPnts, double thickness, double height, double elevation, Matrix4d mat)
        {
            for (int i = 0; i < pnts.Count; i++)
            {
                this.endPoints.Add(pnts[i]);
                this.currEndPoints.Add(currPnts[i]);
            }
        }

        /// <summary>
        /// Updates wall ind and its neighbours through UpdateTheWall, then adjusts the walls two
        /// steps away. An empty walls list throws on the modulo.
        /// </summary>
        public void UpdateRoom(int ind, Matrix4d mat)
        {
            // Wraps both ways. For example, with 8 walls and ind 0, preInd is 6 and afterInd is 2,
            // and the checks below read walls 5 and 3.
            int preInd = (ind - 2 + this.walls.Count) % this.walls.Count;
            int afterInd = (ind + 2) % this.walls.Count;
            // Runs first, so the checks below see the kinds it has just set.
            this.UpdateTheWall(ind, mat);

            // If the wall three steps back has tag 2 and kind 2, the wall two steps back moves
            // from kind 1 to 3 or from 2 to 5; any other kind is left alone.
            if (this.walls[(preInd - 1 + this.walls.Count) % this.walls.Count].tag == 2 &&
                this.walls[(preInd - 1 + this.walls.Count) % this.walls.Count].cuboid.kind == 2)
            {
                if (this.walls[preInd].cuboid.kind == 1)
                {
                    this.walls[preInd].cuboid.kind = 3;
                    this.walls[preInd].UpdateWall(mat);
                }
                else if (this.walls[preInd].cuboid.kind == 2)
                {
                    this.walls[preInd].cuboid.kind = 5;
                    this.walls[preInd].UpdateWall(mat);
                }
            }
            // Mirror check on the other side: if the wall three steps ahead has tag 2 and kind 3,
            // the wall two steps ahead moves from kind 3 to 5 or from 1 to 2.
            if (this.walls[(afterInd + 1) % this.walls.Count].tag == 2 &&
                this.walls[(afterInd + 1) % this.walls.Count].cuboid.kind == 3)
            {
                if (this.walls[afterInd].cuboid.kind == 3)
                {
                    this.walls[afterInd].cuboid.kind = 5;
                    this.walls[afterInd].UpdateWall(mat);
                }
                else if (this.walls[afterInd].cuboid.kind == 1)
                {
                    this.walls[afterInd].cuboid.kind = 2;
                    this.walls[afterInd].UpdateWall(mat);
                }
            }
        }

        /// <summary>
        /// Reassigns cuboid kinds around wall ind, depending on which neighbours have tag 2 and on
        /// how far wall ind sits along its own normal compared with the walls two steps away.
        /// </summary>
        public void UpdateTheWall(int ind, Matrix4d mat)
        {
            // Wall ind is updated before its endpoints are read, and updated again below once its
            // kind changes.
            this.walls[ind].UpdateWall(mat);
            int prevInd = (ind - 1 + this.walls.Count) % this.walls.Count;
            int nextInd = (ind + 1) % this.walls.Count;

            double curOri = 0, nextOri = 0, prevOri = 0;
            // Both neighbours have tag 2, so wall ind is compared against the walls on both sides.
            if (this.walls[nextInd].tag == 2 && this.walls[prevInd].tag == 2)
            {
                // Exact comparisons: a normal.y of 1 reads y as it is, and any other nonzero y is
                // negated; when y is 0, an x of exactly 1 reads x and anything else is negated.
                // The sign makes a larger value mean further along the normal. For example, normal
                // (0,−1,0) with y 2 against y 3 gives −2 > −3.
                if (this.walls[ind].cuboid.normal.y != 0)
                {
                    if (this.walls[ind].cuboid.normal.y == 1)
                    {
                        curOri = this.walls[ind].endPoints[0].Coord.y;
                        // The wall after the next is read at endPoints[0], and the wall before the
                        // previous at endPoints[1].
                        nextOri = this.walls[(nextInd + 1) % this.walls.Count].endPoints[0].Coord.y;
                        prevOri = this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.y;
                    }
                    else
                    {
                        curOri = -this.walls[ind].endPoints[0].Coord.y;
                        nextOri = -this.walls[(nextInd + 1) % this.walls.Count].endPoints[0].Coord.y;
                        prevOri = -this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.y;
                    }
                }
                else
                {
                    if (this.walls[ind].cuboid.normal.x == 1)
                    {
                        curOri = this.walls[ind].endPoints[0].Coord.x;
                        nextOri = this.walls[(nextInd + 1) % this.walls.Count].endPoints[0].Coord.x;
                        prevOri = this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.x;
                    }
                    else
                    {
                        curOri = -this.walls[ind].endPoints[0].Coord.x;
                        nextOri = -this.walls[(nextInd + 1) % this.walls.Count].endPoints[0].Coord.x;
                        prevOri = -this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.x;
                    }
                }
                // Four orderings are handled: above both, below both, between with next lower, and
                // between with previous lower. Equal values match none of them, so only wall ind
                // gets updated.
                if (curOri > nextOri && curOri > prevOri)
                {
                    this.walls[nextInd].cuboid.kind = 2;
                    this.walls[prevInd].cuboid.kind = 3;
                    this.walls[ind].cuboid.kind = 1;
                    // With exactly four walls, nextInd+1 and prevInd−1 are the same wall, so the
                    // assignment made later to it wins.
                    this.walls[(nextInd + 1) % this.walls.Count].cuboid.kind = 3;
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].cuboid.kind = 2;
                    this.walls[nextInd].UpdateWall(mat);
                    this.walls[ind].UpdateWall(mat);
                    this.walls[(nextInd + 1) % this.walls.Count].UpdateWall(mat);
                    // The next wall's direction is refreshed after its neighbours are updated and
                    // before the previous side is updated.
                    this.walls[nextInd].cuboid.UpdateDirection();
                    this.walls[prevInd].UpdateWall(mat);
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].UpdateWall(mat);
                }
                else if (curOri < nextOri && curOri < prevOri)
                {
                    this.walls[nextInd].cuboid.kind = 3;
                    this.walls[prevInd].cuboid.kind = 2;
                    this.walls[ind].cuboid.kind = 5;
                    this.walls[(nextInd + 1) % this.walls.Count].cuboid.kind = 1;
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].cuboid.kind = 1;
                    this.walls[nextInd].UpdateWall(mat);
                    this.walls[ind].UpdateWall(mat);
                    this.walls[(nextInd + 1) % this.walls.Count].UpdateWall(mat);
                    this.walls[nextInd].cuboid.UpdateDirection();
                    this.walls[prevInd].UpdateWall(mat);
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].UpdateWall(mat);
                }
                else if (curOri > nextOri && curOri < prevOri)
                {
                    this.walls[nextInd].cuboid.kind = 2;
                    this.walls[prevInd].cuboid.kind = 2;
                    this.walls[ind].cuboid.kind = 3;
                    this.walls[(nextInd + 1) % this.walls.Count].cuboid.kind = 5;
                    // The wall after the next gets kind 3 instead of 5 when the wall beyond it has
                    // kind 1 or 2.
                    if (this.walls[(nextInd + 2) % this.walls.Count].cuboid.kind == 1 ||
                        this.walls[(nextInd + 2) % this.walls.Count].cuboid.kind == 2)
                    {
                        this.walls[(nextInd + 1) % this.walls.Count].cuboid.kind = 3;
                    }
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].cuboid.kind = 1;
                    this.walls[nextInd].UpdateWall(mat);
                    this.walls[ind].UpdateWall(mat);
                    this.walls[(nextInd + 1) % this.walls.Count].UpdateWall(mat);
                    this.walls[nextInd].cuboid.UpdateDirection();
                    this.walls[prevInd].cuboid.UpdateDirection();
                    this.walls[prevInd].UpdateWall(mat);
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].UpdateWall(mat);
                }
                else if (curOri < nextOri && curOri > prevOri)
                {
                    this.walls[nextInd].cuboid.kind = 3;
                    this.walls[prevInd].cuboid.kind = 3;
                    this.walls[ind].cuboid.kind = 2;
                    this.walls[(nextInd + 1) % this.walls.Count].cuboid.kind = 1;
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].cuboid.kind = 2;
                    this.walls[nextInd].UpdateWall(mat);
                    this.walls[ind].UpdateWall(mat);
                    this.walls[(nextInd + 1) % this.walls.Count].UpdateWall(mat);
                    this.walls[nextInd].cuboid.UpdateDirection();
                    this.walls[prevInd].cuboid.UpdateDirection();
                    this.walls[prevInd].UpdateWall(mat);
                    this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].UpdateWall(mat);
                }
            }
            else
            {
                // Only the next neighbour has tag 2, so only that side is compared; the previous
                // wall just gets its direction refreshed and is updated.
                if (this.walls[nextInd].tag == 2)
                {
                    if (this.walls[ind].cuboid.normal.y != 0)
                    {
                        if (this.walls[ind].cuboid.normal.y == 1)
                        {
                            curOri = this.walls[ind].endPoints[0].Coord.y;
                            // Unlike the two-sided case, this branch reads endPoints[1] of the
                            // wall after the next.
                            nextOri = this.walls[(nextInd + 1) % this.walls.Count].endPoints[1].Coord.y;
                        }
                        else
                        {
                            curOri = -this.walls[ind].endPoints[0].Coord.y;
                            nextOri = -this.walls[(nextInd + 1) % this.walls.Count].endPoints[1].Coord.y;
                        }
                    }
                    else
                    {
                        if (this.walls[ind].cuboid.normal.x == 1)
                        {
                            curOri = this.walls[ind].endPoints[0].Coord.x;
                            nextOri = this.walls[(nextInd + 1) % this.walls.Count].endPoints[1].Coord.x;
                        }
                        else
                        {
                            curOri = -this.walls[ind].endPoints[0].Coord.x;
                            nextOri = -this.walls[(nextInd + 1) % this.walls.Count].endPoints[1].Coord.x;
                        }
                    }
                    // A tie goes to the else branch.
                    if (curOri > nextOri)
                    {
                        this.walls[nextInd].cuboid.kind = 2;
                        this.walls[ind].cuboid.kind = 1;
                        this.walls[(nextInd + 1) % this.walls.Count].cuboid.kind = 3;
                        this.walls[nextInd].UpdateWall(mat);
                        this.walls[ind].UpdateWall(mat);
                        this.walls[(nextInd + 1) % this.walls.Count].UpdateWall(mat);
                        this.walls[nextInd].cuboid.UpdateDirection();
                        this.walls[prevInd].cuboid.UpdateDirection();
                        this.walls[prevInd].UpdateWall(mat);
                    }
                    else
                    {
                        this.walls[nextInd].cuboid.kind = 3;
                        this.walls[ind].cuboid.kind = 2;
                        this.walls[(nextInd + 1) % this.walls.Count].cuboid.kind = 1;
                        this.walls[nextInd].UpdateWall(mat);
                        this.walls[ind].UpdateWall(mat);
                        this.walls[(nextInd + 1) % this.walls.Count].UpdateWall(mat);
                        this.walls[nextInd].cuboid.UpdateDirection();
                        this.walls[prevInd].cuboid.UpdateDirection();
                        this.walls[prevInd].UpdateWall(mat);
                    }
                }
                else if (this.walls[prevInd].tag == 2)
                {
                    if (this.walls[ind].cuboid.normal.y != 0)
                    {
                        if (this.walls[ind].cuboid.normal.y == 1)
                        {
                            curOri = this.walls[ind].endPoints[0].Coord.y;
                            prevOri = this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.y;
                        }
                        else
                        {
                            curOri = -this.walls[ind].endPoints[0].Coord.y;
                            prevOri = -this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.y;
                        }
                    }
                    else
                    {
                        if (this.walls[ind].cuboid.normal.x == 1)
                        {
                            curOri = this.walls[ind].endPoints[0].Coord.x;
                            prevOri = this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.x;
                        }
                        else
                        {
                            curOri = -this.walls[ind].endPoints[0].Coord.x;
                            prevOri = -this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].endPoints[1].Coord.x;
                        }
                    }
                    // A tie goes to the else branch, which gives wall ind kind 1.
                    if (curOri < prevOri)
                    {
                        this.walls[prevInd].cuboid.kind = 2;
                        this.walls[ind].cuboid.kind = 3;
                        this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].cuboid.kind = 1;
                        this.walls[prevInd].UpdateWall(mat);
                        this.walls[ind].UpdateWall(mat);
                        this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].UpdateWall(mat);
                        this.walls[prevInd].cuboid.UpdateDirection();
                        this.walls[nextInd].cuboid.UpdateDirection();
                        this.walls[nextInd].UpdateWall(mat);
                    }
                    else
                    {
                        this.walls[prevInd].cuboid.kind = 3;
                        this.walls[ind].cuboid.kind = 1;
                        this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].cuboid.kind = 2;
                        this.walls[prevInd].UpdateWall(mat);
                        this.walls[ind].UpdateWall(mat);
                        this.walls[(prevInd - 1 + this.walls.Count) % this.walls.Count].UpdateWall(mat);
                        this.walls[prevInd].cuboid.UpdateDirection();
                        this.walls[nextInd].cuboid.UpdateDirection();
                        this.walls[nextInd].UpdateWall(mat);
                    }
                }
                else
                {
                    // With neither neighbour having tag 2, no kinds change; both neighbours are
                    // just updated.
                    this.walls[prevInd].UpdateWall(mat);
                    this.walls[nextInd].UpdateWall(mat);
                }
            }
        }
    }

    /// <summary>
    /// A segment between two points.
    /// </summary>
    public class Line
    {
        public Vector3d[] vertices = new Vector3d[2];

        public Line(Vector3d pnt1, Vector3d pnt2)
        {
            this.vertices[0] = pnt1;
            this.vertices[1] = pnt2;
        }
    }

    /// <summary>
    /// A closed polygon made of copied vertices and the edges between them.
    /// </summary>
    public class Polygon
    {
        public List<Vertex> vertices = new List<Vertex>();
        public List<Line> lines = new List<Line>();

        public Polygon(List<Vertex> pnts)
        {
            for (int i = 0; i < pnts.Count; i++)
            {
                // Each point is copied, so changing the caller's vertices later does not move the
                // polygon.
                this.vertices.Add(new Vertex(pnts[i]));
            }

            for (int i = 0; i < pnts.Count; i++)
            {
                // The modulo closes the loop, joining the last vertex to the first; one vertex
                // gives a single zero-length line, and no vertices give no lines.
                this.lines.Add(new Line(this.vertices[i].Coord, this.vertices[(i + 1) % this.vertices.Count].Coord));
            }
        }
    }
}
