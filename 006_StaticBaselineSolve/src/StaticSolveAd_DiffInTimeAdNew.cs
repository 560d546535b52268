/*
 * Solves a static GNSS baseline between a reference station (A) and a rover station (B), and
 * writes the rover position it derives back to B's station record. There are two entry points.
 * SolveStaticLine runs the in-class pipeline through SolveOnce: observation prep, session split,
 * reference satellite choice, triple difference, cycle slips, then float and fixed solutions.
 * SolveStaticLineEx feeds antenna, configuration, ionosphere, ephemeris and common-epoch data into
 * the SBLProcess solver, runs it, and stores the results through SaveQUADATIABlCoreSol. In auto
 * mode, both entry points re-solve while the result is not eligible, each time excluding the one
 * or two satellites with the largest residual RMS, for up to four extra passes. Both first load
 * the broadcast ephemeris into static satellite stores, so that state is shared by every baseline
 * solved in the process.
 */
using QUADATIA.CoordLib;
using GPSData;
using System;
using System.Collections.Generic;
using Algorithm;
using Position;
using PostProcess;

namespace StaticBaselineSolve
{
    public partial class StaticSolveAd_DiffInTimeAdNew
    {
        #region 变量

        //基线数据类
        public StaticLine Staticline;

        //观测站A点非静态成员
        private SpatialPosition PosA = new SpatialPosition();  //A点站心坐标

        /// <summary>
        /// Recreated from the rover station's WGS position at the start of each solve and again in
        /// each SolveOnce pass. It is then written back to the station as the solved rover
        /// position.
        /// </summary>
        private SpatialPosition PosB = new SpatialPosition();   //B点站心坐标

        //单差数据
        private List<SdObsData> SdEpochList = new List<SdObsData>();

        //时段列表
        private List<StaticSolvePeriod> SolvePeriodList = new List<StaticSolvePeriod>();

        //固定解配置
        private StaticSloveMode SolvModeSelected;

        //模糊度固定列表 (使用解模糊度前，要转铺为单差数据!!!)
        private List<AmbiguityParm> AmbiguityList = new List<AmbiguityParm>();

        //快速模式
        private bool isQuickMode = false;

        //近似坐标
        private SpatialPosition ApxPosB = null;

        //求浮点解初始值
        private Matrix IniDPosB = null;

        /// <summary>
        /// 输出信息
        /// </summary>
        public bool isOutPutMsgOrStep = true;

        //总的步数
        private int TotalStep = 0;

        /// <summary>
        /// 卫星初始化求载波模糊度初始化
        /// </summary>
        private List<double[]> IniL1List = new List<double[]>();
        private List<double[]> IniL2List = new List<double[]>();

        /// <summary>
        /// 存放要排出的卫星
        /// </summary>
        private List<int> solveDeletePrnlist = new List<int>();

        private int GloExFlag = 0;

        private long relatedGloFdcom = 0L;

        private long relatedGloFd2 = 0L;

        #endregion

        #region 构造函数

        /// <summary>
        /// Only stores the baseline. All positions, ephemerides and solve settings are loaded later
        /// by the solve methods, so one instance can be solved more than once.
        /// </summary>
        public StaticSolveAd_DiffInTimeAdNew(StaticLine staticline)
        {
            // Every later step reads this baseline: its observation files, stations, solve
            // configuration and result manager.
            this.Staticline = staticline;
        }
        #endregion

        #region 方法

        #region 解算

        #region 基础解算

