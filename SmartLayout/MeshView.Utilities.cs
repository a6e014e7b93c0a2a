/*
 * Supplies the MeshView control with tolerance-based geometry helpers, in-place list utilities, a
 * PostScript export of the floor plans and OpenGL drawing of walls and cuboids. Most comparisons
 * treat points or values as equal when they differ by less than the shared field thresh, and the
 * segment tests handle only vertical or horizontal segments. Export_PS reads the per-floor walls,
 * doors and recRooms lists, GetRelatedWall uses activeFloor and DrawWall uses drawFloor, so those
 * fields must index valid floors. Text drawing relies on font display lists starting at fontBase,
 * and DrawCuboid advances the shared colorindex on each label-3 call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using MyGeometry;

using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

using Tao.Platform.Windows;
using Tao.OpenGl;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Writes the plan of every floor as PostScript drawing commands into the named file, all
        /// on one page that ends with showpage. Each floor is drawn in this order: open walls,
        /// closed walls, doors, room labels. Later items paint over earlier ones. Model x and y are
        /// scaled by 200 and shifted by (200, 400), so a vertex at (1.5, 0.25) becomes (500, 450).
        /// The z coordinate is dropped.
        /// </summary>
        public void Export_PS(String filename)
        {
                        
            StreamWriter sw = new StreamWriter(filename);
            // The invariant culture stays in force for the whole write, so double.ToString() emits
            // a dot as the decimal separator, which PostScript numbers need. The finally block
            // restores the previous culture even if writing throws.
            System.Globalization.CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {

            int i, j, k, cnt;
            
            double r, g, b;
            
            Vector2d p, offset;
            
            offset = new Vector2d();
            // Offset of (200, 400) in PostScript units, added after each point is scaled.
            offset = new Vector2d(1, 2) * 200;
            
            // walls, doors and recRooms are indexed by floor, so each must hold at least numFloor
            // entries.
            for(i = 0; i< numFloor; i++)
            {
                
                for(j = 0; j < walls[i].Count; j++)
                {
                    if(walls[i][j].open)
                    {
                        // Only the first half of the cuboid's vertices is traced as the outline. A
                        // cuboid with 8 vertices gives a 4-point polygon made from vertices 0 to
                        // 3.
                        cnt = walls[i][j].cuboid.vertices.Count/2;
                        sw.WriteLine("newpath");
                        p = new Vector2d(walls[i][j].cuboid.vertices[0].Coord.x, walls[i][j].cuboid.vertices[0].Coord.y);
                        p *= 200;
                        p += offset;
                        sw.Write(p.x.ToString() + " ");
                        sw.Write(p.y.ToString() + " ");
                        sw.WriteLine("moveto ");
                        for(k = 1; k < cnt; k++)
                        {
                            p = new Vector2d(walls[i][j].cuboid.vertices[k].Coord.x,walls[i][j].cuboid.vertices[k].Coord.y);
                            p *= 200;
                            p += offset;
                            sw.Write(p.x.ToString() + " ");
                            sw.Write(p.y.ToString() + " ");
                            sw.WriteLine("lineto ");
                        }

                        sw.WriteLine("closepath");
                        // gsave and grestore around fill keep the current path alive, so the same
                        // outline can be stroked after it is filled.
                        sw.WriteLine("gsave");
                        // Open walls are filled and outlined in light grey (0.9). They are drawn
                        // before the closed walls, so black closed walls land on top wherever the
                        // two overlap.
                        r = 0.9;
                        g = 0.9;
                        b = 0.9;
                        sw.WriteLine("{0} {1} {2} {3}", r.ToString(), g.ToString(), b.ToString(), "setrgbcolor");
                        sw.WriteLine("fill");
                        sw.WriteLine("grestore");
                        sw.WriteLine("{0} {1} {2} {3}", r.ToString(), g.ToString(), b.ToString(), "setrgbcolor");

                        sw.WriteLine("1 setlinewidth");
                        sw.WriteLine("stroke");

                    }
                }
                
                for(j = 0; j < walls[i].Count; j++)
                {
                    if(!walls[i][j].open)
                    {
                        cnt = walls[i][j].cuboid.vertices.Count/2;
                        sw.WriteLine("newpath");
                        p = new Vector2d(walls[i][j].cuboid.vertices[0].Coord.x, walls[i][j].cuboid.vertices[0].Coord.y);
                        p *= 200;
                        p += offset;
                        sw.Write(p.x.ToString() + " ");
                        sw.Write(p.y.ToString() + " ");
                        sw.WriteLine("moveto ");
                        for(k = 1; k < cnt; k++)
                        {
                            p = new Vector2d(walls[i][j].cuboid.vertices[k].Coord.x,walls[i][j].cuboid.vertices[k].Coord.y);
                            p *= 200;
                            p += offset;
                            sw.Write(p.x.ToString() + " ");
                            sw.Write(p.y.ToString() + " ");
                            sw.WriteLine("lineto ");
                        }

                        sw.WriteLine("closepath");
                        sw.WriteLine("gsave");
                        // Closed walls repeat the same path steps in black.
                        r = 0.0;
                        g = 0.0;
                        b = 0.0;
                        sw.WriteLine("{0} {1} {2} {3}", r.ToString(), g.ToString(), b.ToString(), "setrgbcolor");
                        sw.WriteLine("fill");
                        sw.WriteLine("grestore");
                        sw.WriteLine("{0} {1} {2} {3}", r.ToString(), g.ToString(), b.ToString(), "setrgbcolor");

                        sw.WriteLine("1 setlinewidth");
                        sw.WriteLine("stroke");
                    }
                }
                
                // This line is only a PostScript comment and draws nothing.
                sw.WriteLine("% Doors and Windows");
                
                // Each door outline is exactly the first four cuboid vertices, so every entry in
                // doors needs at least four.
                for(j = 0; j < doors[i].Count; j++)
                {
                    p = new Vector2d(doors[i][j].cuboid.vertices[0].Coord.x,doors[i][j].cuboid.vertices[0].Coord.y);
                    p *= 200;
                    p += offset;
                    sw.Write(p.x.ToString() + " ");
                    sw.Write(p.y.ToString() + " ");
                    sw.WriteLine("moveto ");
                    for(k = 1; k < 4; k++)
                    {
                        p = new Vector2d(doors[i][j].cuboid.vertices[k].Coord.x, doors[i][j].cuboid.vertices[k].Coord.y);
                        p *= 200;
                        p += offset;
                        sw.Write(p.x.ToString() + " ");
                        sw.Write(p.y.ToString() + " ");
                        sw.WriteLine("lineto ");
                    }
                    sw.WriteLine("closepath");
                    sw.WriteLine("gsave");
                    // Items whose elevation is above thresh get a pink fill, the rest a teal one.
                    // The same color is then used for the outline stroke.
                    if(doors[i][j].elevation > thresh)
                    {
                        r = 1.0;
                        g = 0.8;
                        b = 0.9;
                    }else{
                        r = 0.6;
                        g = 0.8;
                        b = 0.8;
                       
                    }
                    sw.WriteLine("{0} {1} {2} {3}", r.ToString(), g.ToString(), b.ToString(), "setrgbcolor");
                    sw.WriteLine("fill");
                    sw.WriteLine("grestore");
                    sw.WriteLine("{0} {1} {2} {3}", r.ToString(), g.ToString(), b.ToString(), "setrgbcolor");
                    sw.WriteLine("1 setlinewidth");
                    sw.WriteLine("stroke");
                }

                
                r = 0.0;
                g = 0.0;
                b = 0.0;
                
                // Each room name goes at the room's last vertex, shifted by a quarter of its width
                // in x and half its length in y, in 8-point Courier.
                for(j = 0; j < recRooms[i].Count; j++)
                {
                    cnt = recRooms[i][j].vertex.Count - 1;
                    p = new Vector2d(recRooms[i][j].vertex[cnt].x + recRooms[i][j].width/4, recRooms[i][j].vertex[cnt].y + recRooms[i][j].length/2);
                    p *= 200;
                    p += offset;
                    
                    sw.WriteLine("{0} {1} {2} {3}", r.ToString(), g.ToString(), b.ToString(), "setrgbcolor");
                    sw.WriteLine("/Courier findfont");
                    sw.WriteLine("8 scalefont");
                    
                    sw.WriteLine("setfont");
                    sw.WriteLine("newpath");
                    sw.Write(p.x.ToString() + " ");
                    sw.Write(p.y.ToString() + " ");
                    sw.WriteLine("moveto ");
                    sw.Write("(");
                    
                    string n = recRooms[i][j].name;
                    
                    
                    // Two names are replaced by four-letter forms. Every other name is written
                    // unchanged inside the PostScript string.
                    if(n == "Utility")
                        n = "UTIL";
                    if(n == "Laundry")
                        n = "LAUN";
                        
                    sw.WriteLine("{0}{1}", n,  ") show");

                    sw.WriteLine("0.5 setlinewidth");
                    sw.WriteLine("stroke");
                }
            }
            sw.WriteLine();
            sw.WriteLine("showpage");
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
            }
            // Closing the writer flushes the buffered text to the file.
            sw.Close();
        }

    	/// <summary>
    	/// Returns true as soon as any vertex in verts lies closer than thresh to v, measured as
    	/// full 3D distance. An empty list gives false.
    	/// </summary>
    	public bool Contain(List<Vertex> verts, Vertex v)
        {
        	bool ret = false;
        	for(int i = 0; i < verts.Count; i++)
        	{
        		Vector3d dv = v.Coord - verts[i].Coord;
        		if(dv.Length() < thresh){
        			ret = true;
        			break;
        		}
        	}
        	
        	return ret;
        }
        
        /// <summary>
        /// Removes near-duplicate points in place, keeping the first point of each cluster in list
        /// order. After RemoveAt, j is stepped back so the element that slid into slot j is also
        /// checked. Each point is compared only with the points that were kept, so the result
        /// depends on order. With thresh 1, points at x = 0, 0.8 and 1.6 keep 0 and 1.6.
        /// </summary>
        public void Distinct(List<Vector3d> pnts)
        {
        	for(int i = 0; i < pnts.Count - 1; i++)
        	{
        		for(int j = i + 1; j < pnts.Count; j++)
        		{
        			Vector3d dv = pnts[j] - pnts[i];
        			if(dv.Length() < thresh)
        			{
        				pnts.RemoveAt(j);
        				j--;
        			}
        		}
        	}
        }
        
        /// <summary>
        /// The same for vertices, compared by their coordinates.
        /// </summary>
        public void Distinct(List<Vertex> pnts)
        {
        	for(int i = 0; i < pnts.Count - 1; i++)
        	{
        		for(int j = i + 1; j < pnts.Count; j++)
        		{
        			if((pnts[j].Coord - pnts[i].Coord).Length() < thresh)
        			{
        				pnts.RemoveAt(j);
        				j--;
        			}
        		}
        	}
        }
        
        /// <summary>
        /// Exact-equality version. For [1, 2, 1, 1], i = 0 removes the 1 at index 2, rechecks index
        /// 2, removes the next 1, and leaves [1, 2].
        /// </summary>
        public void Distinct(List<int> arr)
        {
        	for(int i = 0; i < arr.Count - 1; i++)
        	{
        		for(int j = i + 1; j < arr.Count; j++)
        		{
        			if(arr[j] == arr[i])
        			{
        				arr.RemoveAt(j);
        				j--;
        			}
        		}
        	}
        }
        
        /// <summary>
        /// A value is dropped when its absolute difference from an earlier kept value is below
        /// thresh.
        /// </summary>
        public void Distinct(List<double> arr)
        {
        	for(int i = 0; i < arr.Count - 1; i++)
        	{
        		for(int j = i + 1; j < arr.Count; j++)
        		{
        			if(Math.Abs(arr[j] - arr[i]) < thresh)
        			{
        				arr.RemoveAt(j);
        				j--;
        			}
        		}
        	}
        }
        
        /// <summary>
        /// Returns the values of array1 that also appear in array2, in array1's order. The break
        /// stops at the first match, and Distinct then removes repeats, so [3, 1, 3] and [3, 5]
        /// give [3]. If either list is empty, the result is empty.
        /// </summary>
        public List<int> Intersect(List<int> array1, List<int> array2)
        {
        	int i, j;
        	List<int> nar = new List<int>();
			for(i = 0; i < array1.Count; i++)
			{
				for(j = 0; j < array2.Count; j++)
				{
					if(array2[j] == array1[i])
					{
						nar.Add(array1[i]);
						break;
					}
				}
				
			}
			Distinct(nar);
			return nar;
        }
        
        /// <summary>
        /// Copies each value into a new double array, returned as the untyped Array. The source
        /// array is not modified.
        /// </summary>
        public Array ConvertArrayType(double[] arr)
        {
        	Array nar = new double[arr.Length];
        	for(int i = 0; i < arr.Length; i++)
        	{
        		nar.SetValue(arr[i], i);
        	}
        	return nar;
        }
        
        /// <summary>
        /// Same copy for a 2D array, keeping its row and column counts.
        /// </summary>
        public Array ConvertArrayType(double[,] arr)
        {
        	int rows = arr.GetLength(0);
        	int cols = arr.GetLength(1);
        	Array nar = new double[rows, cols];
        	for(int i = 0; i < rows; i++)
        	{
        		for(int j = 0; j < cols; j++)
        		{
        			nar.SetValue(arr[i,j], i, j);
        		}
        	}
        	return nar;
        }
        
        /// <summary>
        /// Tests whether v lies strictly inside an axis-aligned segment from v1 to v2. It must be
        /// within thresh of the segment's line and at least thresh away from both ends along it. A
        /// segment that is neither vertical nor horizontal always gives false. With thresh 0.01 and
        /// segment (0,0)-(0,1), (0,0.5) is true and (0,0.005) is false.
        /// </summary>
        public bool Point_In_Line(Vector2d v1, Vector2d v2, Vector2d v)
        {
        	bool flg = false;
        	if(Math.Abs(v1.x - v2.x) < thresh)
			{
				if(Math.Abs(v.x - v1.x) < thresh && 
				   v.y < Math.Max(v1.y, v2.y) - thresh && 
				   v.y > Math.Min(v1.y, v2.y) + thresh){
        			flg = true;
        		}
			}else if(Math.Abs(v1.y - v2.y) < thresh){
				if(Math.Abs(v.y - v1.y) < thresh &&
				   v.x < Math.Max(v1.x, v2.x) - thresh &&
				   v.x > Math.Min(v1.x, v2.x) + thresh){
					flg = true;
				}
			}
        	
        	return flg;
        }
        
    	/// <summary>
    	/// Same test on the x and y of 3D points; z is ignored.
    	/// </summary>
    	public bool Point_In_Line(Vector3d v1, Vector3d v2, Vector3d v)
        {
        	bool flg = false;
        	if(Math.Abs(v1.x - v2.x) < thresh)
			{
				if(Math.Abs(v.x - v1.x) < thresh && 
				   v.y < Math.Max(v1.y, v2.y) - thresh && 
				   v.y > Math.Min(v1.y, v2.y) + thresh){
        			flg = true;
        		}
			}else if(Math.Abs(v1.y - v2.y) < thresh){
				if(Math.Abs(v.y - v1.y) < thresh &&
				   v.x < Math.Max(v1.x, v2.x) - thresh &&
				   v.x > Math.Min(v1.x, v2.x) + thresh){
					flg = true;
				}
			}
        	
        	return flg;
        }
        
        /// <summary>
        /// Unlike Point_In_Line, endpoints count here. A v within 0.001 of either end returns true
        /// at once, and the range along the segment is widened by 0.001 instead of narrowed. The
        /// tolerance is fixed and does not use thresh. A segment that is not axis-aligned gives
        /// false unless v hits an endpoint.
        /// </summary>
        public bool Point_On_Line(Vector2d v1, Vector2d v2, Vector2d v)
        {
        	bool flg = false;
        	double localthresh = 0.001;
        	Vector2d dv = v - v1;
        	if(dv.Length() < localthresh || (v - v2).Length() < localthresh)
        	{
        		return true;
        	}
        	if(Math.Abs(v1.x - v2.x) < localthresh)
			{
				if(Math.Abs(v.x - v1.x) < localthresh && 
				   v.y < Math.Max(v1.y, v2.y) + localthresh && 
				   v.y > Math.Min(v1.y, v2.y) - localthresh){
        			flg = true;
        		}
			}else if(Math.Abs(v1.y - v2.y) < localthresh){
				if(Math.Abs(v.y - v1.y) < localthresh &&
				   v.x < Math.Max(v1.x, v2.x) + localthresh &&
				   v.x > Math.Min(v1.x, v2.x) - localthresh){
					flg = true;
				}
			}
        	
        	return flg;
        }
        
        
        /// <summary>
        /// The 3D form uses a tolerance of 0.0001 and ignores z in the axis tests. It checks the
        /// range along the segment with no margin.
        /// </summary>
        public bool Point_On_Line(Vector3d v1, Vector3d v2, Vector3d v)
        {
        	bool flg = false;
        	double localthresh = 0.0001;
        	Vector3d dv = v - v1;
        	// This endpoint shortcut uses full 3D length, so a point at the right x and y but a
        	// different z does not pass it.
        	if(dv.Length() < localthresh || (v - v2).Length() < localthresh)
        	{
        		return true;
        	}
        	if(Math.Abs(v1.x - v2.x) < localthresh)
			{
				if(Math.Abs(v.x - v1.x) < localthresh && 
				   v.y < Math.Max(v1.y, v2.y) && 
				   v.y > Math.Min(v1.y, v2.y)){
        			flg = true;
        		}
			}else if(Math.Abs(v1.y - v2.y) < localthresh){
				if(Math.Abs(v.y - v1.y) < localthresh &&
				   v.x < Math.Max(v1.x, v2.x) &&
				   v.x > Math.Min(v1.x, v2.x)){
					flg = true;
				}
			}
        	
        	return flg;
        }
        
        /// <summary>
        /// Returns the unit vector perpendicular to the segment from v1 to v2, turned 90 degrees
        /// counterclockwise from its direction in the xy plane. Heading +y gives (-1,0,0), heading
        /// +x gives (0,1,0), and heading -y gives (1,0,0). The segment counts as vertical when x
        /// differs by under 1e-6 and as horizontal otherwise, so only the sign of the x or y change
        /// matters.
        /// </summary>
        public Vector3d CalNormal(Vertex v1, Vertex v2)
        {
        	Vector3d normal;
			if(Math.Abs(v1.Coord.x - v2.Coord.x) < 0.000001)
			{
				if(v2.Coord.y > v1.Coord.y)
				{
					normal = new Vector3d(-1, 0, 0);
				}else{
					normal = new Vector3d(1, 0, 0);
				}
			}else{
				if(v2.Coord.x > v1.Coord.x)
				{
					normal = new Vector3d(0, 1, 0);
				}else{
					normal = new Vector3d(0, -1, 0);
				}
			}
			normal.Normalize();
			return normal;
        }
        
        /// <summary>
        /// An empty array gives 0. The int version wraps around on overflow in an unchecked
        /// context.
        /// </summary>
        public int Sum(int[] arr)
        {
        	int sum = 0;
        	for(int i = 0; i < arr.Length; i++)
        	{
        		sum += arr[i];
        	}
        	return sum;
        }
        
        public double Sum(double[] arr)
        {
        	double sum = 0;
        	for(int i = 0; i < arr.Length; i++)
        	{
        		sum += arr[i];
        	}
        	return sum;
        }
        
        /// <summary>
        /// Codes a segment's direction: 0 for +y, 1 for +x, 2 for -y, 3 for -x. It returns -1 when
        /// the points are neither vertical nor horizontal within thresh, or do not differ along the
        /// matched axis. (0,0) to (0,3) gives 0, and (2,1) to (0,1) gives 3.
        /// </summary>
        public int WallType(Vertex p0, Vertex p1)
        {
        	int wallType = -1;
        	if(Math.Abs(p0.Coord.x - p1.Coord.x) < thresh)
        	{
        		if(p0.Coord.y < p1.Coord.y)
        		{
        			wallType = 0;
        		}else if(p0.Coord.y > p1.Coord.y)
        		{
        			wallType = 2;
        		}
        	}else if(Math.Abs(p0.Coord.y - p1.Coord.y) < thresh)
        	{
        		if(p0.Coord.x < p1.Coord.x)
        		{
        			wallType = 1;
        		}else if(p0.Coord.x > p1.Coord.x)
        		{
        			wallType = 3;
        		}
        	}
        	return wallType;
        }
        
        
        /// <summary>
        /// Shoelace formula over the closed polygon, with the last point paired back to the first.
        /// The absolute value makes the result independent of winding. For the unit square
        /// (0,0),(1,0),(1,1),(0,1) the terms sum to 0+1+1+0 = 2, so the area is 1. An empty list
        /// skips the loop and returns 0.
        /// </summary>
        public double PolygonArea(List<PointF> pnts)
        {
        	int i;
        	double area = 0;
        	for(i = 0; i < pnts.Count; i++)
        	{
        		int j = (i + 1) % pnts.Count;
        		area += pnts[i].X * pnts[j].Y - pnts[i].Y * pnts[j].X;
        	}
        	area = Math.Abs(area);
        	area /= 2;
        	return area;
        }
        
        public double PolygonArea(List<Vector2d> pnts)
        {
        	int i;
        	double area = 0;
        	for(i = 0; i < pnts.Count; i++)
        	{
        		int j = (i + 1) % pnts.Count;
        		area += pnts[i].x * pnts[j].y - pnts[i].y * pnts[j].x;
        	}
        	area = Math.Abs(area);
        	area /= 2;
        	return area;
        }
        
        public double PolygonArea(List<Vertex> pnts)
        {
        	int i;
        	double area = 0;
        	for(i = 0; i < pnts.Count; i++)
        	{
        		int j = (i + 1) % pnts.Count;
        		area += pnts[i].Coord.x * pnts[j].Coord.y - pnts[i].Coord.y * pnts[j].Coord.x;
        	}
        	area = Math.Abs(area);
        	area /= 2;
        	return area;
        }
        
        /// <summary>
        /// Selection sort in place into descending order. Despite its name, min holds the index of
        /// the largest value found, so [2, 5, 3] becomes [5, 3, 2].
        /// </summary>
        public void InverseSort(List<int> list)
        {
 		
 			int min;
        	for(int i = 0; i < list.Count - 1; i++){
            	min = i;
            	for(int j = i + 1; j < list.Count; j++)
            	{
                	if(list[j] > list[min]){
                    	min = j;
                	}
            	}

            	int temp = list[min];
            	list[min] = list[i];
            	list[i] = temp;
        	}
        }
        
        /// <summary>
        /// Ascending selection sort in place; the time taken grows with the square of the list
        /// length.
        /// </summary>
        public void Sort (List<int> list){
        	int min;
        	for(int i = 0; i < list.Count - 1; i++){
            	min = i;
            	for(int j = i + 1; j < list.Count; j++)
            	{
                	if(list[j] < list[min]){
                    	min = j;
                	}
            	}

            	int temp = list[min];
            	list[min] = list[i];
            	list[i] = temp;
        	}
        }
        
        /// <summary>
        /// Sorts the given array itself in ascending order and returns that same array, so the
        /// caller's copy is changed too.
        /// </summary>
        public double[] Sort(double[] list){
        	int min;
        	for(int i = 0; i < list.Length - 1; i++){
            	min = i;
            	for(int j = i + 1; j < list.Length; j++)
            	{
                	if(list[j] < list[min]){
                    	min = j;
                	}
            	}

            	double temp = list[min];
            	list[min] = list[i];
            	list[i] = temp;
        	}
        	return list;
        }	
        
        /// <summary>
        /// Same for a list; the list returned is the argument itself.
        /// </summary>
        public List<double> Sort(List<double> arr){
        		int min;
        		for(int i = 0; i < arr.Count - 1; i++){
            		min = i;
            		for(int j = i + 1; j < arr.Count; j++)
            		{
                		if(arr[j] < arr[min]){
                    		min = j;
                		}
            		}

            		double temp = arr[min];
            		arr[min] = arr[i];
            		arr[i] = temp;
        		}
        		return arr;
        	}
        
        /// <summary>
        /// Collects the walls of the active floor that are perpendicular to wall inds[1] and share
        /// an endpoint with it. The result is a flat list of pairs: the wall index, then 0 or 1 for
        /// which of that wall's own endpoints touches. If endpoint 1 of wall 4 meets an end of wall
        /// inds[1], the list gains 4, 1. The first matching endpoint combination wins, so each wall
        /// adds at most one pair.
        /// </summary>
        public List<int> GetRelatedWall(int[] inds, int type){
        	List<int> locations = new List<int>();
			int i;	
				
        	int w1 = inds[1];
			for(i = 0; i < walls[activeFloor].Count; i++)
			{
				// As a side effect, every wall's roomIndices on this floor is deduplicated in
				// place, matched or not.
				Distinct(walls[activeFloor][i].roomIndices);
				
				if(i != w1)
				{
					// A dot product whose magnitude is below thresh is taken as perpendicular, so
					// walls that continue in line with w1 are not collected.
					if(Math.Abs(walls[activeFloor][i].direction.Dot(walls[activeFloor][w1].direction)) < thresh)
					{
						
						Vector3d disvec = walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][w1].endPoints[0].Coord;
						if(disvec.Length() < thresh)
						{
							locations.Add(i);
							locations.Add(0);
						}else{
							disvec = walls[activeFloor][i].endPoints[0].Coord - walls[activeFloor][w1].endPoints[1].Coord;
							if(disvec.Length() < thresh)
							{
								locations.Add(i);
								locations.Add(0);
							}else{
								disvec = walls[activeFloor][i].endPoints[1].Coord - walls[activeFloor][w1].endPoints[0].Coord;
								if(disvec.Length() < thresh)
								{
									locations.Add(i);
									locations.Add(1);
								}else{
									disvec = walls[activeFloor][i].endPoints[1].Coord - walls[activeFloor][w1].endPoints[1].Coord;
									if(disvec.Length() < thresh)
									{
										locations.Add(i);
										locations.Add(1);
									}
								}
								
							}
						}
						
	
					}
				}
			}
        	return locations;
        }
        
        
       /// <summary>
       /// Even-odd ray casting. Each edge runs from poly[j] to poly[i], with j trailing i and
       /// wrapping from the last point. For an edge that straddles p's y, the code finds where it
       /// crosses that horizontal line and flips the flag when the crossing lies right of p. An odd
       /// count means inside. Only x and y of the vertices are used. A straddling edge never has
       /// equal end y values, so the division is never by zero.
       /// </summary>
       private static bool PointInPoly(Vector2d p, List<Vector3d> poly)
    {
        bool flg = false;

        var count = poly.Count;
        var j = count - 1;

        for (Int32 i = 0; i < count; i++) // for each point:
        {
            // points of the line in question (p0, p1):
            var p0 = poly[i];
            var p1 = poly[j];
            
            if ((p0.y > p.y != p1.y > p.y) &&
                    (p.x < (p1.x - p0.x) * (p.y - p0.y) / (p1.y - p0.y) + p0.x)){
           		flg = !flg;
           	}
            

            j = i;
        }

        return flg;
    }
    
    	/// <summary>
    	/// Same ray-casting test for 2D vertices.
    	/// </summary>
    	private static bool PointInPoly(Vector2d p, List<Vector2d> poly)
    	{
        	bool flg = false;

        	var count = poly.Count;
        	var j = count - 1;

       		 for (Int32 i = 0; i < count; i++) // for each point:
        	{
            // points of the line in question (p0, p1):
            	var p0 = poly[i];
            	var p1 = poly[j];

            if (p0.y > p.y != p1.y > p.y &&
                p.x < (p1.x - p0.x) * (p.y - p0.y) / (p1.y - p0.y) + p0.x)
                flg = !flg;

            j = i;
        }

        return flg;
    	}
    	
    	/// <summary>
    	/// Like PointInPoly, but boundary points are excluded. A point found inside is still
    	/// rejected if Point_On_Line puts it within 0.001 of an edge; only axis-aligned edges and
    	/// the corners are caught this way. For the square (0,0),(4,0),(4,4),(0,4), (2,2) is true,
    	/// but (2,0.0005) is inside by ray casting and then rejected on the bottom edge.
    	/// </summary>
    	private bool PointInsidePoly(Vector2d p, List<Vector2d> poly)
    	{
    		bool i_flag = false;
			int numverts = poly.Count;
			int i, j;
    		  for (i = 0, j = numverts - 1; i < numverts; j = i++) // for each point:
        	{
            // points of the line in question (p0, p1):
            	var p0 = poly[i];
            	var p1 = poly[j];

            if (p0.y > p.y != p1.y > p.y &&
                p.x < (p1.x - p0.x) * (p.y - p0.y) / (p1.y - p0.y) + p0.x)
                i_flag = !i_flag;
        	}
        	if(!i_flag){
        		return i_flag;
        	}else{
        		for(i = 0; i < poly.Count; i++)
        		{
        			if(Point_On_Line(poly[i], poly[(i+1)%poly.Count], p)){
        				i_flag = false;
        				break;
        			}
        		}
        	}
        	
        	return i_flag;
    	}
      
      	
    	/// <summary>
    	/// Draws s in black at a 2D raster position with the display-list font that starts at
    	/// fontBase. Each character's 16-bit code is added to the list base, and that display list
    	/// is called. Pushing GL_LIST_BIT keeps the caller's list base once drawing is done. The
    	/// position is transformed by the matrices current at the call.
    	/// </summary>
    	public void Print2DText(Vector2d pos, string s)
        {
            Gl.glColor3ub(0, 0, 0);
            Gl.glRasterPos2d(pos.x, pos.y);
            Gl.glPushAttrib(Gl.GL_LIST_BIT);
            Gl.glListBase(fontBase);
            Gl.glCallLists(s.Length, Gl.GL_UNSIGNED_SHORT, s);
            Gl.glPopAttrib();
        }
        
        /// <summary>
        /// Same as Print2DText, but places the text at a 3D point.
        /// </summary>
        public void Print3DText(Vector3d pos, string s)
        {
            Gl.glColor3ub(0, 0, 0);
            Gl.glRasterPos3d(pos.x, pos.y, pos.z);
            Gl.glPushAttrib(Gl.GL_LIST_BIT);
            Gl.glListBase(fontBase);
            Gl.glCallLists(s.Length, Gl.GL_UNSIGNED_SHORT, s);
            Gl.glPopAttrib();
        }

        /// <summary>
        /// Draws the first plane of wall ind on drawFloor with alpha blending, then labels it with
        /// its index. A color of 0 gives black and any other value a light green, both at alpha
        /// 0.8. An open wall always uses black at alpha 0.3, whatever color is passed.
        /// </summary>
        void DrawWall(int ind, int color)
        {
        
        	float[] wallcolor;
        	float[] eleWallcolor; 
        	wallcolor = new float[] { 0.0f, 0.0f, 0.0f, 0.8f };
        	eleWallcolor = new float[] { 0.8f, 1.0f, 0.6f, 0.8f };
        	Plane plane = walls[drawFloor][ind].cuboid.planes[0];
        	
        	string wallidx = ind.ToString();
        
        	Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			
			Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
        	// Culling is turned off so the plane shows from both sides. At the end, culling is set
        	// back to enabled and normalization and blending to disabled, regardless of their
        	// state before the call.
        	Gl.glDisable(Gl.GL_CULL_FACE);
        	Gl.glEnable(Gl.GL_NORMALIZE);
        	if(color == 0){
        		Gl.glColor4f(wallcolor[0], wallcolor[1], wallcolor[2], wallcolor[3]);
        	}else{ 
        		Gl.glColor4f(eleWallcolor[0], eleWallcolor[1], eleWallcolor[2], eleWallcolor[3]);
        	}
        	if(walls[drawFloor][ind].open){
        		Gl.glColor4f(wallcolor[0], wallcolor[1], wallcolor[2], 0.3f);
        	}
        	Gl.glBegin(Gl.GL_POLYGON);
        	for(int i = 0; i < plane.vertices.Count; i++)
        	{

            	Gl.glVertex3d(plane.vertices[i].Coord.x, plane.vertices[i].Coord.y, plane.vertices[i].Coord.z);
        	}
        	Gl.glEnd();
        	// The label starts at the wall's midpoint and is pushed along the wall by twice the wall
        	// thickness.
        	Vector2d wallidxpos = new Vector2d((walls[drawFloor][ind].cuboid.endPoints[0].Coord.x + walls[drawFloor][ind].cuboid.endPoints[1].Coord.x)/2, (walls[drawFloor][ind].cuboid.endPoints[0].Coord.y + walls[drawFloor][ind].cuboid.endPoints[1].Coord.y)/2);
        	Vector3d wallvec;
            wallvec = walls[drawFloor][ind].cuboid.endPoints[1].Coord - walls[drawFloor][ind].cuboid.endPoints[0].Coord;
            wallvec = wallvec.Normalize();
            wallidxpos += new Vector2d(wallvec.x, wallvec.y) * wallThickness * 2;
            
			Print2DText(wallidxpos, wallidx);
			
			Gl.glEnable(Gl.GL_CULL_FACE);
			Gl.glDisable(Gl.GL_NORMALIZE);
			Gl.glDisable(Gl.GL_BLEND);
        }
        
        /// <summary>
        /// Fills the first plane of a cuboid using only the x and y of its vertices. Label 2 gives
        /// white. Label 3 takes the next of three pastel colors and advances the shared colorindex,
        /// so successive label-3 calls cycle through them. Any other label stays black. Highlight
        /// overrides all of these with light blue, and alpha is 0.8 in each case.
        /// </summary>
        void DrawCuboid(int label, bool highlight, Cuboid cuboid)
        {
        	float[] cuboidcolor;
        	float[,] colorSet;
        	cuboidcolor = new float[] { 0.0f, 0.0f, 0.0f, 0.8f };
        	colorSet = new float[,]{{0.8f, 0.6f, 0.8f}, {0.6f, 0.8f, 0.8f}, {0.6f, 0.6f, 0.8f}};
        	if (label == 2)
            {
                cuboidcolor[0] = 1.0f;
                cuboidcolor[1] = 1.0f;
                cuboidcolor[2] = 1.0f;
            }
            if (label == 3)
            {
                // colorindex keeps growing; the modulo maps it to rows 0 to 2, so 7 picks row 1.
                cuboidcolor[0] = colorSet[colorindex % 3,0];
                cuboidcolor[1] = colorSet[colorindex % 3,1];
                cuboidcolor[2] = colorSet[colorindex % 3,2];
                colorindex += 1;
            }

            Gl.glEnable(Gl.GL_BLEND);
			Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);  	
			
			Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINES);
        	Gl.glDisable(Gl.GL_CULL_FACE);
        	Gl.glEnable(Gl.GL_NORMALIZE); 
        	Gl.glEnable(Gl.GL_LINE_SMOOTH);
        			
            if (highlight)
            {
                Gl.glColor4f(0.7f, 0.85f, 0.9f, 0.8f);
            }else{
            	Gl.glColor4f(cuboidcolor[0], cuboidcolor[1], cuboidcolor[2], cuboidcolor[3]);
            }
            Gl.glBegin(Gl.GL_POLYGON);
            for (int i = 0; i < cuboid.planes[0].vertices.Count; i++)
            {

                Gl.glVertex2d(cuboid.planes[0].vertices[i].Coord.x, cuboid.planes[0].vertices[i].Coord.y);
            }

            Gl.glEnd();

            Gl.glDisable(Gl.GL_LINE_SMOOTH);
			Gl.glDisable(Gl.GL_NORMALIZE);
			Gl.glDisable(Gl.GL_BLEND);
			
			Gl.glEnable(Gl.GL_CULL_FACE);
        }
    }
}
