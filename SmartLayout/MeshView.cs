/*
 * Hosts an OpenGL control that draws a mesh record and a multi-floor building layout of walls,
 * doors and cuboids, and turns mouse input into view changes or edits according to the current
 * operation mode. Mouse down records the position and starts a trackball motion or a new sketch
 * stroke. Mouse move drags the trackball, grows the stroke or drives wall moves and highlights.
 * Mouse up folds the trackball motion into currTransformation, commits wall moves, room switches
 * and selections, or fits a smoothed spline to the stroke. OnPaint composes the live trackball
 * matrix with currTransformation, then draws the mesh, then the 2D or 3D layout, then strokes.
 * Stroke helpers project the mesh to the screen to map strokes onto faces and vertices.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MyGeometry;
using System.Collections.Generic;
using System.Linq;

namespace SmartLayout
{
    public partial class MeshView : Tao.Platform.Windows.SimpleOpenGlControl
    {
        /// <summary>
        /// Length of the control's shorter side, set in OnSizeChanged; pan positions are divided by
        /// it so panning is measured relative to the view size.
        /// </summary>
        double scaleRatio;
        Matrix4d currMat;

        /************************************************************************/
        /* Mesh Display Mode                                                                     */
        /************************************************************************/

        MeshRecord meshRecord = null;
        /// <summary>
        /// Selects which branch each mouse handler takes; OnMouseDown, OnMouseMove and OnMouseUp
        /// all switch on it.
        /// </summary>
        EnumOperationMode currentMode = EnumOperationMode.Viewing;
        DisplayMode currentDisplay = DisplayMode.TwoD;
        /// <summary>
        /// The bitmap font needs a device context from a paint event, so it is built lazily on the
        /// first OnPaint and this flag stops it being rebuilt.
        /// </summary>
        private bool initFont = false;
        /// <summary>
        /// First of the 128 display lists made by BuildFont, one per character code 0 to 127.
        /// </summary>
        public uint fontBase = 0;

        bool showVertices = false;
        bool showHiddenLine = false;
        bool smoothShading = true;
        bool antialiasing = true;
        float pointSize = 4.0f;
        float lineWidth = 1.0f;
        Color pointColor = Color.Red;
        Color lineColor = Color.Black;
        /// <summary>
        /// Index fields in this group use -1 to mean nothing is highlighted or chosen.
        /// </summary>
        public int hlShape = -1;
        public int hlFace = -1;
        Vector3d clickPoint = new Vector3d();
        Vector3d releasePoint = new Vector3d();
        public int currShape = -1;
        public int currFace = -1;
        bool showTexture = false;
        public int selectedFace = -1;

        /// <summary>
        /// Bounds start at 100 by 100 and are reset to the real control size in OnSizeChanged.
        /// </summary>
        Trackball ball = new Trackball(100, 100);
        Vector2d currMousePosition = new Vector2d();
        Vector2d prevMousePosition = new Vector2d();
        Vector2d mouseDownPosition = new Vector2d();

        bool isMouseDown = false;
        double depthTolerance = -0.0001;
        /// <summary>
        /// Accumulated view transform; OnPaint multiplies the live trackball matrix onto it, and
        /// OnMouseUp folds a finished drag into it.
        /// </summary>
        public Matrix4d currTransformation = Matrix4d.IdentityMatrix();

        //for op sketching
        List<Vector2d> screenStrokePoints = null; //current stroke, screen space
        List<List<Vector2d>> allScreenStrokePoints = new List<List<Vector2d>>(); 
        List<List<int>> allStrokeFaces3d = new List<List<int>>();
        List<List<int>> allStrokePoints3d = new List<List<int>>();
        /// <summary>
        /// Face and vertex ids hit by the current stroke; they are recreated on each left-button
        /// press in sketching mode and must exist before GetMeshPointsFromStroke runs.
        /// </summary>
        List<int> currStrokeFaces = null;
        List<int> currStrokePoints = null;
        List<Vector2d> screenCurvePoints = null;
        /// <summary>
        /// Vertex ids picked at offsets on either side of the stroke by GetFrontsFromStroke;
        /// unpickable offsets are dropped, so each list can be shorter than the stroke.
        /// </summary>
        List<int> front1;
        List<int> front2;

        public List<MeshRecord> meshes = new List<MeshRecord>();

        Plane XYPlane;

        /// <summary>
        /// When false, OnPaint and ObtainGLProjector multiply the view onto the existing modelview
        /// inside a push/pop pair; when true, OnPaint loads the view matrix in place of the current
        /// one.
        /// </summary>
        bool useGLOrthoProjection = false;
        OpenGLProjector glProjector = null;
        Color strokeColor = Color.Coral;

        List<List<Plane>> sideWallPlanes;

        public List<Vector3d> t_vertices;
        public List<Vector3d> t_endPoints;
        public List<Vector3d> t_currVertices;

        /// <summary>
        /// A wall's corners and sizes kept aside, which CopyWall copies into the t_ lists and the
        /// wall size fields.
        /// </summary>
        public class WallCopy
        {
            /// <summary>
            /// Lists that CopyWall copies entry by entry into t_vertices, t_endPoints and
            /// t_currVertices.
            /// </summary>
            public List<Vector3d> vertices = new List<Vector3d>();
            public List<Vector3d> endPoints = new List<Vector3d>();
            public List<Vector3d> currVertices = new List<Vector3d>();
            public double thickness, height, newwidth, elevation;
        }
        /// <summary>
        /// Source of the wall data that CopyWall restores.
        /// </summary>
        public WallCopy wallt = new WallCopy();
        
        public double wallThickness;  
        public double wallHeight;
        public double newWidth;
        public double wallElevation;
        
        /// <summary>
        /// Two picks for a room switch: row 0 holds the first pick, row 1 the second, each as the
        /// two values SelectRoom returns. OnMouseUp reads toswitch[0,0] before writing, so the
        /// array must be allocated, with -1 marking an empty row, before Switch mode is used.
        /// </summary>
        public int[,] toswitch;
        double castThickness;

        List<List<int[]>> orderCasts;
        List<int> indwalls;
        int[] types;
        public int ncuts; // total number of necessary cuts
        public int wcuts;


        List<List<Vector2d>> bounds;
        List<List<Vector2d>> drawBounds;
        double[,] blimits;
        double totalArea;

        public int LayoutInd;

        bool formed0, formed1;

        List<int> activeRooms;
        List<int>[] neigbs;
        List<int>[] bdInds;
        List<int>[] bdOptInds;
        double[] initialv;
        List<Vertex> relatedVerts;
        List<int> deleteVertex;
        List<List<Wall>> walls;
        List<List<Cuboid>> cuboids;
        List<List<Door>> doors;
        public int numFloor;
        public double lastcost;
        public double Area;
        public double slabHeight;
        List<Pair<Vector3d, int>> jointVertices;
        int[] newed;

        Vector3d lastMove = new Vector3d();
        public double alignment = 0;
        public int times = 0;
        public int hlWall = -1;
        public int editWall = -1;
        public int hlPlane = -1;
        public int walltype = 0;
        /// <summary>
        /// Pairs in this group index cuboids or walls as [outer list, inner entry], with -1 for
        /// none.
        /// </summary>
        int[] moveCuboid = new int[] { -1, -1 };
        int[] hlCuboid = new int[] { -1, -1 };
        int[] currCuboid = new int[] { -1, -1 };
        int[] moveWall = new int[] { -1, -1 };
        /// <summary>
        /// Two min/max pairs start at MaxValue and MinValue, so the first real coordinate compared
        /// against them replaces both bounds.
        /// </summary>
        double[] boundary = new double[] { double.MaxValue, double.MinValue, double.MaxValue, double.MinValue };
        public int currWall = -1;
        public int currPlane = -1;
        public bool cast3D = false;
        public bool drawLabel = false;
        int totald = 0;
        int totalw = 0;
        List<int[]> pickCasts = new List<int[]>();
        public bool trad = false;
        double W1 = 0;
        double W2 = 0;
        double H1 = 0;
        double space = 1.5;
        double minLenOfWall = 0;
        List<List<Room>> recRooms = new List<List<Room>>();
        List<List<Room>> tRecRooms = new List<List<Room>>();
        List<List<Vector2d>> arrows = new List<List<Vector2d>>();
        List<List<Vector2d>> newArrows = new List<List<Vector2d>>();
        List<List<Vector2d>> missArrows = new List<List<Vector2d>>();
        List<List<Graph>> graph = new List<List<Graph>>();
        List<List<int>> groups = new List<List<int>>();
        public bool dispRoom = false;
        public int currentFloor = -1;
        public int optTimes = 0;
        List<List<ClipperLib.IntPoint>> clipPolys = new List<List<ClipperLib.IntPoint>>();
        int mxy = -1;
        Vertex orv0 = new Vertex(0, 0, 0);
        Vertex orv1 = new Vertex(0, 0, 0);
        List<Vector2d> mwc = new List<Vector2d>();
        List<int> wallinds = new List<int>();
        double currmove = 0;
        double[] currLimits = new double[4];
        public bool isOpt = true;
        Room StairRoom = new Room();
        // Set once layout 5's stair has been taken out for a wall move (MoveCuboid).
        bool movebegin = false;
        double lastMoveDist = 0;
        int activeFloor = -1;
        int drawFloor = -1;
        int currFloor = -1;
        public double thresh = 1e-6;
        List<double> oriArea = new List<double>();
        public bool slabdefined = false;
        int[] vertexType = new int[2];
        public int colorindex = 0;
        byte[,] slabcolors = new byte[,] { { 253, 205, 172, 255 }, { 203, 213, 232, 255 }, { 244, 202, 228, 255 }, { 228, 26, 28, 255 }, { 179, 226, 205, 255 }, { 230, 245, 201, 255 } };

        /// <summary>
        /// The GL context must exist before InitOpenGL issues GL calls, so InitializeContexts comes
        /// first; AutoMakeCurrent makes the context current when the control draws.
        /// </summary>
        public MeshView()
        {
            InitializeComponent();
            this.AutoMakeCurrent = true;
            this.InitializeContexts();
            InitOpenGL();
            InitBorder();
        }

        /// <summary>
        /// Rebuilds the t_ lists as new lists filled from wallt, so adding or removing entries on
        /// them leaves wallt's lists unchanged, then restores the four wall size fields from wallt.
        /// </summary>
        public void CopyWall()
        {
            t_vertices = new List<Vector3d>();
            t_endPoints = new List<Vector3d>();
            t_currVertices = new List<Vector3d>();
            foreach(Vector3d v in this.wallt.vertices)
            {
                t_vertices.Add(v);
                
            }
            foreach (Vector3d v in this.wallt.endPoints)
            {
                t_endPoints.Add(v);
            }
            foreach (Vector3d v in this.wallt.currVertices)
            {
                t_currVertices.Add(v);
            }
            wallThickness = this.wallt.thickness;
            wallHeight = this.wallt.height;
            newWidth = this.wallt.newwidth;
            wallElevation = this.wallt.elevation;
        }
        /// <summary>
        /// Builds a bitmap font as GL display lists through the paint event's device context. The
        /// old GDI font is selected back and the HDC released before any exception, so a failed
        /// build does not leave the Graphics object holding the handle.
        /// </summary>
        private void BuildFont(System.Windows.Forms.PaintEventArgs pe)
        {
            IntPtr hdc = pe.Graphics.GetHdc();
            IntPtr hOldFont = IntPtr.Zero;
            Font oldFont = new Font("Arial", 8, FontStyle.Bold, GraphicsUnit.Point, 0);
            // Reserves 128 consecutive display lists; wglUseFontBitmaps fills them for character
            // codes 0 to 127.
            fontBase = (uint)Tao.OpenGl.Gl.glGenLists(128);
            IntPtr hFont = oldFont.ToHfont();
            hOldFont = SelectObject(hdc, hFont);

            bool fontBuilt = wglUseFontBitmaps(hdc, 0, 128, fontBase);

            SelectObject(hdc, hOldFont);
            pe.Graphics.ReleaseHdc(hdc);

            if (!fontBuilt)
            {
                throw new Exception();
            }
        }
        /// <summary>
        /// Creates one display list per glyph from the font selected into the device context.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("opengl32", EntryPoint = "wglUseFontBitmaps")]
        public static extern bool wglUseFontBitmaps(IntPtr hDC, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint first, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint count, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] uint listBase);

        /// <summary>
        /// Returns the object previously selected into the context, which BuildFont keeps so it can
        /// select it back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("GDI32.DLL", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject([System.Runtime.InteropServices.In] IntPtr hDC, [System.Runtime.InteropServices.In] IntPtr font);

        /// <summary>
        /// Smooths a screen stroke, keeps a subset of its points as control points, and stores the
        /// fitted cubic spline in screenCurvePoints.
        /// </summary>
        private void GetCubicSplineFromStroke(List<Vector2d> screenPoints)
        {
            int N = screenPoints.Count;
            Vector2d[] points = new Vector2d[N];
            for (int i = 0; i < N; i++)
                points[i] = new Vector2d(screenPoints[i].x, screenPoints[i].y);


            //get a smoothed curve
            for (int s = 0; s < 1; s++)
            {
                // One forward pass with the update done in place: each inner point becomes the
                // average of the already smoothed previous point and the raw next one. The two end
                // points are kept.
                for (int i = 1; i < N - 1; i++)
                {
                    points[i] = (points[i - 1] + points[i + 1]) / 2.0;
                }
            }
            // choose some "control points" via decimation
            int stepSize = 4;
            int keypointCount = screenPoints.Count;
            // Uses the largest step from 4 down to 1 that still yields at least 5 control points.
            // For 10 points, step 4 gives 9/4+1 = 3 and step 3 gives 4, so step 2 is chosen with
            // 9/2+1 = 5 control points.
            while (stepSize > 0)
            {
                keypointCount = (screenPoints.Count - 1) / stepSize + 1;
                if (keypointCount >= 5)
                    break;
                stepSize--;
            }
            // Fewer than 5 points leave no step that works, so every point becomes a control
            // point.
            if (stepSize < 1)
            {
                stepSize = 1;
                keypointCount = screenPoints.Count;
            }
            Vector2d[] keypoints = new Vector2d[keypointCount];
            int index = 0;
            // (Count-1)/step+1 is exactly the number of indices 0, step, 2*step, … that stay
            // within the list, so index never runs past keypoints. With 10 points and step 2, this
            // takes indices 0, 2, 4, 6 and 8.
            for (int i = 0; i < screenPoints.Count; i += stepSize, index++)
            {
                keypoints[index] = points[i];
            }
            // Forces the curve to end at the stroke's last point; in the 10-point example, index 8
            // is replaced by index 9.
            keypoints[keypoints.Length - 1] = points[points.Length - 1];


            CubicSplineFitter2d csFitter = new CubicSplineFitter2d(keypoints);
            Vector2d[] curvePoints = csFitter.GetCurvePoints(10);
            screenCurvePoints = curvePoints.ToList();
        }

        /// <summary>
        /// Swapping records stores the current view into the outgoing record and loads the incoming
        /// record's view, so each record keeps its own camera.
        /// </summary>
        public MeshRecord MeshRecord
        {
            get { return meshRecord; }
            set
            {
                if (meshRecord != null) meshRecord.CurrentTransformation = currTransformation;
                meshRecord = value;
                if (meshRecord != null) currTransformation = meshRecord.CurrentTransformation;
                Refresh();
            }
        }

        /// <summary>
        /// Unlike the display toggles below, CurrentMode and CurrentDisplay do not repaint when
        /// they change.
        /// </summary>
        public EnumOperationMode CurrentMode
        {
            get { return currentMode; }
            set { currentMode = value; }
        }

        public DisplayMode CurrentDisplay
        {
            get { return currentDisplay; }
            set { currentDisplay = value; }
        }


        public bool ShowVertices
        {
            get { return showVertices; }
            set
            {
                showVertices = value;
                Refresh();
            }
        }

        public bool ShowTexture
        {
            get { return showTexture; }
            set
            {
                showTexture = value;
                Refresh();
            }
        }

        public bool ShowHiddenLine
        {
            get { return showHiddenLine; }
            set
            {
                showHiddenLine = value;
                Refresh();
            }
        }

        public bool SmoothShading
        {
            get { return smoothShading; }
            set
            {
                smoothShading = value;
                Refresh();
            }
        }

        /// <summary>
        /// Changes the GL point, line and blend state at once rather than at the next paint, then
        /// repaints.
        /// </summary>
        public bool Antialiasing
        {
            get { return antialiasing; }
            set
            {
                antialiasing = value;
                if (antialiasing)
                {
                    Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_POINT_SMOOTH);
                    Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LINE_SMOOTH);
                    Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_BLEND);
                }
                else
                {
                    Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_POINT_SMOOTH);
                    Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_LINE_SMOOTH);
                    Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_BLEND);
                }
                Refresh();
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MeshView
            // 
            this.ResumeLayout(false);

        }

        /// <summary>
        /// A zero width or height returns early, so scaleRatio never becomes 0 and the later pan
        /// divisions stay finite. For 800 by 600, scaleRatio is 600 and the trackball bounds become
        /// 800 by 600.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Size size = Size;
            if (size.Width == 0 || size.Height == 0) return;

            scaleRatio = size.Width > size.Height ? size.Height : size.Width;
            ball.SetBounds(size.Width * 1.0, size.Height * 1.0);

            Refresh();

        }

        /// <summary>
        /// Records the press in GL-style coordinates with y flipped and starts the mode's
        /// interaction. The tab and property grid are pointed at this view's record first.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Program.SetTabObject(this.MeshRecord);
            if (meshRecord != null)
            {
                
                Program.SetPropertyGridObject(meshRecord);
            }
            // Window y grows downward while GL y grows upward: with Height 600, a click at e.Y 100
            // becomes y 500.
            currMousePosition = new Vector2d(e.X, Height - e.Y);
            mouseDownPosition = currMousePosition;
            isMouseDown = true;
                
            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    // In 3D, left rotates, middle pans and right scales. In 2D there is no
                    // rotation: middle pans and any other button scales.
                    if (currentDisplay == DisplayMode.ThreeD)
                    {
                        switch (e.Button)
                        {
                            case MouseButtons.Left:
                                ball.Click(currMousePosition, Trackball.MotionType.Rotation);
                                break;
                            case MouseButtons.Middle:
                                // Pan uses size-relative coordinates, so the same divide by
                                // scaleRatio must be used on the matching Drag in OnMouseMove.
                                ball.Click(currMousePosition / scaleRatio, Trackball.MotionType.Pan);
                                break;
                            case MouseButtons.Right:
                                ball.Click(currMousePosition, Trackball.MotionType.Scale);
                                break;
                        }
                    }
                    else
                    {
                        if (e.Button == MouseButtons.Middle)
                            ball.Click(currMousePosition / scaleRatio, Trackball.MotionType.Pan);
                        else
                            ball.Click(currMousePosition, Trackball.MotionType.Scale);
                    }
                    break;
                case EnumOperationMode.Sketching:
                    if (e.Button == MouseButtons.Left)//Enable sketching only when left-button is pressed
                    {
                        // A fresh stroke and fresh hit lists start on each left press; OnMouseMove
                        // appends to screenStrokePoints only while it is non-null.
                        currStrokeFaces = new List<int>();
                        currStrokePoints = new List<int>();
                        screenStrokePoints = new List<Vector2d>();
                        screenStrokePoints.Add(currMousePosition);
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                    }
                    break;
                case EnumOperationMode.Picking:
                    break;
                case EnumOperationMode.Selection:
                    break;
    
            }
            
        } 


       

        /// <summary>
        /// Mouse positions use the same y flip as OnMouseDown, so trackball clicks and drags share
        /// one coordinate frame.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            currMousePosition = new Vector2d(e.X, Height - e.Y);
            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    if (isMouseDown)
                    {
                        if (currentDisplay == DisplayMode.ThreeD)
                        {
                            switch (e.Button)
                            {
                                case MouseButtons.Left:
                                    ball.Drag(currMousePosition);
                                    break;
                                case MouseButtons.Middle:
                                    ball.Drag(currMousePosition / scaleRatio);
                                    break;
                                case MouseButtons.Right:
                                    ball.Drag(currMousePosition);
                                    break;
                            }
                            Refresh();
                        }
                        else
                        {
                            if (e.Button == MouseButtons.Middle)
                            {
                                ball.Drag(currMousePosition / scaleRatio);
                                Refresh();
                            }
                            else
                            {
                                ball.Drag(currMousePosition);
                                Refresh();
                            }
                        }
                    }
                    break;
                

                // In 2D, a held button moves the grabbed cuboid; otherwise the cuboid under the
                // cursor is picked as the one a press would grab.
                case EnumOperationMode.MoveWall:
                    
                    if (currentDisplay == DisplayMode.TwoD)
                    {
                        if (isMouseDown)
                            MoveCuboid();
                        else
                            moveCuboid = SelectCuboid();
                    }
                    
                    this.Refresh();
                    break;

                case EnumOperationMode.ChooseWall:
                    // The highlight lasts only for the synchronous repaint done by Refresh, then
                    // is cleared, so it follows the cursor and never outlives the frame.
                    hlCuboid = SelectCuboid();
                    this.Refresh();
                    hlCuboid[0] = -1;
                    hlCuboid[1] = -1;
                    break;

                case EnumOperationMode.Sketching:
                    if (isMouseDown && e.Button == MouseButtons.Left && screenStrokePoints != null)
                    {
                        screenStrokePoints.Add(currMousePosition);
                        prevMousePosition.x = currMousePosition.x;
                        prevMousePosition.y = currMousePosition.y;
                        this.Refresh();
                    }
                    break;
                

            }
        }

        /// <summary>
        /// Commits the interaction begun in OnMouseDown. isMouseDown is cleared before the switch
        /// so paints triggered here no longer treat the button as held.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            currMousePosition = new Vector2d(e.X, Height - e.Y);
            isMouseDown = false;
            switch (currentMode)
            {
                case EnumOperationMode.Viewing:
                    // A click without movement returns early, so no repaint happens and the
                    // trackball motion is not folded into the view.
                    if (currMousePosition == mouseDownPosition)
                        return;
                    Matrix4d mat = ball.GetMatrix();
                    // The drag matrix is premultiplied into the stored view before ball.End is
                    // called; OnPaint composes it the same way, so the picture does not jump on
                    // release.
                    currTransformation = mat * currTransformation;
                    ball.End();
                    Refresh();
                    break;
                
                case EnumOperationMode.MoveWall:
                    int[] ref_wall = new int[2];
                    ref_wall[0] = moveWall[0];
                    ref_wall[1] = moveWall[1];
                    int[] ref_cuboid = new int[2];
                    ref_cuboid[0] = moveCuboid[0];
                    ref_cuboid[1] = moveCuboid[1];
                    // The move is applied on activeFloor and that floor's walls are rebuilt before
                    // the repaint; the move state is cleared only after the repaint.
                    bool isValid = OnMoveWall(activeFloor);
                    
                    ReBuildWalls(activeFloor);
                    ReBuildWalls(activeFloor);
                    
                    Refresh();
                    moveWall[0] = -1;
                    moveWall[1] = -1;
                    moveCuboid[0] = -1;
                    moveCuboid[1] = -1;
                    times = 0;
                    break;

                case EnumOperationMode.ChooseWall:
                    if(currentDisplay == DisplayMode.TwoD)
                    {
                        currCuboid = SelectCuboid();
                        if (currCuboid[1] != -1)
                        {
                            // Sizes are sent in the order height, width, thickness, elevation.
                            double[] lens = new double[4];
                            lens[0] = cuboids[currCuboid[0]][currCuboid[1]].height;
                            lens[1] = cuboids[currCuboid[0]][currCuboid[1]].width;
                            lens[2] = cuboids[currCuboid[0]][currCuboid[1]].thickness;
                            lens[3] = cuboids[currCuboid[0]][currCuboid[1]].elevation;
                            Program.SetTextbox(lens);
                        }
                    }
                    this.Refresh();
                    break;
                case EnumOperationMode.Switch:
                    int[] roomIndex = SelectRoom();                    
                    // The first click fills row 0 and the next fills row 1; a later click
                    // overwrites row 1 while row 0 stays set.
                    if(toswitch[0,0] == -1)
                    {
                        toswitch[0,0] = roomIndex[0];
                        toswitch[0,1] = roomIndex[1];
                    }
                    else
                    {
                        toswitch[1,0] = roomIndex[0];
                        toswitch[1,1] = roomIndex[1];
                    }
                    this.Refresh();
                    if(toswitch[0,0] != -1 && toswitch[1,0] != -1)
                    {
                        // The first values of the two picks are compared, and picks that differ
                        // are refused with a message instead of calling SwitchRooms.
                        if(toswitch[0,0]!=toswitch[1,0])
                        {
                            System.Windows.Forms.MessageBox.Show("Wrong choice: The two rooms are not on the same floor!");
                        }
                        else
                        {
                            SwitchRooms();
                        }
                    }
                    this.Refresh();
                    break;

                case EnumOperationMode.Selection:
                    SelectCasts();
                    this.Refresh();
                    break;

                case EnumOperationMode.Sketching:
                    if (e.Button == MouseButtons.Left)
                    {
                        // On left release, the raw stroke is replaced for display by its fitted
                        // spline.
                        GetCubicSplineFromStroke(screenStrokePoints);
                        
                        this.Refresh();
                    }
                    break;
            }


            
            
        }
        /// <summary>
        /// Sets up one positional light at (5, 5, 5); the w of 1 makes it a point light. Color
        /// material makes glColor drive the front-face ambient and diffuse terms.
        /// </summary>
        void InitLighting()
        {
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LIGHTING);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_NORMALIZE);
            float f = 1.0f;
            float ff = 0.1f;
            int shininess = 128;
            float[] white = new float[] { f, f, f, 1.0f };
            float[] black = new float[] { ff, ff, ff, 1.0f };
            float[] lpos = new float[] { 5.0f, 5.0f, 5.0f, 1.0f };


            Tao.OpenGl.Gl.glLightfv(Tao.OpenGl.Gl.GL_LIGHT0, Tao.OpenGl.Gl.GL_DIFFUSE, white);
            Tao.OpenGl.Gl.glLightfv(Tao.OpenGl.Gl.GL_LIGHT0, Tao.OpenGl.Gl.GL_SPECULAR, black);
            Tao.OpenGl.Gl.glLightfv(Tao.OpenGl.Gl.GL_LIGHT0, Tao.OpenGl.Gl.GL_POSITION, lpos);
            
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_LIGHT0);

            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_COLOR_MATERIAL);
            Tao.OpenGl.Gl.glColorMaterial(Tao.OpenGl.Gl.GL_FRONT, Tao.OpenGl.Gl.GL_AMBIENT_AND_DIFFUSE);

            float[] spec = new float[] { 0.9f, 0.9f, 0.9f, 1.0f };
            float[] diff = new float[] { 0.9f, 0.9f, 0.99f, 1.0f };
            float[] amb = new float[] { 0.9f, 0.9f, 0.99f, 1.0f };


            Tao.OpenGl.Gl.glMaterialfv(Tao.OpenGl.Gl.GL_FRONT, Tao.OpenGl.Gl.GL_SPECULAR, diff);
            Tao.OpenGl.Gl.glMaterialfv(Tao.OpenGl.Gl.GL_FRONT, Tao.OpenGl.Gl.GL_DIFFUSE, spec);
            Tao.OpenGl.Gl.glMaterialfv(Tao.OpenGl.Gl.GL_FRONT, Tao.OpenGl.Gl.GL_AMBIENT, amb);
            Tao.OpenGl.Gl.glMaterialf(Tao.OpenGl.Gl.GL_FRONT, Tao.OpenGl.Gl.GL_SHININESS, shininess);

            

        }

        /// <summary>
        /// Draw order: clear, view transform, mesh passes, algorithm overlays, then the 3D or 2D
        /// layout, then strokes, then swap. The font is built before the DesignMode check, so a
        /// first paint in the designer also creates it.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if(!initFont)
            {
                BuildFont(e);
                initFont = true;
            }
            Color backColor = SystemColors.Control;
            if (DesignMode)
            {
                base.OnPaint(e);
                return;
            }
            
            MakeCurrent();

            InitMatrix();

            // The live trackball drag is composed on top of the stored view, so the model follows
            // the mouse before OnMouseUp commits it.
            Matrix4d mat = ball.GetMatrix() * currTransformation;

            Tao.OpenGl.Gl.glClearColor(backColor.R / 255.0f, backColor.G / 255.0f, backColor.B / 255.0f, 0);
            Tao.OpenGl.Gl.glClearColor(1, 1, 1, 0);
            Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);

            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);

            if (!useGLOrthoProjection)
            {
                Tao.OpenGl.Gl.glPushMatrix();
                // glMultMatrixd reads 16 values in column-major order, and the transpose adapts
                // the matrix to that. The push here must stay paired with the pop guarded by the
                // same flag at the end.
                Tao.OpenGl.Gl.glMultMatrixd(mat.Transpose().ToArray());
            }
            else
            {
                Tao.OpenGl.Gl.glLoadMatrixd(mat.Transpose().ToArray());
            }

            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_POLYGON_OFFSET_FILL);    
            
            //Draw here
            if (meshRecord != null && meshRecord.Mesh != null)
            {
                if (smoothShading)
                {
                    DrawSmoothShaded();
                }
                else
                {
                    DrawFlatShaded();
                }

                if (showHiddenLine)
                {
                    DrawWireframe();
                }

                if (showVertices)
                {
                    DrawPoints();
                }

                foreach (IMeshDisplay imd in meshRecord.AlgorithmObjects)
                    imd.Display();


                if (currentMode == EnumOperationMode.Selection)
                {
                    if(isMouseDown)
                    {
                        SelectVertexByRect();
                        DrawSelectedVertice_ByPoint();
                    }
                }
            }
            if (currentDisplay == DisplayMode.ThreeD)
            {
                if (walls != null && walls.Count > 0)
                {
                    // Loops over numFloor rather than walls.Count, so doors and walls must hold at
                    // least numFloor lists. Doors are drawn with kind 3 and only closed walls with
                    // a cuboid are drawn with kind 1.
                    for (int f = 0; f < numFloor; f++)
                    {
                        drawFloor = f;
                        for (int j = 0; j < doors[drawFloor].Count; j++)
                            DrawWall(3, f, j, -1, 0);
                        for (int j = 0; j < walls[f].Count; j++)
                            if (walls[f][j].cuboid != null && walls[f][j].open == false)
                                DrawWall(1, f, walls[f][j].cuboid.wallIndex, -1, 0);
                    }
                }
                if (pickCasts != null && pickCasts.Count > 0)
                {
                    for (int i = 0; i < pickCasts.Count; i++)
                    {
                        // Each picked cast carries three indices, all passed to DrawWall with kind
                        // 4.
                        DrawWall(4, pickCasts[i][0], pickCasts[i][1], pickCasts[i][2], 0);
                    }
                }
                if (showTexture)
                    DrawTexture();
                if (drawLabel)
                    DrawSlabLabel();
            }
            else
            {
                if (recRooms != null && recRooms.Count > 0)
                    DrawInit();

                if (walls != null && walls.Count > 0)
                {
                    // The 2D view draws every floor in walls; drawFloor is set first because doors
                    // are indexed through it.
                    for (int f = 0; f < walls.Count; f++)
                    {
                        drawFloor = f;
                        for (int w = 0; w < walls[f].Count; w++)
                        {
                            if (walls[f][w].cuboid != null)
                                DrawWall(walls[f][w].cuboid.wallIndex, 0);
                        }
                        for (int d = 0; d < doors[drawFloor].Count; d++)
                            DrawCuboid(2, false, doors[drawFloor][d].cuboid);
                    }
                }
                if (moveWall[0] != -1)
                {
                    if (walls[moveWall[0]][moveWall[1]].cuboid != null)
                        DrawCuboid(1, true, walls[moveWall[0]][moveWall[1]].cuboid);
                }
                // The cuboid grabbed for a wall move is drawn again on top with its own label as
                // the kind.
                if (moveCuboid[1] != -1)
                    DrawCuboid(cuboids[moveCuboid[0]][moveCuboid[1]].label, true, cuboids[moveCuboid[0]][moveCuboid[1]]);
                if (drawLabel)
                    DrawSlabLabel();
                
            }
            
            DrawStrokes();
            
            
            


            if (!useGLOrthoProjection)
                Tao.OpenGl.Gl.glPopMatrix();

            SwapBuffers();
        }

        /// <summary>
        /// The projector is created while the drawing transform is on the modelview stack, so its
        /// projections match what OnPaint shows; the push and pop leave the stack unchanged.
        /// </summary>
        public void ObtainGLProjector()
        {
            if (!useGLOrthoProjection)
            {
                Tao.OpenGl.Gl.glPushMatrix();
                Matrix4d mat = ball.GetMatrix() * currTransformation;
                Tao.OpenGl.Gl.glMultMatrixd(mat.Transpose().ToArray());
                glProjector = new OpenGLProjector();
                Tao.OpenGl.Gl.glPopMatrix();
            }
            else
                glProjector = new OpenGLProjector();
        }

        /// <summary>
        /// For each stroke point, finds the first face in index order whose projected triangle
        /// contains it, records that face once, and records its corner nearest the point. Faces
        /// whose first corner is off-screen or hidden are skipped.
        /// </summary>
        public void GetMeshPointsFromStroke()
        {
            if (screenStrokePoints.Count < 1)
                return;
            ObtainGLProjector();

            OpenGLProjector projector = glProjector;
            Rectangle viewport = new Rectangle(0, 0, Width, Height);
            Mesh mesh = MeshRecord.Mesh;
            double depthTest = -1e-4;
            foreach (Vector2d p in screenStrokePoints)
            {
                int closestFaceId = -1;
                // Faces are stored as three vertex ids each, so k = i*3 is the face's offset into
                // FaceIndex, and vertex positions are read at id*3.
                for (int i = 0, k = 0; i < mesh.FaceCount; i++, k = i * 3)
                {
                    int p0Id = mesh.FaceIndex[k];
                    int p1Id = mesh.FaceIndex[k + 1];
                    int p2Id = mesh.FaceIndex[k + 2];

                    Vector3d p0 = projector.Project(mesh.VertexPos, p0Id * 3);
                    Vector3d p1 = projector.Project(mesh.VertexPos, p1Id * 3);
                    Vector3d p2 = projector.Project(mesh.VertexPos, p2Id * 3);
                    Vector2d pp0 = new Vector2d(p0.x, p0.y);
                    Vector2d pp1 = new Vector2d(p1.x, p1.y);
                    Vector2d pp2 = new Vector2d(p2.x, p2.y);

                    if (!viewport.Contains((int)p0.x, (int)p0.y)) continue;

                    //depth test
                    double depth = projector.GetDepthValue((int)p0.x, (int)p0.y);
                    // A depth buffer value smaller than the corner's own depth by more than 1e-4
                    // means something nearer covers it. For example, a buffer value of 0.40
                    // against p0.z 0.42 gives -0.02, so the face is skipped. Only the first corner
                    // is tested.
                    if (depth - p0.z < depthTest)
                    {
                        continue; //if occlusion, go to next triangle
                    }

                    if (PointInTriangle(p, pp0, pp1, pp2))
                    {
                        closestFaceId = i;
                        if (!currStrokeFaces.Contains(closestFaceId))
                        {
                            currStrokeFaces.Add(closestFaceId);

                            double len0 = (p - pp0).Length();
                            double len1 = (p - pp1).Length();
                            double len2 = (p - pp2).Length();
                            // Picks the nearer of corners 0 and 1, then compares that distance
                            // with corner 2. With lengths 3, 5 and 2, corner 0 beats corner 1, but
                            // 3 < 2 fails, so corner 2 wins.
                            int closestVertId0 = len0 < len1 ? p0Id : p1Id;
                            int closestVertId1 = Math.Min(len0, len1) < len2 ? closestVertId0 : p2Id;
                            if (!currStrokePoints.Contains(closestVertId1))
                                currStrokePoints.Add(closestVertId1);
                        }
                        // Stops at the first containing face even when that face was already
                        // recorded, so one stroke point never adds more than one face.
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// The point is inside when, for each edge, it lies on the same side as the opposite
        /// corner; points on an edge count as inside because SameSide accepts zero.
        /// </summary>
        bool PointInTriangle(Vector2d p, Vector2d a, Vector2d b, Vector2d c)
        {
            if (SameSide(p, a, b, c) && SameSide(p, b, a, c) && SameSide(p, c, a, b))
                return true;
            else
                return false;
        }

        bool SameSide(Vector2d p1, Vector2d p2, Vector2d a, Vector2d b)
        {
            Vector3d _a = new Vector3d(a);
            Vector3d _b = new Vector3d(b);
            Vector3d _p1 = new Vector3d(p1);
            Vector3d _p2 = new Vector3d(p2);
            // The cross products of the 2D vectors, lifted to Vector3d, point along one axis; a
            // non-negative dot means p1 and p2 turn the same way from edge a→b.
            Vector3d cp1 = (_b - _a).Cross(_p1 - _a);
            Vector3d cp2 = (_b - _a).Cross(_p2 - _a);
            if (cp1.Dot(cp2) >= 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Offsets each stroke point by 20 pixels along the stroke's normal in both directions and
        /// picks the vertex under each offset point. front1 gathers the picks on one side and
        /// front2 those on the other. At least two points are needed to form a tangent.
        /// </summary>
        public void GetFrontsFromStroke()
        {
            if (screenStrokePoints.Count < 2)
                return;
            ObtainGLProjector();

            OpenGLProjector projector = glProjector;
            Rectangle viewport = new Rectangle(0, 0, Width, Height);
            Mesh mesh = MeshRecord.Mesh;
            double len = 20;
            List<Vector2d> _front1 = new List<Vector2d>();
            List<Vector2d> _front2 = new List<Vector2d>();
            
            //Store normals
            int count = screenStrokePoints.Count;
            for (int j = 0; j < count; j++)
            {
                Vector2d N = new Vector2d();
                Vector2d P = screenStrokePoints[j];
                // End points use a one-sided tangent; inner points sum the unit forward and
                // backward tangents, giving the bisecting direction at a bend.
                if (j == 0)
                {
                    Vector2d T = screenStrokePoints[j + 1] - P;
                    // (T.y, -T.x) turns the tangent a quarter turn clockwise: a stroke moving
                    // along (1, 0) gets normal (0, -1). Then P = (100, 100) yields t1 = (100, 80)
                    // and t2 = (100, 120).
                    N = new Vector2d(T.y, -T.x).Normalize();
                }
                else if (j == count - 1)
                {
                    Vector2d T = P - screenStrokePoints[j - 1];
                    N = new Vector2d(T.y, -T.x).Normalize();
                }
                else
                {
                    Vector2d T1 = (screenStrokePoints[j + 1] - P).Normalize();
                    Vector2d T2 = (P - screenStrokePoints[j - 1]).Normalize();
                    Vector2d T = T1 + T2;
                    N = new Vector2d(T.y, -T.x).Normalize();
                }
                
                Vector2d t1 = P + len * N;
                Vector2d t2 = P - len * N;
                _front1.Add(t1);
                _front2.Add(t2);
            }

            front1 = new List<int>();
            foreach (Vector2d v in _front1)
            {
                Vector2d p = v; 
                int closestId = PickSelectedVertexByPoint(p);
                // Failed picks are skipped and nothing is deduplicated, so front1 and front2 can
                // be shorter than the stroke and may repeat a vertex.
                if (closestId == -1) continue; //fail to select
                
                front1.Add(closestId);
            }

            front2 = new List<int>();
            foreach (Vector2d v in _front2)
            {
                Vector2d p = v;
                int closestId = PickSelectedVertexByPoint(p);
                if (closestId == -1) continue; //fail to select
                front2.Add(closestId);
            }
        }
        
    }
}
