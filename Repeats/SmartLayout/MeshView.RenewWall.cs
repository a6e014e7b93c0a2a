/*
 * Computes the footprint outline of a wall on a floor from its two end points. Each end is offset
 * by dist along the wall's normal and direction, and the corner shape depends on how many
 * neighbouring walls meet there. When RenewWall builds a corner, it also writes the same corner
 * points into the matching end of the neighbour's cuboid.planeVertices and marks that end in the
 * shared newed array. A later call for the neighbour then finds newed set to 1 and copies those
 * stored points, or finds 3 and builds a three-point end, so results depend on the order walls are
 * processed. NewWall builds a plain extended rectangle with no neighbour handling.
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
        /// Returns the polygon for wall nw. It lists the start-end points from the -normal side to
        /// the +normal side, then the end-end points from the +normal side back to the -normal
        /// side, so the list runs round the outline. ind0 and ind1 describe the two ends. Entries 0
        /// to 2 are flags tested against 1 for three neighbour slots, entries 3 to 5 are the
        /// neighbour wall indices in those slots, and entries 6 to 8 say which end of each
        /// neighbour meets here (0 start, 1 end).
        /// </summary>
        public List<Vertex> RenewWall(int floor, int type, int[] ind0, Vertex p0, int[] ind1, Vertex p1, double dist, int nw)
        {
            List<Vertex> vertices = new List<Vertex>();

            // Counts the neighbour slots set at each end, 0 to 3 when the flags are 0 or 1. The
            // count picks the corner shape below.
            int left = ind0[0] + ind0[1] + ind0[2];
            int right = ind1[0] + ind1[1] + ind1[2];

            // Both are assigned in each one-neighbour branch before they are read.
            int way, idx;

            // newed holds two entries per wall: w*2 for the start end and w*2+1 for the end end. A
            // value of 1 means a neighbour already wrote this end's corner into planeVertices, so
            // the stored points are reused. A value of 3 means a neighbour requires a three-point
            // end here.
            if (newed[nw * 2] == 1)
            {
                // The start end's points sit at the head of the stored list. A third point is
                // taken when that end was stored as a three-point end.
                vertices.Add(walls[floor][nw].cuboid.planeVertices[0]);
                vertices.Add(walls[floor][nw].cuboid.planeVertices[1]);
                if (walls[floor][nw].vertexType[0] == 2)
                    vertices.Add(walls[floor][nw].cuboid.planeVertices[2]);
            }
            else
            {
                //////////////  intersection points  ////////////////
                if (left == 1 && newed[nw * 2] != 3)
                {
                    // vertexType per end: 1 is a two-point corner, 2 is a three-point end passing
                    // through the end point, and 3 is a free square end.
                    walls[floor][nw].vertexType[0] = 1;

                    if (ind0[0] == 1)
                    {
                        // Example with p0 at (0,0), normal (0,1), direction (1,0) and dist 0.1:
                        // the points are (0.1,-0.1) and (-0.1,0.1), a corner slanted across the
                        // end for a neighbour in slot 0.
                        vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        idx = ind0[3]; way = ind0[6];
                    }
                    else if (ind0[1] == 1)
                    {
                        // Slot 1 slants the other way: (-0.1,-0.1) and (0.1,0.1) with the same
                        // example values.
                        vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        idx = ind0[4]; way = ind0[7];
                    }
                    else
                    {
                        // Slot 2 gives a square cut straight across the end point: (0,-0.1) and
                        // (0,0.1) in the example.
                        vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal)); ;
                        vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal));
                        idx = ind0[5]; way = ind0[8];
                    }

                    // The shared corner is pushed into the neighbour's own outline at the end
                    // named by way, so both walls meet on identical points.
                    if (way == 0)
                    {
                        // Marks the neighbour's start as done, so its own RenewWall call copies
                        // these points back instead of recomputing them.
                        newed[idx * 2] = 1;

                        // When the neighbour's start was stored as three points, its first entry
                        // is removed before the new pair goes in front.
                        if (walls[floor][idx].vertexType[0] == 2)
                            walls[floor][idx].cuboid.planeVertices.RemoveAt(0);

                        if (ind0[0] == 1)
                        {
                            // Inserting vertices[0] and then vertices[1] at index 0 leaves the
                            // neighbour's list starting with vertices[1], vertices[0], the reverse
                            // of this wall's order.
                            walls[floor][idx].cuboid.planeVertices.Insert(0, new Vertex(vertices[0]));
                            walls[floor][idx].cuboid.planeVertices.Insert(0, new Vertex(vertices[1]));
                        }
                        else
                        {
                            walls[floor][idx].cuboid.planeVertices.Insert(0, new Vertex(vertices[0]));
                            walls[floor][idx].cuboid.planeVertices.Insert(0, new Vertex(vertices[1]));
                        }

                        walls[floor][idx].vertexType[0] = 1;
                    }
                    else
                    {
                        // The neighbour meets here at its end, so that end is marked done and the
                        // pair is placed at the tail of its list.
                        newed[idx * 2 + 1] = 1;

                        int cnt = walls[floor][idx].cuboid.planeVertices.Count;

                        // A three-point end is first trimmed by its last entry, and cnt follows
                        // the shorter list.
                        if (walls[floor][idx].vertexType[1] == 2)
                        {
                            walls[floor][idx].cuboid.planeVertices.RemoveAt(cnt - 1);
                            cnt--;
                        }

                        // With fewer than four entries the pair is appended; otherwise the last
                        // two entries are overwritten. Either way the order is vertices[1] then
                        // vertices[0].
                        if (walls[floor][idx].cuboid.planeVertices.Count < 4)
                        {
                            walls[floor][idx].cuboid.planeVertices.Add(new Vertex(vertices[1]));
                            walls[floor][idx].cuboid.planeVertices.Add(new Vertex(vertices[0]));
                        }
                        else
                        {
                            walls[floor][idx].cuboid.planeVertices[cnt - 2] = new Vertex(vertices[1]);
                            walls[floor][idx].cuboid.planeVertices[cnt - 1] = new Vertex(vertices[0]);
                        }

                        walls[floor][idx].vertexType[1] = 1;
                    }
                }
                else if (left == 2 && newed[nw * 2] != 3)
                {
                    // Neighbours in slots 0 and 1 make this end three points through p0. Only the
                    // slot 0 neighbour receives shared corner points.
                    if (ind0[0] == 1 && ind0[1] == 1)
                    {
                        walls[floor][nw].vertexType[0] = 2;

                        // With p0 (0,0), normal (0,1), direction (1,0) and dist 0.1, the points
                        // are (0.1,-0.1), (0,0) and (0.1,0.1).
                        vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        vertices.Add(new Vertex(p0));
                        vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));          

                        int idx1, idx2, way1, way2;

                        idx1 = ind0[3]; idx2 = ind0[4];
                        way1 = ind0[6]; way2 = ind0[7];

                        // The slot 0 neighbour's end is marked done. The slot 1 neighbour's end is
                        // marked 3, so when it is processed it also forms a three-point end.
                        newed[idx1 * 2 + way1] = 1;
                        newed[idx2 * 2 + way2] = 3;                        

                        if (way1 == 0)
                        {
                            if (walls[floor][idx1].vertexType[0] == 2)
                                walls[floor][idx1].cuboid.planeVertices.RemoveAt(0);

                            // Here the corner is recomputed in the neighbour's own normal and
                            // direction rather than copied from this wall's points. After both
                            // inserts, the list begins with the (-normal, -direction) point, then
                            // the (+normal, +direction) point.
                            walls[floor][idx1].cuboid.planeVertices.Insert(0, new Vertex(p0.Coord + dist * walls[floor][idx1].normal + dist * walls[floor][idx1].direction));                                                    
                            walls[floor][idx1].cuboid.planeVertices.Insert(0, new Vertex(p0.Coord - dist * walls[floor][idx1].normal - dist * walls[floor][idx1].direction));
                            
                            walls[floor][idx1].vertexType[0] = 1;
                        }
                        else
                        {
                            // Same tail handling as the one-neighbour case: trim a three-point
                            // end, then append under four entries or overwrite the last two.
                            int cnt = walls[floor][idx1].cuboid.planeVertices.Count;

                            if (walls[floor][idx1].vertexType[1] == 2)
                            {
                                walls[floor][idx1].cuboid.planeVertices.RemoveAt(cnt - 1);
                                cnt--;
                            }                                                       
                            if (walls[floor][idx1].cuboid.planeVertices.Count < 4)
                            {
                                walls[floor][idx1].cuboid.planeVertices.Add(new Vertex(p0.Coord + dist * walls[floor][idx1].normal + dist * walls[floor][idx1].direction));                                
                                walls[floor][idx1].cuboid.planeVertices.Add(new Vertex(p0.Coord - dist * walls[floor][idx1].normal - dist * walls[floor][idx1].direction));
                            }
                            else
                            {
                                walls[floor][idx1].cuboid.planeVertices[cnt - 2] = new Vertex(p0.Coord + dist * walls[floor][idx1].normal + dist * walls[floor][idx1].direction);                                
                                walls[floor][idx1].cuboid.planeVertices[cnt - 1] = new Vertex(p0.Coord - dist * walls[floor][idx1].normal - dist * walls[floor][idx1].direction);
                            }

                            walls[floor][idx1].vertexType[1] = 1;
                        }
                    }
                    else
                    {
                        // One of slots 0 or 1 plus slot 2 gives this wall a two-point corner,
                        // using the same points as the one-neighbour case, and nothing is written
                        // into either neighbour's outline.
                        walls[floor][nw].vertexType[0] = 1;

                        int idx1, idx2, way1, way2;

                        if (ind0[0] == 1)
                        {
                            vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                            vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));

                            idx1 = ind0[3]; idx2 = ind0[5];
                            way1 = ind0[6]; way2 = ind0[8];
                        }
                        else
                        {
                            vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                            vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));

                            idx1 = ind0[4]; idx2 = ind0[5];
                            way1 = ind0[7]; way2 = ind0[8];
                        }

                        // Both neighbour ends are marked 3, so each of them later builds a
                        // three-point end there.
                        newed[idx1 * 2 + way1] = 3;
                        newed[idx2 * 2 + way2] = 3;
                    }
                }
                else if (left == 3 || newed[nw * 2] == 3)
                {
                    // Three neighbours, or a neighbour that demanded it, give the same three
                    // points as the slots 0 and 1 case, with no neighbour updates.
                    walls[floor][nw].vertexType[0] = 2;

                    vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    vertices.Add(new Vertex(p0));
                    vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));                                        
                }
                else if (left == 0)
                {
                    // Free end: both points lie dist behind p0 along the direction, squaring off
                    // and extending the wall. With the example values they are (-0.1,-0.1) and
                    // (-0.1,0.1).
                    walls[floor][nw].vertexType[0] = 3;

                    vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                }
            }

            // The end end mirrors the start, with the sign of direction and the point order
            // reversed.
            if (newed[nw * 2 + 1] == 1)
            {
                // Reuse reads the tail of the stored list: the last two points, plus the one
                // before them for a three-point end.
                int cnt = walls[floor][nw].cuboid.planeVertices.Count;

                if (walls[floor][nw].vertexType[1] == 2)
                    vertices.Add(walls[floor][nw].cuboid.planeVertices[cnt - 3]);

                vertices.Add(walls[floor][nw].cuboid.planeVertices[cnt - 2]);
                vertices.Add(walls[floor][nw].cuboid.planeVertices[cnt - 1]);                
            }
            else
            {
                if (right == 1 && newed[nw * 2 + 1] != 3)
                {
                    walls[floor][nw].vertexType[1] = 1;

                    if (ind1[0] == 1)
                    {
                        // With p1 at (5,0), normal (0,1), direction (1,0) and dist 0.1, slot 0
                        // gives (5.1,0.1) then (4.9,-0.1).
                        vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));                        
                        idx = ind1[3]; way = ind1[6];
                    }
                    else if (ind1[1] == 1)
                    {
                        vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));                        
                        idx = ind1[4]; way = ind1[7];
                    }
                    else
                    {
                        vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal));
                        vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal));                        
                        idx = ind1[5]; way = ind1[8];
                    }

                    // vertices.Count - 2 and vertices.Count - 1 are the two end points just added
                    // here, since the start points come first in the list.
                    if (way == 0)
                    {
                        newed[idx * 2] = 1;

                        if (walls[floor][idx].vertexType[0] == 2)
                            walls[floor][idx].cuboid.planeVertices.RemoveAt(0);
                        
                        // Fewer than four vertices means this end of the neighbour has no corners
                        // yet, so the two are inserted. Otherwise its first two entries are
                        // replaced in place, keeping any end corners it already holds.
                        if (walls[floor][idx].cuboid.planeVertices.Count < 4)
                        {
                            // The pair goes in reversed, so the neighbour's list begins with the
                            // last point added here.
                            walls[floor][idx].cuboid.planeVertices.Insert(0, new Vertex(vertices[vertices.Count - 2]));
                            walls[floor][idx].cuboid.planeVertices.Insert(0, new Vertex(vertices[vertices.Count - 1]));
                        }
                        else
                        {
                            walls[floor][idx].cuboid.planeVertices[0] = new Vertex(vertices[vertices.Count - 1]);                            
                            walls[floor][idx].cuboid.planeVertices[1] = new Vertex(vertices[vertices.Count - 2]);
                        }

                        walls[floor][idx].vertexType[0] = 1;
                    }
                    else
                    {
                        // Tail placement matches the start side and is also reversed: the last
                        // point added here goes first.
                        newed[idx * 2 + 1] = 1;

                        int cnt = walls[floor][idx].cuboid.planeVertices.Count;

                        if (walls[floor][idx].vertexType[1] == 2)
                        {
                            walls[floor][idx].cuboid.planeVertices.RemoveAt(cnt - 1);
                            cnt--;
                        }

                        if (walls[floor][idx].cuboid.planeVertices.Count < 4)
                        {                            
                            walls[floor][idx].cuboid.planeVertices.Add(new Vertex(vertices[vertices.Count - 1]));
                            walls[floor][idx].cuboid.planeVertices.Add(new Vertex(vertices[vertices.Count - 2]));                            
                        }
                        else
                        {                            
                            walls[floor][idx].cuboid.planeVertices[cnt - 2] = new Vertex(vertices[vertices.Count - 1]);
                            walls[floor][idx].cuboid.planeVertices[cnt - 1] = new Vertex(vertices[vertices.Count - 2]);
                        }

                        walls[floor][idx].vertexType[1] = 1;
                    }
                }
                else if (right == 2 && newed[nw * 2 + 1] != 3)
                {
                    // Neighbours in slots 0 and 1 at the far end give three points through p1. The
                    // slot 0 neighbour gets recomputed corner points, and the slot 1 neighbour's
                    // end is marked 3.
                    if (ind1[0] == 1 && ind1[1] == 1)
                    {
                        walls[floor][nw].vertexType[1] = 2;

                        vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        vertices.Add(new Vertex(p1));
                        vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));

                        int idx1, idx2, way1, way2;

                        idx1 = ind1[3]; idx2 = ind1[4];
                        way1 = ind1[6]; way2 = ind1[7];

                        newed[idx1 * 2 + way1] = 1;
                        newed[idx2 * 2 + way2] = 3;

                        if (way1 == 0)
                        {
                            if (walls[floor][idx1].vertexType[0] == 2)
                                walls[floor][idx1].cuboid.planeVertices.RemoveAt(0);

                            if (walls[floor][idx1].cuboid.planeVertices.Count < 4)
                            {
                                // On this side, start placement also checks for four entries and
                                // overwrites the first two when the neighbour already holds
                                // corners.
                                walls[floor][idx1].cuboid.planeVertices.Insert(0, new Vertex(p1.Coord + dist * walls[floor][idx1].normal - dist * walls[floor][idx1].direction));
                                walls[floor][idx1].cuboid.planeVertices.Insert(0, new Vertex(p1.Coord - dist * walls[floor][idx1].normal + dist * walls[floor][idx1].direction));
                            }
                            else
                            {
                                walls[floor][idx1].cuboid.planeVertices[0] = new Vertex(p1.Coord - dist * walls[floor][idx1].normal + dist * walls[floor][idx1].direction);
                                walls[floor][idx1].cuboid.planeVertices[1] = new Vertex(p1.Coord + dist * walls[floor][idx1].normal - dist * walls[floor][idx1].direction);
                            }

                            walls[floor][idx1].vertexType[0] = 1;
                        }
                        else
                        {
                            int cnt = walls[floor][idx1].cuboid.planeVertices.Count;

                            if (walls[floor][idx1].vertexType[1] == 2)
                            {
                                walls[floor][idx1].cuboid.planeVertices.RemoveAt(cnt - 1);
                                cnt--;
                            }
                            if (walls[floor][idx1].cuboid.planeVertices.Count < 4)
                            {
                                walls[floor][idx1].cuboid.planeVertices.Add(new Vertex(p1.Coord + dist * walls[floor][idx1].normal - dist * walls[floor][idx1].direction));
                                walls[floor][idx1].cuboid.planeVertices.Add(new Vertex(p1.Coord - dist * walls[floor][idx1].normal + dist * walls[floor][idx1].direction));
                            }
                            else
                            {
                                walls[floor][idx1].cuboid.planeVertices[cnt - 2] = new Vertex(p1.Coord + dist * walls[floor][idx1].normal - dist * walls[floor][idx1].direction);
                                walls[floor][idx1].cuboid.planeVertices[cnt - 1] = new Vertex(p1.Coord - dist * walls[floor][idx1].normal + dist * walls[floor][idx1].direction);
                            }

                            walls[floor][idx1].vertexType[1] = 1;
                        }
                    }
                    else
                    {
                        // A slot 2 neighbour alongside slot 0 or 1 gives a two-point corner. Both
                        // neighbour ends are flagged 3 for three-point handling.
                        walls[floor][nw].vertexType[1] = 1;

                        int idx1, idx2, way1, way2;

                        if (ind1[0] == 1)
                        {
                            vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                            vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));

                            idx1 = ind1[3]; idx2 = ind1[5];
                            way1 = ind1[6]; way2 = ind1[8];
                        }
                        else
                        {
                            vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                            vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));

                            idx1 = ind1[4]; idx2 = ind1[5];
                            way1 = ind1[7]; way2 = ind1[8];
                        }

                        newed[idx1 * 2 + way1] = 3;
                        newed[idx2 * 2 + way2] = 3;
                    }
                }
                else if (right == 3 || newed[nw * 2 + 1] == 3)
                {
                    // Three-point end through p1, ordered +normal side, then p1, then -normal
                    // side, which keeps the outline running the same way as the start.
                    walls[floor][nw].vertexType[1] = 2;

                    vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    vertices.Add(new Vertex(p1));
                    vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));                    
                }
                else if (right == 0)
                {
                    // Free end extended dist past p1. With p1 at (5,0) and the example values, the
                    // points are (5.1,0.1) then (5.1,-0.1).
                    walls[floor][nw].vertexType[1] = 3;

                    vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));            
                }
            }
            // Holds two or three points per end, so four to six points for a complete outline.
            return vertices;
        }

        /// <summary>
        /// Builds the rectangle for wall nw extended dist past both end points, in the same order
        /// RenewWall uses for two free ends, without reading or writing any neighbour state.
        /// </summary>
        public List<Vertex> NewWall(int floor, Vertex p0, Vertex p1, double dist, int nw)
        {
            List<Vertex> vertices = new List<Vertex>();

            //////////////  intersection points  ////////////////
            vertices.Add(new Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction)); ;
            vertices.Add(new Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
            // These set the control's own vertexType array, not the wall's vertexType.
            vertexType[0] = 1;
            vertices.Add(new Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
            vertices.Add(new Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
            vertexType[1] = 1;

            return vertices;
        }
    }
}
