/*
 * Draws the floor-plan editor's content with immediate-mode OpenGL and tests whether two rooms
 * touch. DrawInit paints the 2D view from per-floor lists held on the control: boundary loops,
 * room polygons, black, blue and red arrow segments, graph boxes labelled with room names, and
 * clipped polygons. DrawWall draws one wall, door or picked cast in 3D, choosing the part by its
 * label and using narrowed depth ranges so later layers win over coplanar faces. Each drawing
 * method sets polygon mode, blending or depth range for its own pass and puts them back before
 * returning. InitBorder builds the flat reference plane XYPlane, and ConnectedRoom compares room
 * outlines and centers taken from recRooms.
 */
using System;
using System.Collections.Generic;
using ClipperLib;
using System.Windows.Forms;
using Tao.OpenGl;
using MyGeometry;
using System.Drawing.Imaging;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SmartLayout
{
    /// <summary>
    /// main control for showing 3D result, now also include all the interface drawing
    /// </summary>
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// graph information for showing graph
        /// </summary>
        public class Graph
        {
            /// <summary>
            /// Box midpoint, used by DrawInit as the anchor for the room name printed inside the
            /// box.
            /// </summary>
            public Vector2d center;
            /// <summary>
            /// Corner list drawn as one polygon by DrawInit; the array always has four slots.
            /// </summary>
            public Vector2d[] vertices = new Vector2d[4];
            /// <summary>
            /// Builds center with new Vector2d(center) but stores the vertex elements as given; an
            /// input array longer than four throws IndexOutOfRangeException, and a shorter one
            /// leaves the last slots at their default.
            /// </summary>
            public Graph(Vector2d center, Vector2d[] vertices)
            {
                this.center = new Vector2d(center);
                for (int i = 0; i < vertices.Length; i++)
                {
                    this.vertices[i] = vertices[i];
                }
            }
        }

        /// <summary>
        /// this function draws the contents of all the basic elements selected
        /// </summary>
        private void DrawInit()
        {
            // Reused anchor for every text label printed below.
            Vector2d tempPoint;

            // Each floor boundary is a closed loop: the modulo on j + 1 joins the last point back
            // to the first, so a loop of 4 points draws segments 0-1, 1-2, 2-3 and 3-0.
            for (int i = 0; i < drawBounds.Count; i++)
            {
                Gl.glLineWidth(6.0f);
                Gl.glColor4ub(143, 188, 143, 255);
                for (int j = 0; j < drawBounds[i].Count; j++)
                {
                    Gl.glBegin(Gl.GL_LINES);
                    Gl.glVertex2d(drawBounds[i][j].x, drawBounds[i][j].y);
                    Gl.glVertex2d(drawBounds[i][(j + 1) % drawBounds[i].Count].x, drawBounds[i][(j + 1) % drawBounds[i].Count].y);
                    Gl.glEnd();
                }
            }
            // Room outlines are drawn only while the walls list is null or empty; once walls
            // exist, only the names below are printed for the rooms.
            if (walls == null || walls.Count == 0)
            {
                // Line polygon mode turns each GL_POLYGON into its outline; the FILL reset
                // afterwards keeps later passes filled.
                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
                Gl.glLineWidth(2.0f);
                for (int k = 0; k < recRooms.Count; k++)
                {
                    for (int i = 0; i < recRooms[k].Count; i++)
                    {
                        Gl.glColor3f(0.0f, 0.0f, 0.0f);
                        Gl.glBegin(Gl.GL_POLYGON);
                        for (int j = 0; j < recRooms[k][i].vertex.Count; j++)
                        {
                            Gl.glVertex2d(recRooms[k][i].vertex[j].x, recRooms[k][i].vertex[j].y);
                        }
                        Gl.glEnd();
                    }
                }
                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            }
            /**********print the function name of each room**********/
            for (int k = 0; k < drawBounds.Count; k++)
            {
                // The outer loop runs over drawBounds.Count but indexes recRooms[k], so recRooms
                // must hold at least one room list per boundary.
                for (int i = 0; i < recRooms[k].Count; i++)
                {
                    // Shifts the label 0.05 left of the room center so the text starts near the
                    // middle.
                    tempPoint = new Vector2d(recRooms[k][i].center - new Vector2d(0.05, 0.0));
                    Print2DText(tempPoint, recRooms[k][i].name);
                }
            }
            //draw all the arrows
            if (arrows != null && arrows.Count > 0)
            {
                Gl.glLineWidth(1.5f);
                for (int k = 0; k < arrows.Count; k++)
                {
                    // Arrow lists store segments as consecutive point pairs, so i steps by 2 and
                    // each count must be even: points 0 and 1 form the first segment, 2 and 3 the
                    // second.
                    for (int i = 0; i < arrows[k].Count; i += 2)
                    {
                        Gl.glColor3f(0.0f, 0.0f, 0.0f);
                        Gl.glBegin(Gl.GL_LINES);
                        Gl.glVertex2d(arrows[k][i].x, arrows[k][i].y);
                        Gl.glVertex2d(arrows[k][i + 1].x, arrows[k][i + 1].y);
                        Gl.glEnd();
                    }
                }
            }
            // Blue segments come from newArrows; missArrows are drawn in red inside the same
            // block, so they appear only when newArrows is non-empty.
            if (newArrows != null && newArrows.Count > 0)
            {
                Gl.glLineWidth(1.5f);
                for (int k = 0; k < newArrows.Count; k++)
                {
                    for (int i = 0; i < newArrows[k].Count; i += 2)
                    {
                        Gl.glColor3f(0.0f, 0.0f, 1.0f);
                        Gl.glBegin(Gl.GL_LINES);
                        Gl.glVertex2d(newArrows[k][i].x, newArrows[k][i].y);
                        Gl.glVertex2d(newArrows[k][i + 1].x, newArrows[k][i + 1].y);
                        Gl.glEnd();
                    }
                }
                for (int k = 0; k < missArrows.Count; k++)
                {
                    for (int i = 0; i < missArrows[k].Count; i += 2)
                    {
                        Gl.glColor3f(1.0f, 0.0f, 0.0f);
                        Gl.glBegin(Gl.GL_LINES);
                        Gl.glVertex2d(missArrows[k][i].x, missArrows[k][i].y);
                        Gl.glVertex2d(missArrows[k][i + 1].x, missArrows[k][i + 1].y);
                        Gl.glEnd();
                    }
                }
            }
            //draw the room boxes of the graph
            if (graph != null && graph.Count > 0)
            {
                // Boxes are first filled white, covering whatever was drawn beneath them, then
                // outlined in black by the second pass.
                Gl.glLineWidth(2f);
                for (int k = 0; k < graph.Count; k++)
                {
                    for (int i = 0; i < graph[k].Count; i++)
                    {
                        Gl.glColor3f(1.0f, 1.0f, 1.0f);
                        Gl.glBegin(Gl.GL_POLYGON);
                        for (int j = 0; j < graph[k][i].vertices.Length; j++)
                        {
                            Gl.glVertex2d(graph[k][i].vertices[j].x, graph[k][i].vertices[j].y);
                        }
                        Gl.glEnd();
                    }
                }
                // Second pass over the same boxes in line mode draws black borders over the white
                // fill and prints each name.
                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
                for (int k = 0; k < graph.Count; k++)
                {
                    for (int i = 0; i < graph[k].Count; i++)
                    {
                        Gl.glColor3f(0.0f, 0.0f, 0.0f);
                        Gl.glBegin(Gl.GL_POLYGON);
                        for (int j = 0; j < graph[k][i].vertices.Length; j++)
                        {
                            Gl.glVertex2d(graph[k][i].vertices[j].x, graph[k][i].vertices[j].y);
                        }
                        Gl.glEnd();
                        //print functional room type
                        tempPoint = new Vector2d(graph[k][i].center - new Vector2d(1.0, 0.0) * recRooms[k][i].name.Length / 2.0 * 0.01);
                        Print2DText(tempPoint, recRooms[k][i].name);

                    }
                }


                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            }
            // clipPolys hold ClipperLib integer points; dividing by 100 maps them back to drawing
            // units, so X = 250 draws at 2.5.
            if (clipPolys.Count > 0)
            {
                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
                Gl.glLineWidth(2.0f);
                for (int i = 0; i < clipPolys.Count; i++)
                {
                    Gl.glColor3f(1.0f, 0.0f, 0.0f);
                    // GL_LINES with two vertices per edge closes each polygon through the modulo,
                    // so the line polygon mode set above does not affect these segments.
                    Gl.glBegin(Gl.GL_LINES);
                    for (int j = 0; j < clipPolys[i].Count; j++)
                    {
                        Gl.glVertex2d(clipPolys[i][j].X / 100.0, clipPolys[i][j].Y / 100.0);
                        Gl.glVertex2d(clipPolys[i][(j + 1) % clipPolys[i].Count].X / 100.0, clipPolys[i][(j + 1) % clipPolys[i].Count].Y / 100.0);
                    }
                    Gl.glEnd();
                }
                Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            }
        }

        /// <summary>
        /// draw wall or door model
        /// </summary>
        /// <param name="floor">floor number</param>
        /// <param name="label">1: wall border, 2: wall, 3: door, 4: picked cast</param>
        /// <param name="cast">index of the picked cast in walls[floor][ind].casts (label 4)</param>
        //draw 3D model
        private void DrawWall(int label, int floor, int ind, int cast, int color)
        {
            // Fixed color used for every wall face when the caller passes a nonzero color, in
            // place of the face's own color.
            float[] randColor = new float[4] { 0.8f, 1.0f, 0.6f, 0.8f };
            MyGeometry.Plane pla;
            // Fixed to true, so the else branch runs: depth testing on with LEQUAL, which lets a
            // fragment at equal depth still pass.
            bool depthTest = true;

            Gl.glShadeModel(Gl.GL_SMOOTH);
            if (!depthTest)
            {
                Gl.glDisable(Gl.GL_DEPTH_TEST);
            }
            else
            {
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glDepthFunc(Gl.GL_LEQUAL);
            }
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);//修改为好的模式！！！

            // Culling off so both sides of each face show; blending with source alpha makes the
            // alpha values below translucent.
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);

            // Default color for the label 1 wall faces: light blue at alpha 50 of 255, about 20
            // percent opaque.
            Gl.glColor4ub(173, 216, 230, 50);
            if (label == 1)
            {
                //draw wall border
                for (int i = 0; i < walls[floor][ind].cuboid.planes.Count; i++)
                {
                    pla = walls[floor][ind].cuboid.planes[i];
                    Gl.glBegin(Gl.GL_POLYGON);
                    for (int j = 0; j < pla.vertices.Count; j++)
                    {
                        Gl.glVertex3d(pla.vertices[j].Coord.x, pla.vertices[j].Coord.y, pla.vertices[j].Coord.z);
                    }
                    Gl.glEnd();
                }
                // Casts are optional for label 1 and skipped when null, while label 4 indexes
                // casts directly and needs them present.
                if (walls[floor][ind].casts != null)
                {
                    int vertexCount = 4;
                    // Narrowing the depth range maps every depth slightly nearer: a fragment at
                    // 0.5 lands at about 0.49995, so grey cast fills coplanar with the wall faces
                    // pass LEQUAL and show on top. The full range is restored right after.
                    Gl.glDepthRange(0.0, 0.9998999834060669);
                    for (int i = 0; i < walls[floor][ind].casts.Count; i++)
                    {

                        pla = walls[floor][ind].casts[i];
                        Gl.glColor4ub(211, 211, 211, 255);
                        Gl.glBegin(Gl.GL_POLYGON);
                        for (int j = 0; j < pla.vertices.Count; j++)
                        {
                            Gl.glVertex3d(pla.vertices[j].Coord.x, pla.vertices[j].Coord.y,
                                          pla.vertices[j].Coord.z);
                        }
                        Gl.glEnd();
                    }
                    Gl.glDepthRange(0.0, 1.0);

                    int offset = 4;

                    // Outlines use a still narrower range, 0.9998, so they draw over the cast
                    // fills at the same place.
                    Gl.glDepthRange(0.0, 0.9998000264167786);
                    for (int i = 0; i < walls[floor][ind].casts.Count; i++)
                    {
                        pla = walls[floor][ind].casts[i];
                        Gl.glLineWidth(1.0f);
                        Gl.glBegin(Gl.GL_LINES);
                        Gl.glColor4f(0, 0, 0, 1);
                        // Only the first four vertices are outlined, with the wrap at offset 4
                        // joining vertex 3 back to 0, so each cast needs at least four vertices.
                        for (int j = 0; j < vertexCount; j++)
                        {
                            Gl.glVertex3d(pla.vertices[j].Coord.x, pla.vertices[j].Coord.y,
                                          pla.vertices[j].Coord.z);
                            Gl.glVertex3d(pla.vertices[(j + 1) % offset].Coord.x,
                                          pla.vertices[(j + 1) % offset].Coord.y,
                                          pla.vertices[(j + 1) % offset].Coord.z);
                        }
                        Gl.glEnd();
                    }
                    Gl.glDepthRange(0.0, 1.0);

                }
            }
            else if (label == 2)
            {
                //draw wall
                for (int i = 0; i < walls[floor][ind].cuboid.planes.Count; i++)
                {
                    pla = walls[floor][ind].cuboid.planes[i];
                    // Color 0 takes the per-face RGBA stored on the plane.
                    if (color == 0)
                    {
                        Gl.glColor4f(pla.color[0], pla.color[1], pla.color[2], pla.color[3]);
                    }
                    else
                    {
                        Gl.glColor4f(randColor[0], randColor[1], randColor[2], randColor[3]);
                    }
                    Gl.glBegin(Gl.GL_POLYGON);
                    for (int j = 0; j < pla.vertices.Count; j++)
                    {
                        Gl.glVertex3d(pla.vertices[j].Coord.x, pla.vertices[j].Coord.y, pla.vertices[j].Coord.z);
                    }
                    Gl.glEnd();

                }
            }
            else if (label == 3)
            {
                //draw door
                Gl.glDepthRange(0.0, 0.9997000098228455);
                // Doors use depth range 0.9997, nearer than the cast fills and outlines, so a door
                // coplanar with its wall stays visible.
                for (int i = 0; i < doors[floor][ind].cuboid.planes.Count; i++)
                {
                    pla = doors[floor][ind].cuboid.planes[i];
                    // Doors with positive elevation get pale turquoise, others pale yellow, both
                    // at alpha 200.
                    if (doors[floor][ind].elevation > 0)
                    {
                        Gl.glColor4ub(175, 238, 238, 200);
                    }
                    else
                    {
                        Gl.glColor4ub(238, 232, 170, 200);
                    }
                    Gl.glBegin(Gl.GL_POLYGON);
                    for (int j = 0; j < pla.vertices.Count; j++)
                    {
                        Gl.glVertex3d(pla.vertices[j].Coord.x, pla.vertices[j].Coord.y, pla.vertices[j].Coord.z);
                    }
                    Gl.glEnd();
                }
                Gl.glDepthRange(0.0, 1.0);
            }
            else if (label == 4)
            {
                //draw picked cast, in front of the grey casts
                pla = walls[floor][ind].casts[cast];
                // The picked cast shares the 0.9997 range, placing it ahead of the grey cast fills
                // at 0.9999 and outlines at 0.9998; cast must be a valid index into that wall's
                // casts.
                Gl.glDepthRange(0.0, 0.9997000098228455);
                Gl.glColor4ub(255, 140, 0, 255);
                Gl.glBegin(Gl.GL_POLYGON);
                for (int j = 0; j < pla.vertices.Count; j++)
                {
                    Gl.glVertex3d(pla.vertices[j].Coord.x, pla.vertices[j].Coord.y, pla.vertices[j].Coord.z);
                }
                Gl.glEnd();
                Gl.glDepthRange(0.0, 1.0);
            }

            // Restores the state the rest of the scene expects: blend off, culling and depth
            // testing on.
            Gl.glDisable(Gl.GL_BLEND);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LEQUAL);
        }

        /// <summary>
        /// draw texture (now not used)
        /// </summary>
        private void DrawTexture()
        {
            // Puts each wall's, cast's and door's texture on one quad; for walls and doors only
            // cuboid face planes[3] is textured.
            Gl.glEnable(Gl.GL_BLEND);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_NORMALIZE);
            Plane pla;

            // Works on activeFloor only and needs walls[activeFloor] and doors[activeFloor]
            // present, with casts non-null on each wall.
            for (int i = 0; i < walls[activeFloor].Count; i++)
            {
                // Texturing is enabled per quad and disabled right after, so drawing between quads
                // stays untextured.
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, walls[activeFloor][i].texture);
                // White vertex color lets the texture colors show unchanged under OpenGL's default
                // modulate mode.
                Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
                Gl.glBegin(Gl.GL_QUADS);
                pla = walls[activeFloor][i].cuboid.planes[3];
                // Texture corners run (1,1), (0,1), (0,0), (1,0) against vertices 0 to 3, so each
                // plane needs at least four vertices in that order.
                Gl.glTexCoord2d(1, 1);
                Gl.glVertex3d(pla.vertices[0].Coord.x, pla.vertices[0].Coord.y, pla.vertices[0].Coord.z);
                Gl.glTexCoord2d(0, 1);
                Gl.glVertex3d(pla.vertices[1].Coord.x, pla.vertices[1].Coord.y, pla.vertices[1].Coord.z);
                Gl.glTexCoord2d(0, 0);
                Gl.glVertex3d(pla.vertices[2].Coord.x, pla.vertices[2].Coord.y, pla.vertices[2].Coord.z);
                Gl.glTexCoord2d(1, 0);
                Gl.glVertex3d(pla.vertices[3].Coord.x, pla.vertices[3].Coord.y, pla.vertices[3].Coord.z);
                Gl.glEnd();
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                if (walls[activeFloor][i].casts.Count > 0)
                {
                    for (int j = 0; j < walls[activeFloor][i].casts.Count; j++)
                    {

                        Gl.glEnable(Gl.GL_TEXTURE_2D);
                        Gl.glBindTexture(Gl.GL_TEXTURE_2D, walls[activeFloor][i].casts[j].texture);
                        Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
                        Gl.glBegin(Gl.GL_QUADS);
                        pla = walls[activeFloor][i].casts[j];
                        Gl.glTexCoord2d(1, 1);
                        Gl.glVertex3d(pla.vertices[0].Coord.x, pla.vertices[0].Coord.y, pla.vertices[0].Coord.z);
                        Gl.glTexCoord2d(0, 1);
                        Gl.glVertex3d(pla.vertices[1].Coord.x, pla.vertices[1].Coord.y, pla.vertices[1].Coord.z);
                        Gl.glTexCoord2d(0, 0);
                        Gl.glVertex3d(pla.vertices[2].Coord.x, pla.vertices[2].Coord.y, pla.vertices[2].Coord.z);
                        Gl.glTexCoord2d(1, 0);
                        Gl.glVertex3d(pla.vertices[3].Coord.x, pla.vertices[3].Coord.y, pla.vertices[3].Coord.z);
                        Gl.glEnd();
                        Gl.glDisable(Gl.GL_TEXTURE_2D);
                    }
                }
            }
            for (int i = 0; i < doors[activeFloor].Count; i++)
            {
                Gl.glEnable(Gl.GL_TEXTURE_2D);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, doors[activeFloor][i].texture);
                Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);
                Gl.glBegin(Gl.GL_QUADS);
                pla = doors[activeFloor][i].cuboid.planes[3];
                Gl.glTexCoord2d(1, 1);
                Gl.glVertex3d(pla.vertices[0].Coord.x, pla.vertices[0].Coord.y, pla.vertices[0].Coord.z);
                Gl.glTexCoord2d(0, 1);
                Gl.glVertex3d(pla.vertices[1].Coord.x, pla.vertices[1].Coord.y, pla.vertices[1].Coord.z);
                Gl.glTexCoord2d(0, 0);
                Gl.glVertex3d(pla.vertices[2].Coord.x, pla.vertices[2].Coord.y, pla.vertices[2].Coord.z);
                Gl.glTexCoord2d(1, 0);
                Gl.glVertex3d(pla.vertices[3].Coord.x, pla.vertices[3].Coord.y, pla.vertices[3].Coord.z);
                Gl.glEnd();
                Gl.glDisable(Gl.GL_TEXTURE_2D);
            }

            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_NORMALIZE);
            Gl.glDisable(Gl.GL_BLEND);
        }

        /// <summary>
        /// init plane (now it is used just for calculating vertex coordinates pointed by mouse on screen)
        /// </summary>
        public void InitBorder()
        {
            // Shared z of all four corners; with 0 the plane lies at z = 0.
            float height = 0.0f;
            Vector3d[] points = new Vector3d[4];

            // A 2 by 2 square in the XY plane with corners ordered (0,0), (0,2), (2,2), (2,0).
            double[,] terrainPoints = new double[,]
            {
                {0, 0, 0.0}, 
                {0, 2, 0.0}, 
                {2, 2, 0.0}, 
                {2, 0, 0.0}
            };

            terrainPoints[0, 2] = height;
            terrainPoints[1, 2] = height;
            terrainPoints[2, 2] = height;
            terrainPoints[3, 2] = height;

            List<Vertex3> ver = new List<Vertex3>();
            for (int i = 0; i < 4; i++)
            {
                points[i].x = terrainPoints[i, 0];
                points[i].y = terrainPoints[i, 1];
                points[i].z = terrainPoints[i, 2];

                ver.Add(new Vertex3(points[i]));
            }
            List<Vertex3> nvers = new List<Vertex3>();

            for (int i = 0; i < ver.Count; i++)
            {
                nvers.Add(new Vertex3(ver[i].vertexCoord));
            }

            List<Vertex> listVertex = new List<Vertex>();
            List<Vertex> listNV = new List<Vertex>();

            for (int i = 0; i < 4; ++i)
            {
                // Both lists get the same four corners, and XYPlane is rebuilt from them on every
                // call.
                listVertex.Add(new Vertex(points[i].x, points[i].y, points[i].z));
                listNV.Add(new Vertex(points[i].x, points[i].y, points[i].z));
            }
            XYPlane = new MyGeometry.Plane(listVertex, listNV);
        }

        /// <summary>
        /// Returns true when rooms ind1 and ind2 on the floor share boundary and ind2 lies on the
        /// side given by dir, judged by room centers: 0 greater x, 1 smaller x, 2 greater y, 3
        /// smaller y.
        /// </summary>
        public bool ConnectedRoom(int floor, int ind1, int ind2, int dir)
        {
            bool TorF = false;
            bool flag = false;
            int i, j;
            for (i = 0; i < recRooms[floor][ind1].vertex.Count; i++)
            {
                if (dir == 0 || dir == 1)
                {
                    // For dir 0 or 1, edges whose endpoints differ in y by less than thresh are
                    // skipped, keeping only edges that run along y, where rooms side by side in x
                    // would meet; dir 2 and 3 skip edges running along x instead.
                    if (Math.Abs(recRooms[floor][ind1].vertex[i].y - recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count].y) < thresh) continue;
                }
                else
                {
                    if (Math.Abs(recRooms[floor][ind1].vertex[i].x - recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count].x) < thresh) continue;
                }

                for (j = 0; j < recRooms[floor][ind2].vertex.Count; j++)
                {
                    // Contact is found when a vertex of ind2 passes Point_In_Line for this edge,
                    // or when it and the following vertex of ind2 both pass Point_On_Line.
                    if (Point_In_Line(recRooms[floor][ind1].vertex[i],
                        recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count],
                        recRooms[floor][ind2].vertex[j]))
                    {
                        flag = true;
                        break;
                    }
                    else if (Point_On_Line(recRooms[floor][ind1].vertex[i],
                            recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count],
                        recRooms[floor][ind2].vertex[j]))
                    {
                        if (Point_On_Line(recRooms[floor][ind1].vertex[i],
                            recRooms[floor][ind1].vertex[(i + 1) % recRooms[floor][ind1].vertex.Count],
                        recRooms[floor][ind2].vertex[(j + 1) % recRooms[floor][ind2].vertex.Count]))
                        {
                            flag = true;
                            break;
                        }

                    }
                }
                // flag is never reset, so once set, the switch runs for every later edge and
                // through the second pass; it reads only the centers, so repeat runs give the same
                // answer.
                if (flag == true)
                {
                    // Example: ind1 center (1,1), ind2 center (3,1), rooms touching: dir 0 gives
                    // true, dir 1 false. A dir outside 0 to 3 filters edges like 2 and 3 but
                    // reaches default, so it returns false.
                    switch (dir)
                    {
                        case 0:
                            if (recRooms[floor][ind2].center.x > recRooms[floor][ind1].center.x)
                                TorF = true;
                            break;
                        case 1:
                            if (recRooms[floor][ind2].center.x < recRooms[floor][ind1].center.x)
                                TorF = true;
                            break;
                        case 2:
                            if (recRooms[floor][ind2].center.y > recRooms[floor][ind1].center.y)
                                TorF = true;
                            break;
                        case 3:
                            if (recRooms[floor][ind2].center.y < recRooms[floor][ind1].center.y)
                                TorF = true;
                            break;
                        default:
                            break;

                    }
                }
            }
            // Second pass swaps roles, testing ind2's edges against ind1's vertices, so contact is
            // caught even when only ind1's corners lie on ind2's edges, as with a small room
            // against a long wall.
            for (i = 0; i < recRooms[floor][ind2].vertex.Count; i++)
            {
                if (dir == 0 || dir == 1)
                {
                    if (Math.Abs(recRooms[floor][ind2].vertex[i].y - recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count].y) < thresh) continue;
                }
                else
                {
                    if (Math.Abs(recRooms[floor][ind2].vertex[i].x - recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count].x) < thresh) continue;
                }

                for (j = 0; j < recRooms[floor][ind1].vertex.Count; j++)
                {
                    if (Point_In_Line(recRooms[floor][ind2].vertex[i],
                        recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count],
                        recRooms[floor][ind1].vertex[j]))
                    {
                        flag = true;
                        break;
                    }
                    else if (Point_On_Line(recRooms[floor][ind2].vertex[i],
                            recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count],
                        recRooms[floor][ind1].vertex[j]))
                    {
                        if (Point_On_Line(recRooms[floor][ind2].vertex[i],
                            recRooms[floor][ind2].vertex[(i + 1) % recRooms[floor][ind2].vertex.Count],
                        recRooms[floor][ind1].vertex[(j + 1) % recRooms[floor][ind1].vertex.Count]))
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                if (flag == true)
                {
                    switch (dir)
                    {
                        case 0:
                            if (recRooms[floor][ind2].center.x > recRooms[floor][ind1].center.x)
                                TorF = true;
                            break;
                        case 1:
                            if (recRooms[floor][ind2].center.x < recRooms[floor][ind1].center.x)
                                TorF = true;
                            break;
                        case 2:
                            if (recRooms[floor][ind2].center.y > recRooms[floor][ind1].center.y)
                                TorF = true;
                            break;
                        case 3:
                            if (recRooms[floor][ind2].center.y < recRooms[floor][ind1].center.y)
                                TorF = true;
                            break;
                        default:
                            break;

                    }
                }
            }
            // True only when a contact was found in either pass and the center order matches dir.
            return TorF;
        }

        /// <summary>
        /// Cuboid.label of a wall block (a door block has 2).
        /// </summary>
        public enum CubType
        {
            CubWall = 1
        }

        /// <summary>
        /// The label LoadImage takes for the door texture.
        /// </summary>
        public enum ImageIndex
        {
            DoorImage = 2
        }

        public enum EnumOperationMode
        {
            Viewing = 0,
            Selection = 1,
            Picking = 2,
            Sketching = 3,
            MoveWall = 4,
            ChooseWall = 5,
            Switch = 6
        } ;

        public enum DisplayMode
        {
            TwoD = 0,
            /// <summary>
            /// ThreeD takes the value 1 implicitly, following TwoD = 0.
            /// </summary>
            ThreeD
        };

        public delegate void OnPickingHandler(Object sender, int index);

        public interface IMeshDisplay
        {
            void SetData();
            void Display();
        }
    }

}