        /// <summary>
        /// 解算基线
        /// </summary>
        /// <param name="isQuickMode">快速模式与否</param>
        public void SolveStaticLine(bool isQuickMode, List<EpochObserv> AObsList, List<EpochObserv> BObsList)
        {
            // Entry point for the in-class pipeline. The start message and step 0 go out before
            // any data is touched, so a failure later on is still reported under this line's name.
            OutPutMessage(Properties.Resources.strStartProcessingBaseline + "  " + Staticline.LineName, ProInfoType.Normal);
            // Stored in the field because SolveOnce uses it to decide whether to run DGPSPos first
            // and to pass quick mode to ambiguity fixing.
            this.isQuickMode = isQuickMode;
            // Exclusions from an earlier solve of this baseline must not carry over. Only the
            // retry loop below adds PRNs.
            solveDeletePrnlist.Clear();
            // Stays false on every early return, so a failed solve never looks correct. It is set
            // to true only at the very end.
            Staticline.SolveResultManage.IsSolveCorrect = false;

            // Sets SolvModeSelected, which both the step count and SolveOnce's branch depend on.
            SelectSolveMode();

            //解算的总步数
            TotalStep = 7;

            // The SDFixed path in SolveOnce runs Lw float/fixed and then Lc float/fixed, which
            // needs two more progress steps (5 to 8 plus the final one) than the single-frequency
            // path.
            if (SolvModeSelected == StaticSloveMode.SDFixed)
            {
                TotalStep = 9;
            }

            // Progress reporting uses the index against TotalStep. For example, with SDFixed, step
            // 3 of 9 is the triple-difference stage.
            OutPutSolveStep(0, TotalStep, Properties.Resources.strStartProcessingBaseline);


            //重置广播星历
            SetTrueBrodEphData();

            // Ionosphere and troposphere parameters have to be in place before any observation
            // processing that SolveOnce starts.
            SetTrueIonAndTropParms();

            // Both positions are copied from the station records, so later changes to PosA and
            // PosB do not alter the stations until the explicit update at the end.
            PosA = new SpatialPosition(Staticline.RefObsfile.ObsStation.WGSSpatialPosition);

            // Rover starting position. SolveOnce resets it from the same source on every pass.
            PosB = new SpatialPosition(Staticline.MovObsfile.ObsStation.WGSSpatialPosition);

            //检查A点的近似坐标与测站坐标是否差的较多
            if (SpatialPosition.Distance(PosA, Staticline.RefObsfile.OFileHeader.ApproxPos) > 120.0)
            {
                // Only a warning: the solve continues with the station coordinate rather than the
                // file header's approximate position. The trigger is a gap of more than 120 m.
                OutPutMessage(Staticline.RefObsfile.ObsStationName + "  " + Properties.Resources.strStIniPosError, ProInfoType.Warn);
            }

            //获取公共卫星
            if (!GetComData(AObsList, BObsList))
            {
                // Without enough common epochs between A and B there is nothing to difference, so
                // the solve stops with IsSolveCorrect still false.
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strFewComEpochData, ProInfoType.Error);
                return;
            }
            string strCheckMsg = "";
            // First full pass. If it fails, SolveOnce has already reported the reason, so this
            // method just returns.
            if (!SolveOnce(out strCheckMsg))
            {
                return;
            }

