/*
 * Solves a static baseline between a reference and a moving station's observations and stores the
 * result. SolveStaticLine picks the mode and loads ephemerides and atmosphere parameters into
 * static state, then merges the two epoch streams into single-difference epochs in SdEpochList. It
 * then runs SolveOnce one or more times. Each SolveOnce pass restores the saved phase arrays,
 * splits periods, picks reference satellites, runs DGPSPos in quick mode, and then runs the
 * triple-difference, slip, float and fixed stages. In automatic mode, ineligible results trigger
 * re-solves that exclude the satellites with the largest residual RMS. GetComData must run before
 * SolveOnce, because it fills both SdEpochList and the phase snapshots that SolveOnce restores
 * from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GPSData;
using Algorithm;
using PostProcess;
using Position;
using System.Runtime.Serialization.Formatters.Binary;
using TropAndIon;
using System.IO;

namespace StaticBaselineSolve
{
    public partial class StaticSloveAd
    {
        /// <summary>
        /// The baseline being solved: it supplies the configuration, both observation files, the
        /// line length and the result manager that every stage reads or writes.
        /// </summary>
        public StaticLine Staticline;
        /// <summary>
        /// Set only by SelectSolveMode. SolveOnce reads it to choose the two-stage IF path or the
        /// single-mode path, and SolveStaticLine reads it to size the progress count.
        /// </summary>
        private StaticSloveMode SolvModeSelected;

        public bool isOutPutMsgOrStep = true;

        /// <summary>
        /// Both positions are reset from the stations' WGS positions in SolveStaticLine. PosB is
        /// reset again at the start of every SolveOnce pass and replaced by DGPSPos on success; its
        /// final value is written back to the moving station.
        /// </summary>
        private SpatialPosition PosA = new SpatialPosition();
        private SpatialPosition PosB = new SpatialPosition();

        /// <summary>
        /// One entry per common epoch kept by GetComData. The StartIndex and EndIndex of
        /// SolvePeriodList entries are positions in this list, as DGPSPos shows.
        /// </summary>
        private List<SdObsData> SdEpochList = new List<SdObsData>();

        //解算时段
        private List<StaticSolvePeriod> SolvePeriodList = new List<StaticSolvePeriod>();
        //模糊度选权参数,保存
        private List<AmbiguityParm> AmbiguityList = new List<AmbiguityParm>();

        /// <summary>
        /// Copied from the SolveStaticLine argument so that SolveOnce, which takes no flag, can
        /// decide whether to run DGPSPos and can pass the flag to iSolveAmbiguity.
        /// </summary>
        private bool isQuickMode = false;
        //Dgps解算的脱离约束的基站坐标
        private SpatialPosition ApxPosB = null;
        /// <summary>
        /// Set together with ApxPosB only when DGPSPos succeeds, holding the inverse normal matrix
        /// scaled by the unit-weight variance and then divided by sigma3. Both are reset to null at
        /// the start of every DGPSPos call.
        /// </summary>
        private Matrix IniDPosB = null;
        //保存进度
        private int TotalStep = 0;
        //解算前保存的观测数据
        private List<double[]> IniL1List = new List<double[]>();
        /// <summary>
        /// Together with IniL1List, holds cloned copies of every epoch's L1 and L2 arrays, taken
        /// once in GetComData. GetIniObsDatas writes them back so that each pass starts from the
        /// values read from the files, whatever an earlier pass left in SdEpochList.
        /// </summary>
        private List<double[]> IniL2List = new List<double[]>();
        /// <summary>
        /// 粗差方法中记录需要剔除的卫星
        /// </summary>
        List<int> solveDeletePrnlist = new List<int>();

        /// <summary>
        /// Only stores the line. Positions, epochs and periods are filled later by SolveStaticLine
        /// and the stages it calls.
        /// </summary>
        public StaticSloveAd(StaticLine staticline)
        {
            this.Staticline = staticline;
        }

        /// <param name="AObsList">如果不为null，直接从数组中取GPS观测值</param>
        /// <param name="BObsList">如果不为null，直接从数组中取GPS观测值</param>
        public void SolveStaticLine(bool isQuickMode, List<EpochObserv> AObsList, List<EpochObserv> BObsList)
        {
            ///（重置0）：清空结果集合
            ///   ---》
            ///（1）：包括数据分析(相位组合分析，门限处理，时间处理功能)，
            ///（2）：根据观测时间计算太阳和月亮位置，用来计算相位中心偏差改正，和太阳，月亮状态转发
            ///（3）：根据已经分析出的解算时段来读取相应观测数据，
            ///（4）：根据选择参考卫星,
            ///（5）：计算DGPS近似坐标########单独的成员函数
            ///（6）：####Tripd
            ///（7）：滤粗差，丢星重新参考星，分时段########  在上面流程中单独追加成员函数
            ///    --》（1）：依据田野改进方法检测循环滑跳估算单／双差整周模糊度并去除它们
            ///        （2）：估算ALL--单/双差观测浮点模糊度
            ///（8）：####Tripd
            OutPutMessage(Properties.Resources.strStartProcessingBaseline + "  " + Staticline.LineName, ProInfoType.Infomation);

            // Stored before any stage runs, because SolveOnce and its re-runs in the automatic
            // loop read the field rather than a parameter.
            this.isQuickMode = isQuickMode;
            // Emptied so that satellites excluded during an earlier call on this object do not
            // carry into this one. The automatic loop below only ever adds to it.
            solveDeletePrnlist.Clear();

            //解算成功与否置为否
            this.Staticline.SolveResultManage.IsSolveCorrect = false;

            //1.0 选择解算模式
            SelectSolveMode();

            //数据处理过程的进度
            this.TotalStep = 7;
            // The IF path reports progress steps 0 to 8 (wide-lane and ionosphere-free float and
            // fixed stages), while other modes stop at step 6. The final OutPutSolveStep then
            // reports TotalStep of TotalStep.
            if (this.SolvModeSelected == StaticSloveMode.IF)
                this.TotalStep = 9;

            // Step 0 of TotalStep. SelectSolveMode must already have run, or TotalStep would be
            // sized for the wrong mode.
            OutPutSolveStep(0, this.TotalStep, Properties.Resources.strStartProcessingBaseline);

            //根据星历时间确定使用的广播星历或SP3精密星历
            SetTrueBrodEphData();
            //设置电离层，对流层参数等
            SetTrueIonAndTropParms();

            // 采用基站坐标重置
            PosA = new SpatialPosition(Staticline.RefObsfile.ObsStation.WGSSpatialPosition);
            // Only the reference position is checked against its file header below. PosB is taken
            // as stored.
            PosB = new SpatialPosition(Staticline.MovObsfile.ObsStation.WGSSpatialPosition);

            // A reference position more than 120 (in SpatialPosition.Distance units) away from the
            // header's approximate position only raises an UnUsual message, and processing
            // continues.
            if (SpatialPosition.Distance(PosA, Staticline.RefObsfile.OFileHeader.ApproxPos) > 120)
            {                
                OutPutMessage(Staticline.RefObsfile.ObsStationName + "  " + Properties.Resources.strStIniPosError, ProInfoType.UnUsual);
            }

            // 从流数据中获得每个共同观测历元信息,分析得到组合数据
            // 是过一遍原始文件，保存原始数据
            // new一个解算每历元的共同数据（数据，基线向量，卫星位置，速度等），但没有计算它们,将数据记录在SdEpochList里面
            // 观测历元字典，key为los文件中的词典索引值（0->n）
            if (!GetComData(AObsList, BObsList))
            {
                // Reached when fewer than MinSloveEpoch common epochs were kept or reading threw.
                // IsSolveCorrect stays false.
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strFewComEpochData, ProInfoType.Error);
                return;
            }

            // Receives the check message of the last SolveOnce pass that got as far as
            // CheckSolveResult. That message is printed at the end.
            string strSloveMode = "";
            ////第一次解算精细处理模式,若第一次未通过域值检验，则进行第二次。
            if (!SolveOnce(out strSloveMode))
            {
                // The failing stage has already printed its own error. IsSolveCorrect stays false
                // and the station position is not updated.
                return;
            }
            // Counts re-solves, so the loop below runs SolveOnce at most four extra times.
            int iSolveCount = 0;
            // Residual-driven exclusion runs only when AutoProcessMode is 1. Otherwise the first
            // result stands, eligible or not.
            if (Staticline.SolveConfig.AutoProcessMode == 1)//自动处理模式
            {
                while (!Staticline.SolveResultManage.IsEligible && iSolveCount < 4)
                {
                    iSolveCount++;
                    // Only float and fixed results carry a residual list. Any other result type
                    // leaves resList null and ends the loop at the else branch.
                    StaticSloveBaseResult res = Staticline.SolveResultManage.GetLastResult();//获取上次的解算结果

                    ResidualList resList = null;
                    if (res is StaticSloveFloatResult)
                        resList = (res as StaticSloveFloatResult).Reslist;
                    else if (res is StaticSloveFixedResult)
                        resList = (res as StaticSloveFixedResult).Reslist;

                    if (resList != null)
                    {
                        // With fewer than 6 satellites in the residual list, no more are excluded,
                        // and the current result is kept.
                        if (resList.ResDatas.Count < 6)
                        {
                            break;
                        }
                        // r1 and s1 track the largest ComResRms, and R2 and s2 the second largest,
                        // among keys not already excluded. For example, with keys 3, 7 and 12 at
                        // 0.02, 0.05 and 0.03 in that order: key 3 gives r1=0.02, key 7 shifts it
                        // down (R2=0.02, s2=3, r1=0.05, s1=7), and key 12 beats R2, giving R2=0.03
                        // and s2=12.
                        double r1 = 0;
                        double R2 = 0;
                        int s1 = 0;
                        int s2 = 0;
                        foreach (int key in resList.ResDatas.Keys)
                        {
                            if (solveDeletePrnlist.Contains(key))
                            {
                                continue;
                            }
                            if (resList.ResDatas[key].ComResRms > r1)//最大残差
                            {
                                s2 = s1;
                                R2 = r1;
                                r1 = resList.ResDatas[key].ComResRms;
                                s1 = key;
                            }
                            else if (resList.ResDatas[key].ComResRms > R2)//次大残差
                            {
                                R2 = resList.ResDatas[key].ComResRms;
                                s2 = key;
                            }
                        }
                        // The count includes keys excluded on earlier rounds. With more than 8
                        // keys, both worst satellites are added; with 8 or fewer, only the worst
                        // is added.
                        if (resList.ResDatas.Count > 8)//观测卫星大于8 两颗
                        {
                            if (!solveDeletePrnlist.Contains(s1))
                                solveDeletePrnlist.Add(s1);
                            if (!solveDeletePrnlist.Contains(s2))
                                solveDeletePrnlist.Add(s2);
                        }
                        else//观测卫星小于8，一颗
                        {
                            if (!solveDeletePrnlist.Contains(s1))
                                solveDeletePrnlist.Add(s1);
                        }
                    }
                    else
                    {
                        break;
                    }
                    // Runs the whole pass again with the enlarged exclusion list in place. A
                    // failing pass ends the method as on the first attempt.
                    if (!SolveOnce(out strSloveMode))
                    {
                        return;
                    }
                }
                // If the retries never reach an eligible result, the exclusions are dropped and
                // the line is solved once more with every satellite. The reported result then
                // comes from the full set.
                if (!Staticline.SolveResultManage.IsEligible)
                {
                    if (solveDeletePrnlist.Count > 0)
                    {
                        solveDeletePrnlist.Clear();
                        if (!SolveOnce(out strSloveMode))
                        {
                            return;
                        }
                    }
                }
            }
            ////(11) 统一格式化对结果进行处理 和域值检验
            if (Staticline.SolveResultManage.IsEligible)
            {
                // Eligible results are reported as information, and others as UnUsual. Either way
                // the line is marked as solved below.
                OutPutMessage(strSloveMode, ProInfoType.Infomation);
            }
            else
            {
                OutPutMessage(strSloveMode, ProInfoType.UnUsual);
            }
            //至此整个解算步骤结束
            //计算的基线向量误差标记

            Staticline.SolveResultManage.IsSolveCorrect = true;

            // Stores the final PosB as a PPP_Out position under this line's name and makes the
            // returned index the station's current position.
            int LIndex = Staticline.MovObsfile.ObsStation.UpdateOneStationPosition(StationPosSourceType.PPP_Out, Staticline.LineName, PosB);
            Staticline.MovObsfile.ObsStation.PosIndex = LIndex;
            Staticline.MovObsfile.ObsStation.Status = -1;
        }
        /// <summary>
        /// ///一次完整的解算流程
        /// </summary>
        public bool SolveOnce(out string strCheckMsg)
        {
            //从流数据中获得每个共同观测历元信息,分析得到组合数据          
            Staticline.SolveResultManage.StaticResultList.Clear();
            // The result list is cleared just before this, so each pass starts empty. On failure
            // the caller gets an empty message.
            strCheckMsg = "";

            //每次解算前重新给出B站的经度，纬度和高度
            PosB = new SpatialPosition(Staticline.MovObsfile.ObsStation.WGSSpatialPosition);

            // Restores the L1 and L2 phases of SdEpochList from the snapshots. It does nothing if
            // the counts differ.
            GetIniObsDatas();

            ////（2）：根据解算时段来读取相应观测数据，建立选星模型，数据密度（弃）
            OutPutSolveStep(1, TotalStep, Properties.Resources.strStartSpllitSolvePeriod);
            // Each stage below stops the pass with false on failure, after printing which stage
            // failed. Later stages never run on a failed earlier one.
            if (!SplitSolvePeriod())
            {
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strSplitSessionFailed, ProInfoType.Error);
                return false;
            }
            //（3）：根据选择参考卫星
            OutPutSolveStep(2, TotalStep, Properties.Resources.strSelectingReferenceSatellite);
            if (!SelectRefSateAndPreProcess())
            {
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strSelectingReferenceSatellite, ProInfoType.Error);
                return false;
            }
            //（4）：伪距定位求测站近似坐标，为脱离约束的解算角度
            if (isQuickMode)
            {
                // Runs only in quick mode. It needs the periods and their reference satellites
                // from the two preceding steps, so it cannot move ahead of them.
                if (!DGPSPos())
                {
                    OutPutMessage(Properties.Resources.strSolveFailed, ProInfoType.Error);
                    return false;
                }
            }
            //（5）：三差解算
            OutPutSolveStep(3, TotalStep, Properties.Resources.strProcessing + Properties.Resources.strTriple);
            // Step 3 of TotalStep. In quick mode this runs after DGPSPos, which has already
            // replaced PosB if it succeeded.
            if (!iTripSolve())
            {
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strTriple, ProInfoType.Error);
                return false;
            }

            //（6）：滤粗差，丢星重新参考星，分时段是在此成员函数后加的方法
            //     --》（1）：依据田野改进方法检测循环滑跳估算单／双差整周模糊度并去除它们
            OutPutSolveStep(4, TotalStep, Properties.Resources.strDetectingSlips);
            // Both slip steps run unconditionally, and their outcomes are not checked before the
            // float stage.
            iFixSlips();
            iFixGLOSdRefAm();
            //     --》（2）：估算ALL--单差，双差浮点模糊度，6中不使用
            if (SolvModeSelected == StaticSloveMode.IF)
            {
                // The IF path first solves the wide lane: float, then ambiguity search, then
                // fixed. Its fixed result's Ratio decides whether the ionosphere-free stage runs.
                OutPutSolveStep(5, TotalStep, Properties.Resources.strProcessing + "Lw" + Properties.Resources.strFloat);
                if (!iFloatSolve(StaticSloveMode.LWide_Lane))
                {
                    OutPutMessage(Properties.Resources.strSolveFailed + "Lw" + Properties.Resources.strFloat, ProInfoType.Error);
                    return false;
                }

                OutPutSolveStep(6, TotalStep, Properties.Resources.strProcessing + "Lw" + Properties.Resources.strFixed);
                StaticSloveFixedResult result_Lw = null;
                // The result produced here is handed by ref to iFixSolve, and its Ratio is read
                // afterwards.
                if (!iSolveAmbiguity(isQuickMode, StaticSloveMode.LWide_Lane, out result_Lw))
                {
                    OutPutMessage(Properties.Resources.strSolveFailed + "Lw" + Properties.Resources.strAmbiguityFixFailed, ProInfoType.Error);
                    return false;
                }

                if (!iFixSolve(StaticSloveMode.LWide_Lane, ref result_Lw))
                {
                    OutPutMessage(Properties.Resources.strSolveFailed + "Lw" + Properties.Resources.strFixed, ProInfoType.Error);
                    return false;
                }

                // The Lc stages run only when the wide-lane ratio is strictly above MinRatio. For
                // example, with MinRatio 3, a ratio of 2.5 skips them, and the pass still succeeds
                // with the wide-lane results only.
                if (result_Lw.Ratio > Staticline.SolveConfig.MinRatio)
                {
                    OutPutSolveStep(7, TotalStep, Properties.Resources.strProcessing + "Lc" + Properties.Resources.strFloat);
                    if (!iFloatSolve(StaticSloveMode.IF))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + "Lc" + Properties.Resources.strFloat, ProInfoType.Error);
                        return false;
                    }

                    OutPutSolveStep(8, TotalStep, Properties.Resources.strProcessing + "Lc" + Properties.Resources.strFixed);
                    StaticSloveFixedResult result_Lc = null;
                    if (!iSolveAmbiguity(isQuickMode, StaticSloveMode.IF, out result_Lc))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + "Lc" + Properties.Resources.strAmbiguityFixFailed, ProInfoType.Error);
                        return false;
                    }
                    if (!iFixSolve(StaticSloveMode.IF, ref result_Lc))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + "Lc" + Properties.Resources.strFixed, ProInfoType.Error);
                        return false;
                    }
                }
                // Progress is reported as complete on the IF path whether or not the Lc stages
                // ran.
                OutPutSolveStep(TotalStep, TotalStep, Properties.Resources.strSolveFinished);
            }
            else
            {
                OutPutSolveStep(5, TotalStep, Properties.Resources.strProcessing + SolvModeSelected.ToString() + Properties.Resources.strFloat);
                if (!iFloatSolve(SolvModeSelected))
                {
                    OutPutMessage(Properties.Resources.strSolveFailed + SolvModeSelected.ToString() + Properties.Resources.strFloat, ProInfoType.Error);
                    return false;
                }

                OutPutSolveStep(6, TotalStep, Properties.Resources.strProcessing + SolvModeSelected.ToString() + Properties.Resources.strFixed);
                // For L1 or LB, fixing is skipped on lines at least L1FixedDistance long, so the
                // float result stands. For example, with a limit of 20000 and a length of 25000,
                // only the float stage runs. Other modes always attempt fixing.
                if (!((SolvModeSelected == StaticSloveMode.L1 || SolvModeSelected == StaticSloveMode.LB)
                    && Staticline.LineLength >= Staticline.SolveConfig.L1FixedDistance))
                {
                    StaticSloveFixedResult result = null;
                    if (!iSolveAmbiguity(isQuickMode, SolvModeSelected, out result))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + SolvModeSelected.ToString() + Properties.Resources.strAmbiguityFixFailed, ProInfoType.Error);
                        return false;
                    }
                    // The ambiguity result is passed by ref into the fixed solve for the same
                    // mode.
                    if (!iFixSolve(SolvModeSelected, ref result))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + SolvModeSelected.ToString() + Properties.Resources.strFixed, ProInfoType.Error);
                        return false;
                    }
                }
                OutPutSolveStep(TotalStep, TotalStep, Properties.Resources.strSolveFinished);
            }

            // The check message filled here is what SolveStaticLine prints at the end of the run.
            Staticline.CheckSolveResult(ref strCheckMsg);
            return true;
        }
        /// <summary>
        /// 根据星历时间确定使用的广播星历或SP3精密星历
        /// </summary>
        public void SetTrueBrodEphData()
        {
            // Assigns static ephemeris lists, so the choice applies to every satellite computation
            // that reads them until the next call. With IsUseComEph set, the project-wide GPS,
            // GLONASS and BeiDou sets are used.
            if (Staticline.ProDoc.ProInfo.IsUseComEph)
            {
                Satellite.broadcastEphemeris = Staticline.ProDoc.ProInfo.TotalBrodEphData.GPSEphemeris;
                GloSatellite.EphemerisLists = Staticline.ProDoc.ProInfo.TotalBrodEphData.GLOEphemeris;
                CmpSatellite.broadcastEphemeris = Staticline.ProDoc.ProInfo.TotalBrodEphData.CMPEphemeris;
            }
            else
            {
                //清除广播星历数据
                int i = 0;
                // Otherwise each system starts from a new list built from the reference file's
                // ephemerides, and the moving file's records are added through the system's own
                // insert method.
                Satellite.broadcastEphemeris = new List<NavData>(Staticline.RefObsfile.EphInfo.GPSEphemeris);
                for (i = 0; i < Staticline.MovObsfile.EphInfo.GPSEphemeris.Count; i++)
                {
                    Satellite.PutinBroadcastEphemeris(Staticline.MovObsfile.EphInfo.GPSEphemeris[i]);
                }

                GloSatellite.EphemerisLists = new List<GLONav>(Staticline.RefObsfile.EphInfo.GLOEphemeris);
                for (i = 0; i < Staticline.MovObsfile.EphInfo.GLOEphemeris.Count; i++)
                {
                    GloSatellite.AppendEphemeris(Staticline.MovObsfile.EphInfo.GLOEphemeris[i]);
                }

                CmpSatellite.broadcastEphemeris = new List<CMPNav>(Staticline.RefObsfile.EphInfo.CMPEphemeris);
                for (i = 0; i < Staticline.MovObsfile.EphInfo.CMPEphemeris.Count; i++)
                {
                    CmpSatellite.PutinBroadcastEphemeris(Staticline.MovObsfile.EphInfo.CMPEphemeris[i]);
                }
            }
        }

        /// <summary>
        ///  设置电离层，对流层参数等
        /// </summary>
        public void SetTrueIonAndTropParms()
        {
            // Delegates to the static overload with this solver's line.
            SetTrueIonAndTropParms(Staticline);
        }

        /// <summary>The same for any line; the time-differenced solver shares it.</summary>
        internal static void SetTrueIonAndTropParms(StaticLine Staticline)
        {
            //优先采用测站观测数据文件中的电离层参数
            if (Staticline.RefObsfile.OFileHeader.IsHaveIonParameters)
            {
                // Ionosphere parameters are taken from the reference header first, then the moving
                // header. If neither header has them, they are reset.
                IonDelay.SetIonParameter(Staticline.RefObsfile.OFileHeader.IonoAlpha,
                    Staticline.RefObsfile.OFileHeader.IonoBeta);
            }
            else if (Staticline.MovObsfile.OFileHeader.IsHaveIonParameters)
            {
                IonDelay.SetIonParameter(Staticline.MovObsfile.OFileHeader.IonoAlpha,
                    Staticline.MovObsfile.OFileHeader.IonoBeta);
            }
            else
            {
                IonDelay.ReSetIonParameter();
            }          

            // Troposphere parameters always come from the configuration, whatever the headers
            // hold.
            TropDelay.SetAtmosphereParameter(Staticline.SolveConfig.Trop_TS,
                Staticline.SolveConfig.Trop_PS,
                Staticline.SolveConfig.Trop_HS);
        }

        /// <summary>
        /// 从流数据中获得每个共同观测历元信息,已知流数据读取
        /// </summary>
        public bool GetComData(List<EpochObserv> AObsList, List<EpochObserv> BObsList)
        {
            // Passes this solver's own lists, which the static overload fills in place.
            return GetComData(Staticline, PosA, PosB, SdEpochList, IniL1List, IniL2List, AObsList, BObsList);
        }

        /// <summary>The same with the solver's state handed in; the time-differenced solver shares it.</summary>
        internal static bool GetComData(StaticLine Staticline, SpatialPosition PosA, SpatialPosition PosB, List<SdObsData> SdEpochList,
            List<double[]> IniL1List, List<double[]> IniL2List, List<EpochObserv> AObsList, List<EpochObserv> BObsList)
        {
            try
            {
                // Lists are used only when both are given. If either is null, both streams are
                // read from the project files.
                int listmode = 0;
                if (AObsList != null && BObsList != null)
                {
                    listmode = 1;
                }
                double mEpochGap = Staticline.SolveConfig.SloveEpochGap;
                FileStream fs1 = null;
                FileStream fs2 = null;
                BinaryFormatter bf = new BinaryFormatter();

                int countA = 0;
                int countB = 0;
                if (listmode == 0)
                {
                    // Each file starts with a serialized double, then the epoch count, then that
                    // many serialized EpochObserv records.
                    fs1 = File.Open(Staticline.RefObsfile.FileProjectPath,
                   FileMode.Open);
                    fs2 = File.Open(Staticline.MovObsfile.FileProjectPath,
                        FileMode.Open);
                    double dInter1 = (double)bf.Deserialize(fs1);
                    countA = (int)bf.Deserialize(fs1); //记录文件中流数据的个数
                    double dInter2 = (double)bf.Deserialize(fs2);
                    countB = (int)bf.Deserialize(fs2);
                }
                else
                {
                    countA = AObsList.Count;
                    countB = BObsList.Count;
                }

                // Hold the latest epoch read from each stream. The next match compares these two.
                EpochObserv data_1 = new EpochObserv();
                EpochObserv data_2 = new EpochObserv();
                // flag selects which stream advances on the next turn: 0 reads A, 1 reads B, and 2
                // reads both. Starting at 0 reads only A on the first turn.
                int m = 0, n = 0, flag = 0;

                GPStime ti = new GPStime();

                // Stops as soon as either stream has been fully read. The epoch read on the last
                // turn is still compared before the loop exits.
                while (m < countA && n < countB)
                {
                    if (flag == 0 || flag == 2)
                    {
                        if (listmode == 0)
                        {
                            data_1 = (EpochObserv)bf.Deserialize(fs1);    //data中暂存的数据
                        }
                        else
                        {
                            data_1 = AObsList[m];
                        }
                        m++;
                    }
                    if (flag == 1 || flag == 2)
                    {
                        if (listmode == 0)
                        {
                            data_2 = (EpochObserv)bf.Deserialize(fs2);
                        }
                        else
                        {
                            data_2 = BObsList[n];
                        }
                        n++;
                    }

                    double dInterval = Staticline.EpochInternal;
                    double dt_ab = data_1.EpochTime - data_2.EpochTime;
                    // Epochs match within a tenth of the epoch interval. For example, with a 30 s
                    // interval the tolerance is 3 s: A at 100 and B at 110 gives -10, so A
                    // advances; A at 100 and B at 102 is a match.
                    if (dt_ab <= -1 * dInterval / 10.0)
                    {
                        flag = 0;
                    }
                    else if (dt_ab >= (dInterval / 10.0))
                    {
                        flag = 1;
                    }
                    else
                    {
                        flag = 2;
                        // The matched time uses A's week and the rounded mean of both seconds.
                        // Math.Round rounds halves to even, so 100 and 101 give 100.5, which
                        // rounds to 100.
                        GPStime tempT = new GPStime(data_1.EpochTime.Week, Math.Round((data_1.EpochTime.Second + data_2.EpochTime.Second) / 2));

                        ////解算历元间隔门限阀值
                        if (tempT - ti >= mEpochGap)
                        {
                            ////文件转换
                            UdObsData UData = new UdObsData(Staticline.SolveConfig.OrbitType,
                                Staticline.SolveConfig.UsedSystem,
                                Staticline.SolveConfig.TroptypeUsed);
                            UdObsData UData2 = new UdObsData(Staticline.SolveConfig.OrbitType,
                                Staticline.SolveConfig.UsedSystem,
                                Staticline.SolveConfig.TroptypeUsed);

                            ////从原始转换成中间量
                            UData.GetFromRaw(data_1);
                            // Each station's epoch is expanded with its own position and the
                            // elevation limit before the two are differenced.
                            UData.UpdateDetailInfo(PosA, Staticline.SolveConfig.eleLimit);
                            UData2.GetFromRaw(data_2);
                            UData2.UpdateDetailInfo(PosB, Staticline.SolveConfig.eleLimit);

                            SdObsData SData = new SdObsData(Staticline.SolveConfig.TroptypeUsed);
                            ////输出共视星
                            SData.GetDataFromUdObsData(UData, UData2);
                            // A kept single-difference epoch is appended, and its matched time
                            // becomes the reference for the next gap test.
                            SdEpochList.Add(SData);
                            ////记录当前历史点
                            ti = tempT.Clone();
                        }
                    }
                }
                if (fs1 != null)
                    fs1.Close();
                if (fs2 != null)
                    fs2.Close();
            }
            catch (System.Exception e)
            {
                // Any exception, including a missing file or a bad stream, gives false.
                // SolveStaticLine reports this the same way as too few epochs.
                return false;
            }
            // The epoch minimum is checked only after reading completes. Epochs added before the
            // failure stay in the list.
            if (SdEpochList.Count < Staticline.SolveConfig.MinSloveEpoch)
                return false;
            //初始化观测方程信息
            IniL1List.Clear();
            IniL2List.Clear();
            for (int i = 0; i < SdEpochList.Count; i++)
            {
                double[] l1 = (double[])SdEpochList[i].L1.Clone();
                double[] l2 = (double[])SdEpochList[i].L2.Clone();
                IniL1List.Add(l1);
                IniL2List.Add(l2);
            }
            return true;
        }

        /// <summary>
        /// 伪距定位，解算测站近似坐标
        /// </summary>
        public bool DGPSPos()
        {
            // Cleared first, so a failed call leaves both fields null.
            this.ApxPosB = null;
            this.IniDPosB = null;
            //参考卫星相位模型初值
            double gpsRefParm = 0;
            double gloRefParm = 0;
            double cmpRefParm = 0;
            double sigma2 = 0;
            double sigma3 = 0;
            //各系统载波波长及光速
            const double gpsLambda1 = Constant.B1;
            const double gpsLambda2 = Constant.B2;
            const double cmpLambda1 = Constant.B1_CMP;
            const double cmpLambda2 = Constant.B2_CMP;
            const double lightVelocity = Constant.C;

            int i, j;
            ////对概略坐标进行赋值
            SpatialPosition pos = PosB.Clone();

            // This local, not the field, holds the covariance during the iterations. The field is
            // set from it at the end.
            Matrix IniDPosB = new Matrix();
            int refsate = -1;
            int refsateglo = -1;
            int refsatecmp = -1;
            //观测值先验中误差
            double mergstd = 35;
            //残差平方和
            double sigmaL1 = 0;
            //加权残差平方和
            double sigmaL2 = 0;
            //有效观测数目
            int lineCount = 0;
            //被除外数目
            int errLog = 0;
            // The unknowns are the three coordinate corrections to pos.
            int solvePara = 3;//解算参数个数
            // At most 10 iterations. The loop stops early once the correction vector is shorter
            // than 0.001.
            for (int j3 = 0; j3 < 10; j3++)
            {
                sigmaL1 = 0;
                sigmaL2 = 0;
                lineCount = 0;
                errLog = 0;
                Matrix Matrix_temp_L = new Matrix(solvePara, solvePara);
                Matrix Matrix_Temp_X = new Matrix(solvePara, 1);
                Matrix Matrix_temp_X_L = new Matrix(solvePara, 1);
                ////开始解算
                for (i = 0; i < SdEpochList.Count; i++)
                {
                    SdObsData SData = SdEpochList[i];
                    int solveperiod = -1;
                    // Finds the period that contains epoch i. Epochs outside every period, or in a
                    // period with no reference satellite in any system, add nothing.
                    for (j = 0; j < SolvePeriodList.Count; j++)
                    {
                        if (i >= SolvePeriodList[j].StartIndex && i <= SolvePeriodList[j].EndIndex)
                        {
                            solveperiod = j;
                            break;
                        }
                    }
                    if (solveperiod == -1)
                    {
                        continue;
                    }
                    if (SolvePeriodList[solveperiod].RefSate == -1 && SolvePeriodList[solveperiod].RefSateGlo == -1
                        && SolvePeriodList[solveperiod].RefSateCmp == -1)
                    {
                        continue;
                    }
                    refsate = SolvePeriodList[solveperiod].RefSate;
                    refsateglo = SolvePeriodList[solveperiod].RefSateGlo;
                    refsatecmp = SolvePeriodList[solveperiod].RefSateCmp;
                    // The other satellites are those in prnForSolve except the three references.
                    // Removing -1 or an absent number leaves the list unchanged.
                    List<int> prnlistforsolve = new List<int>(SData.prnForSolve);
                    prnlistforsolve.Remove(refsate);
                    prnlistforsolve.Remove(refsateglo);
                    prnlistforsolve.Remove(refsatecmp);
                    int prncount = prnlistforsolve.Count;

                    //判断是否有GPS或GLO卫星
                    bool hasGpsPivot = false, hasGloPivot, hasCmpPivot;
                    hasGloPivot = hasCmpPivot = false;

                    //设置无几何线性化参考点
                    double[] As = new double[3];
                    double A = 0;

                    double[] Bs = new double[3];
                    double B = 0;
                    double[] CmpAs = new double[3];
                    double CmpA = 0;
                    double[] L1X_L1 = new double[3];
                    double L1L1;
                    double[] GloL1X_L1 = new double[3];
                    double GloL1L1;
                    double[] CmpL1X_L1 = new double[3];
                    double CmpL1L1;
                    // A system takes part in this epoch only if its reference satellite is
                    // present. Its model value, antenna correction and partials are computed once
                    // here.
                    if (SData.prnForSolve.Contains(refsate))
                    {
                        SData.GetPhaseModSdf(gpsRefParm, refsate, PosA, pos, out As, out A);
                        double AntiCr_ref = this.GetSdAntiCorrection(1, 0, gpsLambda1, gpsLambda2,
                            SData.AEle[refsate], SData.BEle[refsate]);
                        A -= AntiCr_ref;
                        hasGpsPivot = true;
                    }
                    if (SData.prnForSolve.Contains(refsateglo))
                    {
                        gloRefParm = 0;
                        // GLONASS wavelengths come from channel-dependent frequencies as the speed
                        // of light divided by the frequency.
                        double gloF1 = Constant.GetGloL1Fre((int)SData.channel[refsateglo]);
                        double gloF2 = Constant.GetGloL2Fre((int)SData.channel[refsateglo]);
                        SData.GetPhaseModSdf(gloRefParm, refsateglo, PosA, pos, out Bs, out B);
                        double AntiCr_refglo = this.GetSdAntiCorrection(1, 0, lightVelocity / gloF1,
                            lightVelocity / gloF2,
                            SData.AEle[refsateglo], SData.BEle[refsateglo]);

                        B -= AntiCr_refglo;
                        hasGloPivot = true;
                    }
                    if (SData.prnForSolve.Contains(refsatecmp))
                    {
                        SData.GetPhaseModSdf(cmpRefParm, refsatecmp, PosA, pos, out CmpAs, out CmpA);
                        double AntiCr_refcmp = this.GetSdAntiCorrection(1, 0, cmpLambda1, cmpLambda2,
                            SData.AEle[refsatecmp], SData.BEle[refsatecmp]);
                        CmpA -= AntiCr_refcmp;
                        hasCmpPivot = true;
                    }
                    Matrix Matrix_L = new Matrix(prncount, solvePara);
                    Matrix Matrix_L1 = new Matrix(prncount, 1);
                    Matrix Matrix_L2 = new Matrix(prncount, prncount);

                    for (j = 0; j < prncount; j++)
                    {
                        int otherprn = prnlistforsolve[j];
                        double[] L = new double[3];
                        double a;

                        ////根据测量方程确定测量方程个数
                        if (otherprn < 35 && hasGpsPivot)
                        {
                            SData.GetPhaseModSdf(gpsRefParm, otherprn, PosA, pos, out L1X_L1, out L1L1);
                            double AntiCr_other = this.GetSdAntiCorrection(1, 0, gpsLambda1, gpsLambda2,
                            SData.AEle[otherprn], SData.BEle[otherprn]);
                            L1L1 -= AntiCr_other;
                            L[0] = L1X_L1[0] - As[0];
                            L[1] = L1X_L1[1] - As[1];
                            L[2] = L1X_L1[2] - As[2];
                            // The misclosure is the between-satellite difference of observed minus
                            // modelled values, and the partials are differenced against the
                            // reference the same way.
                            a = (SData.CM[otherprn] - L1L1) - (SData.CM[refsate] - A);
                        }
                        else if (otherprn > 35 && otherprn < 67 && hasGloPivot)
                        {
                            double gloF1 = Constant.GetGloL1Fre((int)SData.channel[otherprn]);
                            double gloF2 = Constant.GetGloL2Fre((int)SData.channel[otherprn]);

                            SData.GetPhaseModSdf(gloRefParm, otherprn, PosA, pos,
                                out GloL1X_L1, out GloL1L1);
                            double AntiCr_other = this.GetSdAntiCorrection(1, 0, lightVelocity / gloF1,
                            lightVelocity / gloF2,
                            SData.AEle[otherprn], SData.BEle[otherprn]);
                            GloL1L1 -= AntiCr_other;
                            L[0] = GloL1X_L1[0] - Bs[0];
                            L[1] = GloL1X_L1[1] - Bs[1];
                            L[2] = GloL1X_L1[2] - Bs[2];
                            a = (SData.CM[otherprn] - GloL1L1) - (SData.CM[refsateglo] - B);
                        }
                        else if (otherprn > 67 && hasCmpPivot)
                        {
                            SData.GetPhaseModSdf(cmpRefParm, otherprn, PosA, pos,
                                out CmpL1X_L1, out CmpL1L1);
                            double AntiCr_other = this.GetSdAntiCorrection(1, 0, cmpLambda1, cmpLambda2,
                            SData.AEle[otherprn], SData.BEle[otherprn]);
                            CmpL1L1 -= AntiCr_other;
                            L[0] = CmpL1X_L1[0] - CmpAs[0];
                            L[1] = CmpL1X_L1[1] - CmpAs[1];
                            L[2] = CmpL1X_L1[2] - CmpAs[2];
                            a = (SData.CM[otherprn] - CmpL1L1) - (SData.CM[refsatecmp] - CmpA);
                        }
                        else
                        {
                            continue;
                        }                        

                        double minf;
                        double sf = a / mergstd;
                        double ec = Staticline.SolveConfig.GrossErrorTolerance;
                        // The robust weight uses the misclosure standardized by mergstd. For
                        // example, a=70 with mergstd 35 gives sf=2. A zero weight drops the row
                        // and counts it in errLog.
                        Matrix_L2[j, j] = 1 * Constant.CalPxishu_Yang(sf, minf = 3.0, ec);

                        if (Matrix_L2[j, j] == 0)
                        {
                            errLog = errLog + 1;
                            continue;
                        }
                        sigmaL1 += a * a;
                        sigmaL2 += a * Matrix_L2[j, j] * a;
                        Matrix_L[j, 0] = L[0];
                        Matrix_L[j, 1] = L[1];
                        Matrix_L[j, 2] = L[2];
                        Matrix_L1[j, 0] = a;
                        lineCount = lineCount + 1;
                    }
                    // Adds this epoch's contribution to the normal matrix AᵀPA, to AᵀPl and to the
                    // unweighted Aᵀl. All epochs are summed before one solve.
                    Matrix_temp_L += (Matrix_L.Transpose() * Matrix_L2 * Matrix_L);
                    Matrix_Temp_X += (Matrix_L.Transpose() * Matrix_L2 * Matrix_L1);
                    Matrix_temp_X_L += Matrix_L.Transpose() * Matrix_L1;
                }
                Matrix Q;
                try
                {
                    // A singular normal matrix, or any other exception here, makes DGPSPos fail.
                    Matrix Inv_L = Matrix_temp_L.InvertGaussJordan();
                    Q = Inv_L * Matrix_Temp_X;
                    pos.x += Q[0, 0];
                    pos.y += Q[1, 0];
                    pos.z += Q[2, 0];
                    double orderchange = System.Math.Sqrt(Q[0, 0] * Q[0, 0] + Q[1, 0] * Q[1, 0] + Q[2, 0] * Q[2, 0]);
                    // The weighted residual sum is lᵀPl minus Uᵀx over lineCount-3 degrees of
                    // freedom. For example, a value of 400 with lineCount 103 gives a unit-weight
                    // deviation of 2.
                    sigmaL2 -= (Matrix_Temp_X.Transpose() * Q)[0, 0];
                    sigmaL2 = System.Math.Sqrt(sigmaL2 / (lineCount - 3));
                    // The covariance is the inverse normal matrix times the unit-weight variance.
                    IniDPosB = Inv_L * sigmaL2 * sigmaL2;
                    // The unweighted RMS over all accepted rows becomes the next iteration's a
                    // priori deviation.
                    sigmaL1 -= (Matrix_temp_X_L.Transpose() * Q)[0, 0];
                    sigmaL1 = System.Math.Sqrt(sigmaL1 / lineCount);
                    mergstd = sigmaL1;
                    if (orderchange < 0.001)
                    {
                        break;
                    }
                }
                catch (System.Exception e)
                {
                    return false;
                }
            }
            // Uses the last iteration's unit-weight deviation. For example, PsStd 0.5 gives
            // sigma2=1, so a deviation of 2 gives sigma3=4 and passes, while 4 gives 16 and fails.
            sigma2 = Staticline.SolveConfig.PsStd * 2;
            sigma3 = sigmaL2 * sigmaL2 / (sigma2 * sigma2);

            if (sigma3 > 10)
            {
                return false;
            }

            this.ApxPosB = pos.Clone();
            this.IniDPosB = new Matrix(IniDPosB);
            PosB = pos.Clone();

            // The stored covariance is divided by the variance ratio sigma3.
            this.IniDPosB *= 1 / sigma3;

            return true;
        }

        /// <summary>
        /// 当用户选择自动模式时选择解算模式
        /// </summary>
        public void SelectSolveMode()
        {
            // The configuration is overwritten to LL when the mode is not L1 and either header has
            // GPSObsType[5] equal to 0. The change persists in the line's configuration.
            if (Staticline.SolveConfig.SloveMode != StaticSloveMode.L1)
            {
                if (Staticline.RefObsfile.OFileHeader.GPSObsType[5] == 0 || Staticline.MovObsfile.OFileHeader.GPSObsType[5] == 0)
                {
                    this.Staticline.SolveConfig.SloveMode = StaticSloveMode.LL;
                }
            }
            // LL chooses L1 when the line is shorter than LcModeDistance or either header lacks
            // that slot, and IF otherwise. For example, with a limit of 15000, an 8000 line uses
            // L1.
            if (this.Staticline.SolveConfig.SloveMode == StaticSloveMode.LL)
            {
                if (this.Staticline.LineLength < this.Staticline.SolveConfig.LcModeDistance)
                    this.SolvModeSelected = StaticSloveMode.L1;
                else
                {
                    if (Staticline.RefObsfile.OFileHeader.GPSObsType[5] == 0 || Staticline.MovObsfile.OFileHeader.GPSObsType[5] == 0)
                    {
                        this.SolvModeSelected = StaticSloveMode.L1;
                    }
                    else
                    {
                        this.SolvModeSelected = StaticSloveMode.IF;
                    }
                }
            }
            else
            {
                // Any other configured mode is used unchanged.
                SolvModeSelected = this.Staticline.SolveConfig.SloveMode;
            }
            // The chosen mode is also recorded in the result manager.
            Staticline.SolveResultManage.SolveMode = SolvModeSelected;
        }

        private void GetIniObsDatas()
        {
            // With mismatched counts, for example before GetComData has filled the lists, nothing
            // is restored and no error is reported.
            if (IniL1List.Count != SdEpochList.Count)
            {
                return;
            }
            for (int i = 0; i < IniL1List.Count; i++)
            {
                // Copies element by element into the existing arrays, using the L1 length as the
                // bound for both L1 and L2.
                for (int j = 0; j < IniL1List[i].Length; j++)
                {
                    SdEpochList[i].L1[j] = this.IniL1List[i][j];
                    SdEpochList[i].L2[j] = this.IniL2List[i][j];
                }
            }
        }
    }
}
