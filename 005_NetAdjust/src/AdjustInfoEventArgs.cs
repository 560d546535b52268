using System;
namespace NetAdjust
{
	/// <summary>
	/// 平差过程信息事件参数
	/// </summary>
	public class AdjustInfoEventArgs:EventArgs
	{
		/// <summary>
		/// 信息类型
		/// </summary>
		public AdjustInfoType InfoType;

		/// <summary>
		/// 过程信息
		/// </summary>
		public string ProcessStr="";

		/// <summary>
		/// Carries one progress message and its category to the handlers of adjustment events.
		/// </summary>
		public AdjustInfoEventArgs(string str,AdjustInfoType inforType)
		{
			ProcessStr=str;
			InfoType=inforType;
		}
	}
}