            /// 多次解算
            int repeat = 0;
            // Mode 1 enables automatic re-solving. Each pass excludes the worst satellites, up to
            // four times.
            if (Staticline.SolveConfig.AutoProcessMode == 1)
            {
                // Each iteration reads the newest result's residuals. If that result is neither a
                // float nor a fixed type, reslist stays null and the loop ends.
                while (!Staticline.SolveResultManage.IsEligible && repeat < 4)
                {
                    StaticSloveBaseResult result = Staticline.SolveResultManage.GetLastResult();

                    ResidualList reslist = null;

                    if (result is StaticSloveFloatResult)
                    {
                        reslist = (result as StaticSloveFloatResult).Reslist;
                    }
                    else if (result is StaticSloveFixedResult)
                    {
                        reslist = (result as StaticSloveFixedResult).Reslist;
                    }

                    if (reslist != null)
                    {
                        //太少
                        if (reslist.ResDatas.Count < 6)
                        {
                            // With fewer than 6 satellites in the residual list, dropping one
                            // would leave too little geometry, so retrying stops.
                            break;
                        }
                        else
                        {
                            double resvalueA = 0.0;
                            double resvalueB = 0.0;
                            // This finds the largest and second-largest ComResRms among PRNs not
                            // yet excluded, in one pass. For example, with RMS 0.02 (PRN 3), 0.05
                            // (PRN 7) and 0.04 (PRN 12): PRN 3 becomes first. PRN 7 then pushes 3
                            // down to second. PRN 12 beats 0.02 and replaces it, giving A = 7 and
                            // B = 12.
                            int VvPrnA = 0;
                            int VvPrnB = 0;
                            foreach (int curprn in reslist.ResDatas.Keys)
                            {
                                if (solveDeletePrnlist.Contains(curprn)) { continue; }
                                if (reslist.ResDatas[curprn].ComResRms > resvalueA)
                                {
                                    // When a new maximum is found, the old maximum moves into
                                    // second place before being overwritten, so the runner-up is
                                    // kept.
                                    VvPrnB = VvPrnA;
                                    resvalueB = resvalueA;
                                    resvalueA = reslist.ResDatas[curprn].ComResRms;
                                    VvPrnA = curprn;
                                }
                                else if (reslist.ResDatas[curprn].ComResRms > resvalueB)
                                {
                                    resvalueB = reslist.ResDatas[curprn].ComResRms;
                                    VvPrnB = curprn;
                                }
                            }
                            // The count includes all PRNs in the residual list, excluded or not.
                            // With more than 8, the two worst are excluded in this pass. Otherwise
                            // only the worst is.
                            if (reslist.ResDatas.Count > 8)
                            {
                                if (!solveDeletePrnlist.Contains(VvPrnA))
                                {
                                    solveDeletePrnlist.Add(VvPrnA);
                                }
                                if (!solveDeletePrnlist.Contains(VvPrnB))
                                {
                                    solveDeletePrnlist.Add(VvPrnB);
                                }
                            }
                            else
                            {
                                if (!solveDeletePrnlist.Contains(VvPrnA))
                                {
                                    solveDeletePrnlist.Add(VvPrnA);
                                }
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                    // Re-solves with the grown exclusion list. Any failure aborts the whole
                    // baseline without restoring earlier results.
                    if (!SolveOnce(out strCheckMsg))
                    {
                        return;
                    }
                    repeat++;
                }
                // If four retries still do not give an eligible result, exclusions are dropped and
                // the baseline is solved once more with all satellites. The reported result is
                // then that full-satellite solve.
                if (!Staticline.SolveResultManage.IsEligible)
                {
                    if (solveDeletePrnlist.Count > 0)
                    {
                        solveDeletePrnlist.Clear();
                        if (!SolveOnce(out strCheckMsg))
                        {
                            return;
                        }
                        repeat++;
                    }
                }
            }

            //状态
            if (Staticline.SolveResultManage.IsEligible)
            {
                // Eligible results are logged as normal and non-eligible ones as a warning. Either
                // way, the solve counts as completed below.
                OutPutMessage(strCheckMsg, ProInfoType.Normal);
            }
            else
            {
                OutPutMessage(strCheckMsg, ProInfoType.Warn);
            }

            Staticline.SolveResultManage.IsSolveCorrect = true;

            // The rover station gets PosB as a new position sourced from this baseline. The
            // returned index makes that entry the station's current position.
            int PosIndex = Staticline.MovObsfile.ObsStation.UpdateOneStationPosition(StationPosSourceType.BaselineSolve, Staticline.LineName, PosB);

            Staticline.MovObsfile.ObsStation.PosIndex = PosIndex;

            // Marks the rover station status after a completed baseline solve.
            Staticline.MovObsfile.ObsStation.Status = -1;
        }

        /// <summary>
        /// Same outer flow as SolveStaticLine, but the numerical solve is delegated to the
        /// SBLProcess solver. The order of input calls matters: the process is created first, then
        /// it receives antenna, configuration, ionosphere, ephemeris, observation and track data,
        /// and only then is StartProcess called.
        /// </summary>
        public void SolveStaticLineEx(bool isQuickMode, List<EpochObserv> AObsList, List<EpochObserv> BObsList)
        {
            OutPutMessage(Properties.Resources.strStartProcessingBaseline + "  " + Staticline.LineName, ProInfoType.Normal);
            this.isQuickMode = isQuickMode;
            solveDeletePrnlist.Clear();
            Staticline.SolveResultManage.IsSolveCorrect = false;

            //解算的总步数
            TotalStep = 7;

            // This path always reports against 7 steps. It does not call SelectSolveMode, because
            // the solve mode goes to the solver through the configuration.
            OutPutSolveStep(0, TotalStep, Properties.Resources.strStartProcessingBaseline);


            SetTrueBrodEphData();

            SetTrueIonAndTropParms();

            PosA = new SpatialPosition(Staticline.RefObsfile.ObsStation.WGSSpatialPosition);

            PosB = new SpatialPosition(Staticline.MovObsfile.ObsStation.WGSSpatialPosition);

            //检查A点的近似坐标与测站坐标是否差的较多
            if (SpatialPosition.Distance(PosA, Staticline.RefObsfile.OFileHeader.ApproxPos) > 120.0)
            {
                OutPutMessage(Staticline.RefObsfile.ObsStationName + "  " + Properties.Resources.strStIniPosError, ProInfoType.Warn);
            }

            // Creates the solver instance. The failure paths after StartProcess call DiposeProcess
            // before returning.
            SBLProcess.CreateBLProcess();
            ObsFileHeader refObsHeader = Staticline.RefObsfile.OFileHeader;
            ObsFileHeader movObsHeader = Staticline.MovObsfile.OFileHeader;
            // Approximate coordinates for both stations, as ECEF x, y, z arrays, taken from the
            // station records.
            double[] movApx = new double[3] { PosB.x, PosB.y, PosB.z };
            double[] refApx = new double[3] { PosA.x, PosA.y, PosA.z };
            double[] movBiasApc = new double[3];
            double[] movBiasApc2 = new double[3];
            double[] refBiasApc = new double[3];
            double[] refBiasApc2 = new double[3];
            double movAphHeight = 0;
            double refAphHeight = 0;
            // If the header carries antenna model data, the first B_N entry gives the
            // north/east/up phase center offset for the first frequency. A second entry, if
            // present, gives the second frequency's offset; without one, that array stays at
            // zeros.
            if (movObsHeader.ant.isHaveAntaData)
            {
                movBiasApc[0] = movObsHeader.ant.B_N[0].biasN;
                movBiasApc[1] = movObsHeader.ant.B_N[0].biasE;
                movBiasApc[2] = movObsHeader.ant.B_N[0].biasU;
                if (movObsHeader.ant.B_N.Length > 1)
                {
                    movBiasApc2[0] = movObsHeader.ant.B_N[1].biasN;
                    movBiasApc2[1] = movObsHeader.ant.B_N[1].biasE;
                    movBiasApc2[2] = movObsHeader.ant.B_N[1].biasU;
                }
                movAphHeight = movObsHeader.trueAntiHeight;
            }
            else
            {
                // Without antenna data, the height type and measured antenna height are converted
                // into a true height and both frequency offsets by the rover object.
                movObsHeader.rover.GetTruePRPHigh_inv(movObsHeader.AntHType, movObsHeader.trueAntiHeight, ref movAphHeight, ref movBiasApc, ref movBiasApc2);
            }
            if (refObsHeader.ant.isHaveAntaData)
            {
                refBiasApc[0] = refObsHeader.ant.B_N[0].biasN;
                refBiasApc[1] = refObsHeader.ant.B_N[0].biasE;
                refBiasApc[2] = refObsHeader.ant.B_N[0].biasU;
                if (refObsHeader.ant.B_N.Length > 1)
                {
                    refBiasApc2[0] = refObsHeader.ant.B_N[1].biasN;
                    refBiasApc2[1] = refObsHeader.ant.B_N[1].biasE;
                    refBiasApc2[2] = refObsHeader.ant.B_N[1].biasU;
                }
                refAphHeight = refObsHeader.trueAntiHeight;
            }
            else
            {
                refObsHeader.rover.GetTruePRPHigh_inv(refObsHeader.AntHType, refObsHeader.trueAntiHeight, ref refAphHeight, ref refBiasApc, ref refBiasApc2);
            }
            // Rover values come before reference values in this call.
            SBLProcess.InputAntCorrData(movApx, movBiasApc, movBiasApc2, movAphHeight, refApx, refBiasApc, refBiasApc2, refAphHeight);
            StaticSloveConfig config = Staticline.SolveConfig;
            GPStime ps = new GPStime(config.PStartTime);
            GPStime pe = new GPStime(config.PEndTime);
            // Only the first four entries of UsedSystem are passed to the solver as the per-system
            // enable flags.
            int[] usedSystems = new int[] { config.UsedSystem[0], config.UsedSystem[1], config.UsedSystem[2], config.UsedSystem[3] };
            // The BDS frequency choice depends on what both observation lists contain. Galileo
            // always uses the fixed value 2 here.
            int cmpfreq = ChooseCmpFreq(AObsList, BObsList);
            int galfreq = 2;
            // All thresholds, troposphere settings and the processing window (as GPS week and
            // seconds of week) go to the solver in one call.
            SBLProcess.InputSolveConfig((int)config.SloveMode, config.eleLimit, config.SloveEpochGap, config.MinSloveEpoch,
                config.LcModeDistance, config.L1FixedDistance, config.OrbitType, usedSystems, config.GrossErrorTolerance,
                config.Cyclelimit, config.MinRatio, config.SingleX2CheckCoef, config.DoubleX2CheckCoef,
                config.PsStd, config.PhaseStd, config.PeriodTime, (int)config.TroptypeUsed, config.Trop_PS, config.Trop_TS, config.Trop_HS,
                config.AutoProcessMode, ps.Week, ps.Second, pe.Week, pe.Second, 1, galfreq, 1, cmpfreq, config.RefSate, config.BDSRefSate);
            // Ionosphere coefficients come from the reference header if it has them, otherwise
            // from the rover header. If neither has them, the solver is given none.
            if (Staticline.RefObsfile.OFileHeader.IsHaveIonParameters)
            {
                SBLProcess.InputIonCorrData(Staticline.RefObsfile.OFileHeader.IonoAlpha, Staticline.RefObsfile.OFileHeader.IonoBeta);
            }
            else if (Staticline.MovObsfile.OFileHeader.IsHaveIonParameters)
            {
                SBLProcess.InputIonCorrData(Staticline.MovObsfile.OFileHeader.IonoAlpha, Staticline.MovObsfile.OFileHeader.IonoBeta);
            }
            string strmsg = "";
            // A return of 0 means the ephemeris for the chosen orbit type could not be loaded.
            // strmsg then holds the reason.
            if (SBLProcess.InputEphemerisInfo(config.OrbitType, ref strmsg) == 0)
            {
                OutPutMessage(strmsg, ProInfoType.Error);
                return;
            }

            //获取公共卫星
            if (!GetComDataEx(AObsList, BObsList, cmpfreq, galfreq))
            {
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strFewComEpochData, ProInfoType.Error);
                return;
            }

            //输入轨道
            SBLProcess.InputSatTrackListInfo(this.Staticline);
            int sloveResultBit = 0;
            // sloveResultBit tells SaveSol which results the solver produced, as float and/or
            // fixed. The return value is 0 on failure.
            int boolIsSolve = SBLProcess.StartProcess(ref sloveResultBit);
            //result分为浮点解与固定解
            strmsg = "";
            // Results are saved into Staticline before the failure check. On failure, SaveSol's
            // message is then extended and reported as an error.
            int resultBit = PostProcess.SaveQUADATIABlCoreSol.SaveSol(sloveResultBit, ref Staticline, PosA, ref strmsg);
            if (boolIsSolve == 0)
            {
                strmsg += Properties.Resources.strNextStepThowException;
                OutPutMessage(strmsg, ProInfoType.Error);
                SBLProcess.DiposeProcess();
                return;
            }
            string strCheckMsg = "";
            // The eligibility check decides whether a second run with per-session reference
            // satellites is needed.
            Staticline.CheckSolveResult(ref strCheckMsg);
            if (!Staticline.SolveResultManage.IsEligible)
            {
                // The sessions recorded by the save step are used to pick a reference satellite
                // for each session. The old per-session choices are cleared before the new list is
                // input, so the rerun uses only these.
                SolvePeriodList = PostProcess.SaveQUADATIABlCoreSol.GetProcessPeriodList();
                List<ProcessPeriodRefsat> RefsatList = new List<ProcessPeriodRefsat>();
                SBLProcess.SetProcessPeriodRefsat(SolvePeriodList, ref RefsatList);
                SBLProcess.ClearProcessPeriodRefsat();
                SBLProcess.InputProcessPeriodRefsat(RefsatList);
                boolIsSolve = SBLProcess.StartProcess(ref sloveResultBit);
                //result分为浮点解与固定解
                strmsg = "";
                resultBit = PostProcess.SaveQUADATIABlCoreSol.SaveSol(sloveResultBit, ref Staticline, PosA, ref strmsg);
                if (boolIsSolve == 0)
                {
                    strmsg += Properties.Resources.strNextStepThowException;
                    OutPutMessage(strmsg, ProInfoType.Error);
                    SBLProcess.DiposeProcess();
                    return;
                }

            }
            // resultBit is 0 when the last save failed, in which case there is no usable result to
            // check.
            if (resultBit == 0)
            {
                OutPutMessage(strmsg, ProInfoType.Error);
                SBLProcess.DiposeProcess();
                return;
            }


            //检查结果
            strCheckMsg = "";
            // Re-checks so eligibility reflects the latest run, which may be the per-session
            // rerun.
            Staticline.CheckSolveResult(ref strCheckMsg);

            //状态
            /// 多次解算
            int repeat = 0;
            if (Staticline.SolveConfig.AutoProcessMode == 1)
            {
                while (!Staticline.SolveResultManage.IsEligible && repeat < 4)
                {
                    // Unlike the in-class loop, this reads the last float result to pick
                    // satellites to exclude.
                    StaticSloveBaseResult result = Staticline.SolveResultManage.GetLastFloatResult();

                    ResidualList reslist = null;

                    if (result is StaticSloveFloatResult)
                    {
                        reslist = (result as StaticSloveFloatResult).Reslist;
                    }
                    else if (result is StaticSloveFixedResult)
                    {
                        reslist = (result as StaticSloveFixedResult).Reslist;
                    }

                    if (reslist != null)
                    {
                        //太少
                        if (reslist.ResDatas.Count < 6)
                        {
                            break;
                        }
                        else
                        {
                            double resvalueA = 0.0;
                            double resvalueB = 0.0;
                            int VvPrnA = 0;
                            int VvPrnB = 0;
                            foreach (int curprn in reslist.ResDatas.Keys)
                            {
                                if (solveDeletePrnlist.Contains(curprn)) { continue; }
                                if (reslist.ResDatas[curprn].ComResRms > resvalueA)
                                {
                                    VvPrnB = VvPrnA;
                                    resvalueB = resvalueA;
                                    resvalueA = reslist.ResDatas[curprn].ComResRms;
                                    VvPrnA = curprn;
                                }
                                else if (reslist.ResDatas[curprn].ComResRms > resvalueB)
                                {
                                    resvalueB = reslist.ResDatas[curprn].ComResRms;
                                    VvPrnB = curprn;
                                }
                            }
                            if (reslist.ResDatas.Count > 8)
                            {
                                if (!solveDeletePrnlist.Contains(VvPrnA))
                                {
                                    solveDeletePrnlist.Add(VvPrnA);
                                }
                                if (!solveDeletePrnlist.Contains(VvPrnB))
                                {
                                    solveDeletePrnlist.Add(VvPrnB);
                                }
                            }
                            else
                            {
                                if (!solveDeletePrnlist.Contains(VvPrnA))
                                {
                                    solveDeletePrnlist.Add(VvPrnA);
                                }
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                    // The full exclusion list, which grows every pass, is handed to the solver
                    // before each rerun.
                    SBLProcess.InputDelSatList(solveDeletePrnlist);
                    boolIsSolve = SBLProcess.StartProcess(ref sloveResultBit);
                    //result分为浮点解与固定解
                    resultBit = PostProcess.SaveQUADATIABlCoreSol.SaveSol(sloveResultBit, ref Staticline, PosA, ref strmsg);
                    if (boolIsSolve == 0)
                    {
                        strmsg += Properties.Resources.strNextStepThowException;
                        OutPutMessage(strmsg, ProInfoType.Error);
                        SBLProcess.DiposeProcess();
                        return;
                    }
                    if (resultBit == 0)
                    {
                        OutPutMessage(strmsg, ProInfoType.Error);
                        SBLProcess.DiposeProcess();
                        return;
                    }
                    Staticline.CheckSolveResult(ref strCheckMsg);
                    repeat++;
                }
            }
            // The solver is released once all runs are done, before the results are read back.
            SBLProcess.DiposeProcess();
            if (Staticline.SolveResultManage.IsEligible)
            {
                OutPutMessage(strCheckMsg, ProInfoType.Normal);
            }
            else
            {
                // On a non-eligible result, both the solver and save messages and the check
                // message are reported as warnings.
                OutPutMessage(strmsg, ProInfoType.Warn);
                OutPutMessage(strCheckMsg, ProInfoType.Warn);
            }

            Staticline.SolveResultManage.IsSolveCorrect = true;
            StaticSloveBaseResult lastResult = Staticline.SolveResultManage.GetLastResult();
            // The rover position is the reference position plus the last result's ECEF baseline
            // vector. For example, PosA.x = 1000.0 and DX = 25.5 give PosB.x = 1025.5.
            PosB.x = PosA.x + lastResult.DX;
            PosB.y = PosA.y + lastResult.DY;
            PosB.z = PosA.z + lastResult.DZ;
            // Each stored result, float or fixed, gets its own azimuth computed from its own
            // vector.
            for (int i = 0; i < Staticline.SolveResultManage.StaticResultList.Count; i++)
            {
                Staticline.SolveResultManage.StaticResultList[i].BLAzimuth = GetAzimuth(Staticline.SolveResultManage.StaticResultList[i]);
            }
            int PosIndex = Staticline.MovObsfile.ObsStation.UpdateOneStationPosition(StationPosSourceType.BaselineSolve, Staticline.LineName, PosB);

            Staticline.MovObsfile.ObsStation.PosIndex = PosIndex;

            Staticline.MovObsfile.ObsStation.Status = -1;
        }
        //计算b.n-a.n方位角度
        private double CalAzimuth(double deltn, double delte)
        {

            // Returns the azimuth in radians, clockwise from north, in the range [0, 2π). The
            // inputs are north and east differences from A to B.
            double rms_a = deltn;
            double rms_e = delte;
            double azimuth = 0.0;
            double MIN_VALS = 1.0E-12;
            // Differences below 1e-6 in length are treated as zero, and azimuth 0 is returned
            // instead of a value driven by noise.
            if (rms_a * rms_a + rms_e * rms_e < MIN_VALS)
                azimuth = 0.0;
            else
                // NOTE:arctg(x/y)
                azimuth = System.Math.Atan2(rms_e, rms_a);
            // Atan2 returns values in (-π, π]. Adding 2π maps west-pointing vectors into range;
            // for example, n = 0 and e = -1 give -π/2, which becomes 3π/2 (270°).
            if (azimuth < 0.0) azimuth += 2.0 * System.Math.PI;
            return azimuth;
        }
        //计算结果中的基线方位
        private double GetAzimuth(StaticSloveBaseResult BaselineResult)
        {
            //B点的空间位置
            SpatialPosition Apos = new SpatialPosition();
            // Despite the name, Apos is B's position: A plus this result's baseline vector. Each
            // result is therefore measured from the same fixed reference point.
            Apos.x = PosA.x + BaselineResult.DX;
            Apos.y = PosA.y + BaselineResult.DY;
            Apos.z = PosA.z + BaselineResult.DZ;

            PlanePosition PosBase = new PlanePosition();    //A点大地经纬度

            PlanePosition Pos = new PlanePosition();   //B点大地经纬度

            // Both ends are converted to geodetic latitude, longitude and height. They are then
            // projected to plane north/east/up using the project's datum and parameters, so the
            // azimuth is measured in that plane.
            GeoPosition geoBase = PosA.ConvertToGeoPosition();  //世界标准椭球坐标
            GeoPosition geoB = Apos.ConvertToGeoPosition();

            //将世界标准坐标转换成大地坐标
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, geoBase.b, geoBase.l, geoBase.h, ref PosBase.n, ref PosBase.e, ref PosBase.u);
            QUADATIA.CoordLib.Coord.BLHtoxyh(Staticline.ProDoc.ProInfo.myDatumPar, Staticline.ProDoc.ProInfo.myTempPar, geoB.b, geoB.l, geoB.h, ref Pos.n, ref Pos.e, ref Pos.u);

            //计算大地坐标的XYZ偏差
            double DltN = Pos.n - PosBase.n;
            double DltE = Pos.e - PosBase.e;
            double DltU = Pos.u - PosBase.u;
            //求方位角
            double azimuth = CalAzimuth(DltN, DltE);

            return azimuth;
        }
        /// <summary>
        /// 解算
        /// </summary>
        /// <returns></returns>
        public bool SolveOnce(out string strCheckMsg)
        {
            // One complete pass of the in-class pipeline. Each step depends on the one before it,
            // so any step's failure reports an error and returns false.
            strCheckMsg = "";
            // The rover position is reset from the station on every pass, so a retry does not
            // start from a previous pass's estimate.
            PosB = new SpatialPosition(Staticline.MovObsfile.ObsStation.WGSSpatialPosition);

            // Results from an earlier pass are cleared. After this pass, the last result in the
            // list is the one this pass produced.
            Staticline.SolveResultManage.StaticResultList.Clear();

            //获取观测数据
            GetIniObsDatas();
            OutPutSolveStep(1, TotalStep, Properties.Resources.strStartSpllitSolvePeriod);

            //按时段分割 设置是否挑选验后残差
            if (!SplitSolvePeriod())
            {
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strSplitSessionFailed, ProInfoType.Error);
                return false;
            }
            OutPutSolveStep(2, TotalStep, Properties.Resources.strSelectingReferenceSatellite);
            //获取参考卫星
            if (!SelectRefSateAndPreProcess())
            {
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strSelectingReferenceSatellite, ProInfoType.Error);
                return false;
            }

            //获得DGPS解
            if (isQuickMode)
            {
                if (!DGPSPos())
                {
                    OutPutMessage(Properties.Resources.strSolveFailed, ProInfoType.Error);
                    return false;
                }
            }
            OutPutSolveStep(3, TotalStep, Properties.Resources.strProcessing + Properties.Resources.strTriple);
            // Times the triple-difference stage and writes the elapsed millisecond component to
            // the console.
            System.Diagnostics.Stopwatch sp2 = new System.Diagnostics.Stopwatch();
            sp2.Start();
            //获得三差固定解
            if (!iTripSolve())
            {
                OutPutMessage(Properties.Resources.strSolveFailed + Properties.Resources.strTriple, ProInfoType.Error);
                return false;
            }
            sp2.Stop();
            System.Console.WriteLine(sp2.Elapsed.Milliseconds.ToString());
            OutPutSolveStep(4, TotalStep, Properties.Resources.strDetectingSlips);
            // Cleared before slip handling so ambiguity entries from a previous pass cannot mix
            // with this one.
            AmbiguityList.Clear();

            //生成GPS与GLO周跳
            iFixGLOSlips();
            iFixSlips();
            iFixGLOSdRefAmb();
            //解浮点解
            if (SolvModeSelected == StaticSloveMode.SDFixed)
            {
                OutPutSolveStep(5, TotalStep, Properties.Resources.strProcessing + "Lw" + Properties.Resources.strFloat);
                if (!iFloatSolveAD(StaticSloveMode.LwFixed))
                {
                    OutPutMessage(Properties.Resources.strSolveFailed + "Lw" + Properties.Resources.strFloat, ProInfoType.Error);
                    return false;
                }

                OutPutSolveStep(6, TotalStep, Properties.Resources.strProcessing + "Lw" + Properties.Resources.strFixed);
                //解Lw模糊度
                StaticSloveFixedResult resresult;
                if (!iSolveAmbiguity(isQuickMode, StaticSloveMode.LwFixed, out resresult))
                {
                    OutPutMessage(Properties.Resources.strSolveFailed + "Lw" + Properties.Resources.strAmbiguityFixFailed, ProInfoType.Error);
                    return false;
                }

                //Lw固定解
                if (!iFixSolve(StaticSloveMode.LwFixed, ref resresult))
                {
                    OutPutMessage(Properties.Resources.strSolveFailed + "Lw" + Properties.Resources.strFixed, ProInfoType.Error);
                    return false;
                }

                //判断Lw固定解质量
                if (resresult.Ratio > Staticline.SolveConfig.MinRatio)
                {

                    OutPutSolveStep(7, TotalStep, Properties.Resources.strProcessing + "Lc" + Properties.Resources.strFloat);
                    //解Lc浮点解
                    if (!iFloatSolveAD(StaticSloveMode.SDFixed))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + "Lc" + Properties.Resources.strFloat, ProInfoType.Error);
                        return false;
                    }
                    OutPutSolveStep(8, TotalStep, Properties.Resources.strProcessing + "Lc" + Properties.Resources.strFixed);
                    //解Lc模糊度
                    StaticSloveFixedResult wideresult;
                    if (!iSolveAmbiguity(isQuickMode, StaticSloveMode.SDFixed, out wideresult))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + "Lc" + Properties.Resources.strAmbiguityFixFailed, ProInfoType.Error);
                        return false;
                    }

