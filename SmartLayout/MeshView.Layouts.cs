using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Emgu.CV;
using Emgu.CV.Structure;
using MyGeometry;
using Tao.OpenGl;
using Tao.Platform.Windows;
using Color = System.Drawing.Color;
using MessageBox = System.Windows.Forms.MessageBox;
using Size = System.Drawing.Size;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        /// <summary>
        /// Replaces graph, arrows, newArrows and missArrows with one node diagram per floor. Nodes
        /// are placed row by row on a grid, and arrows is filled with the endpoint pairs of each
        /// room connection. ConnectGraphAfter reads graph, so this must run first.
        /// </summary>
        public void ConnectGraph(int ind)       // decide which kind of graph, default is graph 1
        {
            int i, j, k;
            int cnt = 0;                           // count of rooms in current graph

            // Each floor's diagram is 1.2 wide, so the first one starts to the right of
            // recRooms.Count such widths. For example, 3 floors give x = 3.6.
            double x =  recRooms.Count * 1.2;     // the left-bottom position of the graph
            double y = -0.4;

            // Spacing between neighbouring node centres, used both along a row and between rows.
            double size = 0.35;

            Vector2d origin = new Vector2d(x, y);  // initial position

            Vector2d start;                     // current start position
            Vector2d[] vertex = new Vector2d[4];

            List<List<int>> gr = new List<List<int>>();

            // Each inner list holds the row sizes for one floor, and rooms fill the rows in index
            // order. Case 1 gives rows of 3, 4, 4 and 3, so rooms 0–2 form row 0 and rooms 3–6
            // form row 1. Any ind other than 1–3 leaves gr empty.
            switch (ind)
            {
                case 1:
                    gr = new List<List<int>>();
                    gr.Add(new List<int> { 3, 4, 4, 3 });
                    break;
                case 2:
                    gr = new List<List<int>>();
                    gr.Add(new List<int> { 3, 3, 3, 2, 2 });
                    gr.Add(new List<int> { 1, 2, 2, 2 });
                    break;
                case 3:
                    gr = new List<List<int>>();
                    gr.Add(new List<int> { 1, 4, 4, 1 });
                    break;
            }
            graph = new List<List<Graph>>();
            arrows = new List<List<Vector2d>>();
            newArrows = new List<List<Vector2d>>();
            missArrows = new List<List<Vector2d>>();
            start = new Vector2d(origin);
            // Only the first row of the first floor gets this extra 0.7 shift. start.x goes back
            // to origin.x after every row, and start is set to origin after every floor.
            if (ind == 3)
                start.x += size*2;
            // build graph and boundary of final layout
            for (i = 0; i < recRooms.Count; i++)         // each floor has the same graph
            {
                j = 0;
                cnt = 0;
                graph.Add(new List<Graph>());
                // k indexes recRooms[i] directly, so the row sizes in gr[i] must not add up to
                // more than the rooms on that floor.
                while(cnt < gr[i].Count)
                { 
                    for(k=j;k<j+gr[i][cnt];k++)
                    {
                        // The node box reaches a quarter of the room's length and width each way
                        // from start, so it is half the room size. The corner order matches the
                        // rooms' bottom-right, top-right, top-left, bottom-left order.
                        vertex[0] = new Vector2d(start.x + recRooms[i][k].length / 4, start.y - recRooms[i][k].width / 4);
                        vertex[1] = new Vector2d(start.x + recRooms[i][k].length / 4, start.y + recRooms[i][k].width / 4);
                        vertex[2] = new Vector2d(start.x - recRooms[i][k].length / 4, start.y + recRooms[i][k].width / 4);
                        vertex[3] = new Vector2d(start.x - recRooms[i][k].length / 4, start.y - recRooms[i][k].width / 4);
                        graph[i].Add(new Graph(start, vertex));
                        start.x += size;
                    }
                    // j moves to the first room index of the next row.
                    j += gr[i][cnt];
                    cnt++;
                    start.x = origin.x;
                    start.y += size;
                }
                // This moves the origin to the next floor's diagram. start is set to a copy of it
                // (Vector2d is a struct), so the next floor's x += and y += calls leave origin as
                // it is.
                origin.x += 1.2;
                start = origin;
            }
            // build arrows
            for (i=0;i<recRooms.Count;i++)
            {
                // Entries come in pairs: an even index holds the source centre and the next index
                // holds the target centre.
                arrows.Add(new List<Vector2d>());
                for (j = 0; j < recRooms[i].Count; j++)
                {
                    for (k = 0; k < recRooms[i][j].conns.Count; k++)
                    {
                        int to = recRooms[i][j].conns[k];
                        // The to >= j test records a link listed by both rooms only once. A room
                        // linked to itself still adds a zero-length pair.
                        if(to >= j)
                        { 
                            arrows[i].Add(new Vector2d(graph[i][j].center));
                            arrows[i].Add(new Vector2d(graph[i][to].center));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds newArrows and missArrows from the laid-out rooms. Each connection goes to
        /// newArrows if Connected accepts it, or to missArrows otherwise, using the node centres
        /// ConnectGraph stored in graph.
        /// </summary>
        public void ConnectGraphAfter()
        {
            int i, j, k;
            bool flag = false;
            // The offset (0.02, -0.01) moves these pairs slightly off the arrows drawn from
            // ConnectGraph.
            Vector2d offset = new Vector2d(1,-0.5)*0.02;
            newArrows = new List<List<Vector2d>>();
            missArrows = new List<List<Vector2d>>();
            for (i = 0; i < recRooms.Count; i++)
            {
                newArrows.Add(new List<Vector2d>());
                missArrows.Add(new List<Vector2d>());
                for (j = 0; j < recRooms[i].Count-1; j++)   // the last room is elevator or stair
                {
                    for (k = 0; k < recRooms[i][j].conns.Count; k++)
                    {
                        int to = recRooms[i][j].conns[k];
                        // Only the source index skips the last room, so links to the last room are
                        // still tested when a lower-numbered room lists them.
                        if (to >= j)
                        {
                            flag = Connected(i, j, to);
                            if(flag)
                            {
                                newArrows[i].Add(new Vector2d(graph[i][j].center+offset));
                                newArrows[i].Add(new Vector2d(graph[i][to].center+offset));
                            }

                            else
                            {
                                missArrows[i].Add(new Vector2d(graph[i][j].center+offset));
                                missArrows[i].Add(new Vector2d(graph[i][to].center+offset));
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Floor 0 is laid out freely. Each upper floor is then laid out inside its boundary minus
        /// the floor-0 stair, and its rooms are stretched back around the stair. bounds[i] is
        /// restored for every floor above 0 before the method returns.
        /// </summary>
        public void RoomLayout()       // layout all rooms
        {
            int i,j;
            int ind = -1;

            int ReStair = -1;       // Recrangular stair on first floor
            int indr = -1;          // index of the room whose boundary snaps with the stair exactly first floor
            int reStair = -1;       // Rectangular stair on current floor

            // Floor 0 must be laid out first: InitialLayout on the upper floors copies the floor-0
            // stair rectangle.
            InitialLayout(0);
            for (i = 0; i < recRooms[0].Count; i++)
            {
                // length is the v0–v1 side, the vertical extent, and width is the v0–v3 side, the
                // horizontal extent.
                recRooms[0][i].length = (recRooms[0][i].vertex[0] - recRooms[0][i].vertex[1]).Length();
                recRooms[0][i].width = (recRooms[0][i].vertex[0] - recRooms[0][i].vertex[3]).Length();
            }

            // If no room is named exactly "Stair", ReStair and indr both stay -1, and no
            // upper-floor boundary is changed.
            for (i=0;i<recRooms[0].Count;i++)
            {
                if(String.Compare(recRooms[0][i].name,"Stair")==0)
                {
                    ReStair = i;
                    break;
                }
            }

            if (ReStair != -1)
            {
                // Finds the first boundary edge i→(i+1)%4 that both ends of one stair edge lie on.
                // For example, indr = 0 means the stair sits against the bounds[0]–bounds[1] side.
                for (i = 0; i < bounds[0].Count; i++)
                {
                    for (j = 0; j < 4; j++)                  // 0,1 ; 1,2 ; 2,3 ; 3,0
                    {
                        if (Point_On_Line(bounds[0][i], bounds[0][(i + 1) % 4], recRooms[0][ReStair].vertex[j]) && Point_On_Line(bounds[0][i], bounds[0][(i + 1) % 4], recRooms[0][ReStair].vertex[(j + 1) % 4]))
                        {
                            indr = i;
                            break;
                        }
                    }
                    if (indr != -1)
                    {
                        break;
                    }
                }
            }

            // layout rooms on the other floor
            for (i = 1; i < bounds.Count; i++)
            {
                // bounds[i] is changed in place below and InitialLayout reads it, so this copy is
                // the only record of the original edge.
                List<Vector2d> OriBound = new List<Vector2d>();
                for(j=0;j<bounds[i].Count;j++)
                {
                    OriBound.Add(new Vector2d(bounds[i][j]));
                }

                // adjust floor boundary to snap with stair
                switch (indr)
                {
                    case 0:
                        bounds[i][0] = new Vector2d(recRooms[0][ReStair].vertex[3].x + space, bounds[i][0].y);
                        bounds[i][1] = new Vector2d(bounds[i][0].x,bounds[i][1].y);
                        break;
                    case 1:
                        bounds[i][1] = new Vector2d(bounds[i][0].x, recRooms[0][ReStair].vertex[3].y);
                        bounds[i][2] = new Vector2d(bounds[i][2].x,bounds[i][1].y);
                        break;
                    case 2:
                        bounds[i][2] = new Vector2d(recRooms[0][ReStair].vertex[0].x + space , bounds[i][2].y);
                        bounds[i][3] = new Vector2d(bounds[i][2].x, bounds[i][3].y);
                        break;
                    case 3:
                        bounds[i][3] = new Vector2d(bounds[i][3].x, recRooms[0][ReStair].vertex[1].y);
                        bounds[i][0] = new Vector2d(bounds[i][0].x, bounds[i][3].y);
                        break;

                }

                // InitialLayout reads the shrunk bounds[i], and on this floor it removes the stair
                // and puts it back at the same index.
                InitialLayout(i);
                for(j=0;j<recRooms[i].Count;j++)
                {
                    recRooms[i][j].length = (recRooms[i][j].vertex[0] - recRooms[i][j].vertex[1]).Length();
                    recRooms[i][j].width = (recRooms[i][j].vertex[0] - recRooms[i][j].vertex[3]).Length();
                }

                // adjust rooms to snap with elevator or stair partially
                for (j = 0; j < recRooms[i].Count; j++)
                {
                    if (String.Compare(recRooms[i][j].name, "Stair") == 0)
                    {
                        reStair = j;
                        break;
                    }
                }
                // Only indr 0 has a room adjustment. For the other three edges, rooms keep the
                // shrunk boundary.
                for(j=0;j<recRooms[i].Count;j++)      // for every room
                {
                    if (j != reStair)
                    {
                        switch (indr)
                        {
                            case 0:
                                // Picks rooms whose v0 lies on the moved edge, that is, rooms
                                // against the stair's v2–v3 side or the stretch of that edge
                                // beyond it.
                                if (Math.Abs(recRooms[i][j].vertex[0].x - bounds[i][0].x) < thresh)
                                {
                                    // The room's bottom corner is beside the stair but its top
                                    // corner is above it. Inserting the stair's v2 and v1 after v0
                                    // moves the old v1 to index 3, and that corner goes out to the
                                    // original edge. The room becomes six corners: v0, s2, s1,
                                    // v1', v2, v3.
                                    if (Point_In_Line(recRooms[i][reStair].vertex[2], recRooms[i][reStair].vertex[3], recRooms[i][j].vertex[0]) && !Point_In_Line(recRooms[i][reStair].vertex[2], recRooms[i][reStair].vertex[3], recRooms[i][j].vertex[1]) && !Point_On_Line(recRooms[i][reStair].vertex[2], recRooms[i][reStair].vertex[3], recRooms[i][j].vertex[1]))
                                    {
                                        recRooms[i][j].vertex.Insert(1, new Vector2d(recRooms[i][reStair].vertex[2]));
                                        recRooms[i][j].vertex.Insert(2, new Vector2d(recRooms[i][reStair].vertex[1]));
                                        recRooms[i][j].vertex[3] = new Vector2d(OriBound[0].x, recRooms[i][j].vertex[3].y);
                                        break;
                                    }
                                    else if (Point_In_Line(recRooms[i][reStair].vertex[2], recRooms[i][reStair].vertex[3], recRooms[i][j].vertex[1]) && !Point_In_Line(recRooms[i][reStair].vertex[2], recRooms[i][reStair].vertex[3], recRooms[i][j].vertex[0]))
                                    {
                                        // This is the mirror case, with the room's top corner
                                        // beside the stair and its bottom corner below it. v0 goes
                                        // out to the original edge, and the stair's v0 and v3 are
                                        // inserted, so the room wraps under the stair.
                                        recRooms[i][j].vertex[0] = new Vector2d(OriBound[0].x, recRooms[i][j].vertex[0].y);
                                        recRooms[i][j].vertex.Insert(1, new Vector2d(recRooms[i][reStair].vertex[0]));
                                        recRooms[i][j].vertex.Insert(2, new Vector2d(recRooms[i][reStair].vertex[3]));
                                        break;
                                    }
                                    else if(!Point_In_Line(recRooms[i][reStair].vertex[2], recRooms[i][reStair].vertex[3], recRooms[i][j].vertex[1]) && !Point_In_Line(recRooms[i][reStair].vertex[2], recRooms[i][reStair].vertex[3], recRooms[i][j].vertex[0]))
                                    {
                                        // Neither corner touches the stair side, so the whole
                                        // v0–v1 edge moves back out to the original boundary.
                                        recRooms[i][j].vertex[0] = new Vector2d(OriBound[0].x, recRooms[i][j].vertex[0].y);
                                        recRooms[i][j].vertex[1] = new Vector2d(OriBound[0].x, recRooms[i][j].vertex[1].y);
                                        break;
                                    }
                                }
                                break;
                        }
                    }

                }
                // Reruns the connectivity pass because the room shapes have just changed.
                CheckConnectivity(i);


                // restore boundary
                bounds[i] = new List<Vector2d>();      // restore offline bounds
                for (j = 0; j < OriBound.Count; j++)
                {
                    bounds[i].Add(new Vector2d(OriBound[j]));
                }

            }
           
        }

        /// <summary>
        /// Layout 5, the apartment of three floors sharing one stair. RoomLayout already places
        /// the stair on floor 0 and keeps it in the same place on every upper floor, which is
        /// what the apartment needs; moving its walls later takes the stair out and puts it back
        /// (MoveCuboid, StairRoom).
        /// </summary>
        public void ApartmentLayout()
        {
            RoomLayout();
        }

		/// <summary>
		/// Finds rooms that are too thin and reshapes each one together with one neighbour that
		/// shares a full long side. The pair's bounding rectangle is split across its short
		/// direction, with strip sizes set by the area share. Every room is read as a four-corner
		/// rectangle.
		/// </summary>
		public void CheckLayout(int floor)
		{
			int i,j,k,l;
			int cind,opind;
			int numError=0;
			double lenx,leny,lwratio,lwratio1,tmp;
			double wThesh=0.1;
			Vector2d _BaseX=new Vector2d(1,0);
			Vector2d _BaseY=new Vector2d(0,1);
			Vector2d c;
			List<int> sr=new List<int>();
			List<Vector2d> nr=new List<Vector2d>();
			
			for(i=0;i<recRooms[floor].Count;i++)
			{
				lenx=(recRooms[floor][i].vertex[0]-recRooms[floor][i].vertex[1]).Length();
				leny=(recRooms[floor][i].vertex[0]-recRooms[floor][i].vertex[3]).Length();
				
				// asratio is folded to a value of 1 or less, so 2 and 0.5 both become 0.5.
				if(recRooms[floor][i].asratio>1)
					lwratio1=1/recRooms[floor][i].asratio;
				else
					lwratio1=recRooms[floor][i].asratio;
				
				lwratio=lenx/leny;
				if(lwratio>1)
					lwratio=leny/lenx;
				
				// A room is flagged if its short/long side ratio is below 0.1, or, above floor 0,
				// if that ratio is more than 5 times away from its target. For example, with a
				// target of 0.5, a 6×1 room (0.167) is off by 3 and kept, while a 12×1 room
				// (0.083) is flagged.
				if(lwratio<wThesh || (floor>0&&Math.Max(lwratio/lwratio1,lwratio1/lwratio)>5))
					sr.Add(i);
			}
			
			for(i=0;i<sr.Count;i++)                       //处理短窄房间
			{
				cind=sr[i];
				
				lenx=(recRooms[floor][cind].vertex[0]-recRooms[floor][cind].vertex[1]).Length();
				leny=(recRooms[floor][cind].vertex[0]-recRooms[floor][cind].vertex[3]).Length();
				// numError 1 means the vertical side v0–v1 is longer. numError 2 means the
				// horizontal side v0–v3 is longer or equal.
				if(lenx>leny)
					numError=1;
				else
					numError=2;
				
				opind=-1;            //可以与此房间合成的房间标记
				for(j=0;j<recRooms[floor].Count;j++)
				{
					if(cind!=j)
					{
						k=-1;             //房间的边标记
						l=-1;
						
						// Looks for two corners of cind that lie within thresh of corners of room
						// j. These are marked k and l, and together they give a side the two rooms
						// share.
						for(int m=0;m<4;m++)
						{
							for(int n=0;n<4;n++)
							{
								//如果两个房间有边完全相邻
								if((recRooms[floor][cind].vertex[m]-recRooms[floor][j].vertex[n]).Length()<thresh)
								{
									if(k!=-1)
									{
										l=m;
										break;
									}
									else
									{
										k=m;
									}
								}
							}
							if(k!=-1&&l!=-1)
							{
								// Accepts j only if the shared side is as long as cind's long
								// side: lenx for numError 1, leny for numError 2. Otherwise the
								// scan goes on.
								if(!(numError==1&&(Math.Abs(lenx-(recRooms[floor][cind].vertex[k]-recRooms[floor][cind].vertex[l]).Length())<thresh)))
								{
									if(numError!=2)
										continue;
									
									if(!(Math.Abs(leny-(recRooms[floor][cind].vertex[k]-recRooms[floor][cind].vertex[l]).Length())<thresh))
										continue;
								}
								
								opind=j;
								break;
							}
						}
						if(opind!=-1)
							break;
					}
				}
				
				if(opind!=-1)
				{
					nr=new List<Vector2d>();
					// nr is the bounding rectangle of both rooms, in the same bottom-right,
					// top-right, top-left, bottom-left order. It takes the larger right x, the
					// lower bottom y, the higher top y and the smaller left x.
					nr.Add(new Vector2d(Math.Max(recRooms[floor][cind].vertex[0].x,recRooms[floor][opind].vertex[0].x),Math.Min(recRooms[floor][cind].vertex[0].y,recRooms[floor][opind].vertex[0].y)));
					nr.Add(new Vector2d(nr[0].x,Math.Max(recRooms[floor][cind].vertex[1].y,recRooms[floor][opind].vertex[1].y)));
					nr.Add(new Vector2d(Math.Min(recRooms[floor][cind].vertex[2].x,recRooms[floor][opind].vertex[2].x),nr[1].y));
					nr.Add(new Vector2d(nr[2].x,nr[0].y));
					
					// tmp is cind's share of the pair's combined area field, from 0 to 1.
					tmp=recRooms[floor][cind].area/(recRooms[floor][cind].area+recRooms[floor][opind].area);

					if(numError==1)
					{
						// The merged rectangle is cut into bottom and top strips. For example,
						// with a height of 6 and tmp = 0.25, opind takes the bottom strip 1.5 high
						// and cind takes the 4.5 above it.
						lenx=(nr[0]-nr[1]).Length()*tmp;
						
						recRooms[floor][opind].vertex=new List<Vector2d>();
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[0]));
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[0]+_BaseY*lenx));
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[3]+_BaseY*lenx));
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[3]));
						
						c=new Vector2d();
						for(k=0;k<4;k++)
						{
							c=c+recRooms[floor][opind].vertex[k];
						}
						recRooms[floor][opind].center=c/4;
						
						recRooms[floor][cind].vertex=new List<Vector2d>();
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[0]+_BaseY*lenx));
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[1]));
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[2]));
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[3]+_BaseY*lenx));
						
						c=new Vector2d();
						for(k=0;k<4;k++)
						{
							c=c+recRooms[floor][cind].vertex[k];
						}
						recRooms[floor][cind].center=c/4;
					}
					else
					{
						// The merged rectangle is cut into right and left strips. For example,
						// with a width of 8 and tmp = 0.25, cind takes the right strip 2 wide and
						// opind takes the 6 to its left.
						leny=((nr[0]-nr[3]).Length()*(tmp));

						recRooms[floor][cind].vertex=new List<Vector2d>();
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[0]));
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[1]));
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[1]-_BaseX*leny));
						recRooms[floor][cind].vertex.Add(new Vector2d(nr[0]-_BaseX*leny));
						
						c=new Vector2d();
						for(k=0;k<4;k++)
						{
							c=c+recRooms[floor][cind].vertex[k];
						}
						recRooms[floor][cind].center=c/4;
						
						recRooms[floor][opind].vertex=new List<Vector2d>();
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[0]-_BaseX*leny));
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[1]-_BaseX*leny));
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[2]));
						recRooms[floor][opind].vertex.Add(new Vector2d(nr[3]));
						
						c=new Vector2d();
						for(k=0;k<4;k++)
						{
							c=c+recRooms[floor][opind].vertex[k];
						}
						recRooms[floor][opind].center=c/4;
					}
				}
			}
		}

        /// <summary>
        /// Lays out one floor by taking the first four points of offline as a rectangle and the
        /// front of group as its rooms. A rectangle with one room becomes that room. Otherwise the
        /// rectangle is split in two, and both halves and their two room groups are added to the
        /// back. Because halves and groups are added in the same order, each half stays paired with
        /// its group until the queue runs out.
        /// </summary>
        public void InitialLayout(int floor)       // generate initial layout
        {
            int i, j;
            int reStair1 = -1, reStair2 = -1;  // rectangle stair
            int es = 0;       // empty slot

            int[] key;      //keyRooms
            double ls1, ls2;   // bounds start area
            double area1, area2;

            List<Vector2d> offline = new List<Vector2d>();       // Offline bounds
            List<int> room = new List<int>();                    // offRooms
            List<int> conn = new List<int>();                    // out degrees of each room
            List<List<int>> group = new List<List<int>>();       // roomGroups

            List<List<int>> connGroup;      // connGroups

            Vector2d start, end, local;

            bool vertical = false;    // bounds begin with vertical boundary?

            Room elevator = new Room();       // elevator

            int k, t;   // iterator
            Vector2d current;  // current position

            // Prepare and set elevator room
            if (floor > 0)
            {
                // Floors above 0 need a room named exactly "Stair" both on floor 0 and on this
                // floor.
                for (i = 0; i < recRooms[0].Count; i++)
                {
                    if (String.Compare(recRooms[0][i].name, "Stair") == 0)
                    {
                        reStair1 = i;
                        break;
                    }
                }

                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (String.Compare(recRooms[floor][i].name, "Stair") == 0)
                    {
                        reStair2 = i;
                        break;
                    }
                }

                // remove rectangular stair
                recRooms[floor][reStair2].vertex = new List<Vector2d>();
                for (i = 0; i < recRooms[0][reStair1].vertex.Count; i++)
                {
                    // The upper-floor stair copies the floor-0 stair shifted right by space, which
                    // is the same shift RoomLayout applies to the boundary.
                    recRooms[floor][reStair2].vertex.Add(new Vector2d(recRooms[0][reStair1].vertex[i] + new Vector2d(1, 0) * space));

                }
                recRooms[floor][reStair2].center = recRooms[0][reStair1].center + new Vector2d(1, 0) * space;
                recRooms[floor][reStair2].length = recRooms[0][reStair1].length;
                recRooms[floor][reStair2].width = recRooms[0][reStair1].width;
                recRooms[floor][reStair2].area = recRooms[0][reStair1].area;
                recRooms[floor][reStair2].asratio = recRooms[0][reStair1].asratio;
                // The stair is kept aside before removal. Its own conns are never renumbered, so
                // they are correct again once it is reinserted at the same index.
                elevator = new Room(recRooms[floor][reStair2]);

                recRooms[floor].RemoveAt(reStair2);
                // adjust connectivity
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    // Removes links to the stair and shifts higher indices down. For example, with
                    // reStair2 = 3, the list {1, 3, 5} becomes {1, 4}.
                    recRooms[floor][i].conns.Remove(reStair2);
                    for (j = 0; j < recRooms[floor][i].conns.Count; j++)
                    {
                        if (recRooms[floor][i].conns[j] > reStair2)
                            recRooms[floor][i].conns[j]--;
                    }
                }
            }

            // Begin layout
            for (i = 0; i < bounds[floor].Count; i++)
            {
                offline.Add(new Vector2d(bounds[floor][i]));
            }

            // ls1 is the vertical extent (v0–v1) and ls2 is the horizontal extent (v0–v3). Each
            // split below cuts across the longer one.
            ls1 = (offline[0] - offline[1]).Length();
            ls2 = (offline[0] - offline[3]).Length();
            if (ls1 > ls2)
            {
                vertical = true;
            }
            // The first pass works on every remaining room of the floor. conn holds each room's
            // number of links, in the same order.
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                room.Add(i);
                conn.Add(recRooms[floor][i].conns.Count);
            }

            while (offline.Count > 0)
            {
                es++;
                // A single room takes the whole current rectangle, and its length and width are
                // set from that rectangle's sides.
                if (room.Count == 1)      // only one room, stop
                {
                    i = room[0];
                    recRooms[floor][i].vertex = new List<Vector2d>();
                    current = new Vector2d();
                    for (j = 0; j < 4; j++)
                    {
                        recRooms[floor][i].vertex.Add(new Vector2d(offline[j]));
                        current += offline[j];
                    }

                    recRooms[floor][i].center = current / 4;
                    ls1 = (offline[0] - offline[1]).Length();
                    ls2 = (offline[0] - offline[3]).Length();
                    recRooms[floor][i].length = ls1;
                    recRooms[floor][i].width = ls2;
                }
                else       // more than one rooms
                {
                    // KeyRooms chooses two rooms from the current set using conn, and
                    // ConnectedRooms turns them into the two room groups. The first group is
                    // placed first.
                    key = KeyRooms(floor, conn, room);     // find key room
                    connGroup = ConnectedRooms(floor, key[0], key[1], room);       // find connected groups
                    group.Add(connGroup[0]);         // add room groups
                    group.Add(connGroup[1]);

                    // compute total areas of two groups
                    area1 = 0;
                    // groups is a field that is added to here and never cleared, so it builds up a
                    // record of every split across calls.
                    groups.Add(new List<int>());
                    for (i = 0; i < connGroup[0].Count; i++)
                    {
                        area1 += recRooms[floor][connGroup[0][i]].area;
                        groups[groups.Count - 1].Add(connGroup[0][i]);
                    }

                    area2 = 0;
                    groups.Add(new List<int>());
                    for (i = 0; i < connGroup[1].Count; i++)
                    {
                        area2 += recRooms[floor][connGroup[1][i]].area;
                        groups[groups.Count - 1].Add(connGroup[1][i]);
                    }

                    Console.WriteLine("{0}  {1} : ", "Iteration", es);
                    Console.WriteLine("Group 1:");
                    for(k=0;k<groups[groups.Count - 2].Count;k++)
                    {
                        Console.Write("{0} ", recRooms[floor][groups[groups.Count - 2][k]].name);
                    }
                    Console.WriteLine();
                    Console.WriteLine("Group 2:");
                    for (t = 0; t < groups[groups.Count - 1].Count; t++)
                    {
                        Console.Write("{0} ", recRooms[floor][groups[groups.Count - 1][t]].name);
                    }
                    Console.WriteLine();

                    // divide the boundary
                    ls1 = (offline[0] - offline[1]).Length();
                    ls2 = (offline[0] - offline[3]).Length();
                    // The rectangle is cut across its longer side, so each half is closer to
                    // square. Each half gets a share of the cut side equal to its group's share of
                    // the total area.
                    if (ls1 > ls2)
                    {
                        // The top part, height ls1·area1/(area1+area2), goes to group 1, and the
                        // bottom part goes to group 2. For example, with a height of 8 and areas
                        // 30 and 10, the cut is 2 above the bottom and the top part is 6 high.
                        start = new Vector2d(offline[0].x, offline[0].y + ls1 * area2 / (area1 + area2));
                        end = new Vector2d(offline[3].x, start.y);
                        offline.Add(new Vector2d(start));
                        offline.Add(new Vector2d(offline[1]));
                        offline.Add(new Vector2d(offline[2]));
                        offline.Add(new Vector2d(end));

                        offline.Add(new Vector2d(offline[0]));
                        offline.Add(new Vector2d(start));
                        offline.Add(new Vector2d(end));
                        offline.Add(new Vector2d(offline[3]));
                    }
                    else
                    {
                        // The left part, width ls2·area1/(area1+area2), is added first and goes to
                        // group 1. For example, with a width of 10 and areas 30 and 10, the cut is
                        // 7.5 right of the left edge.
                        start = new Vector2d(offline[2].x + ls2 * area1 / (area1 + area2), offline[2].y);
                        end = new Vector2d(start.x, offline[3].y);
                        offline.Add(new Vector2d(end));
                        offline.Add(new Vector2d(start));
                        offline.Add(new Vector2d(offline[2]));
                        offline.Add(new Vector2d(offline[3]));

                        offline.Add(new Vector2d(offline[0]));
                        offline.Add(new Vector2d(offline[1]));
                        offline.Add(new Vector2d(start));
                        offline.Add(new Vector2d(end));
                    }
                    vertical = !vertical;
                }

                // remove old boundary
                for (i = 0; i < 4; i++)
                {
                    // Drops the rectangle just handled, so the next four points are the rectangle
                    // that belongs to group[0].
                    offline.RemoveAt(0);
                }

                // The queue is empty after the last single-room rectangle, so the loop stops
                // before reading group again.
                if (offline.Count == 0)
                    break;

                // get new group of rooms
                room = new List<int>();
                conn = new List<int>();
                for (i = 0; i < group[0].Count; i++)
                {
                    room.Add(group[0][i]);
                    conn.Add(recRooms[floor][group[0][i]].conns.Count);
                }
                // This group is now paired with the rectangle at the front of offline.
                group.RemoveAt(0);
            }
            // These run while the stair is still out of the list, so they only change the rooms
            // that were split from the boundary.
            CheckLayout(floor);
            CheckConnectivity(floor);
            AdjustWallLength(floor);

            // compute new center
            for (i = 0; i < recRooms[floor].Count; i++)
            {
                local = new Vector2d();
                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                {
                    local = local + recRooms[floor][i].vertex[j];
                }
                // Averages every corner, so the centre stays defined when a room has more or fewer
                // than four corners.
                recRooms[floor][i].center = local / recRooms[floor][i].vertex.Count;
            }

            // add elevator back on first floor
            if (floor > 0)
            {
                // Reinsertion puts the stair back at its original index. Indices at or above it
                // shift up, so the earlier example {1, 4} becomes {1, 5}, and adding 3 and sorting
                // gives back {1, 3, 5}.
                recRooms[floor].Insert(reStair2, elevator);
                for (i = 0; i < recRooms[floor].Count; i++)
                {
                    if (i != reStair2)
                    {
                        for (j = 0; j < recRooms[floor][i].conns.Count; j++)
                        {
                            if (recRooms[floor][i].conns[j] >= reStair2)
                                recRooms[floor][i].conns[j]++;
                        }
                    }
                }
                for (i = 0; i < recRooms[floor][reStair2].conns.Count; i++)
                {
                    j = recRooms[floor][reStair2].conns[i];
                    recRooms[floor][j].conns.Add(reStair2);
                    Sort(recRooms[floor][j].conns);
                }
            }

            // Snapping runs after the stair is back, so rooms can line up with its walls. The snap
            // threshold is 0.05.
            SnapRoomWall(floor, 0.05);
            Refresh();
        }

        /// <summary>
        /// Uses each room's corner bounding box. If its height or width is below minLenOfWall,
        /// LiftRoom widens it by the missing amount. For example, with a minimum of 1.0, a room 0.7
        /// high is lifted by 0.3.
        /// </summary>
        public void AdjustWallLength(int floor)  // make sure every wall length is larger than a threshold
        {
            for (int i = 0; i < recRooms[floor].Count; i++)
            {
                int j;
                double height, width, lift;
                double minx = double.MaxValue;
                double miny = double.MaxValue;
                double maxx = double.MinValue;
                double maxy = double.MinValue;

                for (j = 0; j < recRooms[floor][i].vertex.Count; j++)
                {
                    minx = Math.Min(recRooms[floor][i].vertex[j].x, minx);
                    miny = Math.Min(recRooms[floor][i].vertex[j].y, miny);
                    maxx = Math.Max(recRooms[floor][i].vertex[j].x, maxx);
                    maxy = Math.Max(recRooms[floor][i].vertex[j].y, maxy);
                }

                height = maxy - miny;
                width = maxx - minx;

                if (height < minLenOfWall)
                {
                    lift = minLenOfWall - height;
                    LiftRoom(floor, i, 1, lift);
                }
                if (width < minLenOfWall)
                {
                    lift = minLenOfWall - width;
                    LiftRoom(floor, i, 2, lift);
                }
            }
        }

        /// <summary>
        /// For each room pair, close corner coordinates are pulled together when the other
        /// coordinate matches within thresh. thresh has no effect if room i is the stair. A stair
        /// room, i or j, is never moved: the other room moves to it instead.
        /// </summary>
        public void SnapRoomWall(int floor, double thr)// thr-snap threshold ; 1 - horizontal ; 2 - vertical
        {                                    // snap room wall
            // Each unordered pair of rooms is checked once, corner against corner. Earlier moves
            // change the corners, so later tests use the updated positions.
            for (int i = 0; i < recRooms[floor].Count - 1; i++)
            {
                for (int j = i + 1; j < recRooms[floor].Count; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        for (int l = 0; l < 4; l++)
                        {
                            // Only corners that already line up in x within thresh, or any corner
                            // when room i is the stair, are candidates for a y snap.
                            double dist = Math.Abs(recRooms[floor][i].vertex[k].y - recRooms[floor][j].vertex[l].y);
                            if (Math.Abs(recRooms[floor][i].vertex[k].x - recRooms[floor][j].vertex[l].x) < thresh || String.Compare(recRooms[floor][i].name,"Stair")==0)
                            {
                                if (dist < thr)  // lift horizontal wall
                                {
                                    if (String.Compare(recRooms[floor][i].name, "Stair") != 0)
                                    {
                                        // The signed difference goes from the moving room's corner
                                        // to the other corner. It is handed to LiftRoomWall with 1
                                        // for a horizontal wall.
                                        dist = recRooms[floor][j].vertex[l].y - recRooms[floor][i].vertex[k].y;
                                        LiftRoomWall(floor, i, 1, dist);
                                    }
                                    else
                                    {
                                        dist = recRooms[floor][i].vertex[k].y - recRooms[floor][j].vertex[l].y;
                                        LiftRoomWall(floor, j, 1, dist);
                                    }
                                }
                            }

                            // This does the same in the other axis: corners lined up in y are
                            // candidates for an x snap, handed to LiftRoomWall with 2.
                            dist = Math.Abs(recRooms[floor][i].vertex[k].x - recRooms[floor][j].vertex[l].x);
                            if (Math.Abs(recRooms[floor][i].vertex[k].y - recRooms[floor][j].vertex[l].y) < thresh || String.Compare(recRooms[floor][i].name, "Stair") == 0)
                            {
                                if (dist < thr)  // lift vertical wall
                                {
                                    if (String.Compare(recRooms[floor][i].name, "Stair") != 0)
                                    {
                                        dist = recRooms[floor][j].vertex[l].x - recRooms[floor][i].vertex[k].x;
                                        LiftRoomWall(floor, i, 2, dist);
                                    }
                                    else
                                    {
                                        dist = recRooms[floor][i].vertex[k].x - recRooms[floor][j].vertex[l].x;
                                        LiftRoomWall(floor, j, 2, dist);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves one wall of room indr by dist: lw 1 means a horizontal wall, and any other value
        /// means a vertical wall. Every other room with a wall on the old line is shifted by the
        /// same offset, so shared walls stay together. This applies to any room on that line, not
        /// only neighbours.
        /// </summary>
        public void LiftRoom(int floor, int indr, int lw, double dist)
        {
            int i;
            bool flag = false;
            double xpos, ypos;
            Vector2d v = new Vector2d(1, 0);
            Vector2d h = new Vector2d(0, 1);
            Vector2d offset;
            offset = new Vector2d();

            // lift a room's wall with length equal threshould
            if (lw == 1)  // wall in horizontal
            {
                // If the bottom edge v0–v3 is on the floor boundary, the top edge v1–v2 moves up.
                // Otherwise the bottom edge moves down, so the boundary side is never moved.
                flag = OnBoundary(floor, recRooms[floor][indr].vertex[0], recRooms[floor][indr].vertex[3]);
                if (flag)   // on left or bottom boundary
                {
                    ypos = recRooms[floor][indr].vertex[1].y;
                    recRooms[floor][indr].vertex[1] = recRooms[floor][indr].vertex[1] + h * dist;
                    recRooms[floor][indr].vertex[2] = recRooms[floor][indr].vertex[2] + h * dist;
                    offset = h * dist;
                }
                else
                {
                    ypos = recRooms[floor][indr].vertex[0].y;
                    recRooms[floor][indr].vertex[0] = recRooms[floor][indr].vertex[0] - h * dist;
                    recRooms[floor][indr].vertex[3] = recRooms[floor][indr].vertex[3] - h * dist;
                    offset = h * -dist;
                }

                // ypos is the old y of the moved wall. Another room's bottom edge is checked
                // first, then its top edge, so at most one of its walls moves.
                for (i = 0; i < recRooms[floor].Count; i++)       // find other rooms on the same wall
                {
                    if (i != indr)
                    {
                        if (Math.Abs(recRooms[floor][i].vertex[0].y - ypos) < thresh && Math.Abs(recRooms[floor][i].vertex[3].y - ypos) < thresh)
                        {
                            recRooms[floor][i].vertex[0] = recRooms[floor][i].vertex[0] + offset;
                            recRooms[floor][i].vertex[3] = recRooms[floor][i].vertex[3] + offset;
                        }
                        else if (Math.Abs(recRooms[floor][i].vertex[1].y - ypos) < thresh && Math.Abs(recRooms[floor][i].vertex[2].y - ypos) < thresh)
                        {
                            recRooms[floor][i].vertex[1] = recRooms[floor][i].vertex[1] + offset;
                            recRooms[floor][i].vertex[2] = recRooms[floor][i].vertex[2] + offset;
                        }
                    }
                }
            }
            else          // wall in vertical
            {
                // If the right edge v0–v1 is on the floor boundary, the left edge v2–v3 moves left
                // by dist. Otherwise the right edge moves right.
                flag = OnBoundary(floor, recRooms[floor][indr].vertex[0], recRooms[floor][indr].vertex[1]);
                if (flag)   // on left or bottom boundary
                {
                    xpos = recRooms[floor][indr].vertex[2].x;
                    recRooms[floor][indr].vertex[2] = recRooms[floor][indr].vertex[2] - v * dist;
                    recRooms[floor][indr].vertex[3] = recRooms[floor][indr].vertex[3] - v * dist;
                    offset = v * -dist;
                }
                else
                {
                    xpos = recRooms[floor][indr].vertex[0].x;
                    recRooms[floor][indr].vertex[0] = recRooms[floor][indr].vertex[0] + v * dist;
                    recRooms[floor][indr].vertex[1] = recRooms[floor][indr].vertex[1] + v * dist;
                    offset = v * dist;
                }

                for (i = 0; i < recRooms[floor].Count; i++)       // find other rooms on the same wall
                {
                    if (i != indr)
                    {
                        if (Math.Abs(recRooms[floor][i].vertex[0].x - xpos) < thresh && Math.Abs(recRooms[floor][i].vertex[1].x - xpos) < thresh)
                        {
                            recRooms[floor][i].vertex[0] = recRooms[floor][i].vertex[0] + offset;
                            recRooms[floor][i].vertex[1] = recRooms[floor][i].vertex[1] + offset;
                        }
                        else if (Math.Abs(recRooms[floor][i].vertex[2].x - xpos) < thresh && Math.Abs(recRooms[floor][i].vertex[3].x - xpos) < thresh)
                        {
                            recRooms[floor][i].vertex[2] = recRooms[floor][i].vertex[2] + offset;
                            recRooms[floor][i].vertex[3] = recRooms[floor][i].vertex[3] + offset;
                        }
                    }
                }
            }
        }
    }
}
