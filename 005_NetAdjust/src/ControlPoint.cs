/*
 * Describes how one named point is constrained. It holds per-axis WGS84 control flags and standard
 * deviations with the WGS84 Cartesian value, and local control flags, standard deviations, a type
 * code and a position. It also carries a comment and a selection flag. The two constructors give
 * different starting states, Clone copies settings into the new instance's arrays, and equality is
 * by name. Fields persist through ISerializable with matching keys in GetObjectData and the
 * serialization constructor.
 */
using System;
using System.Runtime.Serialization;
using Position;
namespace NetAdjust
{
	/// <summary>
	/// 控制点类
	/// </summary>
	[Serializable]
	public class ControlPoint:ISerializable
	{
		/// <summary>
		/// 是否选中
		/// </summary>
		public bool IsSelected=false;

		/// <summary>
		/// 点名
		/// </summary>
		public string PointName="";

		#region WGS84控制项

		/// <summary>
		/// 是否为WGS-84控制
		/// </summary>
		public bool IsWGS84Controled;

		/// <summary>
		/// 位置类中的坐标系统类型
		/// 与指定的WGS84PositionType对应 0：大地坐标系 1：空间直角坐标系
		/// </summary>
		public int  WgsCoordType = 0;

		/// <summary>
		/// WGS-84控制类型
		/// 0：X 1：Y 2：Z
		/// 如果控制类型为X，描述的是X轴的控制，后边的一组数据：标准偏差、是否平滑，均为X相关内容
		/// </summary>
		public bool[] WGS84ControlItems = new bool[3];
		/// <summary>
		/// WGS84控制点标准偏差
		/// </summary>
		public double[] WGS84ControlStd = new double[3];
		/// <summary>
		/// WGS-84的控制值
		/// </summary>
		public SpatialPosition WGS84SpaPos = new SpatialPosition();
		//WGS84大地坐标
		public GeoPosition WGS84GeoPos
		{
			// Derived from WGS84SpaPos on every read; a write replaces WGS84SpaPos, so no separate
			// geodetic value is kept.
			get{return WGS84SpaPos.ConvertToGeoPosition();}
			set{WGS84SpaPos = value.ConvertToSpatialPosition();}
		}
			

		#endregion 

		#region 本地坐标控制项
		/// <summary>
		/// 是否为本地控制
		/// </summary>
		public bool IsLocalControled=false;

		/// <summary>
		/// 本地控制类型
		/// 0 ：平面 1 ：高程 2 ：平面+高程
		/// </summary>
		public int LocalCPType=0;
		/// <summary>
		/// 本地位置坐标
		/// </summary>
		public bool [] LocalControlItems = new bool[3];
		/// <summary>
		/// 本地位置坐标标准偏差
		/// </summary>
		public double [] LocalControlStd = new double[3];

		/// <summary>
		/// 本地位置坐标
		/// </summary>
		public PlanePosition LocalPos = new PlanePosition();

		#endregion 

		/// <summary>
		/// 注释
		/// </summary>
		public string Comment="";
		/// <summary>
		/// Leaves every field at its initializer: no WGS84 or local control, type codes 0, all item
		/// flags false and all deviations 0, unlike the three-argument constructor.
		/// </summary>
		public ControlPoint(){}
		/// <summary>
		/// 构造函数 传入的不是平滑值
		/// </summary>
		/// <param name="PName">点名</param>
		/// <param name="SpaPos">WGS84空间直角坐标</param>
		/// <param name="localPos">本地位置坐标</param>
		public ControlPoint(string PName,SpatialPosition SpaPos,PlanePosition localPos)
		{
			// Starts with WGS84 control off, and with local control on for all three items with
			// zero deviations and LocalCPType 1; both positions are cloned from the arguments.
			PointName = PName;
			#region WGS84控制项

			IsWGS84Controled = false; 
			WgsCoordType = 0;
			WGS84ControlItems[0] = false;
			WGS84ControlItems[1] = false;
			WGS84ControlItems[2] = false;

            WGS84ControlStd[0] = 0;
            WGS84ControlStd[1] = 0;
			WGS84ControlStd[2] = 0;
			
			WGS84SpaPos = SpaPos.Clone();


			#endregion 

			#region 本地位置控制项
			// 是否为本地控制
			IsLocalControled=true;

			// 本地控制类型
			// 0 ：平面 1 ：高程
			LocalCPType=1;

			LocalControlItems[0] = true;
			LocalControlItems[1] = true;
			LocalControlItems[2] = true;
			LocalControlStd[0]=0.0;LocalControlStd[1]=0.0;LocalControlStd[2]=0.0;
			LocalPos = localPos.Clone();
			Comment="";

			#endregion 
		}
		
