using System;
using System.Collections.Generic;
using GPSData;
using Position;
using QUADATIA.CoordLib;

namespace PostProcess
{
    /// <summary>A baseline between a reference and a moving (rover) observation file.</summary>
    public class BaseLine
    {
        public string LineName = "";
        /// <summary>Approximate length of the line in metres.</summary>
        public double LineLength;
        public ProjectDocument ProDoc = new ProjectDocument();
        public ObsFile RefObsfile = new ObsFile();
        public ObsFile MovObsfile = new ObsFile();
    }

    /// <summary>A static baseline with its solve settings and results.</summary>
    public class StaticLine : BaseLine
    {
        public StaticSloveConfig SolveConfig = new StaticSloveConfig();
        public StaticSolveResultManage SolveResultManage = new StaticSolveResultManage();
        public SatTrackList SatetrackList = new SatTrackList();
        /// <summary>Sampling interval of the observations in seconds.</summary>
        public double EpochInternal = 30;

        /// <summary>
        /// Judges the last result: the line is eligible when it ends in a fixed solution whose
        /// ratio reaches the configured minimum. msg says why.
        /// </summary>
        public void CheckSolveResult(ref string msg)
        {
            StaticSloveBaseResult last = SolveResultManage.GetLastResult();
            StaticSloveFixedResult fixedResult = last as StaticSloveFixedResult;
            SolveResultManage.IsEligible = fixedResult != null && fixedResult.Ratio >= SolveConfig.MinRatio;
            if (last == null)
                msg = LineName + ": no solution";
            else if (fixedResult == null)
                msg = string.Format("{0}: {1} float solution only, rms {2:0.0000} m", LineName, last.SolveMode, last.Rms);
            else
                msg = string.Format("{0}: {1} fixed, ratio {2:0.0} (minimum {3:0.0}), rms {4:0.0000} m, length {5:0.0000} m",
                    LineName, last.SolveMode, fixedResult.Ratio, SolveConfig.MinRatio, last.Rms, last.Linelength);
        }
    }

    /// <summary>One station's observation file.</summary>
    public class ObsFile
    {
        public ObsFileHeader OFileHeader = new ObsFileHeader();
        public ObsStation ObsStation = new ObsStation();
        public string ObsStationName = "";
        public EphemerisInfo EphInfo = new EphemerisInfo();
        /// <summary>
        /// The station's epoch stream: BinaryFormatter objects interval (double), count (int),
        /// then that many EpochObserv.
        /// </summary>
        public string FileProjectPath = "";
        public SatTrackList SatetrackList = new SatTrackList();
    }

    /// <summary>A station: its known position and the positions found for it.</summary>
    public class ObsStation
    {
        public SpatialPosition WGSSpatialPosition = new SpatialPosition();
        /// <summary>Index of the current entry of Positions.</summary>
        public int PosIndex = -1;
        public int Status;
        /// <summary>Positions found for the station: source, line and position.</summary>
        public readonly List<Tuple<StationPosSourceType, string, SpatialPosition>> Positions =
            new List<Tuple<StationPosSourceType, string, SpatialPosition>>();

        /// <summary>Stores the position a line found for the station and returns its index.</summary>
        public int UpdateOneStationPosition(StationPosSourceType source, string lineName, SpatialPosition pos)
        {
            Positions.Add(Tuple.Create(source, lineName, pos.Clone()));
            return Positions.Count - 1;
        }
    }

    /// <summary>Satellite track segments the user took out of the solve.</summary>
    public class SatTrackList
    {
        public readonly List<Tuple<int, GPStime, GPStime>> DeletedTracks = new List<Tuple<int, GPStime, GPStime>>();

        /// <summary>0 when the satellite is taken out at time t, 1 otherwise.</summary>
        public int isPrnDeleted(int prn, GPStime t)
        {
            foreach (Tuple<int, GPStime, GPStime> track in DeletedTracks)
                if (track.Item1 == prn && track.Item2 <= t && t <= track.Item3)
                    return 0;
            return 1;
        }
    }

    /// <summary>Broadcast ephemerides per system.</summary>
    public class EphemerisInfo
    {
        public List<NavData> GPSEphemeris = new List<NavData>();
        public List<GLONav> GLOEphemeris = new List<GLONav>();
        public List<CMPNav> CMPEphemeris = new List<CMPNav>();
        public List<GALNav> GALEphemeris = new List<GALNav>();
    }

    /// <summary>The project a line belongs to: its settings and its message sinks.</summary>
    public class ProjectDocument
    {
        public ProjectInfo ProInfo = new ProjectInfo();
        public event EventHandler<ProcessInfoEventArgs> ProinfoMsg;
        public event EventHandler<ProStepEventArgs> StepMsg;

        public void PostProinfoMsg(ProcessInfoEventArgs e)
        {
            if (ProinfoMsg != null) ProinfoMsg(this, e);
        }

        public void PostStepMsg(ProStepEventArgs e)
        {
            if (StepMsg != null) StepMsg(this, e);
        }
    }

    /// <summary>Project settings: the grid datum and projection, and the shared ephemerides.</summary>
    public class ProjectInfo
    {
        public QUADATIADatumPar myDatumPar = new QUADATIADatumPar();
        public QUADATIATempPar myTempPar = new QUADATIATempPar();
        /// <summary>True: solve with TotalBrodEphData; false: with the two files' ephemerides.</summary>
        public bool IsUseComEph;
        public EphemerisInfo TotalBrodEphData = new EphemerisInfo();
    }

    public class ProcessInfoEventArgs : EventArgs
    {
        public string Message;
        public ProInfoType InfoType;
        public ProInfoSourceType SourceType;
        public string SourceName;

        public ProcessInfoEventArgs(string msg, ProInfoType type, ProInfoSourceType source, string sourceName)
        {
            Message = msg;
            InfoType = type;
            SourceType = source;
            SourceName = sourceName;
        }
    }

    public class ProStepEventArgs : EventArgs
    {
        public int Kind;
        public int CurrentStep;
        public int TotalSteps;
        public string StepMsg;

        public ProStepEventArgs(int kind, int currentStep, int totalSteps, string stepMsg)
        {
            Kind = kind;
            CurrentStep = currentStep;
            TotalSteps = totalSteps;
            StepMsg = stepMsg;
        }
    }
}
