/*
 * Converts map grid coordinates to screen pixels and back, using a center point, zoom k, rotation
 * r and per-axis screen scales. Grid2Screen offsets a point from the center and multiplies by k.
 * It swaps axes so grid Y runs along screen x and grid X runs up the screen. It optionally
 * rotates, shifts by half the map size, and optionally multiplies by xScale and yScale. The
 * Screen2Grid overloads undo these steps in reverse order, and the int and Point overloads all go
 * through the double Grid2Screen.
 */
using System;
using System.Drawing;
namespace Graphic
{
	/// <summary>
	/// Convertor 的摘要说明。用于实现屏幕坐标和实际坐标的转化
	/// </summary>
	public class Convertor:ICloneable
	{
		/// <summary>
		/// Compared against exactly 0 to take the unrotated fast path.
		/// </summary>
		public double r=0;  //旋转角，以弧度值表示
		public double k=1; //放大倍数
		public double centerX=100;
		public double centerY=100;
		/// <summary>
		/// Only half of each size is used, to put the grid center at the middle of the screen area.
		/// </summary>
		private  double _MapWidth=0;	//地图宽度值
		private  double _MapHeight=0;//地图高度值
		public double yScale=1;
		public double xScale=1;
		public Convertor(double w,double h,double cenx,double ceny)
		{
			_MapWidth = w;
			_MapHeight= h;
			centerX=cenx;centerY=ceny;
		}
		/// <summary>
		/// Leaves the map size at 0, so the center maps to the screen origin.
		/// </summary>
		public Convertor()
		{

		}
		public double Rotation
		{
			get{return r;}
			set{r=value;}
		}
		public double Scale
		{
			get{return k;}
			set{k=value;}
		}
		public double CenterX
		{
			get{return centerX;}
			set{centerX=value;}
		}
		public double CenterY
		{
			get{return centerY;}
			set{centerY=value;}
		}
		public double MapWidth
		{
			get{return _MapWidth;}
			set{_MapWidth=value;}
		}
		public double MapHeight
		{
			get{return _MapHeight;}
			set{_MapHeight = value;}
		}
		//格网坐标转屏幕坐标
		public void Grid2Screen(double X,double Y,ref double outx,ref double outy,bool IsWithScale)
		{
			//地图坐标转成平行坐标系
			double tmpY0 = (Y-centerY)*k;
			// Negated so larger grid X appears higher on screen: centerX 100, X 110, k 2 gives
			// -20, and with MapHeight 400, outy is 180.
			double tmpX0 = (centerX-X)*k;
			if(r==0)
			{
				outx = tmpY0+ _MapWidth/2;
				outy = tmpX0+ _MapHeight/2;
			}
			else
			{
				double cosvalue,sinvalue;
				sinvalue=Math.Sin(-r);
				cosvalue=Math.Cos(-r);
				//平行坐标系向上旋转r后得到屏幕坐标系
				double tmpX,tmpY;
				// With r 0, sin is 0 and cos is 1, which reduces to the fast-path swap above.
				tmpX = tmpX0*sinvalue+tmpY0*cosvalue;
				tmpY = tmpX0*cosvalue-tmpY0*sinvalue;
				outx = tmpX + _MapWidth/2;
				outy = tmpY + _MapHeight/2;
			}
			//according to the x,y scale
			if(IsWithScale)
			{
				// Applied after centering, so it scales about the screen origin, not the map
				// center.
				outx *= xScale;
				outy *= yScale;
			}


		}
		//格网坐标转屏幕坐标
		public void Grid2Screen(double X,double Y,ref int outx,ref int outy)
		{
			double outxf=0,outyf=0;
			this.Grid2Screen(X,Y,ref outxf,ref outyf,true);
			// The cast truncates toward zero, so -0.7 becomes 0, not -1.
			outx=(int)outxf;
			outy=(int)outyf;
		}


