/*
 * Edits and checks the axis-aligned room rectangles kept per floor in recRooms, using thresh as
 * the tolerance for coordinate equality. Moving a room wall also drags every other room whose
 * opposite or same side lay on the old coordinate, so shared walls stay aligned. Connectivity
 * checking counts required links in each room's conns that the geometry fails to realise, then
 * greedily trades rectangles between similar rooms while the count falls. InitParams must run
 * before BuildWalls, which appends one wall, cuboid and door list per floor. BuildWalls then
 * builds each floor, finds the rooms touching each outline edge and links the floors.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using Tao.Platform.Windows;
using System.Windows.Forms;
using MyGeometry;

namespace SmartLayout
{
    public partial class MeshView : SimpleOpenGlControl
    {
        //shift a wall
		public void LiftRoomWall(int floor, int indr, int lw, double dist)
		{
			int i;
			bool isLeft=false;
			double bdc;
			Vector2d _BaseX=new Vector2d(1,0);
			Vector2d _BaseY=new Vector2d(0,1);
			Vector2d vec=new Vector2d();
			
			// lw==1 moves the side through vertices 1 and 2 along y by dist. bdc keeps the old y,
			// so a neighbour whose 0–3 side or 1–2 side sat there moves with it. Example: top at
			// y=2.0 and dist=0.5 puts vertices 1 and 2 at 2.5, and a room above with its bottom at
			// 2.0 also moves to 2.5.
			if(lw==1)
			{
				bdc=recRooms[floor][indr].vertex[1].y;
				recRooms[floor][indr].vertex[1]=recRooms[floor][indr].vertex[1]+_BaseY*dist;
				recRooms[floor][indr].vertex[2]=recRooms[floor][indr].vertex[2]+_BaseY*dist;
				vec=_BaseY*dist;
				
				for(i=0;i<recRooms[floor].Count;i++)
				{
					if(i!=indr)
					{
						if(Math.Abs(recRooms[floor][i].vertex[0].y-bdc)<thresh&&Math.Abs(recRooms[floor][i].vertex[3].y-bdc)<thresh)
						{
							recRooms[floor][i].vertex[0]=recRooms[floor][i].vertex[0]+vec;
							recRooms[floor][i].vertex[3]=recRooms[floor][i].vertex[3]+vec;
						}
						else if(Math.Abs(recRooms[floor][i].vertex[1].y-bdc)<thresh&&Math.Abs(recRooms[floor][i].vertex[2].y-bdc)<thresh)
						{
							recRooms[floor][i].vertex[1]=recRooms[floor][i].vertex[1]+vec;
							recRooms[floor][i].vertex[2]=recRooms[floor][i].vertex[2]+vec;
						}
					}
				}
			}
			else
			{
				//如果矩形左方两个端点在轮廓上
				isLeft=OnBoundary(floor,recRooms[floor][indr].vertex[0],recRooms[floor][indr].vertex[1]);	

				// If side 0–1 lies on the outline, that side stays fixed and side 2–3 moves by
				// -dist. Otherwise side 0–1 moves by +dist, so the same dist can move the wall
				// either way.
				if(isLeft)
				{
					bdc=recRooms[floor][indr].vertex[2].x;
					recRooms[floor][indr].vertex[2]=recRooms[floor][indr].vertex[2]-_BaseX*dist;
					recRooms[floor][indr].vertex[3]=recRooms[floor][indr].vertex[3]-_BaseX*dist;
					vec=_BaseX*(-dist);
				}
				else
				{
					bdc=recRooms[floor][indr].vertex[0].x;
					recRooms[floor][indr].vertex[0]=recRooms[floor][indr].vertex[0]+_BaseX*dist;
					recRooms[floor][indr].vertex[1]=recRooms[floor][indr].vertex[1]+_BaseX*dist;
					vec=_BaseX*dist;
				}

				for(i=0;i<recRooms[floor].Count;i++)
				{
					if(i!=indr)
					{
						// Within each other room only the first matching vertical side (0–1 before
						// 2–3) is shifted.
						if(Math.Abs(recRooms[floor][i].vertex[0].x-bdc)<thresh&&Math.Abs(recRooms[floor][i].vertex[1].x-bdc)<thresh)
						{
							recRooms[floor][i].vertex[0]=recRooms[floor][i].vertex[0]+vec;
							recRooms[floor][i].vertex[1]=recRooms[floor][i].vertex[1]+vec;
						}
						else if(Math.Abs(recRooms[floor][i].vertex[2].x-bdc)<thresh&&Math.Abs(recRooms[floor][i].vertex[3].x-bdc)<thresh)
						{
							recRooms[floor][i].vertex[2]=recRooms[floor][i].vertex[2]+vec;
							recRooms[floor][i].vertex[3]=recRooms[floor][i].vertex[3]+vec;
						}
					}
				}
			}
		}
		
		public void CheckConnectivity(int floor)
		{
			int i,j,k,l,minInd;
			int defError=100;
			int numError=0;
			int minNumError;
			int stIndex=-1;
			double lwratio,lwratio1,lwratio2;
			bool connected;
			int[] errorNub=new int[recRooms[floor].Count];
			Random ran=new Random();
			Vector2d c;
			List<Vector2d> rec;
			List<Room> tmpRooms=new List<Room>();
			
			
			// Only pairs with conns[j]>=i are tested, so a link listed by both rooms is counted
			// once.
			for(i=0;i<recRooms[floor].Count;i++)
			{
				for(j=0;j<recRooms[floor][i].conns.Count;j++)
				{
					if(recRooms[floor][i].conns[j]>=i)
					{
						connected=Connected(floor,i,recRooms[floor][i].conns[j]);
						if(!connected)
							numError++;
					}
				}
			}
			
			Console.WriteLine("{0} : {1}","Miss connections:",numError);
				
			// On upper floors the first room named "Stair" is kept out of every swap. On floor 0
			// stIndex stays -1, so all rooms take part.
			if(floor>0)
			{
				for(i=0;i<recRooms[floor].Count;i++)
				{
					if(String.Compare(recRooms[floor][i].name,"Stair")==0)
					{
						stIndex=i;
						break;
					}
				}
			}

			for(j=0;j<recRooms[floor].Count-1;j++)
			{
				if(j!=stIndex)
				{
					for(k=j+1;k<recRooms[floor].Count;k++)
					{
						if(k!=stIndex)
						{
							// Preset to defError (100) so a candidate rejected by the area or
							// ratio filters can never win the selection below.
							errorNub[k]=defError;
							tmpRooms=new List<Room>();
							
							lwratio1=recRooms[floor][j].asratio;
							lwratio2=recRooms[floor][k].asratio;
							
							// Folds ratios into (0,1], so 2.0 and 0.5 both become 0.5 and compare
							// equal.
							if(lwratio1>1)
								lwratio1=(1/lwratio1);
							if(lwratio2>1)
								lwratio2=(1/lwratio2);
								
							// A pair is tried only if areas differ by at most 0.08 and folded
							// ratios by at most 0.3. Example: ratios 1.5 and 0.8 fold to 0.667 and
							// 0.8, a difference of 0.133, so the pair passes.
							if(Math.Abs(recRooms[floor][j].area-recRooms[floor][k].area)>0.08)
								continue;
							
							if(Math.Abs(lwratio1-lwratio2)>0.3)
								continue;
							
							// Snapshot of the whole floor, restored after the trial swap. The swap
							// exchanges only asratio, center and vertex, while name, conns and
							// area stay at each index.
							for(i=0;i<recRooms[floor].Count;i++)
							{
								tmpRooms.Add(new Room(recRooms[floor][i]));
							}
							
							lwratio= recRooms[floor][j].asratio;
							c=recRooms[floor][j].center;
							rec=new List<Vector2d>();
							for(i=0;i<recRooms[floor][j].vertex.Count;i++)
							{
								rec.Add(new Vector2d(recRooms[floor][j].vertex[i]));
							}
							
							recRooms[floor][j].asratio=recRooms[floor][k].asratio;
							recRooms[floor][j].center=recRooms[floor][k].center;
							recRooms[floor][j].vertex=new List<Vector2d>();
							for(i=0;i<recRooms[floor][k].vertex.Count;i++)
							{
								recRooms[floor][j].vertex.Add(new Vector2d(recRooms[floor][k].vertex[i]));
							}
							
							recRooms[floor][k].asratio=lwratio;
							recRooms[floor][k].center=c;
							recRooms[floor][k].vertex=new List<Vector2d>();
							for(i=0;i<rec.Count;i++)
							{
								recRooms[floor][k].vertex.Add(new Vector2d(rec[i]));
							}
							
							errorNub[k]=0;
							
							// Trial count uses the same rule as the baseline, so the two numbers
							// are comparable.
							for(i=0;i<recRooms[floor].Count;i++)
							{
								for(l=0;l<recRooms[floor][i].conns.Count;l++)
								{
									if(recRooms[floor][i].conns[l]>=i)
									{
										connected=Connected(floor,i,recRooms[floor][i].conns[l]);
										if(!connected)
											errorNub[k]++;
									}
								}
							}
							
							// Rebuilds the floor from copies of the snapshot, so the Room objects
							// in the list afterwards are new ones.
							recRooms[floor]=new List<Room>();
							for(i=0;i<tmpRooms.Count;i++)
							{
								recRooms[floor].Add(new Room(tmpRooms[i]));
							}
						}
					}
					
					// Takes the lowest-error k after j; strict < keeps the lowest index on ties.
					// Example: numError 3 with errorNub 100, 2, 2 picks the first 2, and the swap
					// is committed only because 2 < 3.
					minNumError=defError;
					minInd=-1;
					for(k=j+1;k<recRooms[floor].Count;k++)
					{
						if(k!=stIndex&&errorNub[k]<minNumError)
						{
							minNumError=errorNub[k];
							minInd=k;
						}
					}

					if(minInd!=-1&&minNumError<numError)
					{
						numError=minNumError;
						k=minInd;

						lwratio= recRooms[floor][j].asratio;
						c=recRooms[floor][j].center;
						rec=new List<Vector2d>();
						for(i=0;i<recRooms[floor][j].vertex.Count;i++)
						{
							rec.Add(new Vector2d(recRooms[floor][j].vertex[i]));
						}

						recRooms[floor][j].asratio=recRooms[floor][k].asratio;
						recRooms[floor][j].center=recRooms[floor][k].center;
						recRooms[floor][j].vertex=new List<Vector2d>();
						for(i=0;i<recRooms[floor][k].vertex.Count;i++)
						{
							recRooms[floor][j].vertex.Add(new Vector2d(recRooms[floor][k].vertex[i]));
						}

						recRooms[floor][k].asratio=lwratio;
						recRooms[floor][k].center=c;
						recRooms[floor][k].vertex=new List<Vector2d>();
						for(i=0;i<rec.Count;i++)
						{
							recRooms[floor][k].vertex.Add(new Vector2d(rec[i]));
						}
					}
				}
			}

			Console.WriteLine("{0} {1}","Miss connections after optim:",numError);
		}
		
		public List<List<int>> ConnectedRooms(int floor,int ind1,int ind2,List<int> inds)
		{
			List<int> lst=new List<int>();
			List<int> rst=new List<int>();
			List<int> cst=new List<int>();
			List<int> is1,is2;
			List<List<int>> cs=new List<List<int>>();
			
			int i,j;
			
			//与ind1有连接但是与ind2无连接的房间
			for(i=0;i<inds.Count;i++)
			{
				// Rooms other than ind1 and ind2 are sorted by which of the two appear in their
				// conns: only ind1 goes to lst, only ind2 goes to rst, and both go to cst. Rooms
				// linked to neither are handled later.
				j=inds[i];
				if(j!=ind1&&j!=ind2)
				{
					if(recRooms[floor][j].conns.IndexOf(ind1)!=-1&&recRooms[floor][j].conns.IndexOf(ind2)==-1)
					{
						lst.Add(j);
					}
					//与ind2有连接但是与ind1无连接的房间
					if(recRooms[floor][j].conns.IndexOf(ind2)!=-1&&recRooms[floor][j].conns.IndexOf(ind1)==-1)
					{
						rst.Add(j);
					}
					//与ind1和ind2同时相邻的房间
					if(recRooms[floor][j].conns.IndexOf(ind1)!=-1&&recRooms[floor][j].conns.IndexOf(ind2)!=-1)
					{
						cst.Add(j);
					}
				}
			}
			
			//处理与两个房间都相邻的房间
			for(i=0;i<cst.Count;i++)
			{
				// A room adjacent to both joins the side where it already has more neighbours;
				// ties go to rst.
				is1=Intersect(recRooms[floor][cst[i]].conns,lst);
				is2=Intersect(recRooms[floor][cst[i]].conns,rst);
				
				if(is1.Count>is2.Count)
					lst.Add(cst[i]);
				else
					rst.Add(cst[i]);
				
			}
			
			// ind1 and ind2 are added even when inds does not contain them.
			lst.Add(ind1);
			rst.Add(ind2);
			
			// Each leftover room joins lst if it links to any room already in lst, including rooms
			// added earlier in this loop, so the outcome depends on the order of inds. Otherwise
			// it goes to rst.
			for(i=0;i<inds.Count;i++)
			{
				j=inds[i];
				if(lst.IndexOf(j)==-1&&rst.IndexOf(j)==-1)
				{
					bool add=false;
					
					for(int k=0;k<lst.Count;k++)
					{
						if(recRooms[floor][j].conns.IndexOf(lst[k])!=-1)
						{
							lst.Add(j);
							add=true;
							break;
						}
					}

					if(!add)
						rst.Add(j);
				}
			}
			
			Sort(lst);
			Sort(rst);
			
			cs.Add(lst);
			cs.Add(rst);
			
			return cs;
		}
		
		public int[] KeyRooms(int floor,List<int> nums,List<int> inds)
		{
			int i;
			int[] krInd=new int[2];
			
			// Seeds the two slots from inds[0] and inds[1] ordered by nums; needs at least two
			// entries in both nums and inds.
			if(nums[0]>nums[1])
			{
				krInd[0]=inds[0];
				krInd[1]=inds[1];
			}
			else
			{
				krInd[0]=inds[1];
				krInd[1]=inds[0];
			}
			for(i=2;i<inds.Count;i++)
			{
				int t=inds[i];
				// Later rooms are ranked by conns count. A count >= slot 1 pushes slot 1 down to
				// slot 0, so ties favour the later room. A count only above slot 0 replaces slot
				// 0. Example: slots 3 and 5, a room with 4 replaces the 3.
				if(recRooms[floor][t].conns.Count>=recRooms[floor][krInd[1]].conns.Count)
				{
					krInd[0]=krInd[1];
					krInd[1]=t;
				}
				else if(recRooms[floor][t].conns.Count>recRooms[floor][krInd[0]].conns.Count)
				{
					krInd[0]=t;
				}
			}
			
			return krInd;
		}
		
		public bool Connected(int floor,int ind1,int ind2)
		{
			// Two rooms count as connected if a vertex of either lies in the other by PointInPoly,
			// or if at least two vertices of one room pass Point_On_Line against the other's
			// edges.
			bool isconnected=false;
			int p,q;
			int n=0;
			
			for(p=0;p<recRooms[floor][ind1].vertex.Count;p++)
			{
				if(PointInPoly(recRooms[floor][ind1].vertex[p],recRooms[floor][ind2].vertex))
				{
					isconnected=true;
					break;
				}
			}
			if(isconnected)
				return isconnected;
			
			for(p=0;p<recRooms[floor][ind2].vertex.Count;p++)
			{
				if(PointInPoly(recRooms[floor][ind2].vertex[p],recRooms[floor][ind1].vertex))
				{
					isconnected=true;
					break;
				}
			}
			if(isconnected)
				return isconnected;
			
			// n is not reset per edge, so the two hits may fall on different edges of ind1.
			for(p=0;p<recRooms[floor][ind1].vertex.Count;p++)
			{
				for(q=0;q<recRooms[floor][ind2].vertex.Count;q++)
				{
					if(Point_On_Line(recRooms[floor][ind1].vertex[p],recRooms[floor][ind1].vertex[(p+1)%recRooms[floor][ind1].vertex.Count],recRooms[floor][ind2].vertex[q]))
					{
						n++;
					}
					if(n>=2)
					{
						isconnected=true;
						break;
					}
				}
				if(isconnected)
					return isconnected;
			}
			
			// n is reset so the reverse test does not inherit hits from the first direction.
			n=0;
			for(p=0;p<recRooms[floor][ind2].vertex.Count;p++)
			{
				for(q=0;q<recRooms[floor][ind1].vertex.Count;q++)
				{
					if(Point_On_Line(recRooms[floor][ind2].vertex[p],recRooms[floor][ind2].vertex[(p+1)%recRooms[floor][ind2].vertex.Count],recRooms[floor][ind1].vertex[q]))
						n++;
					if(n>=2)
					{
						isconnected=true;
						break;
					}
				}
				if(isconnected)
					return isconnected;
			}

			return isconnected;
		}
		
		public bool Intersect(Vector2d p1,Vector2d p2,Vector2d p3,Vector2d p4)
		{
			bool isIntersect=false;
			double d;
			Vector2d v1,v2,v3;
			
			// Cross products of p1-p3 and p2-p3 with the direction p4-p3. A product <=0 means p1
			// and p2 lie on opposite sides of, or on, the infinite line through p3 and p4.
			// Example: p3=(0,0), p4=(1,0), p1=(0,1), p2=(0,-1) gives -1·1=-1, so the result is
			// true.
			v1=p1-p3;
			v2=p2-p3;
			v3=p4-p3;
			
			d=(v1.x*v3.y-v1.y*v3.x)*(v2.x*v3.y-v2.y*v3.x);
			
			if(d<=0)
			{
				isIntersect=true;
			}
			
			return isIntersect;
		}
		
		public List<Vector3d> FindIncludedPoint(int floor,Vector3d v1,Vector3d v2)
		{
			int i,j;
			double min;
			List<Vector3d> pin=new List<Vector3d>();
			List<Vector3d> sp=new List<Vector3d>();          //按照距离从小到大排序的点集
			
			// Every room vertex that passes Point_In_Line is kept with z=0. Corners shared by
			// several rooms are added once per room.
			for(i=0;i<recRooms[floor].Count;i++)
			{
				for(j=0;j<recRooms[floor][i].vertex.Count;j++)
				{
					if((Point_In_Line(v1,v2,new Vector3d(recRooms[floor][i].vertex[j].x,recRooms[floor][i].vertex[j].y,0))))
					{
						pin.Add(new Vector3d(recRooms[floor][i].vertex[j].x,recRooms[floor][i].vertex[j].y,0));
					}
				}
			}
			
			// Insertion sort by distance from v1. Each point scans back from the end and is placed
			// after the first strictly closer point, so it lands before existing points at equal
			// distance. j==-1 means none is closer, so it goes to the front. No hits returns an
			// empty list.
			if(pin.Count>0)
			{
				sp.Add(pin[0]);
				for(i=1;i<pin.Count;i++)
				{
					min=(pin[i]-v1).Length();
					
					for(j=i-1;j>=0;j--)
					{
						if(min>(sp[j]-v1).Length())
						{
							sp.Insert(j+1,pin[i]);
							break;
						}
					}
					if(j==-1)
					{
						sp.Insert(0,pin[i]);
					}
				}
			}
			
			return sp;
		}
		
		public void InitParams()
		{
			// Replaces all per-floor lists with empty ones; BuildWalls relies on this so that the
			// index of each appended list equals its floor number.
			recRooms=new List<List<Room>>();
			walls=new List<List<Wall>>();
			cuboids=new List<List<Cuboid>>();
			doors=new List<List<Door>>();
			
			thresh=0.0001;

			wallThickness=0.02;
			wallHeight=0.41;
			wallElevation=0;
			newWidth=0;
			Area=0;
			
			// oriArea is appended to, not replaced, so each call adds numFloor zeros.
			for(int i=0;i<numFloor;i++)
			{
				oriArea.Add(0);
			}

			// Derived from wallThickness 0.02: blocks[0]=0.01. Without a defined slab,
			// blocks[1]=0.04, blocks[2]=0.05 and slabHeight=0.16.
			blocks[0]=wallThickness/2;
			if(slabdefined==false)
			{
				blocks[1]=4*wallThickness/2;
				blocks[2]=5*wallThickness/2;
				slabHeight=0.16;
			}
			
			limit=false;
			
			currTransformation=Matrix4d.IdentityMatrix();
		}
		
		public void BuildWalls()
		{
			// Per floor, the lists are appended before BuildWallOnAFloor, then rooms on the
			// outline are found and connections added. ConnectGraphAfter runs once after all
			// floors, and Refresh repaints the control.
			for(int i=0;i<numFloor;i++)
			{
				walls.Add(new List<Wall>());
				cuboids.Add(new List<Cuboid>());
				doors.Add(new List<Door>());
				currFloor=i;
				BuildWallOnAFloor(i);                //依据图构建墙体、构件
				FindBoundRoom(i);
				AddConnection(i,true);
			}
			
			ConnectGraphAfter();
			
			this.Refresh();
		}
		
		public void FindBoundRoom(int floor)
		{
			int i,j;
			double length;
			bool onBD=false;
			bool isOpt=false;
			Vector2d vec=new Vector2d();
			Vector2d p1=new Vector2d();
			Vector2d p2=new Vector2d();
			int dir=-1;                            //贴合于轮廓线的方向
			
			// Both fields are reassigned on each call, so after BuildWalls they hold the data of
			// the last floor only. Entry i belongs to outline edge i to i+1, with the last edge
			// wrapping to the first.
			bdInds=new List<int>[bounds[floor].Count];
			bdOptInds=new List<int>[bounds[floor].Count];
			
			for(i=0;i<bounds[floor].Count;i++)
			{
				bdInds[i]=new List<int>();
				bdOptInds[i]=new List<int>();
				
				vec=bounds[floor][i]-bounds[floor][(i+1)%bounds[floor].Count];
				length=vec.Length();
				// dir=0 for a vertical edge (equal x within thresh), otherwise 1.
				if(Math.Abs(bounds[floor][i].x-bounds[floor][(i+1)%bounds[floor].Count].x)<thresh)
				{
					dir=0;
				}
				else
				{
					dir=1;
				}
				for(j=0;j<recRooms[floor].Count;j++)
				{
					for(int k=0;k<recRooms[floor][j].vertex.Count;k++)
					{
						p1=new Vector2d(recRooms[floor][j].vertex[k].x,recRooms[floor][j].vertex[k].y);
						p2=new Vector2d(recRooms[floor][j].vertex[(k+1)%recRooms[floor][j].vertex.Count].x,recRooms[floor][j].vertex[(k+1)%recRooms[floor][j].vertex.Count].y);
						onBD=OnBoundaryInd(floor,i,p1,p2);
						// isOpt describes the side being tested and is true when that side is
						// longer than half of the room's length. It is kept for the side at which
						// OnBoundaryInd first succeeds.
						if((p1-p2).Length()>0.5*recRooms[floor][j].length)
							isOpt=true;
						else
							isOpt=false;
						if(onBD)
							break;
					}
					if(onBD)
					{
						bdInds[i].Add(j);
						if(isOpt)
							bdOptInds[i].Add(j);
					}
				}
				// Exchange sort orders bdInds[i] by room center, ascending y for vertical edges
				// and ascending x otherwise. bdOptInds keeps the order in which rooms were found.
				for(j=0;j<bdInds[i].Count-1;j++)
				{
					for(int k=j+1;k<bdInds[i].Count;k++)
					{
						if(dir==0)
						{
							if(recRooms[floor][bdInds[i][j]].center.y>recRooms[floor][bdInds[i][k]].center.y)
							{
								int t=bdInds[i][j];
								bdInds[i][j]=bdInds[i][k];
								bdInds[i][k]=t;
							}
						}
						else
						{
							if(recRooms[floor][bdInds[i][j]].center.x>recRooms[floor][bdInds[i][k]].center.x)
							{
								int t=bdInds[i][j];
								bdInds[i][j]=bdInds[i][k];
								bdInds[i][k]=t;
							}
						}
					}
				}
			}	
		}
    }
}
