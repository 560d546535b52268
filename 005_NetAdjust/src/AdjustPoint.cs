/*
 * Holds one network point by name: its WGS84 Cartesian and local plane coordinates, the adjusted
 * versions of both, two 3×3 matrices, a value vh and an optional linked ControlPoint. Geodetic
 * coordinates are not stored but converted to and from WGS84Pos on each access. Equality goes by
 * name only, Clone builds a deep copy, and ISerializable persists the fields under string keys
 * that the serialization constructor reads back.
 */
using System;
using System.Runtime.Serialization;
using Algorithm;
using Position;
namespace NetAdjust
{
	/// <summary>
	///点的数据集 点包含 WGS84大地坐标 WGS84位置 本地位置 本地大地坐标 协方差阵 对应的控制条目
	/// </summary>
	[Serializable]
	public class AdjustPoint:ISerializable
	{
		/// <summary>
		/// 点名
		/// </summary>
		public string PName;

		/// <summary>
		/// 本地坐标
		/// </summary>
		public PlanePosition LocalPos = new PlanePosition();
		/// <summary>
		/// WGS84 大地坐标
		/// </summary>
		public GeoPosition WGS84GeoPos
		{
			// Each read converts WGS84Pos afresh and each write replaces WGS84Pos, so the
			// Cartesian field is the only stored copy.
			get{return WGS84Pos.ConvertToGeoPosition();}
			set{WGS84Pos = value.ConvertToSpatialPosition();}
		}
		/// <summary>
		/// WGS84空间直角坐标
		/// </summary>
		public SpatialPosition WGS84Pos =new SpatialPosition();

		/// <summary>
		/// 平差后的本地位置
		/// </summary>
		public PlanePosition LocalPosAjusted = new PlanePosition();		
		/// <summary>
		/// 平差后的WGS84空间直角位置
		/// </summary>
		public SpatialPosition WGS84PosAjusted=new SpatialPosition();
		
		/// <summary>
		/// 对应的控制条目
		/// </summary>
		public ControlPoint RelatedCP=null;
		
		/// <summary>
		/// 3*3协方差阵
		/// </summary>
		public Matrix DXYZ=new Matrix(3,3);
		public Matrix Dxyh = new Matrix(3,3);
		public double vh=0;
		/// <summary>
		/// 是否为任意点，并不是控制点
		/// false:为矢量的两端点
		/// true：为任意点
		/// </summary>
		public bool isConnected;

		/// <summary>
		/// Clones both positions so later edits to the caller's objects do not reach this point;
		/// the adjusted positions, matrices and vh keep their initial values.
		/// </summary>
		public AdjustPoint(string name,SpatialPosition spaPos,PlanePosition planePos)
		{
			PName = name;
			WGS84Pos  = spaPos.Clone();
			LocalPos = planePos.Clone();
			isConnected=false;
		}

		/// <summary>
		/// Two points are equal when their names match; any other argument, null included, throws
		/// ArgumentException instead of returning false.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj is AdjustPoint )
				return PName ==((AdjustPoint)obj).PName;
			throw new ArgumentException( "obj is not AjustPoint");
		}

		//克隆自己
		public AdjustPoint Clone()
		{
			AdjustPoint adjP=new AdjustPoint( PName , WGS84Pos.Clone() , LocalPos.Clone() );
			adjP.isConnected=isConnected;
			adjP.WGS84PosAjusted=WGS84PosAjusted.Clone();
			adjP.LocalPosAjusted=LocalPosAjusted.Clone();
			adjP.DXYZ=new Matrix(DXYZ);
			adjP.Dxyh=new Matrix(Dxyh);
			adjP.vh=vh;

			// A missing link stays null in the copy; otherwise the copy gets its own ControlPoint
			// clone.
			if (RelatedCP!=null)
			{
				adjP.RelatedCP=RelatedCP.Clone();
			}
			return adjP;
		}

		#region 构造函数和序列化函数

		public AdjustPoint(SerializationInfo info,StreamingContext context)
		{
			this.PName = info.GetString("PName");
			this.isConnected  = info.GetBoolean("isConnected");
			this.WGS84Pos = (SpatialPosition)info.GetValue("WGS84Pos",typeof(SpatialPosition));
			this.LocalPos  = (PlanePosition)info.GetValue("LocalPos",typeof(PlanePosition));
			this.WGS84PosAjusted = (SpatialPosition)info.GetValue("WGS84PosAjusted",typeof(SpatialPosition));
			this.LocalPosAjusted  = (PlanePosition)info.GetValue("LocalPosAjusted",typeof(PlanePosition));
			this.RelatedCP = (ControlPoint)info.GetValue("RelatedCP",typeof(ControlPoint));
			this.DXYZ = (Matrix)info.GetValue("DXYZ",typeof(Matrix));
			this.Dxyh = (Matrix)info.GetValue("Dxyh",typeof(Matrix));
			try 
			{
				// Streams saved without a vh key make this read fail, and vh then falls back to 0.
				this.vh = (double)info.GetValue("vh",typeof(double));
			}
			catch
			{
				this.vh =0;
			}

		}

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("PName",PName);
			info.AddValue("isConnected",isConnected);
			info.AddValue("WGS84Pos",WGS84Pos);
			info.AddValue("LocalPos",LocalPos);
			info.AddValue("WGS84PosAjusted",WGS84PosAjusted);
			info.AddValue("LocalPosAjusted",LocalPosAjusted);
			info.AddValue("RelatedCP",RelatedCP);
			info.AddValue("DXYZ",DXYZ);
			info.AddValue("Dxyh",Dxyh);
			try
			{
				info.AddValue("vh",vh);
			}
			catch
			{
			}

		}
		#endregion 
	}
}
