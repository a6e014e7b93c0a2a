/*
 * Renders a mesh and its overlays through OpenGL, and turns mouse input into selections and plane
 * coordinates. InitOpenGL sets the fixed GL state once, InitMatrix picks an orthographic or
 * perspective camera, and the Draw methods read meshRecord.Mesh as flat arrays of three doubles
 * per vertex and three ints per triangle. The selection methods project vertices or face points to
 * pixels and write mesh.Flag, which DrawSelectedVertice_ByPoint turns into colors. The selection
 * rectangle and the strokes are drawn in a pixel-space overlay between matrix pushes and pops.
 * Mouse positions are mapped onto a plane with a homography, and walls and rooms are picked by
 * testing the mouse against their projected outlines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Tao.Platform.Windows;
using Tao.OpenGl;
using MyGeometry;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using AutoDiff;
namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        #region mesh rendering routine

        /** Setup OpenGL Lighting
         */
        private void InitOpenGL()
        {
            // Set the default background and foreground color
            Color bkgdColor = SystemColors.Control;

            Gl.glClearColor((float)bkgdColor.R / 255.0f,
            (float)bkgdColor.G / 255.0f,
            (float)bkgdColor.B / 255.0f,
            0.0f);

            //  Enable flat shading.
            Gl.glShadeModel(Gl.GL_FLAT);

            //  Set the clear value for the depth buffer.
            Gl.glClearDepth(1.0f);

            //  Enable depth testing.
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            //  Set the type of depth test.
            Gl.glDepthFunc(Gl.GL_LEQUAL);

            //  Enable nice perspective corrections.
            Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, Gl.GL_NICEST);

            // Cull back facing surfaces
            Gl.glEnable(Gl.GL_CULL_FACE);

            // Nice points and lines
            Gl.glPolygonOffset(1.0f, 1.0f);

            // Blending function for transparency
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);

            // Line width, AA off due to poor AA functions on GPUs
            Gl.glEnable(Gl.GL_POLYGON_SMOOTH);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            // Blending uses the source-alpha function set above, which lets the smoothed points,
            // lines and polygon edges fade into the background.
            Gl.glEnable(Gl.GL_BLEND);

            // Place the first light
            float[] LightAmbient = { 1.0f, 1.0f, 1.0f, 0.0f };
            float[] LightDiffuse = { 0.7f, 0.7f, 0.7f, 1.0f };
            float[] LightPosition = { 0.5f, 0.5f, 0.5f, 1.0f };

            // Only the diffuse and specular terms of light 0 are set here, so its ambient term and
            // position keep the OpenGL defaults.
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_DIFFUSE, LightAmbient);
            Gl.glLightfv(Gl.GL_LIGHT0, Gl.GL_SPECULAR, LightDiffuse);
            Gl.glEnable(Gl.GL_LIGHT0);

            // Set material properties
            Gl.glEnable(Gl.GL_COLOR_MATERIAL);
            // With GL_COLOR_MATERIAL on, each later glColor call sets the front diffuse material,
            // so the colors chosen in the Draw methods become the lit surface color.
            Gl.glColorMaterial(Gl.GL_FRONT, Gl.GL_DIFFUSE);
            Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_SPECULAR, LightPosition);
            Gl.glMateriali(Gl.GL_FRONT, Gl.GL_SHININESS, 128);

            // Clear Status
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
           
	        // This unit-square projection is only a starting state, because InitMatrix and
	        // InitMatrix_Ortho both load identity and set their own projection.
	        Gl.glOrtho(0.0f, 1.0f, 0.0f, 1.0f, -1.0f, 1.0f);
        }

        


        /** Set the projection/Modelview matrix for rendering
         */
        private void InitMatrix_Ortho()
        {
            //use orthogonal projection for all viewpoints except the input viewpoint
            Size s = this.Size;
            double cx = s.Width, cy = s.Height;
            Gl.glViewport(0, 0, s.Width, s.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            double maxR;
            // The shorter side of the control always spans exactly one unit and the longer side
            // gets the ratio, so shapes keep their proportions. For example, 800x600 gives maxR =
            // 800/600/2 ≈ 0.667, so x runs over ±0.667 and y over ±0.5. A 600x800 control swaps
            // the two axes.
            if (cx > cy)
            {
                maxR = cx / cy / 2;
                Gl.glOrtho(-maxR, maxR, -0.5, 0.5, -100, 100);
            }
            else
            {
                maxR = cy / cx / 2;
                Gl.glOrtho(-0.5, 0.5, -maxR, maxR, -100, 100);
            }

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            // The ortho path leaves the modelview at identity, with no camera placement, unlike
            // the perspective path below.
            Gl.glLoadIdentity();
        }
        /// <summary>
        /// Sets the viewport and both matrices before a frame is drawn. useGLOrthoProjection hands
        /// off to InitMatrix_Ortho; otherwise a perspective camera is set up.
        /// </summary>
        private void InitMatrix()
        {
            //use orthogonal projection for all viewpoints except the input viewpoint

            if (useGLOrthoProjection)
            {
                InitMatrix_Ortho();
                return;
            }

            //use perspective reprojection
            Size s = this.Size;
            double cx = s.Width, cy = s.Height;
            Gl.glViewport(0, 0, this.Size.Width, this.Size.Height);
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // The field of view is 60 degrees vertically, with the aspect taken from the control
            // size and depth clipped to the range 0.01 to 100.
            Glu.gluPerspective(60, cx / cy, 1e-2, 100);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            // The eye sits at z = 1 on the axis, looking at the origin with +y up, so the scene's
            // origin lands in the center of the view.
            Glu.gluLookAt(0.0, 0.0, 1.0, 0.0, 0.0, 0.0,
                   0.0, 1.0, 0.0);
        }

        /** Mesh rendering routine
         */
        #region Mesh rendering

        private unsafe void DrawPoints()
        {
            Mesh mesh = meshRecord.Mesh;

            // Makes this control's context current, so the GL calls that follow go to it.
            this.MakeCurrent();

            // Draw the mesh points(vertices)
            Gl.glPointSize(pointSize);
            Gl.glColor3ub(pointColor.R, pointColor.G, pointColor.B);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            // fixed pins VertexPos so the garbage collector cannot move it while GL reads from the
            // raw pointer. A stride of 0 means tightly packed x, y, z triples.
            fixed (double* pVertex = mesh.VertexPos)
            {
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(pVertex));
                Gl.glDrawArrays(Gl.GL_POINTS, 0, mesh.VertexCount);
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

        }

        /// <summary>
        /// Draws every triangle as outlines. Culling is turned off so that back-facing edges also
        /// show, and turned back on at the end. The polygon mode is left at GL_LINE, and the filled
        /// draw methods set GL_FILL themselves.
        /// </summary>
        private unsafe void DrawWireframe()
        {
            // Enable wireframe
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);

            // Draw the mesh edges
            Gl.glColor3ub(lineColor.R, lineColor.G, lineColor.B);

            Mesh mesh = meshRecord.Mesh;

            Gl.glLineWidth(lineWidth);
            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            fixed (double* vertex = mesh.VertexPos)
            {
                fixed (int* index = mesh.FaceIndex)
                {
                    Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vertex));
                    // FaceIndex holds three vertex indices per triangle, so FaceCount * 3 indices
                    // are read.
                    Gl.glDrawElements(Gl.GL_TRIANGLES, (int)(mesh.FaceCount * 3), Gl.GL_UNSIGNED_INT, new IntPtr(index));
                }
            }
            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);

            // Enable back face culling
            Gl.glEnable(Gl.GL_CULL_FACE);
        }


        /// <summary>
        /// Draws in immediate mode so that each triangle gets a single normal from FaceNormal,
        /// which is stored as three doubles per face and gives the flat look. The color is a fixed
        /// constant rather than the model color.
        /// </summary>
        private unsafe void DrawFlatShaded()
        {
            Gl.glShadeModel(Gl.GL_FLAT);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            // GL_NORMALIZE rescales normals after the modelview transform, so any scaling in that
            // matrix does not brighten or darken the lighting.
            Gl.glEnable(Gl.GL_NORMALIZE);

            Mesh mesh = meshRecord.Mesh;

            Gl.glColor3ub(159, 121, 238);

            fixed (double* pVertex = mesh.VertexPos)
            {
                fixed (double* pNormal = mesh.FaceNormal)
                {
                    fixed (int* pIndex = mesh.FaceIndex)
                    {
                        Gl.glBegin(Gl.GL_TRIANGLES);
                        // i3 is the offset of face i in both FaceNormal and FaceIndex. For
                        // example, face 2 has i3 = 6: its normal is FaceNormal[6..8], and its
                        // corners are the vertices named by FaceIndex[6..8], each found at
                        // VertexPos[index * 3].
                        for (int i = 0, i3 = 0; i < mesh.FaceCount; i++, i3 += 3)
                        {
                            Gl.glNormal3dv(new IntPtr(pNormal + i3));
                            Gl.glVertex3dv(new IntPtr(pVertex + pIndex[i3 + 0] * 3));
                            Gl.glVertex3dv(new IntPtr(pVertex + pIndex[i3 + 1] * 3));
                            Gl.glVertex3dv(new IntPtr(pVertex + pIndex[i3 + 2] * 3));
                        }
                        Gl.glEnd();
                    }
                }
            }

            // Lighting is turned off again so the overlays drawn afterwards keep their plain
            // colors.
            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Uses one normal per vertex from VertexNormal, indexed by the same FaceIndex as the
        /// positions. GL then interpolates the lighting across each triangle, and the surface takes
        /// meshRecord.ModelColor.
        /// </summary>
        private unsafe void DrawSmoothShaded()
        {
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
            Gl.glEnable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_NORMALIZE);

            Mesh mesh = meshRecord.Mesh;
            Color c = meshRecord.ModelColor;
            Gl.glColor3ub(c.R, c.G, c.B);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_NORMAL_ARRAY);

            fixed (double* vertex = mesh.VertexPos)
            {
                fixed (double* normal = mesh.VertexNormal)
                {
                    fixed (int* index = mesh.FaceIndex)
                    {
                        Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(vertex));
                        Gl.glNormalPointer(Gl.GL_DOUBLE, 0, new IntPtr(normal));
                        Gl.glDrawElements(Gl.GL_TRIANGLES, mesh.FaceCount * 3, Gl.GL_UNSIGNED_INT, new IntPtr(index));
                    }
                }
            }

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_NORMAL_ARRAY);

            Gl.glDisable(Gl.GL_LIGHTING);
        }

        /// <summary>
        /// Draws every vertex whose Flag is nonzero as an enlarged point, pointSize + 4, so it
        /// shows over the normal points. The color comes from Flag modulo 12, so groups with
        /// different flag values can be told apart.
        /// </summary>
        private unsafe void DrawSelectedVertice_ByPoint()
        {
            Mesh mesh = meshRecord.Mesh;

            //draw the current selected point
            Gl.glColor3f(1.0f, 0.4f, 0.4f);
            Gl.glPointSize(pointSize + 4);
            fixed (double* pVertex = mesh.VertexPos)
            {
                Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
                Gl.glVertexPointer(3, Gl.GL_DOUBLE, 0, new IntPtr(pVertex));

                Gl.glBegin(Gl.GL_POINTS);
                for (int i = 0; i < mesh.VertexCount; ++i)
                {
                    if (mesh.Flag[i] == 0)
                        continue;
                   
                    // The twelve cases cover every remainder. For example, flag 1 and flag 13 both
                    // draw red, and flag 12 draws magenta through case 0.
                    switch (mesh.Flag[i] % 12)
                    {
                        case 0:
                            Gl.glColor3f(1.0f, 0.0f, 1.0f);
                            break;

                        case 1:
                            Gl.glColor3f(1.0f, 0.0f, 0.0f);
                            break;

                        case 2:
                            Gl.glColor3f(0.0f, 1.0f, 0.0f);
                            break;

                        case 3:
                            Gl.glColor3f(0.0f, 0.0f, 1.0f);
                            break;
                        case 4:
                            Gl.glColor3f(1.0f, 1.0f, 0.0f);
                            break;
                        case 5:
                            Gl.glColor3f(0.0f, 1.0f, 1.0f);
                            break;
                        case 6:
                            Gl.glColor3f(0.5f, 0.0f, 0.0f);
                            break;
                        case 7:
                            Gl.glColor3f(0.0f, 0.5f, 0.0f);
                            break;
                        case 8:
                            Gl.glColor3f(0.0f, 0.0f, 0.5f);
                            break;
                        case 9:
                            Gl.glColor3f(0.5f, 0.5f, 0.0f);
                            break;
                        case 10:
                            Gl.glColor3f(0.0f, 0.5f, 0.5f);
                            break;
                        case 11:
                            Gl.glColor3f(0.5f, 0.0f, 0.5f);
                            break;
                    }
                    // Vertices are sent one at a time inside Begin/End, each read from VertexPos
                    // at offset i * 3.
                    Gl.glVertex3dv(new IntPtr(pVertex + i * 3));
                }
                Gl.glEnd();
                Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            }
        }


        /// <summary>
        /// Draws the drag rectangle from mouseDownPosition to currMousePosition as an outline in
        /// pixel coordinates. Both matrices are pushed and replaced with a 0..Width, 0..Height
        /// orthographic view that has its origin at the bottom left, and both are popped at the
        /// end.
        /// </summary>
        private void DrawSelectionRect()
        {
            //prepare
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            // Enable wireframe
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
            Gl.glDisable(Gl.GL_CULL_FACE);
            // With depth testing off, the rectangle is drawn over the mesh whatever lies behind
            // it.
            Gl.glDisable(Gl.GL_DEPTH_TEST);


            // Draw the mesh edges
            Gl.glColor3f(0.0f, 0.0f, 0.0f);
            Gl.glRectd(mouseDownPosition.x, mouseDownPosition.y, currMousePosition.x, currMousePosition.y);


            // Enable back face culling
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            // Restore
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            // The pops restore both matrices and leave the modelview as the current matrix. The
            // polygon mode is left at GL_LINE.
            Gl.glPopMatrix();
        }




        #endregion

        #endregion

        #region Interaction

        /// <summary>
        /// Updates mesh.Flag for vertices that project inside the dragged rectangle. Shift adds to
        /// the selection, Control removes from it, and a plain drag replaces it. Vertices that
        /// project outside the control are left unchanged in all three modes.
        /// </summary>
        private void SelectVertexByRect()
        {
            Vector2d min = Vector2d.Min(mouseDownPosition, currMousePosition);
            // Taking the min and max corners makes the drag direction irrelevant. For example,
            // down at (300, 50) and current at (100, 200) give min (100, 50) and dim (200, 150).
            Vector2d dim = Vector2d.Max(mouseDownPosition, currMousePosition) - min;

            Rectangle rectScreenProj = new Rectangle((int)min.x, (int)min.y, (int)dim.x, (int)dim.y);
            Rectangle rectScreen = new Rectangle(0, 0, Width, Height);

            OpenGLProjector projector = new OpenGLProjector();
            Mesh mesh = meshRecord.Mesh;

            // Because skipDepth is true, the depth check in the three loops below short-circuits,
            // so hidden vertices are selected too.
            bool skipDepth = true;
            double depthTolerance = this.depthTolerance;

            int i;
            int j;
            Vector3d projCoords;
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                for (i = 0, j = 0; i < mesh.VertexCount; ++i, j += 3)
                {
                    projCoords = projector.Project(mesh.VertexPos, j);

                    if (rectScreen.Contains((int)projCoords.x, (int)projCoords.y))
                    {
                        bool select =
                            rectScreenProj.Contains((int)projCoords.x, (int)projCoords.y);
                        // When the depth check does run, a vertex passes only if its projected
                        // depth is at most the depth-buffer value at its pixel minus
                        // depthTolerance.
                        select &= skipDepth || (projector.GetDepthValue((int)projCoords.x, (int)projCoords.y) - projCoords.z >= depthTolerance);

                        if (select) mesh.Flag[i] = 1;
                    }
                }

            }
            else if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
            {
                for (i = 0, j = 0; i < mesh.VertexCount; ++i, j += 3)
                {
                    projCoords = projector.Project(mesh.VertexPos, j);

                    if (rectScreen.Contains((int)projCoords.x, (int)projCoords.y))
                    {
                        bool unselect =
                            rectScreenProj.Contains((int)projCoords.x, (int)projCoords.y);
                        unselect &= skipDepth || (projector.GetDepthValue((int)projCoords.x, (int)projCoords.y) - projCoords.z >= depthTolerance);

                        if (unselect) mesh.Flag[i] = 0;
                    }
                }

            }
            else
            {
                for (i = 0, j = 0; i < mesh.VertexCount; ++i, j += 3)
                {
                    projCoords = projector.Project(mesh.VertexPos, j);

                    if (rectScreen.Contains((int)projCoords.x, (int)projCoords.y))
                    {
                        bool unselect =
                            rectScreenProj.Contains((int)projCoords.x, (int)projCoords.y);
                        unselect &= skipDepth || (projector.GetDepthValue((int)projCoords.x, (int)projCoords.y) - projCoords.z >= depthTolerance);

                        // In replace mode, each on-screen vertex gets 1 if it is inside the
                        // rectangle and 0 if not.
                        mesh.Flag[i] = (byte)(unselect ? 1 : 0);
                    }
                }
            }
            

        }

        /// <summary>
        /// Clears every flag, then marks the single visible vertex that projects nearest to u. If
        /// none pass the screen and depth tests, all flags stay 0. The projector comes from
        /// ObtainGLProjector through the glProjector field.
        /// </summary>
        private void SelectVertexByPoint(Vector2d u)
        {
            Mesh mesh = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;
            
            Rectangle rectScreen = new Rectangle(0, 0, Width, Height);

            double minDist = double.MaxValue;
            int minId = -1;

            for (int i = 0, j = 0; i < mesh.VertexCount; ++i, j += 3)
            {
                mesh.Flag[i] = 0;
                
                Vector3d proj = projector.Project(mesh.VertexPos, j);


                // A vertex counts only if it lands inside the control and passes the depth-buffer
                // test with depthTolerance, so vertices hidden behind the surface are skipped.
                if (rectScreen.Contains((int)proj.x, (int)proj.y)
                    && (projector.GetDepthValue((int)proj.x, (int)proj.y) - proj.z >= depthTolerance))
                {
                    double dx = u.x - proj.x;
                    double dy = u.y - proj.y;
                    // Squared distance is enough here, because only the order of the distances
                    // matters.
                    double dis = dx * dx + dy * dy;

                    if (dis < minDist)
                    {
                        minDist = dis;
                        minId = i;
                    }

                }

                
                
            }

            if (minId == -1) return;

            mesh.Flag[minId] = 1;

        }

        /// <summary>
        /// Finds the face whose point in DualVertexPos, three doubles per face, projects nearest to
        /// currMousePosition and passes the same screen and depth tests. It stores that face in
        /// selectedFace, or -1 if none qualifies, and leaves mesh.Flag untouched.
        /// </summary>
        private void SelectFaceByPoint()
        {
            Mesh mesh = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;
            OpenGLProjector projector = new OpenGLProjector();

            Rectangle rectScreen = new Rectangle(0, 0, Width, Height);

            double minDist = double.MaxValue;
            int minId = -1;
            Vector2d u = currMousePosition;
            

            for (int i = 0, j = 0; i < mesh.FaceCount; ++i, j += 3)
            {

                Vector3d proj = projector.Project(mesh.DualVertexPos, j);


                if (rectScreen.Contains((int)proj.x, (int)proj.y)
                    && (projector.GetDepthValue((int)proj.x, (int)proj.y) - proj.z >= depthTolerance))
                {
                    double dx = u.x - proj.x;
                    double dy = u.y - proj.y;
                    double dis = dx * dx + dy * dy;

                    if (dis < minDist)
                    {
                        minDist = dis;
                        minId = i;
                    }

                }



            }
            selectedFace = minId;
            Program.OutputText("Selected face: " + minId, true);


        }
        /// <summary>
        /// Works the same way as SelectVertexByPoint, clearing all flags and marking the nearest
        /// visible vertex, and also returns that vertex's index. It returns -1 when no vertex
        /// qualifies, with every flag left at 0.
        /// </summary>
        private int PickSelectedVertexByPoint(Vector2d u)
        {
            Mesh mesh = meshRecord.Mesh;

            double depthTolerance = this.depthTolerance;
            ObtainGLProjector();
            OpenGLProjector projector = glProjector;

            Rectangle rectScreen = new Rectangle(0, 0, Width, Height);

            double minDist = double.MaxValue;
            int minId = -1;

            for (int i = 0, j = 0; i < mesh.VertexCount; ++i, j += 3)
            {
                mesh.Flag[i] = 0;

                Vector3d proj = projector.Project(mesh.VertexPos, j);


                if (rectScreen.Contains((int)proj.x, (int)proj.y)
                    && (projector.GetDepthValue((int)proj.x, (int)proj.y) - proj.z >= depthTolerance))
                {
                    double dx = u.x - proj.x;
                    double dy = u.y - proj.y;
                    double dis = dx * dx + dy * dy;

                    if (dis < minDist)
                    {
                        minDist = dis;
                        minId = i;
                    }

                }



            }

            if (minId == -1) return -1;

            mesh.Flag[minId] = 1;
            return minId;

        }

        #endregion

        #region trans
        /// <summary>
        /// Writes currTransformation as sixteen lines, one value per line, in row-major order.
        /// LoadTransformationMatrix reads this layout back.
        /// </summary>
        public void SaveTransformationMatrix(System.IO.StreamWriter sw)
        {
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                    sw.WriteLine(currTransformation[r, c]);
            }
        }

        public void LoadTransformationMatrix(System.IO.StreamReader sw)
        {
            currTransformation = new Matrix4d();

            // Line r goes to row r / 4 and column r % 4. For example, r = 6 fills row 1, column 2.
            for (int r = 0; r < 16; r++)
            {
                String s = sw.ReadLine();
                int i = r / 4, j = r % 4;
                // The values are parsed with the current culture, which matches how WriteLine
                // formatted them on save. If the reader has fewer than sixteen lines, ReadLine
                // returns null and double.Parse throws. currTransformation has already been
                // replaced by then, so it is left partly filled.
                currTransformation[i, j] = double.Parse(s);

            }
        }
        #endregion

        #region Strokes

        public void SetMainStrokeColor(Color c) { strokeColor = c; }
        /// <summary>
        /// The main stroke is drawn first and the curve points in dark gray after it, so the curve
        /// shows on top where the two overlap.
        /// </summary>
        private void DrawStrokes()
        {
            DrawStroke(screenStrokePoints, strokeColor);
            DrawStroke(screenCurvePoints, Color.DarkGray);
        }

        /// <summary>
        /// Draws a list of pixel positions as a thick polyline, with a dot at each sample. It uses
        /// the same pushed pixel-space projection as DrawSelectionRect. A null or empty list draws
        /// nothing.
        /// </summary>
        private void DrawStroke(List<Vector2d> stroke, Color c)
        {
            if (stroke == null || stroke.Count < 1)
                return;
            //prepare
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            Glu.gluOrtho2D(0, Width, 0, Height);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();

            // Enable wireframe
            Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
            Gl.glDisable(Gl.GL_CULL_FACE);
            Gl.glDisable(Gl.GL_DEPTH_TEST);


            // Draw the mesh edges
            Gl.glColor3ub(c.R, c.G, c.B);
            // The line width stays at 5 after this method, and DrawWireframe sets its own width
            // before drawing.
            Gl.glLineWidth(5);

            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glBegin(Gl.GL_LINE_STRIP);

            foreach (Vector2d p in stroke)
            {
                Vector2d pt = p;
                Gl.glVertex2d(pt.x, pt.y);
            }
            Gl.glEnd();


            // The points make a stroke with a single sample visible, because a one-vertex line
            // strip draws nothing.
            Gl.glPointSize(5);
            Gl.glBegin(Gl.GL_POINTS);

            foreach (Vector2d p in stroke)
            {
                Vector2d pt = p;
                Gl.glVertex2d(pt.x, pt.y);
            }
            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_SMOOTH);
            Gl.glEnable(Gl.GL_CULL_FACE);
            Gl.glEnable(Gl.GL_DEPTH_TEST);

            // Restore
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glPopMatrix();

        }

        #endregion

        #region parameter

        /// <summary>
        /// Resets the per-floor room, wall, cuboid, door and side-plane lists and the building
        /// defaults, and sets currTransformation back to identity.
        /// </summary>
        public void InitParams()
        {
            recRooms = new List<List<Room>>();
            walls = new List<List<Wall>>();
            cuboids = new List<List<Cuboid>>();
            doors = new List<List<Door>>();
            thresh = 0.0001;
            wallThickness = 0.02;
            wallHeight = 0.36;
            wallElevation = 0;
            newWidth = 0;
            Area = 0;
            for (int i = 0; i < numFloor; i++)
                oriArea.Add(0);
            sideWallPlanes = new List<List<Plane>>();
            // The block and slab defaults are written only when slabdefined is false, so values
            // set elsewhere survive a reset.
            if (!slabdefined)
            {
                blocks[0] = 0.05;// wall thickness
                blocks[1] = 0.06; // slab thickness
                blocks[2] = 0.12; // slab height
                slabHeight = 0.36;  // building height
            }
            castThickness = 0.01;
            toswitch = new int[,] { { -1, -1 }, { -1, -1 } };
            pickCasts = new List<int[]>();
            this.currTransformation = Matrix4d.IdentityMatrix();
        }

        #endregion

       
        #region geom func

        /// <summary>
        /// Even-odd ray casting in the xy plane. A ray goes from p toward +x, and each polygon edge
        /// it crosses flips the result; edge (j, i) pairs each vertex with the one before it,
        /// wrapping at the start. Edges whose two ends are both above p or both at or below it fail
        /// the first test, so horizontal edges never reach the division. For example, in the unit
        /// square p = (0.5, 0.5) crosses only the edge at x = 1, so the result is inside.
        /// </summary>
        private static bool PointInPoly(Vector3d p, List<Vertex> poly)
        {
            bool ret = false;
            int polycnt = poly.Count;
            for (int i = 0, j = polycnt - 1; i < polycnt; j = i++)
            {
                if ((poly[i].Coord.y > p.y) != (poly[j].Coord.y > p.y) &&
                 (p.x < (poly[j].Coord.x - poly[i].Coord.x) * (p.y - poly[i].Coord.y) / (poly[j].Coord.y - poly[i].Coord.y) + poly[i].Coord.x))
                    ret = !ret;
            }
            return ret;
        }

        /// <summary>
        /// Intersects segment u1-u2 with segment v1-v2 in the xy plane. It returns (0, 0, 0) when
        /// the lines are parallel, when the crossing lies off either segment, or when it is within
        /// 1e-5 of u1 or u2. For example, u from (0,0) to (2,0) and v from (1,-1) to (1,1) give a
        /// denominator of 4, t = 0.5 and the point (1, 0).
        /// </summary>
        public Vector3d intersect(Vector3d u1, Vector3d u2,Vector3d v1, Vector3d v2)
        {
	        if ((u1.x - u2.x) * (v1.y - v2.y) - (u1.y - u2.y) * (v1.x - v2.x) == 0)
		        return new Vector3d(0, 0, 0);
	        double t = ((u1.x - v1.x) * (v1.y - v2.y) - (u1.y - v1.y) * (v1.x - v2.x)) / ((u1.x - u2.x) * (v1.y - v2.y) - (u1.y - u2.y) * (v1.x - v2.x));
            // The result starts as a copy of u1, so its z comes from u1.
            Vector3d ret = u1;
	        ret.x = ret.x + (u2.x - u1.x) * t;
	        ret.y = ret.y + (u2.y - u1.y) * t;
	        if (dot_online_in(ret, u1, u2) == 1 && dot_online_in(ret, v1, v2) == 1 && (ret-u1).Length()>0.00001&&(ret-u2).Length()>0.00001)       
                return ret;
	        return new Vector3d(0, 0, 0);
        }

        /// <summary>
        /// Returns the 2D cross product of p1 - p0 and p2 - p0. It is zero when the three points
        /// are collinear, and its sign tells which side of the line p0-p1 the point p2 lies on.
        /// </summary>
        public double xmult(Vector3d p1, Vector3d p2, Vector3d p0)
        {
	        return (p1.x - p0.x)*(p2.y - p0.y) - (p2.x - p0.x)*(p1.y - p0.y);
        }

        /// <summary>
        /// Returns 1 when p is collinear with l1 and l2 within 1e-8 and lies between them on both
        /// axes; the endpoints count. Each product is negative or zero only when p is between the
        /// two endpoints on that axis.
        /// </summary>
        public int dot_online_in(Vector3d p, Vector3d l1, Vector3d l2)
        {
            double esp = 1e-8;
	        if (Math.Abs(xmult(p, l1, l2)) < esp && (l1.x - p.x) * (l2.x - p.x) < esp && (l1.y - p.y) * (l2.y - p.y) < esp)
                        return 1;
	        return 0;
        }




        #endregion
        #region UI func


        /// <summary>
        /// Builds a mipmapped, repeating GL texture from an icon file and returns its texture name.
        /// Label 2 selects the door image, 3 the window and 4 concrete, and any other value keeps
        /// the wall image. The texture is left bound, and the calls go to whichever GL context is
        /// current.
        /// </summary>
        public int LoadImage(int label)
        {
            Bitmap b = new Bitmap(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "wall.jpg"));
            if (label==2)
            {
                b = new Bitmap(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "door.jpg"));
            }
            if (label == 3)
            {
                b = new Bitmap(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "window.jpg"));
            }
            if (label == 4)
                b = new Bitmap(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "icons", "concrete.jpg"));

            Rectangle r = new Rectangle(0, 0, b.Width, b.Height);
            BitmapData bmpData = b.LockBits(r, ImageLockMode.ReadWrite, b.PixelFormat);

            IntPtr pixels = bmpData.Scan0;

            int textureID;
            Gl.glGenTextures(1, out textureID);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureID);
            // The pixel data is passed as BGR unsigned bytes, the byte order GDI+ uses for 24-bit
            // bitmaps.
            Glu.gluBuild2DMipmaps(Gl.GL_TEXTURE_2D, Gl.GL_RGB, bmpData.Width, bmpData.Height, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, pixels);

            // GL_MODULATE multiplies the texture by the current color and lighting, and GL_REPEAT
            // tiles the image when texture coordinates go beyond 1.
            Gl.glTexEnvf(Gl.GL_TEXTURE_ENV, Gl.GL_TEXTURE_ENV_MODE, Gl.GL_MODULATE);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR_MIPMAP_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_S, Gl.GL_REPEAT);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_WRAP_T, Gl.GL_REPEAT);
            b.UnlockBits(bmpData);
            return textureID;
        }

        /// <summary>
        /// Fits a homography that maps screen positions to the plane's own 2D coordinates. Each
        /// vertex of the plane is projected to the screen, and its offset from currCenter is
        /// measured along currCoord[0] and currCoord[1]. The pairs go to OpenCV's RANSAC fit with a
        /// 0.001 threshold, and the projected points are also returned in screenCoord.
        /// </summary>
        public void GetHomoMatrix(Plane currPlane,out Matrix3d cvmat, out Vector3d[] screenCoord)
        {
            
            OpenGLProjector projector = new OpenGLProjector();
            Vector3d u = currPlane.currCoord[0];
            Vector3d v = currPlane.currCoord[1];
            Vector2d tmp = new Vector2d();
            PointF[] uv = new PointF[currPlane.currVertices.Count];
            screenCoord = new Vector3d[currPlane.currVertices.Count];
            for (int i = 0; i < currPlane.currVertices.Count; i++)
            {
                Vector3d c = currPlane.currVertices[i].Coord;
                screenCoord[i] = projector.Project(c);
                c = c - currPlane.currCenter;               
                tmp.x = c.Dot(u);
                tmp.y = c.Dot(v);
                uv[i].X = (float)tmp.x;
                uv[i].Y = (float)tmp.y;
            }
            PointF[] sc = new PointF[currPlane.currVertices.Count];
            for (int i = 0; i < currPlane.currVertices.Count; i++)
            {
                sc[i].X = (float)screenCoord[i].x;
                sc[i].Y = (float)screenCoord[i].y;
            }
            // OpenCV needs at least four point pairs to fit a homography, so the plane must have
            // four or more vertices.
            Matrix<double> mat = CameraCalibration.FindHomography(sc, uv, HOMOGRAPHY_METHOD.RANSAC, 0.001);
            double[,] tab = new double[3,3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    tab[i, j] = mat[i, j];
                }
            }                
            cvmat = new Matrix3d(tab);
                    
        }

        /** Mouse interaction utilities
         */
        private void MouseMovePos2(Plane plane)
        {
           
            // Both mouse positions are made homogeneous with w = 1 so that the 3x3 homography can
            // be applied to them.
            Vector3d cur = new Vector3d(mouseDownPosition.x, mouseDownPosition.y,1);
            Vector3d rel = new Vector3d(currMousePosition.x, currMousePosition.y, 1);
            Vector3d newMat = new Vector3d();

            Matrix3d cvmat;
            Vector3d[] screencoord;
            GetHomoMatrix(plane, out cvmat, out screencoord);
            newMat = cvmat * cur;            
            // plane coord
            clickPoint.x = newMat[0] / newMat[2];
            // Dividing by the third component returns from homogeneous coordinates. For example,
            // (2, 4, 2) becomes (1, 2).
            clickPoint.y = newMat[1] / newMat[2];
            clickPoint.z = 0;
            // world coord
            Matrix3d transferMat = new Matrix3d(plane.currCoord[0], plane.currCoord[1], plane.currCoord[2]);
            transferMat = transferMat.Transpose();
            // The plane coordinates, with z = 0, are mapped back to a world offset through the
            // plane's axes and then moved by the plane center.
            clickPoint = transferMat.Inverse() * clickPoint;         
            clickPoint = clickPoint + plane.currCenter;
            Matrix4d transformation = (currTransformation == null) ? Matrix4d.IdentityMatrix() : currTransformation;
            Matrix4d transformationInv = transformation.Inverse();
            // The inverse of currTransformation takes the point out of the displayed transform,
            // into the untransformed model space. A null transformation is treated as identity.
            clickPoint = (transformationInv * (new Vector4d(clickPoint,1))).ToVector3d();

            
            newMat = cvmat * rel;
            //plane coord
            releasePoint.x = newMat[0] / newMat[2];
            releasePoint.y = newMat[1] / newMat[2];
            releasePoint.z = 0;
            //world coord
            releasePoint = transferMat.Inverse() * releasePoint;
            releasePoint = releasePoint + plane.currCenter;
            releasePoint = (transformationInv * (new Vector4d(releasePoint, 1))).ToVector3d();
        }
        /// <summary>
        /// Maps pixel positions linearly into a fixed window, x over -0.6 to 0.6 and y over -0.4 to
        /// 0.4. For example, x = 200 on an 800-pixel-wide control gives 200 / 800 * 1.2 - 0.6 =
        /// -0.3.
        /// </summary>
        private void MouseMovePos(Plane plane)
        {
            double sx = this.Size.Width, sy = this.Size.Height;
            clickPoint = new Vector3d(mouseDownPosition.x / sx * 1.2 - 0.6,
                (mouseDownPosition.y / sy * 0.8 - 0.4), 0);
            releasePoint = new Vector3d(currMousePosition.x / sx * 1.2 - 0.6,
                (currMousePosition.y / sy * 0.8 - 0.4), 0);
        }


        /// <summary>
        /// Returns the floor and wall index of the wall whose first cuboid plane contains the mouse
        /// on screen and has the smallest depth value, or {-1, -1} if no plane contains it.
        /// GetHomoMatrix is used here for its projected corners, which are stored on the plane
        /// before the test.
        /// </summary>
        private int[] SelectWall()
        {
            Matrix3d cvmat;
            Vector3d[] screencoord;
            double depth = double.MaxValue;
            int[] wid = new int[2] { -1, -1 };
            for (int i = 0; i < this.walls.Count; i++)
            {
                for (int j = 0; j < walls[i].Count; j++)
                {
                    Plane sideplane = walls[i][j].cuboid.planes[0];
                    GetHomoMatrix(sideplane, out cvmat, out screencoord);
                    sideplane.SetScreenCoordinate(screencoord);
                    if (PointInPoly(this.currMousePosition, sideplane.screenCoord) &&
                        sideplane.depth < depth)
                    {
                        depth = sideplane.depth;
                        wid[0] = i;
                        wid[1] = j;
                        // Every wall is tested, so a later wall on any floor can still
                        // replace the hit with a nearer plane.
                    }
                }
            }
            return wid;
        }

        /// <summary>
        /// Returns the floor and room index of a room whose projected outline contains
        /// mouseDownPosition, or {-1, -1} if there is none. The break leaves only the room loop, so
        /// within a floor the first matching room wins, but a match on a later floor replaces it.
        /// </summary>
        private int[] SelectRoom()
        {            
            int[] wid = new int[2] { -1, -1 };
            bool flag = false;
            OpenGLProjector projector;
            ObtainGLProjector();
            projector = glProjector;
            for (int i = 0; i < this.recRooms.Count; i++)
            {
                for (int j = 0; j < recRooms[i].Count; j++)
                {
                    List<Vector2d> screencoord = new List<Vector2d>();
                    Vector3d temp = new Vector3d();
                    for (int k = 0; k < recRooms[i][j].vertices.Count; k++)
                    {
                        temp = projector.Project(recRooms[i][j].vertices[k].Coord);
                        screencoord.Add(new Vector2d(temp.x, temp.y));
                    }
                    flag = PointInPoly(this.mouseDownPosition, screencoord);
                    if (flag)
                    {
                        wid[0] = i; wid[1] = j; break;
                    }
                }
            }
            return wid;           
        }

        #endregion
        

    }
}
