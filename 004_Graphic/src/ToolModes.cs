namespace Graphic
{
    /// <summary>
    /// 工具模式枚举变量
    /// </summary>
    public enum ToolModes
    {
        None = -1,                  //无
        ZoomIn = 0,                 //放大
        ZoomOut = 1,                //缩小
        Pan = 2,                    //漫游
        RegionZoomIn = 3,           //范围放大
    }
}
