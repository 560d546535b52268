/*
 * Represents one measured 3D baseline vector between two named points. It holds the input
 * components and their 3×3 covariance, the adjusted components with their standard deviations and
 * correction values, a join-adjustment flag, and the tau test limit and result. Lengths and the
 * relative error are computed on each read rather than stored. GetObjectData writes every field
 * under a string key and the serialization constructor reads the same keys back, so the two lists
 * must stay in step.
 */
using System;
using System.Runtime.Serialization;
using Algorithm;

namespace NetAdjust
{
	[Serializable]
	public class Adjust3DLine : ISerializable
	{
		#region 基本属性
		public string stPoint,endPoint;
		
		//泰德权试验判定上限
		public double taulimit;

		//泰德权试验
		public bool IsTauEigible;
		public bool IsJoinAdjust=true;

		/// <summary>
		/// 把点线化
		/// </summary>
		public string LineName;
		/// <summary>
		/// Euclidean length of the input vector, recomputed on each read; for example (3, 4, 0)
		/// gives 5.
		/// </summary>
		public double LineLength
		{
			get
			{
				return Math.Sqrt(DX*DX + DY*DY +DZ*DZ);
			}
		}
		/// <summary>
		/// Same formula on the adjusted components, so it stays 0 until DX_Adjusted, DY_Adjusted
		/// and DZ_Adjusted are filled in.
		/// </summary>
		public double AdjustedLineLength
		{
			get
			{
				return Math.Sqrt(DX_Adjusted*DX_Adjusted+DY_Adjusted*DY_Adjusted+DZ_Adjusted*DZ_Adjusted);
				
			}
		}
		/// <summary>
		/// Divides the root-sum-square of the three adjusted standard deviations by the line length
		/// and scales by 1,000,000, giving parts per million. For example, deviations 0.003, 0.004
		/// and 0 over a length of 5000 give 0.005 / 5000 × 1e6 = 1.
		/// </summary>
		public double RalativeError
		{
			get
			{
				// Falls back to the input length while no adjusted vector exists; if that is 0
				// too, the double division yields infinity or NaN rather than throwing.
				if (AdjustedLineLength ==0)   //如果平差后的基线长度为0，用输入基线长度计算
					return Math.Sqrt(DX_Adjusted_STD*DX_Adjusted_STD+DY_Adjusted_STD*DY_Adjusted_STD+DZ_Adjusted_STD*DZ_Adjusted_STD)/LineLength*1000000;

				return Math.Sqrt(DX_Adjusted_STD*DX_Adjusted_STD+DY_Adjusted_STD*DY_Adjusted_STD+DZ_Adjusted_STD*DZ_Adjusted_STD)/AdjustedLineLength*1000000;
				
			}
		}

		/// <summary>
		/// Δx
		/// </summary>
		public double DX;
		/// <summary>
		/// Δy
		/// </summary>
		public double DY;
		/// <summary>
		/// Δz
		/// </summary>
		public double DZ;

		/// <summary>
		/// 方差矩阵
		/// </summary>
		public Matrix DXYZ;

		/// <summary>
		/// 输入的方差
		/// </summary>
		public double DX_Input_STD;
		public double DY_Input_STD;
		public double DZ_Input_STD;

		/// <summary>
		/// 平差后的数据
		/// </summary>
		public double DX_Adjusted;
		public double DY_Adjusted;
		public double DZ_Adjusted;

		/// <summary>
		/// 平差后的Δx的方差
		/// </summary>
		public double DX_Adjusted_STD;
		public double DY_Adjusted_STD;
		public double DZ_Adjusted_STD;

		/// <summary>
		/// 平差后的Δx的改正数
		/// </summary>
		public double DX_VV_STD;
		public double DY_VV_STD;
		public double DZ_VV_STD;

