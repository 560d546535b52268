/*
 * Forms between-receiver single differences from two receivers' undifferenced epochs and models
 * them for a solver. GetDataFromUdObsData must run first. It keeps the PRNs present in both epochs
 * and fills the PRN-indexed arrays with receiver B minus receiver A values, plus each receiver's
 * elevation, azimuth and satellite position. GetPhaseModSdf then takes trial positions for both
 * receivers and recomputes B's geometry and the delays for one PRN. It overwrites the stored
 * differences for that PRN and returns B's partial derivatives and the modelled difference.
 */
using System.Collections.Generic;
using Position;
using TropAndIon;

namespace GPSData
{
    public class SdObsData : BaseObsData
    {
        public double[] AEle;
        public double[] BEle;
        public double[] AAzi;
        public double[] BAzi;
        public SpatialPosition[] ASatePos;
        public SpatialPosition[] BSatePos;
        public List<int> prnForSolve = new List<int>();
        public double[] SdG;
        public double[] SdI;
        /// <summary>
        /// Model passed to TropDelay.GetTropDelay for both receivers.
        /// </summary>
        private TropType TropDelayType;
        public double[] SdT;
        public double[] CM;
        public SdObsData(TropType tropdelaytype)
        {
            AEle = new double[180];
		    BEle = new double[180];
		    AAzi = new double[180];
		    BAzi = new double[180];
		    ASatePos = new SpatialPosition[180];
		    BSatePos = new SpatialPosition[180];
		    SdG = new double[180];
		    SdI = new double[180];
            SdT = new double[180];
            CM = new double[180];

            for (int i = 0; i < 180; i++)
            {
                ASatePos[i] = new SpatialPosition();
                BSatePos[i] = new SpatialPosition();
            }
            TropDelayType = tropdelaytype;
        }

       

        public void GetDataFromUdObsData(UdObsData AUdData, UdObsData BUdData)
        {
            int i = 0, j = 0;
            // The week comes from A and the second is the rounded mean of both epochs. For
            // example, 100.4 and 100.8 give 101. Math.Round sends halves to the even number, so
            // 100 and 101 give 100.
            EpochTime = new GPStime(AUdData.EpochTime.Week, System.Math.Round((AUdData.EpochTime.Second + BUdData.EpochTime.Second) / 2.0));
            this.prnAll.Clear();
            // Each PRN list becomes the intersection of A's and B's lists, in A's order.
            for (i = 0; i < AUdData.prnAll.Count; i++)
            {
                j = AUdData.prnAll[i];
                if (BUdData.prnAll.Contains(j))
                {
                    this.prnAll.Add(j);
                }
            }
            this.prnForL1AboveCutAngle.Clear();
            for (i = 0; i < AUdData.prnForL1AboveCutAngle.Count; i++)
            {
                j = AUdData.prnForL1AboveCutAngle[i];
                if (BUdData.prnForL1AboveCutAngle.Contains(j))
                {
                    this.prnForL1AboveCutAngle.Add(j);
                }
            }
            this.prnForL2AboveCutAngle.Clear();
            for (i = 0; i < AUdData.prnForL2AboveCutAngle.Count; i++)
            {
                j = AUdData.prnForL2AboveCutAngle[i];
                if (BUdData.prnForL2AboveCutAngle.Contains(j))
                {
                    this.prnForL2AboveCutAngle.Add(j);
                }
            }
            this.prnForL1L2AboveCutAngle.Clear();
            for (i = 0; i < AUdData.prnForL1L2AboveCutAngle.Count; i++)
            {
                j = AUdData.prnForL1L2AboveCutAngle[i];
                if (BUdData.prnForL1L2AboveCutAngle.Contains(j))
                {
                    this.prnForL1L2AboveCutAngle.Add(j);
                }
            }
            // Only PRNs present in both epochs are differenced. Slots for other PRNs keep whatever
            // an earlier call left there.
            for (i = 0; i < prnAll.Count; i++)
            {
                j = prnAll[i];
                CA[j] = BUdData.CA[j] - AUdData.CA[j];
                CY[j] = BUdData.CY[j] - AUdData.CY[j];
                L1[j] = BUdData.L1[j] - AUdData.L1[j];
                L2[j] = BUdData.L2[j] - AUdData.L2[j];
                // channel comes from B alone, and CM copies the code difference.
                channel[j] = BUdData.channel[j];


                 CM[j]   = CA[j]  ;
                 AEle[j] = AUdData.Ele[j];
                 BEle[j] = BUdData.Ele[j];
                 AAzi[j] = AUdData.Azi[j];
                 BAzi[j] = BUdData.Azi[j];
                 ASatePos[j] = AUdData.SatePos[j].Clone();
                 BSatePos[j] = BUdData.SatePos[j].Clone();
                 SdG[j] = BUdData.G[j] - AUdData.G[j];
                 SdI[j] = BUdData.I[j] - AUdData.I[j];
                 SdT[j] = BUdData.T[j] - AUdData.T[j];
            }
        }