		/// <summary>
		/// Compares names with string.Equals; a non-ControlPoint argument, null included, throws
		/// ArgumentOutOfRangeException rather than returning false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ControlPoint)
			{
				return this.PointName .Equals (((ControlPoint)obj).PointName);
			}
			throw new ArgumentOutOfRangeException("obj is not ControlPoint!");
		}

		/// <summary>
		/// 克隆
		/// </summary>
		public ControlPoint Clone ()
		{
			ControlPoint cp;
			// The three-argument constructor applies its defaults first, and the assignments below
			// overwrite them with this point's settings.
			cp=new ControlPoint (this.PointName ,this.WGS84SpaPos .Clone (),LocalPos .Clone ());
			cp.IsWGS84Controled =this.IsWGS84Controled ;
			cp.WgsCoordType =this.WgsCoordType ;
			// Copies element by element into the new instance's own arrays, so later edits to one
			// point's flags or deviations leave the other unchanged.
			for (int i=0;i<3;i++)
			{
				cp.WGS84ControlItems [i]=this.WGS84ControlItems [i];
				cp.WGS84ControlStd [i]=this.WGS84ControlStd [i];
			}
			cp.IsLocalControled =IsLocalControled;
			cp.LocalCPType =this.LocalCPType ;
			for (int i=0;i<3;i++)
			{
				cp.LocalControlItems[i]=LocalControlItems[i];
				cp.LocalControlStd[i]=LocalControlStd[i];
			}
			// IsSelected is not copied, so the clone starts unselected.
			cp.Comment =this.Comment ;
			return cp;
		}
		/// <summary>
		/// 认为0坐标型基本上为0
		/// </summary>
		public static double NZ=0.000001;
		#region 构造函数和序列化函数

		/// <summary>
		/// The arrays are replaced by the stored ones, so their lengths are whatever was saved.
		/// </summary>
		public ControlPoint(SerializationInfo info,StreamingContext context)
		{
			 this.IsSelected=info.GetBoolean("IsSelected");
			 this.PointName=info.GetString("PointName");

			 this.IsWGS84Controled=info.GetBoolean("IsWGS84Controled");
			 this.WgsCoordType =info.GetInt32("WgsCoordType");
			 this.WGS84ControlItems =(bool[])info.GetValue("WGS84ControlItems",typeof(bool[]));
			 this.WGS84ControlStd =(double[])info.GetValue("WGS84ControlStd",typeof(double[]));
			 this.WGS84SpaPos =(SpatialPosition)info.GetValue("WGS84SpaPos",typeof(SpatialPosition));

			 this.IsLocalControled=info.GetBoolean("IsLocalControled");
			 this.LocalCPType=info.GetInt32("LocalCPType");
			 this.LocalControlItems=(bool[])info.GetValue("LocalControlItems",typeof(bool[]));
			 this.LocalControlStd=(double[])info.GetValue("LocalControlStd",typeof(double[]));
			 this.LocalPos=(PlanePosition)info.GetValue("LocalPos",typeof(PlanePosition));
			 try
			 {
				 // Streams without a Comment key throw here; the exception is swallowed and
				 // Comment keeps its initial empty string.
				 this.Comment=info.GetString("Comment");
			 }
			 catch (Exception exp)
			 {
				 exp.ToString();
			 }
		}
		/// <summary>
		/// Keys must match the reads in the serialization constructor, where every read except
		/// Comment fails if its key is absent.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("IsSelected",IsSelected);
			info.AddValue("PointName",PointName);

			info.AddValue("IsWGS84Controled",IsWGS84Controled);
			info.AddValue("WgsCoordType",WgsCoordType);
			info.AddValue("WGS84ControlItems",WGS84ControlItems);
			info.AddValue("WGS84ControlStd",WGS84ControlStd);
			info.AddValue("WGS84SpaPos",WGS84SpaPos);

			info.AddValue("IsLocalControled",IsLocalControled);
			info.AddValue("LocalCPType",LocalCPType);
			info.AddValue("LocalControlItems",LocalControlItems);
			info.AddValue("LocalControlStd",LocalControlStd);
			info.AddValue("LocalPos",LocalPos);
			info.AddValue("Comment",Comment);
		}
		#endregion 
	}
}
