/*
 * Estimates the rover coordinates of a static baseline by iterative weighted least squares on
 * double-differenced carrier phase, taking the integer ambiguities as already fixed in the passed
 * result. The solve mode picks the L1/L2 combination coefficients for GPS, GLONASS and BDS. Each
 * epoch inside a solve period is then differenced against that period's reference satellites, the
 * fixed ambiguity is removed, and each residual is robustly weighted and summed into 3x3 normal
 * equations. Up to ten passes move a copy of PosB, rescaling the weights by the previous pass's
 * RMS, until the correction is below 1e-3. The baseline, its covariance, local and plane
 * quantities are then stored in Staticline.SolveResultManage and written back into PosB. NoIonFN2
 * needs an IonAndAm fixed result stored before this call.
 */
using System;
using System.Collections.Generic;
using Position;
using Algorithm;
using QUADATIA.CoordLib;
using System.Collections;
using GPSData;
using PostProcess;

namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        /// <summary>
        /// 利用已固定的模糊度进行基线解算
        /// </summary>
        /// <param name="SolvModeUsed">解算模式</param>
        /// <param name="sresult">固定解结果</param>
        /// <returns>解算是否成功</returns>
       public  bool iFixSolve(StaticSloveMode SolvModeUsed, ref StaticSloveFixedResult sresult)
       {
           // M1/M2, M3/M4 and M5/M6 weight the L1 and L2 phases of GPS, GLONASS and BDS in the
           // observation combination; they stay zero for a mode none of the branches below
           // handles.
           double M1 = 0;//GPS组合系数
           double M2 = 0;
           double M3 = 0;//GLONASS组合系数
           double M4 = 0;
           double M5 = 0;//BDS组合系数
           double M6 = 0;
           double Am1Coef, Am2Coef;
           // A priori scale for the robust weights on the first pass only; after each successful
           // pass it is replaced by that pass's unweighted RMS (Vcl), so later passes judge
           // residuals against the data's own spread.
           double sigemma = 35.0;
           // Accumulates the weighted residual square sum w*P*w; after the solve it becomes the a
           // posteriori unit-weight standard deviation.
           double SIGEMMA = 0.0;
           // Accumulates the unweighted residual square sum w*w; after the solve it becomes the
           // RMS that is stored as Rms and reused as sigemma.
           double Vcl = 0.0;


           // The fixed ambiguities in sresult are only valid for the mode they were fixed in, so a
           // mismatch returns false without touching PosB.
           if (sresult.SolveMode != SolvModeUsed)
           { return false; }

           // The IonAndAm fixed result is only read in NoIonFN2, where each ambiguity is rebuilt
           // from this result's ambiguity and the IonAndAm one; it may be null in other modes.
           StaticSloveFixedResult coinresult = Staticline.SolveResultManage.GetFixedResult(StaticSloveMode.IonAndAm);
           if (SolvModeUsed == StaticSloveMode.NoIon || SolvModeUsed == StaticSloveMode.NoIonAm)
           {
               // NoIon and NoIonAm use the L1 phase alone; NoIonAm also adds L2-only equations
               // further down.
               M1 = 1;
               M2 = 0;
               M3 = 1;
               M4 = 0;
               M5 = 1;
               M6 = 0;
           }
           else if (SolvModeUsed == StaticSloveMode.NoIonFN1)
           {
               // L2 phase alone for every system.
               M1 = 0;
               M2 = 1;
               M3 = 0;
               M4 = 1;
               M5 = 0;
               M6 = 1;

           }
           else if (SolvModeUsed == StaticSloveMode.IonAndAm)
           {
               // L1 minus L2 for every system.
               M1 = 1;
               M2 = -1;
               M3 = 1;
               M4 = -1;
               M5 = 1;
               M6 = -1;
           }
           else if (SolvModeUsed == StaticSloveMode.NoIonFN2FN1)
           {
               // Sum of L1 and L2 for every system.
               M1 = 1;
               M2 = 1;
               M3 = 1;
               M4 = 1;
               M5 = 1;
               M6 = 1;

           }
           else if (SolvModeUsed == StaticSloveMode.NoIonFN2)
           {
               // Without a stored IonAndAm result the combined ambiguity cannot be formed, so the
               // solve gives up.
               if(coinresult==null)
               {return false;}
               
               // Fixed GPS and BDS coefficients; the GLONASS pair is computed per satellite from
               // its channel frequencies inside the epoch loop, so M3/M4 start at zero here.
               M1 = 2.54572778016316;
               M2 = -1.983683984542722;
               M3 = 0;
               M4 = 0;
               M5 = 2.4871683136169254;
               M6 = -1.9232363106605321;
           }


           // GPS and BDS wavelengths and factors are the same for every satellite, so they are
           // computed once; the GLONASS ones (CL_fc, fc_fc) are filled per satellite because each
           // channel has its own frequencies.
           double CL_lc = GetCombinedWavelength(M1, M2, Constant.F1, Constant.F2);
           double CL_fc = 0;
           double CL_lc2 = GetCombinedWavelength(M5, M6, 1561.098e6, 1207.14e6);


           double fc_lc = GetCombinedIoef(M1, M2, Constant.F1, Constant.F2);
           double fc_fc = 0;
           double fc_lc2 = GetCombinedIoef(M5, M6, 1561.098e6, 1207.14e6);

           // The solve moves a clone of PosB; PosB itself only changes at the end, after a
           // successful solve.
           SpatialPosition AntennePos = PosB.Clone();
           Matrix DXYZ = new Matrix();
           // Hold the PRNs of the GPS, GLONASS and BDS reference satellites of the current solve
           // period, in that order, despite their names.
           int SD_LC = -1, L1SD_LC = -1, L2SD_LC = -1;

           int nCL = 0;
           int nDel = 0;

           // Iterative re-linearisation: each pass rebuilds the normal equations about the updated
           // AntennePos and re-weights with the new sigemma. After ten passes the last estimate is
           // used even if it never converged.
           for (int i = 0; i < 10; i++)
           {
               // An empty fixed list leaves nothing to solve with, so the method returns false on
               // the first pass.
               if (sresult.AmFixedList.Count < 1)
               { return false; }
               for (int j = 0; j < sresult.AmFixedList.Count; j++)
               {
                   // Per-ambiguity statistics and the residual list are rebuilt on every pass, so
                   // only the final pass's values are kept in sresult.
                   sresult.AmFixedList[j].CombinRms = 0;
                   sresult.AmFixedList[j].L2Rms = 0;
                   sresult.AmFixedList[j].RelatedCombinObsNum = 0;
                   sresult.AmFixedList[j].RelatedL2ObsNum = 0;
                   sresult.AmFixedList[j].DeletedCombinObsNum = 0;
                   sresult.AmFixedList[j].DeletedL2ObsNum = 0;
               }
               sresult.Reslist = new ResidualList();

               nCL = 0;
               nDel = 0;
               SIGEMMA = 0;
               Vcl = 0;
               int n = 3;
               // Three unknowns, the X, Y and Z corrections to AntennePos. NArray collects A'PA,
               // NV collects A'Pl, and N collects the unweighted A'l that is used only for the
               // RMS.
               Matrix NArray = new Matrix(n, n);
               Matrix NV = new Matrix(n, 1);
               Matrix N = new Matrix(n, 1);

               for (int ii = 0; ii < SdEpochList.Count; ii++)
               {
                   int SPindex = -1;
                   // The first solve period whose inclusive StartIndex..EndIndex range holds epoch
                   // ii is used; for example, periods 0..99 and 100..199 put epoch 100 in the
                   // second.
                   for (int j = 0; j < SolvePeriodList.Count; j++)
                   {
                       if (ii >= SolvePeriodList[j].StartIndex && ii <= SolvePeriodList[j].EndIndex)
                       { SPindex = j; break; }
                   }
                   // Epochs outside every solve period add no equations.
                   if (SPindex == -1)
                   {
                       continue;
                   }

                   // A period with no reference satellite in any system cannot form double
                   // differences.
                   if (SolvePeriodList[SPindex].RefSate == -1 && SolvePeriodList[SPindex].RefSateGlo == -1 && SolvePeriodList[SPindex].RefSateCmp == -1)
                   {
                       continue;
                   }

                   SD_LC = SolvePeriodList[SPindex].RefSate;
                   L1SD_LC = SolvePeriodList[SPindex].RefSateGlo;
                   L2SD_LC = SolvePeriodList[SPindex].RefSateCmp;


                   double[] Loc1 = new double[3];
                   double Up1 = 0;
                   double[] Loc2 = new double[3];
                   double Up2 = 0;
                   double[] Loc3 = new double[3];
                   double Up3 = 0;
                   bool SGPS = false, SGL = false, SBDS = false;
                   double[] LocSat = new double[3];
                   double UpSat = 0;
                   // CLGloRef holds the reference satellite's GLONASS wavelength. M8/M9 keep the
                   // reference's coefficients because in NoIonFN2 M3/M4 are overwritten per
                   // satellite further down.
                   double CLGloRef = 0, M8 = 0, M9 = 0;

                   // Modelled single-difference geometry for each reference present this epoch:
                   // Loc is the direction vector and Up the modelled value, less the antenna
                   // correction for the same combination. The system flags gate the per-satellite
                   // branches below.
                   if (SdEpochList[ii].prnForSolve.Contains(SD_LC))
                   {
                       SdEpochList[ii].GetPhaseModSdf(fc_lc, SD_LC, PosA, AntennePos, out Loc1, out Up1);
                       double antid = GetSdAntiCorrection(M1, M2, Constant.B1, Constant.B2, SdEpochList[ii].AEle[SD_LC], SdEpochList[ii].BEle[SD_LC]);
                       Up1 -= antid;
                       SGPS = true;
                   }

                   if (SdEpochList[ii].prnForSolve.Contains(L1SD_LC))
                   {
                       // GLONASS frequencies depend on the satellite's channel, so the reference's
                       // wavelength and factor come from its own frequencies.
                       double dfGlo_L1 = Constant.GetGloL1Fre((int)SdEpochList[ii].channel[L1SD_LC]);
                       double dfGlo_L2 = Constant.GetGloL2Fre((int)SdEpochList[ii].channel[L1SD_LC]);
                       // The coefficients are built from this reference satellite's frequencies as
                       // f1^2/(f1^2-f2^2) and -f1*f2/(f1^2-f2^2).
                       if (SolvModeUsed == StaticSloveMode.NoIonFN2)
                       {
                           M3 = dfGlo_L1 * dfGlo_L1 / (dfGlo_L1 * dfGlo_L1 - dfGlo_L2 * dfGlo_L2);
                           M4 = -dfGlo_L1 * dfGlo_L2 / (dfGlo_L1 * dfGlo_L1 - dfGlo_L2 * dfGlo_L2);
                       }
                       fc_fc = GetCombinedIoef(M3, M4, dfGlo_L1, dfGlo_L2);
                       SdEpochList[ii].GetPhaseModSdf(fc_fc, L1SD_LC, PosA, AntennePos, out Loc2, out Up2);
                       double antid = GetSdAntiCorrection(M3, M4, Constant.C / dfGlo_L1, Constant.C / dfGlo_L2, SdEpochList[ii].AEle[L1SD_LC], SdEpochList[ii].BEle[L1SD_LC]);
                       Up2 -= antid;
                       CLGloRef = GetCombinedWavelength(M3, M4, dfGlo_L1, dfGlo_L2);
                       SGL = true;
                       M8 = M3;
                       M9 = M4;
                   }

                   if (SdEpochList[ii].prnForSolve.Contains(L2SD_LC))
                   {
                       SdEpochList[ii].GetPhaseModSdf(fc_lc2, L2SD_LC, PosA, AntennePos, out Loc3, out Up3);
                       double antid = GetSdAntiCorrection(M5, M6, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[ii].AEle[L2SD_LC], SdEpochList[ii].BEle[L2SD_LC]);
                       Up3 -= antid;
                       SBDS = true;
                   }

                   // If none of the period's reference satellites is tracked this epoch, no double
                   // difference can be formed.
                   if (SGPS == false && SGL == false && SBDS == false)
                       continue;

                   // Collects each usable non-reference PRN with the indexes of its fixed
                   // ambiguity, its IonAndAm ambiguity (or -1) and its AmbiguityList entry (or
                   // -1); a SortedList keeps the rows in ascending PRN order.
                   SortedList<int, int[]> PRNList = new SortedList<int, int[]>();
                   for (int index = 0; index < SdEpochList[ii].prnForSolve.Count; index++)
                   {
                       int js = SdEpochList[ii].prnForSolve[index];
                       if ((js == SD_LC) || (js == L1SD_LC) || (js == L2SD_LC))
                           continue;

                       int indexfornow = -1;
                       int indexfornow2 = -1;
                       int indexforAmSd = -1;

                       // The first fixed ambiguity for this PRN whose inclusive epoch range covers
                       // ii is used; a satellite without one is dropped for this epoch.
                       for (int j = 0; j < sresult.AmFixedList.Count; j++)
                       {
                           if (sresult.AmFixedList[j].Prn == js && ii >= sresult.AmFixedList[j].StartIndex && ii <= sresult.AmFixedList[j].EndIndex)
                           {
                               indexfornow = j; break;
                           }

                       }

                       // Only NoIonFN2 needs the matching IonAndAm ambiguity, and a satellite
                       // lacking it is dropped.
                       if (SolvModeUsed == StaticSloveMode.NoIonFN2)
                       {
                           indexfornow2 = -1;
                           for (int j = 0; j < coinresult.AmFixedList.Count; j++)
                           {
                               if (coinresult.AmFixedList[j].Prn == js && ii >= coinresult.AmFixedList[j].StartIndex && ii <= coinresult.AmFixedList[j].EndIndex)
                               {
                                   indexfornow2 = j; break;
                               }

                           }
                       }

                       // The AmbiguityList entry supplies RefSdAM1/RefSdAM2, which only the
                       // GLONASS branches use, so only PRNs between 36 and 66 are dropped when it
                       // is missing.
                       for (int j = 0; j < AmbiguityList.Count; j++)
                       {
                           if (AmbiguityList[j].Prn == js && ii >= AmbiguityList[j].StartIndex && ii <= AmbiguityList[j].EndIndex)
                           {
                               indexforAmSd = j; break;
                           }

                       }

                       if (indexfornow == -1)
                       {
                           continue;
                       }

                       if (SolvModeUsed == StaticSloveMode.NoIonFN2)
                       {
                           if (indexfornow2 == -1)
                               continue;
                       }

                       if (indexforAmSd == -1)
                       {
                           if ((js > 35 && js < 67))
                               continue;
                       }

                       // PRNList.Add throws if the same PRN appears twice in prnForSolve, and the
                       // catch around the solve does not cover it.
                       int[] istemp = new int[] { indexfornow, indexfornow2, indexforAmSd };
                       PRNList.Add(js, istemp);
                   }

                   // One row per candidate satellite. Rows skipped below stay all zero with zero
                   // weight, so they add nothing to the normal equations.
                   int IndexListAm_count = PRNList.Keys.Count;
                   Matrix M_Am_SD = new Matrix(IndexListAm_count, n);
                   Matrix M_Am_SD_CL = new Matrix(IndexListAm_count, 1);
                   Matrix MatP = new Matrix(IndexListAm_count, IndexListAm_count);
                   double[] DLoc = new double[3];

                   // The PRN picks the system: below 35 is GPS, 36 to 66 is GLONASS, above 67 is
                   // BDS. PRNs 35 and 67 match no branch and are skipped, as is a satellite whose
                   // system reference is absent this epoch.
                   for (int j = 0; j < IndexListAm_count; j++)
                   {
                       int Amindex = PRNList.Keys[j];
                       double w;

                       if (Amindex < 35 && SGPS == true)
                       {
                           // The design row is the difference of the satellite's and the
                           // reference's direction vectors.
                           SdEpochList[ii].GetPhaseModSdf(fc_lc, Amindex, PosA, AntennePos, out LocSat, out UpSat);
                           double antid = GetSdAntiCorrection(M1, M2, Constant.B1, Constant.B2, SdEpochList[ii].AEle[Amindex], SdEpochList[ii].BEle[Amindex]);
                           UpSat -= antid;
                           DLoc[0] = LocSat[0] - Loc1[0];
                           DLoc[1] = LocSat[1] - Loc1[1];
                           DLoc[2] = LocSat[2] - Loc1[2];
                           // Observed-minus-computed double difference in length units: the
                           // combined phase in cycles is scaled by the wavelength, the satellite's
                           // modelled value is subtracted, and then the same quantity for the GPS
                           // reference is subtracted.
                           w = CL_lc * (M1 * SdEpochList[ii].L1[Amindex] + M2 * SdEpochList[ii].L2[Amindex]) - UpSat - (CL_lc * (M1 * SdEpochList[ii].L1[SD_LC] + M2 * SdEpochList[ii].L2[SD_LC]) - Up1);
                           // The fixed ambiguity in cycles, times the combination wavelength, is
                           // removed to leave the residual. In NoIonFN2 that ambiguity is built
                           // from this mode's fixed value and the IonAndAm fixed value using two
                           // fixed coefficients.
                           if (SolvModeUsed == StaticSloveMode.NoIonFN2)
                           {
                               Am1Coef = 0.5620437956204379;
                               Am2Coef = 1.983683984542722;
                               w -= (Am1Coef * sresult.AmFixedList[PRNList[Amindex][0]].NCombinCalued + Am2Coef * coinresult.AmFixedList[PRNList[Amindex][1]].NCombinCalued) * CL_lc;
                           }
                           else
                           {
                               w -= sresult.AmFixedList[PRNList[Amindex][0]].NCombinCalued * CL_lc;
                           }
                       }
                       else if ((Amindex > 35 && Amindex < 67) && SGL == true)
                       {
                           // Each GLONASS satellite has its own frequencies, so its wavelength,
                           // factor and (in NoIonFN2) coefficients are recomputed here,
                           // overwriting M3/M4.
                           double dfSat_L1 = Constant.GetGloL1Fre((int)SdEpochList[ii].channel[Amindex]);
                           double dfSat_L2 = Constant.GetGloL2Fre((int)SdEpochList[ii].channel[Amindex]);
                           if (SolvModeUsed == StaticSloveMode.NoIonFN2)
                           {
                               M3 = dfSat_L1 * dfSat_L1 / (dfSat_L1 * dfSat_L1 - dfSat_L2 * dfSat_L2);
                               M4 = -dfSat_L1 * dfSat_L2 / (dfSat_L1 * dfSat_L1 - dfSat_L2 * dfSat_L2);
                           }
                           CL_fc = GetCombinedWavelength(M3, M4, dfSat_L1, dfSat_L2);
                           fc_fc = GetCombinedIoef(M3, M4, dfSat_L1, dfSat_L2);
                           SdEpochList[ii].GetPhaseModSdf(fc_fc, Amindex, PosA, AntennePos, out LocSat, out UpSat);
                           double antid = GetSdAntiCorrection(M3, M4, Constant.C / dfSat_L1, Constant.C / dfSat_L2, SdEpochList[ii].AEle[Amindex], SdEpochList[ii].BEle[Amindex]);
                           UpSat -= antid;
                           DLoc[0] = LocSat[0] - Loc2[0];
                           DLoc[1] = LocSat[1] - Loc2[1];
                           DLoc[2] = LocSat[2] - Loc2[2];
                           // Because the satellite and the reference use different wavelengths,
                           // the reference's single-difference ambiguity does not cancel in the
                           // double difference. The last term removes it, scaled by the wavelength
                           // difference and built with the reference's own coefficients M8/M9 from
                           // RefSdAM1/RefSdAM2.
                           w = CL_fc * (M3 * SdEpochList[ii].L1[Amindex] + M4 * SdEpochList[ii].L2[Amindex]) - UpSat - (CLGloRef * (M8 * SdEpochList[ii].L1[L1SD_LC] + M9 * SdEpochList[ii].L2[L1SD_LC]) - Up2) - (CL_fc - CLGloRef) * (M8 * AmbiguityList[PRNList[Amindex][2]].RefSdAM1 + M9 * AmbiguityList[PRNList[Amindex][2]].RefSdAM2);
                           if (SolvModeUsed == StaticSloveMode.NoIonFN2)
                           {
                               // The GLONASS counterparts of the fixed GPS and BDS ambiguity
                               // coefficients, computed from this satellite's frequencies.
                               Am1Coef = dfSat_L1 / (dfSat_L1 + dfSat_L2);
                               Am2Coef = dfSat_L1 * dfSat_L2 / (dfSat_L1 * dfSat_L1 - dfSat_L2 * dfSat_L2);
                               w -= (Am1Coef * sresult.AmFixedList[PRNList[Amindex][0]].NCombinCalued + Am2Coef * coinresult.AmFixedList[PRNList[Amindex][1]].NCombinCalued) * CL_fc;
                           }
                           else
                           {
                               w -= sresult.AmFixedList[PRNList[Amindex][0]].NCombinCalued * CL_fc;
                           }
                       }
                       else if (Amindex > 67 && SBDS == true)
                       {
                           // BDS rows are formed like the GPS rows, using the BDS reference, the
                           // BDS wavelength CL_lc2 and the M5/M6 coefficients.
                           SdEpochList[ii].GetPhaseModSdf(fc_lc2, Amindex, PosA, AntennePos, out LocSat, out UpSat);
                           double antid = GetSdAntiCorrection(M5, M6, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[ii].AEle[Amindex], SdEpochList[ii].BEle[Amindex]);
                           UpSat -= antid;
                           DLoc[0] = LocSat[0] - Loc3[0];
                           DLoc[1] = LocSat[1] - Loc3[1];
                           DLoc[2] = LocSat[2] - Loc3[2];
                           w = CL_lc2 * (M5 * SdEpochList[ii].L1[Amindex] + M6 * SdEpochList[ii].L2[Amindex]) - UpSat - (CL_lc2 * (M5 * SdEpochList[ii].L1[L2SD_LC] + M6 * SdEpochList[ii].L2[L2SD_LC]) - Up3);
                           if (SolvModeUsed == StaticSloveMode.NoIonFN2)
                           {
                               Am1Coef = 0.5639320029563932;
                               Am2Coef = 1.9232363106605321;
                               w -= (Am1Coef * sresult.AmFixedList[PRNList[Amindex][0]].NCombinCalued + Am2Coef * coinresult.AmFixedList[PRNList[Amindex][1]].NCombinCalued) * CL_lc2;
                           }
                           else
                           {
                               w -= sresult.AmFixedList[PRNList[Amindex][0]].NCombinCalued * CL_lc2;
                           }
                       }
                       else
                       {
                           // A PRN of exactly 35 or 67, or one whose system has no reference this
                           // epoch, gets no row.
                           continue;
                       }

                       // The residual is scaled by the current sigemma before weighting. On the
                       // first pass a 0.07 residual gives X = 0.07 / 35 = 0.002; later passes
                       // divide by the previous pass's RMS.
                       double X = w / sigemma;
                       double C2 = Staticline.SolveConfig.GrossErrorTolerance;
                       // The diagonal weight comes from Constant.CalPxishu_Yang using the scaled
                       // residual, the constant 3 and the configured GrossErrorTolerance.
                       MatP[j, j] = 1 * Constant.CalPxishu_Yang(X, 3, C2);
                       // A zero weight rejects the observation. The rejection is counted in nDel
                       // and against the ambiguity's DeletedCombinObsNum, and the row stays zero.
                       if (MatP[j, j] == 0)
                       {
                           nDel += 1;
                           sresult.AmFixedList[PRNList[Amindex][0]].DeletedCombinObsNum += 1;
                           continue;
                       }

                       // Only accepted rows feed the square sums, the observation count nCL, the
                       // per-ambiguity RMS sums and the residual list (tagged 0 for the
                       // combination).
                       Vcl += w * w;
                       SIGEMMA += w * MatP[j, j] * w;

                       M_Am_SD[j, 0] = DLoc[0];
                       M_Am_SD[j, 1] = DLoc[1];
                       M_Am_SD[j, 2] = DLoc[2];

                       M_Am_SD_CL[j, 0] = w;

                       nCL += 1;
                       sresult.AmFixedList[PRNList[Amindex][0]].RelatedCombinObsNum += 1;
                       sresult.AmFixedList[PRNList[Amindex][0]].CombinRms += (w * w);
                       sresult.Reslist.AddResidual(0, Amindex, SdEpochList[ii].EpochTime, w);

                   }

                   // Per-epoch accumulation of the normal equations; because the weight matrix is
                   // diagonal, epochs are treated as independent.
                   NArray = NArray + M_Am_SD.Transpose() * MatP * M_Am_SD;
                   NV = NV + M_Am_SD.Transpose() * MatP * M_Am_SD_CL;
                   // N skips the weights so that Vcl can later be reduced to an unweighted
                   // residual sum.
                   N = N + M_Am_SD.Transpose() * M_Am_SD_CL;

                   // NoIonAm also adds L2-only equations (coefficients 0 and 1) for the same
                   // satellites, using the separately fixed N2Calued ambiguities, so each
                   // satellite can give two rows per epoch.
                   if (SolvModeUsed == StaticSloveMode.NoIonAm)
                   {
                       // The references are re-modelled with L2 factors, overwriting Loc1..Loc3
                       // and Up1..Up3 computed for the first combination. If none is available,
                       // the skip to the next epoch keeps the equations already added.
                       SGPS = false; SGL = false; SBDS = false;

                       if (SdEpochList[ii].prnForSolve.Contains(SD_LC))
                       {
                           SdEpochList[ii].GetPhaseModSdf(1.6469444444444445, SD_LC, PosA, AntennePos, out Loc1, out Up1);
                           double antid = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[ii].AEle[SD_LC], SdEpochList[ii].BEle[SD_LC]);
                           Up1 -= antid;
                           SGPS = true;
                       }
                       if (SdEpochList[ii].prnForSolve.Contains(L1SD_LC))
                       {
                           double dfGlo_L1 = Constant.GetGloL1Fre((int)SdEpochList[ii].channel[L1SD_LC]);
                           double dfGlo_L2 = Constant.GetGloL2Fre((int)SdEpochList[ii].channel[L1SD_LC]);

                           double fc_ref = GetCombinedIoef(0, 1, dfGlo_L1, dfGlo_L2);
                           SdEpochList[ii].GetPhaseModSdf(fc_ref, L1SD_LC, PosA, AntennePos, out Loc2, out Up2);
                           double antid = GetSdAntiCorrection(0, 1, Constant.C / dfGlo_L1, Constant.C / dfGlo_L2, SdEpochList[ii].AEle[L1SD_LC], SdEpochList[ii].BEle[L1SD_LC]);
                           Up2 -= antid;
                           CLGloRef = GetCombinedWavelength(0, 1, dfGlo_L1, dfGlo_L2);
                           SGL = true;
                       }
                       if (SdEpochList[ii].prnForSolve.Contains(L2SD_LC))
                       {
                           SdEpochList[ii].GetPhaseModSdf(1.7032461936225223, L2SD_LC, PosA, AntennePos, out Loc3, out Up3);
                           double antid = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[ii].AEle[L2SD_LC], SdEpochList[ii].BEle[L2SD_LC]);
                           Up3 -= antid;
                           SBDS = true;
                       }


                       if (SGPS == false && SGL == false && SBDS == false)
                           continue;

                       // Fresh matrices are needed because the first combination's rows were
                       // already summed into the normal equations.
                       M_Am_SD = new Matrix(IndexListAm_count, n);
                       M_Am_SD_CL = new Matrix(IndexListAm_count, 1);
                       MatP = new Matrix(IndexListAm_count, IndexListAm_count);

                       for (int j = 0; j < IndexListAm_count; j++)
                       {
                           int Amindex = PRNList.Keys[j];
                           double w;

                           if (Amindex < 35 && SGPS == true)
                           {
                               double fc_L2 = 1.6469444444444445;
                               double CL_L2 = Constant.B2;
                               SdEpochList[ii].GetPhaseModSdf(fc_L2, Amindex, PosA, AntennePos, out LocSat, out UpSat);
                               double antid = GetSdAntiCorrection(0, 1, Constant.B1, Constant.B2, SdEpochList[ii].AEle[Amindex], SdEpochList[ii].BEle[Amindex]);
                               UpSat -= antid;
                               DLoc[0] = LocSat[0] - Loc1[0];
                               DLoc[1] = LocSat[1] - Loc1[1];
                               DLoc[2] = LocSat[2] - Loc1[2];
                               w = CL_L2 * (0 * SdEpochList[ii].L1[Amindex] + 1 * SdEpochList[ii].L2[Amindex]) - UpSat - (CL_L2 * (0 * SdEpochList[ii].L1[SD_LC] + 1 * SdEpochList[ii].L2[SD_LC]) - Up1);
                               // The fixed L2 ambiguity N2Calued is removed here, not the combined
                               // NCombinCalued.
                               w -= sresult.AmFixedList[PRNList[Amindex][0]].N2Calued * CL_L2;
                           }
                           else if ((Amindex > 35 && Amindex < 67) && SGL == true)
                           {
                               double dfSat_L1 = Constant.GetGloL1Fre((int)SdEpochList[ii].channel[Amindex]);
                               double dfSat_L2 = Constant.GetGloL2Fre((int)SdEpochList[ii].channel[Amindex]);
                               double fc_L2 = GetCombinedIoef(0, 1, dfSat_L1, dfSat_L2);
                               double CL_L2 = GetCombinedWavelength(0, 1, dfSat_L1, dfSat_L2);
                               SdEpochList[ii].GetPhaseModSdf(fc_L2, Amindex, PosA, AntennePos, out LocSat, out UpSat);
                               double antid = GetSdAntiCorrection(0, 1, Constant.C / dfSat_L1, Constant.C / dfSat_L2, SdEpochList[ii].AEle[Amindex], SdEpochList[ii].BEle[Amindex]);
                               UpSat -= antid;
                               DLoc[0] = LocSat[0] - Loc2[0];
                               DLoc[1] = LocSat[1] - Loc2[1];
                               DLoc[2] = LocSat[2] - Loc2[2];
                               // Same inter-frequency reference term as for the combination rows,
                               // with the coefficients reduced to 0 and 1 so that only RefSdAM2
                               // remains.
                               w = CL_L2 * (0 * SdEpochList[ii].L1[Amindex] + 1 * SdEpochList[ii].L2[Amindex]) - UpSat - (CLGloRef * (0 * SdEpochList[ii].L1[L1SD_LC] + 1 * SdEpochList[ii].L2[L1SD_LC]) - Up2) - (CL_L2 - CLGloRef) * (0 * AmbiguityList[PRNList[Amindex][2]].RefSdAM1 + 1 * AmbiguityList[PRNList[Amindex][2]].RefSdAM2);
                               w -= sresult.AmFixedList[PRNList[Amindex][0]].N2Calued * CL_L2;
                           }
                           else if (Amindex > 67 && SBDS == true)
                           {
                               double fc_L2 = 1.7032461936225223;
                               double CL_L2 = Constant.B2_CMP;
                               SdEpochList[ii].GetPhaseModSdf(fc_L2, Amindex, PosA, AntennePos, out LocSat, out UpSat);
                               double antid = GetSdAntiCorrection(0, 1, Constant.B1_CMP, Constant.B2_CMP, SdEpochList[ii].AEle[Amindex], SdEpochList[ii].BEle[Amindex]);
                               UpSat -= antid;
                               DLoc[0] = LocSat[0] - Loc3[0];
                               DLoc[1] = LocSat[1] - Loc3[1];
                               DLoc[2] = LocSat[2] - Loc3[2];
                               w = CL_L2 * (0 * SdEpochList[ii].L1[Amindex] + 1 * SdEpochList[ii].L2[Amindex]) - UpSat - (CL_L2 * (0 * SdEpochList[ii].L1[L2SD_LC] + 1 * SdEpochList[ii].L2[L2SD_LC]) - Up3);
                               w -= sresult.AmFixedList[PRNList[Amindex][0]].N2Calued * CL_L2;
                           }
                           else
                           {
                               continue;
                           }

                           // L2 rows are weighted and rejected with the same rule as the
                           // combination rows; rejections are counted in DeletedL2ObsNum and
                           // accepted rows in the L2 statistics.
                           double X = w / sigemma;
                           double C2 = Staticline.SolveConfig.GrossErrorTolerance;
                           MatP[j, j] = 1 * Constant.CalPxishu_Yang(X, 3, C2);
                           if (MatP[j, j] == 0)
                           {
                               nDel += 1;
                               sresult.AmFixedList[PRNList[Amindex][0]].DeletedL2ObsNum += 1;
                               continue;
                           }

                           Vcl += w * w;
                           SIGEMMA += w * MatP[j, j] * w;

                           M_Am_SD[j, 0] = DLoc[0];
                           M_Am_SD[j, 1] = DLoc[1];
                           M_Am_SD[j, 2] = DLoc[2];
                           M_Am_SD_CL[j, 0] = w;

                           nCL += 1;
                           sresult.AmFixedList[PRNList[Amindex][0]].RelatedL2ObsNum += 1;
                           sresult.AmFixedList[PRNList[Amindex][0]].L2Rms += (w * w);
                           sresult.Reslist.AddResidual(1, Amindex, SdEpochList[ii].EpochTime, w);
                       }

                       // The L2 rows add to the same three-unknown normal equations, so both
                       // observation types estimate one position.
                       NArray = NArray + M_Am_SD.Transpose() * MatP * M_Am_SD;
                       NV = NV + M_Am_SD.Transpose() * MatP * M_Am_SD_CL;
                       N = N + M_Am_SD.Transpose() * M_Am_SD_CL;
                   }


               }
               // Per-ambiguity RMS is sqrt(sum w^2 / count); for example, residuals 0.003 and
               // 0.004 give sqrt(0.000025/2) ≈ 0.0035. Ambiguities with no accepted observations
               // get -99.99.
               for (int j = sresult.AmFixedList.Count - 1; j >= 0; j--)
               {
                   if (sresult.AmFixedList[j].RelatedCombinObsNum > 0)
                       sresult.AmFixedList[j].CombinRms = Math.Sqrt(sresult.AmFixedList[j].CombinRms / sresult.AmFixedList[j].RelatedCombinObsNum);
                   else
                       sresult.AmFixedList[j].CombinRms = -99.99;

                   if (SolvModeUsed == StaticSloveMode.NoIonAm)
                   {
                       if (sresult.AmFixedList[j].RelatedL2ObsNum > 0)
                           sresult.AmFixedList[j].L2Rms = Math.Sqrt(sresult.AmFixedList[j].L2Rms / sresult.AmFixedList[j].RelatedL2ObsNum);
                       else
                           sresult.AmFixedList[j].L2Rms = -99.99;
                   }
               }
               Matrix X2 = new Matrix();

               try
               {

                   Matrix tt;
                   // A failed inversion, for example when too few rows constrain all three axes,
                   // is caught below and makes the method return false without storing anything.
                   tt = NArray.InvertGaussJordan();

                   // Least-squares correction X = (A'PA)^-1 A'Pl, applied directly to the working
                   // position.
                   X2 = tt * NV;
                   AntennePos.x += X2[0, 0];
                   AntennePos.y += X2[1, 0];
                   AntennePos.z += X2[2, 0];
                   double dL = Math.Sqrt(X2[0, 0] * X2[0, 0] + X2[1, 0] * X2[1, 0] + X2[2, 0] * X2[2, 0]);
                   // l'Pl - NV'X equals the weighted residual sum v'Pv after the correction,
                   // without recomputing residuals.
                   SIGEMMA -= (NV.Transpose() * X2)[0, 0];

                   // Unit-weight standard deviation with three unknowns removed from the accepted
                   // observation count.
                   SIGEMMA = Math.Sqrt(SIGEMMA / (nCL - 3));

                   // Coordinate covariance is the cofactor matrix scaled by the unit-weight
                   // variance.
                   DXYZ = tt * SIGEMMA * SIGEMMA;



                   // Same reduction for the unweighted sum; it is divided by nCL rather than nCL -
                   // 3, so it is a plain RMS.
                   Vcl -= (N.Transpose() * X2)[0, 0];
                   Vcl = Math.Sqrt(Vcl / nCL);


                   // The next pass scales its residuals by this RMS in the weight function.
                   sigemma = Vcl;

                   // Convergence test on the length of the correction vector; a correction of
                   // (0.0006, 0.0006, 0.0006) has length ≈ 0.00104 and so does not stop the loop.
                   if (dL < 1e-3)
                   {
                       break;
                   }

               }
               catch (Exception)
               {
                   // Any failure in the solve abandons the baseline, leaving PosB and the result
                   // list unchanged.
                   return false;
               }

           }

           // The baseline vector runs from the fixed point PosA to the estimated point.
           sresult.DX = (AntennePos.x - PosA.x);
           sresult.DY = (AntennePos.y - PosA.y);
           sresult.DZ = (AntennePos.z - PosA.z);

           // The covariance is copied element by element into a new 3x3 matrix owned by the
           // result.
           sresult.DXYZ = new Matrix(3, 3);
           for (int i = 0; i < 3; i++)
           {
               for (int j = 0; j < 3; j++)
               {
                   sresult.DXYZ[i, j] = DXYZ[i, j];
               }
           }
           GeoPosition Posgeo = AntennePos.ConvertToGeoPosition();

           Matrix CD = PositionTransform.GetXYZToxyHDiffMatrix(Posgeo);

           // Covariance propagation into the local frame at the estimated point: CD * DXYZ * CD'.
           sresult.DxyH = CD * sresult.DXYZ * CD.Transpose();

           // Position standard deviation is the square root of the covariance trace.
           sresult.StdPos = Math.Sqrt(sresult.DXYZ[0, 0] + sresult.DXYZ[1, 1] + sresult.DXYZ[2, 2]);
           sresult.Linelength = Math.Sqrt(sresult.DX * sresult.DX + sresult.DY * sresult.DY + sresult.DZ * sresult.DZ);

           // Relative error in parts per million; a 0.005 standard deviation on a 5000 baseline
           // gives 0.005 / 5000 * 1e6 = 1.
           sresult.RalitiveError = sresult.StdPos / sresult.Linelength * 1000000;
           // Length standard deviation propagates only the diagonal variances through the unit
           // vector. For DX=3, DY=4, DZ=0 (length 5) and variances 1e-6 each, it is sqrt(0.36e-6 +
           // 0.64e-6) = 0.001.
           sresult.StdLength = Math.Sqrt(sresult.DX * sresult.DX / sresult.Linelength / sresult.Linelength * sresult.DXYZ[0, 0] + sresult.DY * sresult.DY / sresult.Linelength / sresult.Linelength * sresult.DXYZ[1, 1] + sresult.DZ * sresult.DZ / sresult.Linelength / sresult.Linelength * sresult.DXYZ[2, 2]);


           PlanePosition pA = new PlanePosition();
           PlanePosition pB = new PlanePosition();

           GeoPosition GPosA = PosA.ConvertToGeoPosition();
           // Both ends are converted to plane coordinates with the project's datum and temp
           // parameters, so the height difference is measured in that system.
           QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, GPosA.b, GPosA.l, GPosA.h, ref pA.n, ref pA.e, ref pA.u);
           QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, Posgeo.b, Posgeo.l, Posgeo.h, ref pB.n, ref pB.e, ref pB.u);

           // The horizontal length removes the plane height difference from the spatial length by
           // Pythagoras.
           sresult.Linelength_Hori = Math.Sqrt(sresult.Linelength * sresult.Linelength - (pB.u - pA.u) * (pB.u - pA.u));
           sresult.LineH = pB.u - pA.u;

           // Degrees of freedom are accepted observations minus the three coordinate unknowns.
           sresult.nFree = nCL - 3;
           
           //根据载波重新估计参数
           double LxNoIon = Staticline.SolveConfig.PhaseStd * CL_lc * 2 * Math.Sqrt(M1 * M1 + M2 * M2);
           // FCB is the ratio of the a posteriori unit variance to the expected variance of the
           // observations. That expected value is built from the configured phase standard
           // deviation, the GPS combination wavelength and the GPS coefficients, whatever systems
           // were used.
           sresult.FCB = SIGEMMA * SIGEMMA / (LxNoIon * LxNoIon);
           sresult.Rms = Vcl;

           // The result is kept even if the ten passes ended without meeting the convergence test.
           Staticline.SolveResultManage.StaticResultList.Add(sresult);


           // PosB is moved to the solved point, so any later solve that starts from PosB starts
           // here.
           PosB.x = PosA.x + sresult.DX;
           PosB.y = PosA.y + sresult.DY;
           PosB.z = PosA.z + sresult.DZ;

           return true;

       }
    }
}