                    //Lc固定解
                    if (!iFixSolve(StaticSloveMode.SDFixed, ref wideresult))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + "Lc" + Properties.Resources.strFixed, ProInfoType.Error);
                        return false;
                    }
                }
                // Reports completion as step TotalStep of TotalStep, whichever branch ran.
                OutPutSolveStep(TotalStep, TotalStep, Properties.Resources.strSolveFinished);
            }
            else
            {
                OutPutSolveStep(5, TotalStep, Properties.Resources.strProcessing + SolvModeSelected.ToString() + Properties.Resources.strFloat);
                // LcFixed uses iFloatSolve. Every other non-SDFixed mode uses iFloatSolveAD.
                if (SolvModeSelected == StaticSloveMode.LcFixed)
                {
                    if (!iFloatSolve(SolvModeSelected))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + SolvModeSelected.ToString() + Properties.Resources.strFloat, ProInfoType.Error);
                        return false;
                    }
                }
                else
                {
                    if (!iFloatSolveAD(SolvModeSelected))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + SolvModeSelected.ToString() + Properties.Resources.strFloat, ProInfoType.Error);
                        return false;
                    }
                }
                OutPutSolveStep(6, TotalStep, Properties.Resources.strProcessing + SolvModeSelected.ToString() + Properties.Resources.strFixed);
                //按设定解浮点模糊度度
                if (!((SolvModeSelected == StaticSloveMode.L1Fixed || SolvModeSelected == StaticSloveMode.L2Fixed) && Staticline.LineLength >= Staticline.SolveConfig.L1FixedDistance))
                {
                    StaticSloveFixedResult resresult;
                    if (!iSolveAmbiguity(isQuickMode, SolvModeSelected, out resresult))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + SolvModeSelected.ToString() + Properties.Resources.strAmbiguityFixFailed, ProInfoType.Error);
                        return false;
                    }

                    //固定解
                    if (!iFixSolve(SolvModeSelected, ref resresult))
                    {
                        OutPutMessage(Properties.Resources.strSolveFailed + SolvModeSelected.ToString() + Properties.Resources.strFixed, ProInfoType.Error);
                        return false;
                    }
                }
                OutPutSolveStep(TotalStep, TotalStep, Properties.Resources.strSolveFinished);
            }

            // The eligibility check fills strCheckMsg, which the callers log and which decides
            // whether they retry.
            Staticline.CheckSolveResult(ref strCheckMsg);
            return true;
        }
        #endregion

        #region 设置卫星星历坐标
        /// <summary>
        /// 设置广播星历
        /// </summary>
        public void SetTrueBrodEphData()
        {
            // These ephemeris stores are static, so they affect every satellite position computed
            // afterwards, not just this baseline. They must be set before any solve step.
            if (Staticline.ProDoc.ProInfo.IsUseComEph)
            {
                // The project-wide ephemeris is used directly for GPS, GLONASS, BDS and Galileo.
                Satellite.broadcastEphemeris = Staticline.ProDoc.ProInfo.TotalBrodEphData.GPSEphemeris;
                GloSatellite.EphemerisLists = Staticline.ProDoc.ProInfo.TotalBrodEphData.GLOEphemeris;
                CmpSatellite.broadcastEphemeris = Staticline.ProDoc.ProInfo.TotalBrodEphData.CMPEphemeris;
                GalSatellite.BrdcEphemeris = Staticline.ProDoc.ProInfo.TotalBrodEphData.GALEphemeris;
            }
            else
            {
                //添加广播星历
                int i = 0;

                // Otherwise each system's store starts as a copy of the reference file's list. The
                // rover file's records are then added one by one through each satellite class's
                // own insert method.
                Satellite.broadcastEphemeris = new List<NavData>(Staticline.RefObsfile.EphInfo.GPSEphemeris);
                //混合星历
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
                //混合星历
                for (i = 0; i < Staticline.MovObsfile.EphInfo.CMPEphemeris.Count; i++)
                {
                    CmpSatellite.PutinBroadcastEphemeris(Staticline.MovObsfile.EphInfo.CMPEphemeris[i]);
                }

                GalSatellite.BrdcEphemeris = new List<GALNav>(Staticline.RefObsfile.EphInfo.GALEphemeris);
                //混合星历
                for (i = 0; i < Staticline.MovObsfile.EphInfo.GALEphemeris.Count; i++)
                {
                    GalSatellite.AppendEphemeris(Staticline.MovObsfile.EphInfo.GALEphemeris[i]);
                }
            }
        }

        #endregion
        #endregion
        #endregion
    }
}
