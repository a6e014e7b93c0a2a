/*
 * Computes the footprint outline of one wall on a floor by offsetting its two end points by dist
 * along the wall's normal and direction, and shapes each end by how many other walls meet it
 * there. RenewWall reads a connection record for each end and picks a shape for that end. For a
 * single connection, or the first of a diagonal pair, it also writes the shared corner points into
 * the neighbour wall's stored planeVertices. The newed array is indexed by wall times two plus end
 * and carries decisions between calls: 1 means a neighbour already wrote this end's corners, and 3
 * means the end must be built as a three-point junction. The order in which walls are renewed
 * therefore decides which wall writes a shared corner and which one reads it. NewWall builds a
 * plain four-point outline with no neighbour handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tao.Platform.Windows;
using Tao.OpenGl;

using Emgu.CV;
using Emgu.CV.Structure;

using AutoDiff;
using System.Xml.Serialization;



namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Returns the outline of wall nw: the start-end points from the minus-normal side to the
        /// plus-normal side, then the far-end points from the plus side back to the minus side, so
        /// the list runs once around the footprint. ind0 and ind1 hold three flags, then three
        /// neighbour wall indices, then which end (0 or 1) of each neighbour meets here. They need
        /// nine entries when their flags are used. An end whose flag sum is outside 0..3 and whose
        /// newed entry is neither 1 nor 3 adds no points.
        /// </summary>
        public List<MyGeometry.Vertex> RenewWall(int floor, int type, int[] ind0, MyGeometry.Vertex p0, int[] ind1, MyGeometry.Vertex p1, double dist, int nw)
        {
            List<MyGeometry.Vertex> cuboid = new List<MyGeometry.Vertex>();
            // Flag sums count the walls meeting each end: 0 is a free end, 1 a simple joint, 2 or
            // 3 a junction.
            int sumc0 = ind0[0] + ind0[1] + ind0[2];
            int sumc1 = ind1[0] + ind1[1] + ind1[2];
            // These hold a neighbour's wall index and the end it meets at, but the roles swap from
            // branch to branch and between the two regions, so read each assignment rather than
            // trusting the name.
            int ionc0_1, ionc0_2, ionc1_1, ionc1_2;

            #region cons0
            // A neighbour already wrote these corners, so the stored points are reused as they
            // are: the first two, plus the junction point when the start is a three-point end.
            if (newed[nw * 2] == 1)
            {
                cuboid.Add(walls[floor][nw].cuboid.planeVertices[0]);
                cuboid.Add(walls[floor][nw].cuboid.planeVertices[1]);
                if (walls[floor][nw].vertexType[0] == 2)
                {
                    cuboid.Add(walls[floor][nw].cuboid.planeVertices[2]);
                }
            }
            else if (sumc0 == 1 && newed[nw * 2] != 3)
            {
                // A single connection gives a two-point end. ind0[0] and ind0[1] pick one of two
                // diagonal miters and ind0[2] picks a square cut, and the neighbour's index and
                // end come from the matching slots 3..5 and 6..8. Example: p0 at the origin,
                // normal (0,1), direction (1,0), dist 0.1 and ind0[0] set gives (0.1,-0.1) and
                // then (-0.1,0.1).
                walls[floor][nw].vertexType[0] = 1;
                if (ind0[0] == 1)
                {
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    ionc0_1 = ind0[3];
                    ionc0_2 = ind0[6];
                }
                else if (ind0[1] == 1)
                {
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    ionc0_1 = ind0[4];
                    ionc0_2 = ind0[7];
                }
                else
                {
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal));
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal));
                    ionc0_1 = ind0[5];
                    ionc0_2 = ind0[8];
                }

                // The neighbour meets at its start. Marking that end 1 makes the neighbour reuse
                // these exact points later instead of computing its own.
                if (ionc0_2 == 0)
                {
                    newed[ionc0_1 * 2] = 1;
                    // A three-point start is cut to two by dropping its first point, so indices 0
                    // and 1 then hold the pair being replaced.
                    if (walls[floor][ionc0_1].vertexType[0] == 2)
                    {
                        walls[floor][ionc0_1].cuboid.planeVertices.RemoveAt(0);
                    }
                    // Whatever the selector, the neighbour gets the pair reversed, cuboid[1] then
                    // cuboid[0], because its outline crosses the shared corner in the opposite
                    // direction. The two inserts at index 0 leave the same order that the
                    // overwrite writes.
                    if (ind0[0] == 1)
                    {
                        if (walls[floor][ionc0_1].cuboid.planeVertices.Count == 0)
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(cuboid[0]));
                            walls[floor][ionc0_1].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(cuboid[1]));
                        }
                        else
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices[0] = new MyGeometry.Vertex(cuboid[1]);
                            walls[floor][ionc0_1].cuboid.planeVertices[1] = new MyGeometry.Vertex(cuboid[0]);
                        }
                    }
                    else
                    {
                        if (walls[floor][ionc0_1].cuboid.planeVertices.Count == 0)
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(cuboid[0]));
                            walls[floor][ionc0_1].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(cuboid[1]));
                        }
                        else
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices[0] = new MyGeometry.Vertex(cuboid[1]);
                            walls[floor][ionc0_1].cuboid.planeVertices[1] = new MyGeometry.Vertex(cuboid[0]);
                        }
                    }
                    // Records a two-point start, so a later reuse of this end copies two points,
                    // not three.
                    walls[floor][ionc0_1].vertexType[0] = 1;
                }
                else
                {
                    // The neighbour meets at its far end, so the same exchange acts on the last
                    // pair of its outline.
                    newed[ionc0_1 * 2 + 1] = 1;
                    int count = walls[floor][ionc0_1].cuboid.planeVertices.Count;
                    if (walls[floor][ionc0_1].vertexType[1] == 2)
                    {
                        walls[floor][ionc0_1].cuboid.planeVertices.RemoveAt(count - 1);
                        count--;
                    }
                    // Fewer than four points, counted after any removal, is taken to mean the far
                    // pair is absent, so it is appended. Otherwise the last two slots are
                    // overwritten using the reduced count.
                    if (walls[floor][ionc0_1].cuboid.planeVertices.Count < 4)
                    {
                        walls[floor][ionc0_1].cuboid.planeVertices.Add(new MyGeometry.Vertex(cuboid[1]));
                        walls[floor][ionc0_1].cuboid.planeVertices.Add(new MyGeometry.Vertex(cuboid[0]));
                    }
                    else
                    {
                        walls[floor][ionc0_1].cuboid.planeVertices[count - 2] = new MyGeometry.Vertex(cuboid[1]);
                        walls[floor][ionc0_1].cuboid.planeVertices[count - 1] = new MyGeometry.Vertex(cuboid[0]);
                    }
                    walls[floor][ionc0_1].vertexType[1] = 1;
                }

            }
            else if (sumc0 == 2 && newed[nw * 2] != 3)
            {
                // Both diagonal flags set make a three-point junction: minus side, p0 itself, plus
                // side. The first neighbour (slots 3 and 6) has its corner written now and is
                // marked 1. The second (slots 4 and 7) is marked 3, so it builds its own
                // three-point end when it is renewed.
                if (ind0[0] == 1 && ind0[1] == 1)
                {
                    walls[floor][nw].vertexType[0] = 2;
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    cuboid.Add(new MyGeometry.Vertex(p0));
                    cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    ionc0_1 = ind0[3];
                    ionc1_2 = ind0[4];
                    ionc0_2 = ind0[6];
                    ionc1_1 = ind0[7];

                    // The newed slot is neighbour times two plus its end. For example, neighbour 5
                    // meeting at end 1 uses slot 11.
                    newed[ionc0_1 * 2 + ionc0_2] = 1;
                    newed[ionc1_2 * 2 + ionc1_1] = 3;

                    if (ionc0_2 == 0)
                    {
                        if (walls[floor][ionc0_1].vertexType[0] == 2)
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices.RemoveAt(0);
                        }
                        if (walls[floor][ionc0_1].cuboid.planeVertices.Count == 0)
                        {
                            // These points are built in the neighbour's own frame, offset
                            // diagonally from p0. Example: p0 at the origin, neighbour normal
                            // (1,0), direction (0,1), dist 0.1 leaves the list as (-0.1,-0.1) then
                            // (0.1,0.1), the same order the overwrite writes.
                            walls[floor][ionc0_1].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(p0.Coord + dist * walls[floor][ionc0_1].normal + dist * walls[floor][ionc0_1].direction));
                            walls[floor][ionc0_1].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(p0.Coord - dist * walls[floor][ionc0_1].normal - dist * walls[floor][ionc0_1].direction));
                        }
                        else
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices[0] = new MyGeometry.Vertex(p0.Coord - dist * walls[floor][ionc0_1].normal - dist * walls[floor][ionc0_1].direction);
                            walls[floor][ionc0_1].cuboid.planeVertices[1] = new MyGeometry.Vertex(p0.Coord + dist * walls[floor][ionc0_1].normal + dist * walls[floor][ionc0_1].direction);
                        }
                        walls[floor][ionc0_1].vertexType[0] = 1;
                    }
                    else
                    {
                        // For the neighbour's far end the pair goes plus side first, then minus
                        // side, the reverse of the start-end order, which matches how its outline
                        // runs.
                        int count = walls[floor][ionc0_1].cuboid.planeVertices.Count;
                        if (walls[floor][ionc0_1].vertexType[1] == 2)
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices.RemoveAt(count - 1);
                            count--;
                        }
                        if (walls[floor][ionc0_1].cuboid.planeVertices.Count < 4)
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][ionc0_1].normal + dist * walls[floor][ionc0_1].direction));
                            walls[floor][ionc0_1].cuboid.planeVertices.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][ionc0_1].normal - dist * walls[floor][ionc0_1].direction));
                        }
                        else
                        {
                            walls[floor][ionc0_1].cuboid.planeVertices[count - 2] = new MyGeometry.Vertex(p0.Coord + dist * walls[floor][ionc0_1].normal + dist * walls[floor][ionc0_1].direction);
                            walls[floor][ionc0_1].cuboid.planeVertices[count - 1] = new MyGeometry.Vertex(p0.Coord - dist * walls[floor][ionc0_1].normal - dist * walls[floor][ionc0_1].direction);
                        }
                        walls[floor][ionc0_1].vertexType[1] = 1;
                    }
                }
                else
                {
                    // Two connections where one is the square-cut flag give a two-point mitered
                    // end. Both neighbours, the diagonal one and the one in slots 5 and 8, are
                    // marked 3, and no neighbour points are written here.
                    walls[floor][nw].vertexType[0] = 1;
                    if (ind0[0] == 1)
                    {
                        cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        ionc0_1 = ind0[3];
                        ionc1_2 = ind0[5];
                        ionc0_2 = ind0[6];
                        ionc1_1 = ind0[8];
                    }
                    else
                    {
                        cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        ionc0_1 = ind0[4];
                        ionc1_2 = ind0[5];
                        ionc0_2 = ind0[7];
                        ionc1_1 = ind0[8];
                    }
                    newed[ionc0_1 * 2 + ionc0_2] = 3;
                    newed[ionc1_2 * 2 + ionc1_1] = 3;
                }
            }
            else if (sumc0 == 3 || newed[nw * 2] == 3)
            {
                // Three connections, or an end forced to be a junction by an earlier wall, give
                // three points with p0 in the middle. A flag sum of 1 or 2 lands here too when
                // newed is 3, because those branches skip the value 3.
                walls[floor][nw].vertexType[0] = 2;
                cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                cuboid.Add(new MyGeometry.Vertex(p0));
                cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
            }
            else if (sumc0 == 0)
            {
                // A free end pushes both points back by dist along direction, so the wall extends
                // past p0. With the example frame the points are (-0.1,-0.1) and (-0.1,0.1).
                walls[floor][nw].vertexType[0] = 3;
                cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
            }
            #endregion

            #region cons1
            // The far end mirrors the start with the normal sign flipped, so its points run from
            // the plus side to the minus side and close the loop. A stored reuse takes the last
            // two points, or the last three for a three-point end.
            if (newed[nw * 2 + 1] == 1)
            {
                int count = walls[floor][nw].cuboid.planeVertices.Count;
                if (walls[floor][nw].vertexType[1] == 2)
                {
                    cuboid.Add(walls[floor][nw].cuboid.planeVertices[count - 3]);
                }
                cuboid.Add(walls[floor][nw].cuboid.planeVertices[count - 2]);
                cuboid.Add(walls[floor][nw].cuboid.planeVertices[count - 1]);
            }
            else if (sumc1 == 1 && newed[nw * 2 + 1] != 3)
            {
                // With p1 at the origin and the example frame, ind1[0] gives (0.1,0.1) then
                // (-0.1,-0.1), ind1[1] gives (-0.1,0.1) then (0.1,-0.1), and ind1[2] gives (0,0.1)
                // then (0,-0.1).
                walls[floor][nw].vertexType[1] = 1;
                if (ind1[0] == 1)
                {
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    ionc1_2 = ind1[3];
                    ionc1_1 = ind1[6];
                }
                else if (ind1[1] == 1)
                {
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                    ionc1_2 = ind1[4];
                    ionc1_1 = ind1[7];
                }
                else
                {
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal));
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal));
                    ionc1_2 = ind1[5];
                    ionc1_1 = ind1[8];
                }

                // The neighbour pair is taken from the last two points just added, and the newest
                // point goes first.
                if (ionc1_1 == 0)
                {
                    newed[ionc1_2 * 2] = 1;
                    if (walls[floor][ionc1_2].vertexType[0] == 2)
                    {
                        walls[floor][ionc1_2].cuboid.planeVertices.RemoveAt(0);
                    }
                    // Here a neighbour start with fewer than four points gets the pair inserted at
                    // the front rather than overwritten. The start-end region instead tests for an
                    // empty list.
                    if (walls[floor][ionc1_2].cuboid.planeVertices.Count < 4)
                    {
                        walls[floor][ionc1_2].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(cuboid[cuboid.Count - 2]));
                        walls[floor][ionc1_2].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(cuboid[cuboid.Count - 1]));
                    }
                    else
                    {
                        walls[floor][ionc1_2].cuboid.planeVertices[0] = new MyGeometry.Vertex(cuboid[cuboid.Count - 1]);
                        walls[floor][ionc1_2].cuboid.planeVertices[1] = new MyGeometry.Vertex(cuboid[cuboid.Count - 2]);
                    }
                    walls[floor][ionc1_2].vertexType[0] = 1;
                }
                else
                {
                    // The neighbour meets at its far end. Its last pair is appended or replaced,
                    // using the count after any removed junction point.
                    newed[ionc1_2 * 2 + 1] = 1;
                    int count = walls[floor][ionc1_2].cuboid.planeVertices.Count;
                    if (walls[floor][ionc1_2].vertexType[1] == 2)
                    {
                        walls[floor][ionc1_2].cuboid.planeVertices.RemoveAt(count - 1);
                        count--;
                    }

                    if (walls[floor][ionc1_2].cuboid.planeVertices.Count < 4)
                    {
                        walls[floor][ionc1_2].cuboid.planeVertices.Add(new MyGeometry.Vertex(cuboid[cuboid.Count - 1]));
                        walls[floor][ionc1_2].cuboid.planeVertices.Add(new MyGeometry.Vertex(cuboid[cuboid.Count - 2]));
                    }
                    else
                    {
                        walls[floor][ionc1_2].cuboid.planeVertices[count - 2] = new MyGeometry.Vertex(cuboid[cuboid.Count - 1]);
                        walls[floor][ionc1_2].cuboid.planeVertices[count - 1] = new MyGeometry.Vertex(cuboid[cuboid.Count - 2]);
                    }
                    walls[floor][ionc1_2].vertexType[1] = 1;
                }
            }
            else if (sumc1 == 2 && newed[nw * 2 + 1] != 3)
            {
                // Both diagonal flags set make a three-point junction at p1. The neighbour in
                // slots 3 and 6 is written now and marked 1, and the one in slots 4 and 7 is
                // marked 3.
                if (ind1[0] == 1 && ind1[1] == 1)
                {
                    walls[floor][nw].vertexType[1] = 2;
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    cuboid.Add(new MyGeometry.Vertex(p1));
                    cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                    ionc1_2 = ind1[3];
                    ionc0_2 = ind1[4];
                    ionc1_1 = ind1[6];
                    ionc0_1 = ind1[7];

                    newed[ionc1_2 * 2 + ionc1_1] = 1;
                    newed[ionc0_2 * 2 + ionc0_1] = 3;

                    if (ionc1_1 == 0)
                    {
                        if (walls[floor][ionc1_2].vertexType[0] == 2)
                        {
                            walls[floor][ionc1_2].cuboid.planeVertices.RemoveAt(0);
                        }
                        if (walls[floor][ionc1_2].cuboid.planeVertices.Count == 0)
                        {
                            // Built in the neighbour's frame. Example: p1 at the origin, neighbour
                            // normal (1,0), direction (0,1), dist 0.1 leaves (-0.1,0.1) then
                            // (0.1,-0.1) at the front.
                            walls[floor][ionc1_2].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(p1.Coord + dist * walls[floor][ionc1_2].normal - dist * walls[floor][ionc1_2].direction));
                            walls[floor][ionc1_2].cuboid.planeVertices.Insert(0, new MyGeometry.Vertex(p1.Coord - dist * walls[floor][ionc1_2].normal + dist * walls[floor][ionc1_2].direction));
                        }
                        else
                        {
                            walls[floor][ionc1_2].cuboid.planeVertices[0] = new MyGeometry.Vertex(p1.Coord - dist * walls[floor][ionc1_2].normal + dist * walls[floor][ionc1_2].direction);
                            walls[floor][ionc1_2].cuboid.planeVertices[1] = new MyGeometry.Vertex(p1.Coord + dist * walls[floor][ionc1_2].normal - dist * walls[floor][ionc1_2].direction);
                        }
                        walls[floor][ionc1_2].vertexType[0] = 1;
                    }
                    else
                    {
                        int count = walls[floor][ionc1_2].cuboid.planeVertices.Count;
                        if (walls[floor][ionc1_2].vertexType[1] == 2)
                        {
                            walls[floor][ionc1_2].cuboid.planeVertices.RemoveAt(count - 1);
                            count--;
                        }
                        if (walls[floor][ionc1_2].cuboid.planeVertices.Count < 4)
                        {
                            walls[floor][ionc1_2].cuboid.planeVertices.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][ionc1_2].normal - dist * walls[floor][ionc1_2].direction));
                            walls[floor][ionc1_2].cuboid.planeVertices.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][ionc1_2].normal + dist * walls[floor][ionc1_2].direction));
                        }
                        else
                        {
                            walls[floor][ionc1_2].cuboid.planeVertices[count - 2] = new MyGeometry.Vertex(p1.Coord + dist * walls[floor][ionc1_2].normal - dist * walls[floor][ionc1_2].direction);
                            walls[floor][ionc1_2].cuboid.planeVertices[count - 1] = new MyGeometry.Vertex(p1.Coord - dist * walls[floor][ionc1_2].normal + dist * walls[floor][ionc1_2].direction);
                        }

                        walls[floor][ionc1_2].vertexType[1] = 1;
                    }
                }
                else
                {
                    // A square cut plus one diagonal gives a two-point end. Both neighbours are
                    // marked 3 so they later build junction ends.
                    walls[floor][nw].vertexType[1] = 1;
                    if (ind1[0] == 1)
                    {
                        cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        ionc1_2 = ind1[3];
                        ionc0_2 = ind1[5];
                        ionc1_1 = ind1[6];
                        ionc0_1 = ind1[8];
                    }
                    else
                    {
                        cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                        cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                        ionc1_2 = ind1[4];
                        ionc0_2 = ind1[5];
                        ionc1_1 = ind1[7];
                        ionc0_1 = ind1[8];
                    }
                    newed[ionc1_2 * 2 + ionc1_1] = 3;
                    newed[ionc0_2 * 2 + ionc0_1] = 3;
                }
            }
            else if (sumc1 == 3 || newed[nw * 2 + 1] == 3)
            {
                // A three-point end with p1 in the middle. It runs plus side, p1, minus side,
                // keeping the loop direction.
                walls[floor][nw].vertexType[1] = 2;
                cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
                cuboid.Add(new MyGeometry.Vertex(p1));
                cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
            }
            else if (sumc1 == 0)
            {
                // A free far end extends past p1 by dist. With the example frame the points are
                // (0.1,0.1) and (0.1,-0.1).
                walls[floor][nw].vertexType[1] = 3;
                cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
                cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
            }
            #endregion

            // Holds two or three points per end, usually four to six in all. An end whose flag sum
            // is out of range contributes none.
            return cuboid;
        }

        /// <summary>
        /// Builds a four-point outline with both ends pushed out by dist past p0 and p1, in the
        /// same point order as RenewWall. It leaves newed and all neighbour walls untouched. The
        /// vertexType entries it sets belong to this control's own vertexType field, not to
        /// walls[floor][nw].
        /// </summary>
        public List<MyGeometry.Vertex> NewWall(int floor, MyGeometry.Vertex p0, MyGeometry.Vertex p1, double dist, int nw)
        {
            List<MyGeometry.Vertex> cuboid = new List<MyGeometry.Vertex>();

            // Start pair, minus-normal side first, both set back by dist along direction.
            cuboid.Add(new MyGeometry.Vertex(p0.Coord - dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
            cuboid.Add(new MyGeometry.Vertex(p0.Coord + dist * walls[floor][nw].normal - dist * walls[floor][nw].direction));
            vertexType[0] = 1;

            // Far pair, plus-normal side first, both pushed forward by dist, so the four points
            // close the loop around the wall.
            cuboid.Add(new MyGeometry.Vertex(p1.Coord + dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
            cuboid.Add(new MyGeometry.Vertex(p1.Coord - dist * walls[floor][nw].normal + dist * walls[floor][nw].direction));
            vertexType[1] = 1;

            return cuboid;
        }
    }
}