		//格网坐标转屏幕坐标
		public System.Drawing.Point Grid2Screen(double X,double Y)
		{
			int ox,oy;
			ox=0;oy=0;
			Point p= new Point();
			this.Grid2Screen(X,Y,ref ox,ref oy);
			p.X=ox;
			p.Y=oy;
			return p;
		}


	
		//格网坐标转屏幕坐标(int) 加1为了避免出现线与y轴重合时的情况,让精度影响到x轴
		public void Grid2ScreenInt(double X,double Y,ref double outx,ref double outy,bool IsWithScale)
		{
			double outxf=0,outyf=0;

			int IsCompute=1;
			// Results are truncated to whole pixels.
			IsCompute = IsWithScale ? 1 : 0;
			if(IsCompute==1)
				this.Grid2Screen(X, Y,ref outxf,ref outyf,true);
			else
			this.Grid2Screen(X, Y,ref outxf,ref outyf,false);
			// Whole-pixel values are returned in double outputs.
			outx = (int)outxf;
			outy = (int)outyf;
		}
		//屏幕坐标转平面坐标
		public void Screen2Grid(int ix0,int iy0,ref double X,ref double Y)
		{
			//转为地图比例尺下的坐标值
			double ix,iy;
			ix=ix0; iy=iy0;
			//according to the x,y scale
			ix=ix/xScale;
			iy=iy/yScale;

			// Reverses the forward offset: iy 180, MapHeight 400, k 2 gives 10, so X is 110.
			double iyy = (_MapHeight / 2 - iy )/ k ;
			double ixx = (ix - _MapWidth / 2 )/ k;
			if(r==0)
			{
				X = iyy + centerX;
				Y =ixx+centerY;
				return;
			}
			else
			{
				//屏幕坐标系向下旋转r后得到平行坐标系
				double cosvalue,sinvalue;
				sinvalue=Math.Sin(-r);
				cosvalue=Math.Cos(-r);
				double tmpX,tmpY;
				// The forward rotation matrix is its own inverse, so this exactly undoes
				// Grid2Screen's rotation.
				tmpX = iyy*cosvalue-ixx*sinvalue;
				tmpY = iyy*sinvalue+ixx*cosvalue;
				// 平行坐标转成地图坐标
				X = tmpX+centerX;
				Y = tmpY+centerY;
		
			}

		}
		//屏幕坐标转平面坐标
		public static void Screen2Grid(int ix0,int iy0,ref double X,ref double Y,double centerX,
			double centerY,double _MapHeight,double _MapWidth,double r ,double k)
		{
			//转为地图比例尺下的坐标值
			double ix,iy;
			// Ignores xScale and yScale, and takes map height before width.
			ix=ix0; iy=iy0;

			double iyy = (_MapHeight / 2 - iy )/ k ;
			double ixx = (ix - _MapWidth / 2 )/ k;
			if(r==0)
			{
				X = iyy + centerX;
				Y =ixx+centerY;
				return;
			}
			else
			{
				//屏幕坐标系向下旋转r后得到平行坐标系
				double cosvalue,sinvalue;
				sinvalue=Math.Sin(-r);
				cosvalue=Math.Cos(-r);
				double tmpX,tmpY;
				tmpX = iyy*cosvalue-ixx*sinvalue;
				tmpY = iyy*sinvalue+ixx*cosvalue;
				// 平行坐标转成地图坐标
				X = tmpX+centerX;
				Y = tmpY+centerY;
		
			}

		}
		//屏幕坐标转平面坐标
		public void Screen2Grid(int ix0,int iy0,ref double X,ref double Y,bool IsWithScale)
		{
			//转为地图比例尺下的坐标值
			double ix,iy;
			ix=ix0; iy=iy0;

			//according to the x,y scale
			if(IsWithScale)
			{
				// Divides only when the flag is set, matching the flag in Grid2Screen.
				ix=ix/xScale;
				iy=iy/yScale;
			}
			double iyy = (_MapHeight / 2 - iy )/ k ;
			double ixx = (ix - _MapWidth / 2 )/ k;
			if(r==0)
			{
				X = iyy + centerX;
				Y =ixx+centerY;
				return;
			}
			else
			{
				//屏幕坐标系向下旋转r后得到平行坐标系
				double cosvalue,sinvalue;
				sinvalue=Math.Sin(-r);
				cosvalue=Math.Cos(-r);
				double tmpX,tmpY;
				tmpX = iyy*cosvalue-ixx*sinvalue;
				tmpY = iyy*sinvalue+ixx*cosvalue;
				// 平行坐标转成地图坐标
				X = tmpX+centerX;
				Y = tmpY+centerY;
		
			}

		}
		public object Clone()
		{
			// Every field is copied, so later changes to the copy leave this instance unchanged.
			Convertor tmpObject = new Convertor();
			tmpObject.centerX = this.centerX;
			tmpObject.centerY = this.centerY;
			tmpObject.k = this.k;
			tmpObject.r = this.r;
			tmpObject._MapWidth = this._MapWidth;
			tmpObject._MapHeight = this._MapHeight;
			tmpObject.xScale = this.xScale;
			tmpObject.yScale = this.yScale;
			return tmpObject;
		}
	}
}