		//dV/dX
		public double dVdX;
		public double dVdY;
		public double dVdZ;
		/// <summary>
		/// 构造函数，创建一条边
		/// </summary>
		/// <param name="LineName">基线名</param>
		/// <param name="stPoint">起点</param>
		/// <param name="endPoint">终点</param>
		/// <param name="dx">Δx</param>
		/// <param name="dy">Δy</param>
		/// <param name="dz">Δz</param>
		/// <param name="DXYZ">3*3阶方差协方差矩阵</param>
		public Adjust3DLine(string LineName,string stPoint,string endPoint,double dx,double dy,double dz,Matrix DXYZ)
		{
			this.stPoint =stPoint;
			this.endPoint =endPoint;
			this.LineName =LineName;
			DX=dx;
			DY=dy;
			DZ=dz;

			// Raises any diagonal variance below 1e-8, including zero or negative ones, to 1e-8 so
			// every stored variance is strictly positive; off-diagonal terms are left as given.
			for (int i=0;i<3;i++)
				if (DXYZ[i,i]<0.00000001)
				{
					DXYZ[i,i]=0.00000001;
				}
				
			this.DXYZ =new Matrix(DXYZ);

		}
		#endregion 

		#region 构造函数和序列化函数
		public Adjust3DLine(SerializationInfo info,StreamingContext context)
		{

			this.stPoint = info.GetString("stPoint");
			this.endPoint = info.GetString("endPoint");
			this.LineName=info.GetString("LineName");
			DX=info.GetDouble("DX");
			DY=info.GetDouble("DY");
			DZ=info.GetDouble("DZ");
			DXYZ =(Matrix)(info.GetValue("DXYZ",typeof(Matrix)));
			DX_Input_STD=info.GetDouble("DX_Input_STD");
			DY_Input_STD=info.GetDouble("DY_Input_STD");
			DZ_Input_STD=info.GetDouble("DZ_Input_STD");
			IsJoinAdjust=info.GetBoolean("IsJoinAdjust");
			DX_Adjusted=info.GetDouble("DX_Adjusted");
			DY_Adjusted=info.GetDouble("DY_Adjusted");
			DZ_Adjusted=info.GetDouble("DZ_Adjusted");
			DX_Adjusted_STD=info.GetDouble("DX_Adjusted_STD");
			DY_Adjusted_STD=info.GetDouble("DY_Adjusted_STD");
			DZ_Adjusted_STD=info.GetDouble("DZ_Adjusted_STD");
			DX_VV_STD=info.GetDouble("DX_VV_STD");
			DY_VV_STD=info.GetDouble("DY_VV_STD");
			DZ_VV_STD=info.GetDouble("DZ_VV_STD");
			dVdX=info.GetDouble("dVdX");
			dVdY=info.GetDouble("dVdY");
			dVdZ=info.GetDouble("dVdZ");
			//兼容以前的
			try
			{
				// Streams without this key make the lookup throw; the exception is swallowed and
				// taulimit keeps its default of 0.
				taulimit=info.GetDouble("taulimit");
			}
			catch (Exception exp)
			{
				exp.ToString();
			}
			IsTauEigible=info.GetBoolean("IsTauEigible");
			


		}

		/// <summary>
		/// Every key written here must match a read in the serialization constructor; a new field
		/// needs the same key in both places.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("stPoint",stPoint);
			info.AddValue("endPoint",endPoint);
			info.AddValue("LineName",LineName);
			info.AddValue("DX", DX);
			info.AddValue("DY", DY);
			info.AddValue("DZ", DZ);
			info.AddValue("DXYZ",DXYZ);
			info.AddValue("DX_Input_STD",DX_Input_STD);
			info.AddValue("DY_Input_STD",DY_Input_STD);
			info.AddValue("DZ_Input_STD",DZ_Input_STD);

			info.AddValue("IsJoinAdjust",IsJoinAdjust);

			info.AddValue("DX_Adjusted",DX_Adjusted);
			info.AddValue("DY_Adjusted",DY_Adjusted);
			info.AddValue("DZ_Adjusted",DZ_Adjusted);
			info.AddValue("DX_Adjusted_STD",DX_Adjusted_STD);
			info.AddValue("DY_Adjusted_STD",DY_Adjusted_STD);
			info.AddValue("DZ_Adjusted_STD",DZ_Adjusted_STD);
			info.AddValue("DX_VV_STD",DX_VV_STD);
			info.AddValue("DY_VV_STD",DY_VV_STD);
			info.AddValue("DZ_VV_STD",DZ_VV_STD);
			info.AddValue("dVdX",dVdX);
			info.AddValue("dVdY",dVdY);
			info.AddValue("dVdZ",dVdZ);
			info.AddValue("taulimit",taulimit);
			info.AddValue("IsTauEigible",IsTauEigible);
			


		}
		#endregion 
	}
}