        /// <summary>
        /// A's elevation and azimuth are used as GetDataFromUdObsData stored them, while B's are
        /// recomputed from PosB. Prn must be below 180, with its satellite positions already
        /// filled.
        /// </summary>
        public void GetPhaseModSdf(double dIonoCoef, int Prn, SpatialPosition PosA, SpatialPosition PosB, out double[] dPartS, out double dS)
        {
            double dDisA = SpatialPosition.Distance(ASatePos[Prn], PosA);
            double dDisB = SpatialPosition.Distance(BSatePos[Prn], PosB);
            SdG[Prn] = dDisB - dDisA;
            PlanePosition plPosB = BSatePos[Prn].ConvertToZxdp(PosB);
            // With the satellite straight above B the horizontal distance is zero, so the
            // elevation is set to pi/2 directly instead of dividing by zero.
            if (plPosB.n * plPosB.n + plPosB.e * plPosB.e == 0)
            {
                BEle[Prn] = System.Math.PI / 2;
            }
            else
            {
                BEle[Prn] = System.Math.Atan(plPosB.u / System.Math.Sqrt(plPosB.n * plPosB.n + plPosB.e * plPosB.e));
            }
            BAzi[Prn] = Constant.GetAziRad(plPosB.n, plPosB.e);
            double dTropA, dTropB, dIonoA, dIonoB;

            dTropA = TropDelay.GetTropDelay(TropDelayType, PosA, AEle[Prn]);
            dTropB = TropDelay.GetTropDelay(TropDelayType, PosB, BEle[Prn]);
            dIonoA = IonDelay.GetIon(PosA, EpochTime.Second, AEle[Prn], AAzi[Prn]);
            dIonoB = IonDelay.GetIon(PosB, EpochTime.Second, BEle[Prn], BAzi[Prn]);
            // These assignments replace the stored differences for Prn, so later reads see this
            // call's values.
            SdT[Prn] = dTropB - dTropA;
            SdI[Prn] = dIonoB - dIonoA;
            dPartS = new double[3];
            // Unit vector from the satellite to B: the derivative of B's range with respect to B's
            // coordinates.
            dPartS[0] = (PosB.x - BSatePos[Prn].x) / dDisB;
            dPartS[1] = (PosB.y - BSatePos[Prn].y) / dDisB;
            dPartS[2] = (PosB.z - BSatePos[Prn].z) / dDisB;
            // Range difference plus troposphere minus the scaled ionosphere. With dIonoCoef set to
            // 1, the ionospheric difference is subtracted in full.
            dS = SdG[Prn] + SdT[Prn] - dIonoCoef*SdI[Prn];
        }


        /// <summary>
        /// Same as the other overload, but it also returns dS_Ps with the ionospheric difference
        /// added unscaled.
        /// </summary>
        public void GetPhaseModSdf(double dIonoCoef, int Prn, SpatialPosition PosA, SpatialPosition PosB, out double[] dPartS, out double dS, out double dS_Ps)
        {
            double dDisA = SpatialPosition.Distance(ASatePos[Prn], PosA);
            double dDisB = SpatialPosition.Distance(BSatePos[Prn], PosB);
            SdG[Prn] = dDisB - dDisA;
            PlanePosition plPosB = BSatePos[Prn].ConvertToZxdp(PosB);
            if (plPosB.n * plPosB.n + plPosB.e * plPosB.e == 0)
            {
                BEle[Prn] = System.Math.PI / 2;
            }
            else
            {
                BEle[Prn] = System.Math.Atan(plPosB.u / System.Math.Sqrt(plPosB.n * plPosB.n + plPosB.e * plPosB.e));
            }
            BAzi[Prn] = Constant.GetAziRad(plPosB.n, plPosB.e);
            double dTropA, dTropB, dIonoA, dIonoB;

            dTropA = TropDelay.GetTropDelay(TropDelayType, PosA, AEle[Prn]);
            dTropB = TropDelay.GetTropDelay(TropDelayType, PosB, BEle[Prn]);
            dIonoA = IonDelay.GetIon(PosA, EpochTime.Second, AEle[Prn], AAzi[Prn]);
            dIonoB = IonDelay.GetIon(PosB, EpochTime.Second, BEle[Prn], BAzi[Prn]);
            SdT[Prn] = dTropB - dTropA;
            SdI[Prn] = dIonoB - dIonoA;
            dPartS = new double[3];
            dPartS[0] = (PosB.x - BSatePos[Prn].x) / dDisB;
            dPartS[1] = (PosB.y - BSatePos[Prn].y) / dDisB;
            dPartS[2] = (PosB.z - BSatePos[Prn].z) / dDisB;
         
            dS = SdG[Prn] + SdT[Prn] - dIonoCoef*SdI[Prn];
            // The ionosphere delays code but advances carrier phase, hence the opposite sign from
            // dS.
            dS_Ps = SdG[Prn] + SdT[Prn] + SdI[Prn];
            
        }

    }
}
