namespace BaseGPSData
{
    //大地坐标B:纬度,L;经度,H:高度
    public struct BLH
    {
        /// <summary>
        /// B and L are latitude and longitude. The fields are declared in B, H, L order, which
        /// matters to any code that depends on field layout.
        /// </summary>
        public double B;
        public double H;
        public double L;
    }
}
