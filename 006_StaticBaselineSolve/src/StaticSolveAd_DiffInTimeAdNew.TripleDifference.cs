/*
 * Estimates the position PosB relative to PosA by iterated weighted least squares on
 * epoch-to-epoch changes of double-differenced values, then stores one StaticSloveTriResult. Each
 * pass walks SdEpochList, finds the solve period holding each epoch, and differences each
 * non-reference satellite against its system's reference satellite. That double difference is then
 * differenced against the same satellite's record from the immediately preceding epoch. Each
 * resulting row is weighted or rejected with Constant.CalPxishu_Yang, using the RMS from the
 * previous pass, and added to one 3×3 normal system; L1 rows, L2 rows or both feed it depending on
 * SolvModeSelected. Passes move a working copy of B until the update is under 0.001 or ten passes
 * have run, and only then are precision figures derived and PosB overwritten.
 */
using System;
using System.Linq;
using Position;
using PostProcess;
using Algorithm;
using GPSData;
using QUADATIA.CoordLib;

namespace StaticBaselineSolve
{
    ///异步时段可不同， 移动站之间时间差会增加残差， 定一个参考星 ± 1sd后等效为双差模型
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        /// <summary>
        /// Returns true after appending one result and moving PosB. Returns false if the solve step
        /// of any pass throws; no result is stored and PosB keeps its old value.
        /// </summary>
        public bool iTripSolve()
        {
            // Both histories are indexed by PRN, so every PRN met below must lie in 0..170, or the
            // array access throws outside the try block. In column 0, -1 means the satellite has
            // no usable record.
            double[,] llTempIndex = new double[171, 5];
            //0号位置保存历元数mu[i,0]；1，2，3号位置分别保存GPS B(i)三维基线向量；4号位置保存已通过的GPSL1观测方程右侧项
            double[,] llTempIndex_L2 = new double[171, 5];
            //0号位置保存历元数mu[i,0]；1，2，3号位置分别保存GPS B(i)三维基线向量；4号位置保存已通过的L2观测方程右侧项

            double sigema = Staticline.SolveConfig.PhaseStd * Constant.B1 * 2 * Math.Sqrt(2);
            // Working linearization point for B, used as B in every model call and moved after
            // each pass; PosB itself is only written after the loop.
            SpatialPosition ApxPosBTemp = PosB.Clone();
            Matrix Cdx = new Matrix();
            // Reloaded from the solve period for each epoch; -1 means that system has no reference
            // satellite.
            int refGPSprn = -1; int refGLOprn = -1; int refCMPprn = -1; int refGALprn = -1;
            // Divisor that normalizes residuals before weighting. The value 35 is used only in the
            // first pass; later passes use the RMS computed by the pass before.
            double rms = 35;
            // Dlpl sums unweighted squared residuals and DlplPl weighted ones; after the solve
            // they are turned into the RMS and the unit-weight standard deviation.
            double Dlpl = 0.0; double DlplPl = 0;
            // num counts rows that enter the normal equations; it sets the redundancy used below.
            int num = 0;
            // Counts rows given zero weight.
            int nFail = 0;
            // At most ten passes. Each pass rebuilds the normal equations from zero around the
            // latest ApxPosBTemp.
            for (int cishu = 0; cishu < 10; cishu++)
            {
                num = 0;
                nFail = 0;
                Dlpl = 0.0; DlplPl = 0;
                // A collects the normal matrix and L the weighted right side. llTempData collects
                // the unweighted sum of xᵀv used for the RMS reduction.
                Matrix A = new Matrix(3, 3); Matrix L = new Matrix(3, 1); Matrix llTempData = new Matrix(3, 1);//误差方程 
                // One design row, the residual as a 1×1 matrix and the 1×1 weight, reused for
                // every accepted row.
                Matrix X_hang = new Matrix(1, 3); Matrix llPij = new Matrix(1, 1); Matrix llPl = new Matrix(1, 1);

                // Holds the solve-period index of the previous epoch, not an epoch number. It is
                // set to -1 each pass, so the histories are reset at the first epoch handled.
                int lastEpoch = -1;
                for (int i = 0; i < SdEpochList.Count; i++)//对每个历元
                {
                    int m = -1;
                    // Takes the first period whose inclusive StartIndex..EndIndex range contains
                    // i; an epoch outside every period is skipped.
                    for (int spNo = 0; spNo < SolvePeriodList.Count; spNo++)
                    {
                        if (i >= SolvePeriodList[spNo].StartIndex && i <= SolvePeriodList[spNo].EndIndex)
                        {
                            m = spNo;
                            break;
                        }
                    }
                    if (m == -1)
                    {
                        continue;
                    }
                    // A period with no reference in any system cannot form differences, so its
                    // epochs add no rows.
                    if (SolvePeriodList[m].RefSate == -1 && SolvePeriodList[m].RefSateGlo == -1 && SolvePeriodList[m].RefSateCmp == -1 && SolvePeriodList[m].RefSateGal == -1)
                    {
                        continue;
                    }
                    refGPSprn = SolvePeriodList[m].RefSate;
                    refGLOprn = SolvePeriodList[m].RefSateGlo;
                    refCMPprn = SolvePeriodList[m].RefSateCmp;
                    refGALprn = SolvePeriodList[m].RefSateGal;

                    // A new period may use other references, so both histories are cleared and no
                    // row differences epochs from two periods. For example, if epoch 100 ends
                    // period 0 and epoch 101 starts period 1, satellites at 101 only start new
                    // records.
                    if (m != lastEpoch)
                    {
                        for (int no = 0; no <= 170; no++)
                        {
                            llTempIndex[no, 0] = -1;//保存为参考星的历元号
                            llTempIndex_L2[no, 0] = -1;//保存为参考星的历元号
                        }
                    }
                    lastEpoch = m;



                    /********************保存GPS********************/
                    if (SolvModeSelected != StaticSloveMode.L2)
                    {
                        #region L1
                        // mutemp is the per-system factor handed to GetPhaseModSdf. llxishu_f
                        // scales the phase values before they are differenced.
                        double mutemp = 1;
                        double llxishu_f = Constant.B1;
                        double[] gpsC = new double[3]; double lS_gpsC = 0;
                        double[] gloA = new double[3]; double lS_gloA = 0; double[] gloC = new double[3]; double lS_gloC = 0;
                        double[] cmpA = new double[3]; double lS_cmpA = 0; double[] cmpC = new double[3]; double lS_cmpC = 0;
                        double[] galA = new double[3]; double lS_galA = 0; double[] galC = new double[3]; double lS_galC = 0;

                        // Each flag marks a system whose reference is present in this epoch;
                        // satellites of a system without one are skipped below.
                        bool bSatPhase_Gps = false; bool bSatPhase_Glo = false; bool bSatPhase_Cmp = false; bool bSatPhase_Gal = false;

                        // GetPhaseModSdf returns a 3-vector and a scalar model value for the
                        // satellite between PosA and the current B. The GetSdAntiCorrection result
                        // is taken off the scalar before the scalar is differenced.
                        if (SdEpochList[i].prnForSolve.Contains(refGPSprn))//方法一
                        {
                            mutemp = 1;
                            SdEpochList[i].GetPhaseModSdf(mutemp, refGPSprn, PosA, ApxPosBTemp, out gpsC, out lS_gpsC);
                            double sdantiDCb_GPS = GetSdAntiCorrection(1.0, 0.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[refGPSprn], SdEpochList[i].BEle[refGPSprn]);
                            lS_gpsC -= sdantiDCb_GPS;
                            bSatPhase_Gps = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(refGLOprn))
                        {
                            // The Glo factor depends on the satellite's channel, so it is
                            // recomputed from the channel for each satellite.
                            mutemp = 2481948176400000000.0 / (Constant.GetGloL1Fre((int)SdEpochList[i].channel[refGLOprn]) * Constant.GetGloL1Fre((int)SdEpochList[i].channel[refGLOprn]));
                            SdEpochList[i].GetPhaseModSdf(mutemp, refGLOprn, PosA, ApxPosBTemp, out gloA, out lS_gloA);

                            double sdantiDCb_GLO = GetSdAntiCorrection(1.0, 0.0,
                                                                       Constant.GetGloL1B1((int)SdEpochList[i].channel[refGLOprn]),
                                                                       Constant.GetGloL2B2((int)SdEpochList[i].channel[refGLOprn]),
                                                                       SdEpochList[i].AEle[refGLOprn], SdEpochList[i].BEle[refGLOprn]);
                            lS_gloA -= sdantiDCb_GLO;
                            // This value is replaced in every branch of the loop below before it
                            // is used.
                            llxishu_f = Constant.GetGloL1B1((int)SdEpochList[i].channel[refGLOprn]);
                            bSatPhase_Glo = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(refCMPprn))
                        {
                            mutemp = 1.0184327918525378;
                            SdEpochList[i].GetPhaseModSdf(mutemp, refCMPprn, PosA, ApxPosBTemp, out cmpA, out lS_cmpA);
                            double sdantiDCb_CMP = GetSdAntiCorrection(1.0, 0.0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[refCMPprn], SdEpochList[i].BEle[refCMPprn]);
                            lS_cmpA -= sdantiDCb_CMP;
                            bSatPhase_Cmp = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(refGALprn))
                        {
                            mutemp = 1.0;
                            SdEpochList[i].GetPhaseModSdf(mutemp, refGALprn, PosA, ApxPosBTemp, out galA, out lS_galA);
                            double sdantiDCb_GAL = GetSdAntiCorrection(1.0, 0.0, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[refGALprn], SdEpochList[i].BEle[refGALprn]);
                            lS_galA -= sdantiDCb_GAL;
                            bSatPhase_Gal = true;
                        }
                        // With no reference present, continue moves straight to the next epoch, so
                        // this epoch's L2 block is not reached either.
                        if (!bSatPhase_Gps && !bSatPhase_Glo && !bSatPhase_Cmp && !bSatPhase_Gal)
                        {
                            continue;
                        }


                        for (int j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                        {
                            int jprn = SdEpochList[i].prnForSolve[j];
                            // Reference satellites are never differenced against themselves.
                            if (jprn == refGPSprn || jprn == refGLOprn || jprn == refCMPprn || jprn == refGALprn)
                            {
                                continue;
                            }
                            double[] gpsC_i = new double[3]; double lS_gpsC_i = 0;
                            double[] llTempVec = new double[3];
                            double trueDdData;
                            // The branch is chosen by GetSatSys (0 to 3) and runs only if that
                            // system's reference is present. In any other case the satellite is
                            // skipped and its history is left untouched.
                            if (Constant.GetSatSys(jprn) == 0 && bSatPhase_Gps)
                            {
                                mutemp = 1;
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out gpsC_i, out lS_gpsC_i);
                                double sdantiDCb_GPS = GetSdAntiCorrection(1.0, 0.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_gpsC_i -= sdantiDCb_GPS;
                                // Design vector of the double difference: this satellite's vector
                                // minus the vector of its system's reference.
                                llTempVec[0] = gpsC_i[0] - gpsC[0]; llTempVec[1] = gpsC_i[1] - gpsC[1]; llTempVec[2] = gpsC_i[2] - gpsC[2];
                                llxishu_f = Constant.B1;
                                // Observed minus modelled double difference: the scaled value
                                // minus the model for the satellite, less the same quantity for
                                // the reference.
                                trueDdData = llxishu_f * SdEpochList[i].L1[jprn] - lS_gpsC_i - (llxishu_f * SdEpochList[i].L1[refGPSprn] - lS_gpsC);//双差数据
                            }
                            else if (Constant.GetSatSys(jprn) == 1 && bSatPhase_Glo)
                            {
                                mutemp = 2481948176400000000.0 / (Constant.GetGloL1Fre((int)SdEpochList[i].channel[jprn]) * Constant.GetGloL1Fre((int)SdEpochList[i].channel[jprn]));
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out gloC, out lS_gloC);
                                double sdantiDCb_GLO = GetSdAntiCorrection(1.0, 0.0,
                                                                           Constant.GetGloL1B1((int)SdEpochList[i].channel[jprn]),
                                                                           Constant.GetGloL2B2((int)SdEpochList[i].channel[jprn]),
                                                                           SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_gloC -= sdantiDCb_GLO;
                                llTempVec[0] = gloC[0] - gloA[0]; llTempVec[1] = gloC[1] - gloA[1]; llTempVec[2] = gloC[2] - gloA[2];
                                llxishu_f = Constant.GetGloL1B1((int)SdEpochList[i].channel[jprn]);
                                // Each Glo satellite is scaled by its own channel's factor, and
                                // the reference by the reference's channel factor.
                                trueDdData = llxishu_f * SdEpochList[i].L1[jprn] - lS_gloC - (Constant.GetGloL1B1((int)SdEpochList[i].channel[refGLOprn]) * SdEpochList[i].L1[refGLOprn] - lS_gloA);//双差数据
                            }
                            else if (Constant.GetSatSys(jprn) == 2 && bSatPhase_Cmp)
                            {
                                mutemp = 1.0184327918525378;
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out cmpC, out lS_cmpC);
                                double sdantiDCb_GPS = GetSdAntiCorrection(1.0, 0.0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_cmpC -= sdantiDCb_GPS;
                                llTempVec[0] = cmpC[0] - cmpA[0]; llTempVec[1] = cmpC[1] - cmpA[1]; llTempVec[2] = cmpC[2] - cmpA[2];
                                llxishu_f = Constant.B1_CMP;
                                trueDdData = llxishu_f * SdEpochList[i].L1[jprn] - lS_cmpC - (llxishu_f * SdEpochList[i].L1[refCMPprn] - lS_cmpA);//双差数据
                            }
                            else if (Constant.GetSatSys(jprn) == 3 && bSatPhase_Gal)
                            {
                                mutemp = 1;
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out galC, out lS_galC);
                                double sdantiDCb_GAL = GetSdAntiCorrection(1.0, 0.0, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_galC -= sdantiDCb_GAL;
                                llTempVec[0] = galC[0] - galA[0]; llTempVec[1] = galC[1] - galA[1]; llTempVec[2] = galC[2] - galA[2];
                                llxishu_f = Constant.B1;
                                trueDdData = llxishu_f * SdEpochList[i].L1[jprn] - lS_galC - (llxishu_f * SdEpochList[i].L1[refGALprn] - lS_galA);//双差
                            }
                            else
                            {
                                continue;
                            }

                            double vTemp = 0;
                            // A row forms only if the last record is from exactly the previous
                            // epoch index. A record at 41 with i = 42 gives a row, while a gap
                            // from 40 to 42 only stores a new record. Without the -1 test, epoch 0
                            // would match the reset value.
                            if (i - llTempIndex[jprn, 0] == 1 && llTempIndex[jprn, 0] != -1)//前后历元连续
                            {
                                // Change of the double difference between two consecutive epochs;
                                // any term that stays the same in both epochs cancels out.
                                vTemp = trueDdData - llTempIndex[jprn, 4];//残差
                                double delta1 = vTemp / rms;
                                double chi1 = Staticline.SolveConfig.GrossErrorTolerance;
                                // The weight comes from the residual divided by rms, with 2.5 and
                                // the configured GrossErrorTolerance as the other two arguments. A
                                // weight of zero rejects the row.
                                llPl[0, 0] = 1 * Constant.CalPxishu_Yang(delta1, 2.5, chi1);
                                if (llPl[0, 0] == 0)
                                {
                                    nFail++;
                                }
                                else
                                {
                                    // Both sums take v²; only DlplPl applies the weight, so the
                                    // unit-weight error reflects the down-weighting.
                                    Dlpl += vTemp * vTemp;
                                    DlplPl += vTemp * llPl[0, 0] * vTemp;
                                    // The design row is the change of the double-difference vector
                                    // between the two epochs, matching the change taken for the
                                    // residual.
                                    X_hang[0, 0] = llTempVec[0] - llTempIndex[jprn, 1];
                                    X_hang[0, 1] = llTempVec[1] - llTempIndex[jprn, 2];
                                    X_hang[0, 2] = llTempVec[2] - llTempIndex[jprn, 3];
                                    llPij[0, 0] = vTemp;
                                    // Normal equations: A gets xᵀpx and L gets xᵀpv, while
                                    // llTempData gets xᵀv without the weight.
                                    A = A + X_hang.Transpose() * llPl * X_hang;
                                    L = L + X_hang.Transpose() * llPl * llPij;
                                    llTempData = llTempData + X_hang.Transpose() * llPij;

                                    num++;
                                }
                            }
                            //历元记录专用
                            llTempIndex[jprn, 0] = i;	//记录为参考星的历元号
                            // Together with the epoch index set just above, the record is
                            // refreshed even for rejected rows and rows without a predecessor, so
                            // the next epoch differences against this one.
                            llTempIndex[jprn, 1] = llTempVec[0];
                            llTempIndex[jprn, 2] = llTempVec[1];
                            llTempIndex[jprn, 3] = llTempVec[2];
                            llTempIndex[jprn, 4] = trueDdData;
                        }
                        #endregion
                    }

                    /********************保存GPS********************/
                    if (SolvModeSelected != StaticSloveMode.L1)
                    {
                        #region L2
                        // Same steps as the L1 block, but it uses the L2 values, the L2 factors,
                        // 0.0 and 1.0 as the first two GetSdAntiCorrection arguments, and the
                        // llTempIndex_L2 history. Its rows go into the same A and L.
                        double mutemp = 1.0;
                        double llxishu_f = Constant.B2;
                        double[] gpsC_L2 = new double[3]; double lS_gpsC_L2 = 0;
                        double[] gloC_L2 = new double[3]; double lS_gloC_L2 = 0; double[] gloA_L2 = new double[3]; double lS_gloA_L2 = 0;
                        double[] cmpC_L2 = new double[3]; double lS_cmpC_L2 = 0; double[] cmpA_L2 = new double[3]; double lS_cmpA_L2 = 0;
                        double[] galC_L2 = new double[3]; double lS_galC_L2 = 0; double[] galA_L2 = new double[3]; double lS_galA_L2 = 0;


                        bool bSatPhase_Gps_L2 = false; bool bSatPhase_Glo_L2 = false; bool bSatPhase_Cmp_L2 = false; bool bSatPhase_Gal_L2 = false;
                        if (SdEpochList[i].prnForSolve.Contains(refGPSprn))//方法一
                        {
                            // The per-system factors here differ from the L1 ones; Glo takes the
                            // channel's L2 frequency.
                            mutemp = 1.6469444444444445;
                            SdEpochList[i].GetPhaseModSdf(mutemp, refGPSprn, PosA, ApxPosBTemp, out gpsC_L2, out lS_gpsC_L2);
                            double sdantiDCb_GPS = GetSdAntiCorrection(0.0, 1.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[refGPSprn], SdEpochList[i].BEle[refGPSprn]);
                            lS_gpsC_L2 -= sdantiDCb_GPS;
                            bSatPhase_Gps_L2 = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(refGLOprn))
                        {
                            mutemp = 2481948176400000000.0 / (Constant.GetGloL2Fre((int)SdEpochList[i].channel[refGLOprn]) * Constant.GetGloL2Fre((int)SdEpochList[i].channel[refGLOprn]));
                            SdEpochList[i].GetPhaseModSdf(mutemp, refGLOprn, PosA, ApxPosBTemp, out gloA_L2, out lS_gloA_L2);
                            double sdantiDCb_GLO = GetSdAntiCorrection(0.0, 1.0,
                                                                       Constant.GetGloL1B1((int)SdEpochList[i].channel[refGLOprn]),
                                                                       Constant.GetGloL2B2((int)SdEpochList[i].channel[refGLOprn]),
                                                                       SdEpochList[i].AEle[refGLOprn], SdEpochList[i].BEle[refGLOprn]);
                            lS_gloA_L2 -= sdantiDCb_GLO;
                            llxishu_f = Constant.GetGloL2B2((int)SdEpochList[i].channel[refGLOprn]);
                            bSatPhase_Glo_L2 = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(refCMPprn))
                        {
                            mutemp = 1.7032461936225223;
                            SdEpochList[i].GetPhaseModSdf(mutemp, refCMPprn, PosA, ApxPosBTemp, out cmpA_L2, out lS_cmpA_L2);
                            double sdantiDCb_CMP = GetSdAntiCorrection(0.0, 1.0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[refCMPprn], SdEpochList[i].BEle[refCMPprn]);
                            lS_cmpA_L2 -= sdantiDCb_CMP;
                            bSatPhase_Cmp_L2 = true;
                        }
                        if (SdEpochList[i].prnForSolve.Contains(refGALprn))
                        {
                            mutemp = 1.7932703213610586;
                            SdEpochList[i].GetPhaseModSdf(mutemp, refGALprn, PosA, ApxPosBTemp, out galA_L2, out lS_galA_L2);
                            double sdantiDCb_GAL = GetSdAntiCorrection(0.0, 1.0, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[refGALprn], SdEpochList[i].BEle[refGALprn]);
                            lS_galA_L2 -= sdantiDCb_GAL;
                            bSatPhase_Gal_L2 = true;
                        }
                        if (!bSatPhase_Gps_L2 && !bSatPhase_Glo_L2 && !bSatPhase_Cmp_L2 && !bSatPhase_Gal_L2)
                        {
                            // Here continue only ends this epoch's L2 part, because the L1 part
                            // has already run.
                            continue;
                        }


                        for (int j = 0; j < SdEpochList[i].prnForSolve.Count; j++)
                        {
                            int jprn = SdEpochList[i].prnForSolve[j];
                            if (jprn == refGPSprn || jprn == refGLOprn || jprn == refCMPprn || jprn == refGALprn)
                            {
                                continue;
                            }
                            double[] test_L2 = new double[3]; double lS_gpsC_L2_test = 0;
                            double[] llTempVec_L2 = new double[3];
                            double trueDdData_L2;
                            if (Constant.GetSatSys(jprn) == 0 && bSatPhase_Gps_L2)
                            {
                                mutemp = 1.6469444444444445;
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out test_L2, out lS_gpsC_L2_test);
                                double sdantiDCb_GPS = GetSdAntiCorrection(0.0, 1.0, Constant.B1, Constant.B2, SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_gpsC_L2_test -= sdantiDCb_GPS;
                                llTempVec_L2[0] = test_L2[0] - gpsC_L2[0]; llTempVec_L2[1] = test_L2[1] - gpsC_L2[1]; llTempVec_L2[2] = test_L2[2] - gpsC_L2[2];
                                llxishu_f = Constant.B2;
                                trueDdData_L2 = llxishu_f * SdEpochList[i].L2[jprn] - lS_gpsC_L2_test - (llxishu_f * SdEpochList[i].L2[refGPSprn] - lS_gpsC_L2);//双差数据
                            }
                            else if (Constant.GetSatSys(jprn) == 1 && bSatPhase_Glo_L2)
                            {
                                mutemp = 2481948176400000000.0 / (Constant.GetGloL2Fre((int)SdEpochList[i].channel[jprn]) * Constant.GetGloL2Fre((int)SdEpochList[i].channel[jprn]));
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out gloC_L2, out lS_gloC_L2);
                                double sdantiDCb_GLO = GetSdAntiCorrection(0.0, 1.0,
                                                                           Constant.GetGloL1B1((int)SdEpochList[i].channel[jprn]),
                                                                           Constant.GetGloL2B2((int)SdEpochList[i].channel[jprn]),
                                                                           SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_gloC_L2 -= sdantiDCb_GLO;
                                llTempVec_L2[0] = gloC_L2[0] - gloA_L2[0]; llTempVec_L2[1] = gloC_L2[1] - gloA_L2[1]; llTempVec_L2[2] = gloC_L2[2] - gloA_L2[2];
                                llxishu_f = Constant.GetGloL2B2((int)SdEpochList[i].channel[jprn]);
                                // The satellite and the reference are each scaled with their own
                                // channel's L2 factor.
                                trueDdData_L2 = llxishu_f * SdEpochList[i].L2[jprn] - lS_gloC_L2 - (Constant.GetGloL2B2((int)SdEpochList[i].channel[refGLOprn]) * SdEpochList[i].L2[refGLOprn] - lS_gloA_L2);//双差数据
                            }
                            else if (Constant.GetSatSys(jprn) == 2 && bSatPhase_Cmp_L2)
                            {
                                mutemp = 1.7032461936225223;
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out cmpC_L2, out lS_cmpC_L2);
                                double sdantiDCb_GPS = GetSdAntiCorrection(0.0, 1.0, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_cmpC_L2 -= sdantiDCb_GPS;
                                llTempVec_L2[0] = cmpC_L2[0] - cmpA_L2[0]; llTempVec_L2[1] = cmpC_L2[1] - cmpA_L2[1]; llTempVec_L2[2] = cmpC_L2[2] - cmpA_L2[2];
                                llxishu_f = Constant.B2_CMP;
                                trueDdData_L2 = llxishu_f * SdEpochList[i].L2[jprn] - lS_cmpC_L2 - (llxishu_f * SdEpochList[i].L2[refCMPprn] - lS_cmpA_L2);//双差数据
                            }
                            else if (Constant.GetSatSys(jprn) == 3 && bSatPhase_Gal_L2)
                            {
                                mutemp = 1.7932703213610586;
                                SdEpochList[i].GetPhaseModSdf(mutemp, jprn, PosA, ApxPosBTemp, out galC_L2, out lS_galC_L2);
                                double sdantiDCb_GAL = GetSdAntiCorrection(0.0, 1.0, Constant.B1, 0.25482804879085386, SdEpochList[i].AEle[jprn], SdEpochList[i].BEle[jprn]);
                                lS_galC_L2 -= sdantiDCb_GAL;
                                llTempVec_L2[0] = galC_L2[0] - galA_L2[0]; llTempVec_L2[1] = galC_L2[1] - galA_L2[1]; llTempVec_L2[2] = galC_L2[2] - galA_L2[2];
                                // Gal scales by the literal 0.25482804879085386, the same value
                                // passed as its second frequency argument to GetSdAntiCorrection.
                                llxishu_f = 0.25482804879085386;
                                trueDdData_L2 = llxishu_f * SdEpochList[i].L2[jprn] - lS_galC_L2 - (llxishu_f * SdEpochList[i].L2[refGALprn] - lS_galA_L2);//双差
                            }
                            else
                            {
                                continue;
                            }

                            double vTemp = 0;
                            // The L2 history is kept apart from the L1 one, so a satellite can
                            // give an L1 row in an epoch but no L2 row.
                            if (i - llTempIndex_L2[jprn, 0] == 1 && llTempIndex_L2[jprn, 0] != -1)//前后历元连续
                            {
                                vTemp = trueDdData_L2 - llTempIndex_L2[jprn, 4];//残差
                                double delta1 = vTemp / rms;

                                double chi1 = Staticline.SolveConfig.GrossErrorTolerance;
                                llPl[0, 0] = 1 * Constant.CalPxishu_Yang(delta1, 2.5, chi1);
                                if (llPl[0, 0] == 0)
                                {
                                    nFail++;
                                }
                                else
                                {
                                    Dlpl += vTemp * vTemp;
                                    DlplPl += vTemp * llPl[0, 0] * vTemp;
                                    X_hang[0, 0] = llTempVec_L2[0] - llTempIndex_L2[jprn, 1];
                                    X_hang[0, 1] = llTempVec_L2[1] - llTempIndex_L2[jprn, 2];
                                    X_hang[0, 2] = llTempVec_L2[2] - llTempIndex_L2[jprn, 3];
                                    llPij[0, 0] = vTemp;
                                    A = A + X_hang.Transpose() * llPl * X_hang;
                                    L = L + X_hang.Transpose() * llPl * llPij;
                                    llTempData = llTempData + X_hang.Transpose() * llPij;

                                    num++;
                                }
                            }
                            //历元记录专用
                            llTempIndex_L2[jprn, 0] = i;	//记录为参考星的历元号
                            llTempIndex_L2[jprn, 1] = llTempVec_L2[0];
                            llTempIndex_L2[jprn, 2] = llTempVec_L2[1];
                            llTempIndex_L2[jprn, 3] = llTempVec_L2[2];
                            llTempIndex_L2[jprn, 4] = trueDdData_L2;
                        }
                        #endregion
                    }
                }

                //平差法
                Matrix deltaX = new Matrix();
                try
                {
                    // Quick mode adds a prior. The inverse of IniDPosB, scaled by sigema
                    // (PhaseStd·B1·2·√2, about 2.83·PhaseStd·B1), weights the gap between ApxPosB
                    // and the current estimate.
                    if (isQuickMode && ApxPosB != null && IniDPosB != null && IniDPosB.Columns == 3 && IniDPosB.Rows == 3)
                    {
                        Matrix Qxaa = IniDPosB.InvertGaussJordan() * sigema;
                        Matrix deltaClod = new Matrix(3, 1);
                        deltaClod[0, 0] = ApxPosB.x - ApxPosBTemp.x;
                        deltaClod[1, 0] = ApxPosB.y - ApxPosBTemp.y;
                        deltaClod[2, 0] = ApxPosB.z - ApxPosBTemp.z;

                        A = A + Qxaa;
                        L = L + Qxaa * deltaClod;
                        // llTempData takes the gap without weight, matching how it holds xᵀv
                        // above.
                        llTempData = llTempData + deltaClod;
                    }
                    // If the inversion throws, the catch below returns false.
                    Matrix AnXZ = A.InvertGaussJordan();
                    deltaX = AnXZ * L;

                    // The next pass evaluates every model call again around the moved point.
                    ApxPosBTemp.x += deltaX[0, 0]; ApxPosBTemp.y += deltaX[1, 0]; ApxPosBTemp.z += deltaX[2, 0];
                    double zengliang = Math.Sqrt(deltaX[0, 0] * deltaX[0, 0] + deltaX[1, 0] * deltaX[1, 0] + deltaX[2, 0] * deltaX[2, 0]);
                    // The weighted sum of squares minus Lᵀ·dx is divided by the redundancy num-3
                    // to give the unit-weight standard deviation. With num at or below 3, the
                    // double division gives infinity or NaN, not an exception.
                    DlplPl = DlplPl - (L.Transpose() * deltaX)[0, 0];
                    DlplPl = Math.Sqrt(DlplPl / (num - 3));
                    // Coordinate covariance: the inverse normal matrix times the unit-weight
                    // variance.
                    Cdx = AnXZ * DlplPl * DlplPl;
                    // The same reduction without weights, divided by num, gives the RMS used to
                    // weight the next pass. For example, a reduced sum of 0.04 over 400 rows gives
                    // 0.01.
                    Dlpl = Dlpl - (llTempData.Transpose() * deltaX)[0, 0];
                    Dlpl = Math.Sqrt(Dlpl / num);
                    rms = Dlpl;         
                    // Converges when the update length is under 0.001 in coordinate units;
                    // otherwise the loop runs until ten passes are done.
                    if (zengliang < 0.001)
                    {
                        break;
                    }
                    
                }
                catch (Exception)
                {
                    // No result is stored, and PosB is left unchanged.
                    return false;
                }
            }

            StaticSloveTriResult curSloveRlt = new StaticSloveTriResult();
            curSloveRlt.SolveMode = SolvModeSelected;
            // Any mode other than L1 or L2 is recorded as Iono_Free.
            if (SolvModeSelected != StaticSloveMode.L1 && SolvModeSelected != StaticSloveMode.L2)
            {
                curSloveRlt.SolveMode = StaticSloveMode.Iono_Free;
            }

            // Baseline from PosA to the final working point.
            curSloveRlt.DX = ApxPosBTemp.x - PosA.x;
            curSloveRlt.DY = ApxPosBTemp.y - PosA.y;
            curSloveRlt.DZ = ApxPosBTemp.z - PosA.z;
            curSloveRlt.DXYZ = new Matrix(Cdx);
            GeoPosition gddeltaG = ApxPosBTemp.ConvertToGeoPosition();
            // Qdte is built at the geodetic position of the B estimate and carries the XYZ
            // covariance into xyH components.
            Matrix Qdte = PositionTransform.GetXYZToxyHDiffMatrix(gddeltaG);
            curSloveRlt.DxyH = Qdte * curSloveRlt.DXYZ * Qdte.Transpose();
            // Root of the covariance trace. For example, variances 4e-6, 4e-6 and 1e-6 give 0.003.
            curSloveRlt.StdPos = Math.Sqrt(curSloveRlt.DXYZ[0, 0] + curSloveRlt.DXYZ[1, 1] + curSloveRlt.DXYZ[2, 2]);
            curSloveRlt.Linelength = Math.Sqrt(curSloveRlt.DX * curSloveRlt.DX + curSloveRlt.DY * curSloveRlt.DY + curSloveRlt.DZ * curSloveRlt.DZ);
            // Ratio scaled by one million. For example, StdPos 0.005 over a length of 5000 gives
            // 1.0.
            curSloveRlt.RalitiveError = curSloveRlt.StdPos / curSloveRlt.Linelength * 1000000;
            // Uses only the diagonal variances, each weighted by the squared direction cosine.
            // With DX 3000, DY 4000, DZ 0, length 5000 and every variance 1e-6, this gives
            // sqrt(0.36e-6 + 0.64e-6) = 0.001.
            curSloveRlt.StdLength = Math.Sqrt((curSloveRlt.DX * curSloveRlt.DX / curSloveRlt.Linelength / curSloveRlt.Linelength) * curSloveRlt.DXYZ[0, 0] +
                                               (curSloveRlt.DY * curSloveRlt.DY / curSloveRlt.Linelength / curSloveRlt.Linelength) * curSloveRlt.DXYZ[1, 1] +
                                               (curSloveRlt.DZ * curSloveRlt.DZ / curSloveRlt.Linelength / curSloveRlt.Linelength) * curSloveRlt.DXYZ[2, 2]);
            PlanePosition PPA = new PlanePosition();
            PlanePosition PP = new PlanePosition();

            GeoPosition GPA = PosA.ConvertToGeoPosition();
            // A and B are projected with the same project datum parameters, so their u values can
            // be compared directly.
            Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, GPA.b, GPA.l, GPA.h, ref PPA.n, ref PPA.e, ref PPA.u);
            Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, gddeltaG.b, gddeltaG.l, gddeltaG.h, ref PP.n, ref PP.e, ref PP.u);
            // Horizontal length is found by removing the height difference. For example, a length
            // of 5000 with a height difference of 30 gives about 4999.91.
            curSloveRlt.Linelength_Hori = Math.Sqrt(curSloveRlt.Linelength * curSloveRlt.Linelength - (PP.u - PPA.u) * (PP.u - PPA.u));
            curSloveRlt.LineH = PP.u - PPA.u;
            // nFree and FCB use the final pass's num and DlplPl; FCB is the estimated unit-weight
            // variance divided by sigema².
            curSloveRlt.nFree = num - 3;
            curSloveRlt.FCB = DlplPl * DlplPl / (sigema * sigema);
            curSloveRlt.Rms = Dlpl;

            // The result goes to the shared list, then PosB is set to PosA plus the baseline,
            // which equals the final working point.
            Staticline.SolveResultManage.StaticResultList.Add(curSloveRlt);
            PosB.x = PosA.x + curSloveRlt.DX;
            PosB.y = PosA.y + curSloveRlt.DY;
            PosB.z = PosA.z + curSloveRlt.DZ;

            return true;
        }
    }
}
