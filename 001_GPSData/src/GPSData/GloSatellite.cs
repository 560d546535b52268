/*
 * Keeps a static list of GLONASS ephemeris records and, for a satellite number and GPS time,
 * computes the satellite clock offset and its position by integrating the stored orbital state.
 * AppendEphemeris fills the shared list, replacing a record with the same prn and epoch key.
 * GetFlag and GetFlagEx scan the list to report which prns are present and their latest reference
 * times. The position and clock methods each pick the record nearest in time, reject it beyond
 * four hours, and the position methods then run fourth-order Runge-Kutta steps of at most 30 s
 * with f1, f2 and f3 as accelerations.
 */
using System;
using System.Collections.Generic;

namespace GPSData
{
    public class GloSatellite
    {
        public struct Para7
        {
            public double dX;
            public double dY;
            public double dZ;
            public double fX;
            public double fY;
            public double fZ;
            public double m;
        }
        /// <summary>
        /// Every method here reads this one list, so list order matters: the selection loops keep
        /// the first of two equally close records, and GetFlagEx lets the last record for a prn
        /// decide its flag.
        /// </summary>
        public static List<GLONav> EphemerisLists = new List<GLONav>();
        public static bool[] ValidPrn = new bool[25];

        /// <summary>
        /// Returns 32 slots indexed by prn-1, holding 1 where any record exists and 0 elsewhere.
        /// Each RefTime[prn-1] is only ever raised to the newest referenceTime seen, never lowered,
        /// and the caller's array is changed in place. A prn outside 1..32 or a shorter RefTime
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static int[] GetFlag(ref System.DateTime[] RefTime)
        {
            int[] flag = new int[32];
            for (int i = 0; i < GloSatellite.EphemerisLists.Count; ++i)
            {
                flag[GloSatellite.EphemerisLists[i].prn - 1] = 1;
                if (RefTime[GloSatellite.EphemerisLists[i].prn - 1] < GloSatellite.EphemerisLists[i].referenceTime.datetime)
                    RefTime[GloSatellite.EphemerisLists[i].prn - 1] = GloSatellite.EphemerisLists[i].referenceTime.datetime;
            }
            return flag;
        }

		public static int[] GetFlagEx(ref System.DateTime[] RefTime)
		{
			int[] flag = new int[32];
			for (int i = 0; i < GloSatellite.EphemerisLists.Count; ++i)
			{
				flag[GloSatellite.EphemerisLists[i].prn - 1] = 1;
				// Each record first sets its slot to 1 and then to -1 if its status is nonzero, so
				// with several records for one prn the last in list order wins; for example, an
				// unhealthy record followed by a healthy one leaves 1.
				if (GloSatellite.EphemerisLists[i].status != 0)
				{
					//unhealthy
					flag[GloSatellite.EphemerisLists[i].prn - 1] = -1;
				}
				if (RefTime[GloSatellite.EphemerisLists[i].prn - 1] < GloSatellite.EphemerisLists[i].referenceTime.datetime)
					RefTime[GloSatellite.EphemerisLists[i].prn - 1] = GloSatellite.EphemerisLists[i].referenceTime.datetime;
			}
			return flag;
		}

		/// <summary>
		/// The match key depends on the stored record, not on g: a stored record with a nonzero
		/// referenceTime matches on prn and referenceTime, and one whose referenceTime equals
		/// GPStime(0,0) matches on prn and Tb. Only the first match is replaced, keeping its list
		/// position, and need_add then means "replaced". With no match, g is appended at the end.
		/// </summary>
		public static void AppendEphemeris(GLONav g)
        {
            bool need_add = false;
            for (int i = 0; i < GloSatellite.EphemerisLists.Count; ++i)
            {
                if (!GloSatellite.EphemerisLists[i].referenceTime.Equals(new GPStime(0, 0)))
                {
                    if (GloSatellite.EphemerisLists[i].prn == g.prn && GloSatellite.EphemerisLists[i].referenceTime.Equals(g.referenceTime))
                    {
                        need_add = true;
                        GloSatellite.EphemerisLists[i] = g;
                        break;
                    }
                }
                else
                {
                    if (GloSatellite.EphemerisLists[i].prn == g.prn && GloSatellite.EphemerisLists[i].Tb == g.Tb)
                    {
                        need_add = true;
                        GloSatellite.EphemerisLists[i] = g;
                        break;
                    }
                }
            }

            if (!need_add)
            {
                GloSatellite.EphemerisLists.Add(g);
            }
        }

		/// <summary>
		/// Returns false when the list is empty, no record has this prn, the nearest record is more
		/// than four hours away, or the integrated radius is outside 15,000 to 40,000 km. In that
		/// last case satePos, Clk and channel are already filled, while earlier failures leave
		/// channel at -99 and Clk at 0.
		/// </summary>
		public static bool GetGloSatPosInPZ90(int prn, GPStime gt, out Position.SpatialPosition satePos, out double Clk, out short channel)
        {
            //return in PZ90
            satePos = new Position.SpatialPosition();
            Clk = (double)0;
            channel = -99;
            int i = 0;
            int record = 0;
            double min_tk = double.MaxValue;
            double tk;

            bool find = false;
            if (GloSatellite.EphemerisLists.Count < 1)
                return false;
            for( i=0;i<GloSatellite.EphemerisLists.Count;++i)
            {
                if(GloSatellite.EphemerisLists[i].prn == prn)
                {
                    if (!GloSatellite.EphemerisLists[i].referenceTime.Equals(new GPStime(0, 0)))
                    {
                        // gt is first shifted back by the record's leapseconds, and then tk is the
                        // signed number of seconds from the record's reference epoch.
                        tk = gt - (double)GloSatellite.EphemerisLists[i].leapseconds - GloSatellite.EphemerisLists[i].referenceTime;
                    }
                    else
                    {
                        // Without a full epoch, tk compares time of day with Tb and is wrapped by
                        // one day into [-43200, 43200]; for example, a time of day of 100 s and a
                        // Tb of 86000 give -85900, which becomes 500 s.
                        tk = Constant.GetTKFromUTC(gt - (double)GloSatellite.EphemerisLists[i].leapseconds) - GloSatellite.EphemerisLists[i].Tb;
                        if (tk < -43200)
                            tk += 86400;
                        if (tk > 43200)
                            tk -= 86400;
                    }
                    // The strict comparison keeps the earliest of equally close records.
                    if (Math.Abs(tk) < min_tk)
                    {
                        record = i;
                        min_tk = Math.Abs(tk);
                        find = true;
                    }
                }
            }
            // 4 * 60 * 60 = 14400 s is the largest accepted distance from the chosen record's
            // epoch.
            if (!find || min_tk > (4 * 60.0 * 60.0))
            {
                return false;
            }

            GLONav g = GloSatellite.EphemerisLists[record];
            // tk is recomputed for the chosen record with the same formula, so it is the signed
            // form of min_tk.
            GPStime Time = gt - (double)g.leapseconds;
            if (!g.referenceTime.Equals(new GPStime(0, 0)))
            {
                tk = Time - g.referenceTime;
            }
            else
            {
                tk = Constant.GetTKFromUTC(Time) - g.Tb;
                if (tk < -43200)
                    tk += 86400;
                if (tk > 43200)
                    tk -= 86400;
            }
            // The clock offset is linear in tk, with TauN at the epoch and GammaN as the rate per
            // second.
            Clk = g.TauN + g.GammaN * tk;
            channel = (short)g.channel;

            // The step takes the sign of tk, so requests before the epoch are integrated backward.
            double StepSizePositive = 30;
            double StepCurrent = StepSizePositive;
            if (tk < 0)
                StepCurrent = -StepSizePositive;
            // Truncation counts whole steps only; for tk = 75, stepCount is 2 and the loop runs
            // three times.
            int stepCount = (int)(tk / StepCurrent);

            // Index 0 holds the record's state and index i+1 holds the state after step i; only
            // the last entry is read afterwards.
            double[] x1 = new double[stepCount + 2];
            double[] y1 = new double[stepCount + 2];
            double[] z1 = new double[stepCount + 2];
            double[] x1d = new double[stepCount + 2];
            double[] y1d = new double[stepCount + 2];
            double[] z1d = new double[stepCount + 2];

            x1[0] = g.x;
            y1[0] = g.y;
            z1[0] = g.z;
            x1d[0] = g.u;
            y1d[0] = g.v;
            z1d[0] = g.w;

            // These three terms are added unchanged to the acceleration at every step and every
            // stage.
            double xls = g.xls;
            double yls = g.yls;
            double zls = g.zls;

            double[,] K = new double[6, 4];

            for (i = 0; i < stepCount + 1; ++i)
            {
                double temptk = tk - i * StepCurrent;

                // The final step is cut to the remainder. Tracing tk = 75 gives steps of 30, 30
                // and 15. A tk that is an exact multiple of 30 ends with a zero step that changes
                // nothing, and tk = 0 runs one zero step and returns the record's own position.
                if (Math.Abs(temptk) < Math.Abs(StepCurrent))
                {
                    StepCurrent = temptk;
                }

                // Rows 0 to 2 of K are velocity increments (step times the acceleration from f1 to
                // f3), and rows 3 to 5 are position increments (step times velocity). Columns 0 to
                // 3 are the four stages: stages 1 and 2 are evaluated at half of the previous
                // stage's increments, and stage 3 at the full increment.
                K[0, 0] = StepCurrent * f1(x1[i], y1[i], z1[i], 
                                                 x1d[i], y1d[i], z1d[i], xls);
                K[1, 0] = StepCurrent * f2(x1[i], y1[i], z1[i], 
                                                 x1d[i], y1d[i], z1d[i], yls);
                K[2, 0] = StepCurrent * f3(x1[i], y1[i], z1[i], 
                                                 x1d[i], y1d[i], z1d[i], zls);

                K[3, 0] = StepCurrent * x1d[i];
                K[4, 0] = StepCurrent * y1d[i];
                K[5, 0] = StepCurrent * z1d[i];

                K[0, 1] = StepCurrent * f1(x1[i] + K[3, 0] / 2,  y1[i] + K[4, 0] / 2,  z1[i] + K[5, 0] / 2,  x1d[i] + K[0, 0] / 2,  y1d[i] + K[1, 0] / 2,  z1d[i] + K[2, 0] / 2,  xls);
                K[1, 1] = StepCurrent * f2(x1[i] + K[3, 0] / 2,  y1[i] + K[4, 0] / 2,  z1[i] + K[5, 0] / 2,  x1d[i] + K[0, 0] / 2,  y1d[i] + K[1, 0] / 2,  z1d[i] + K[2, 0] / 2,  yls);
                K[2, 1] = StepCurrent * f3(x1[i] + K[3, 0] / 2,  y1[i] + K[4, 0] / 2,  z1[i] + K[5, 0] / 2,  x1d[i] + K[0, 0] / 2,  y1d[i] + K[1, 0] / 2,  z1d[i] + K[2, 0] / 2,  zls);

                K[3, 1] = StepCurrent * (x1d[i] + K[0, 0] / 2);
                K[4, 1] = StepCurrent * (y1d[i] + K[1, 0] / 2);
                K[5, 1] = StepCurrent * (z1d[i] + K[2, 0] / 2);

                K[0, 2] = StepCurrent * f1(x1[i] + K[3, 1] / 2, y1[i] + K[4, 1] / 2, z1[i] + K[5, 1] / 2, x1d[i] + K[0, 1] / 2, y1d[i] + K[1, 1] / 2, z1d[i] + K[2, 1] / 2, xls);
                K[1, 2] = StepCurrent * f2(x1[i] + K[3, 1] / 2, y1[i] + K[4, 1] / 2, z1[i] + K[5, 1] / 2, x1d[i] + K[0, 1] / 2, y1d[i] + K[1, 1] / 2, z1d[i] + K[2, 1] / 2, yls);
                K[2, 2] = StepCurrent * f3(x1[i] + K[3, 1] / 2, y1[i] + K[4, 1] / 2, z1[i] + K[5, 1] / 2, x1d[i] + K[0, 1] / 2, y1d[i] + K[1, 1] / 2, z1d[i] + K[2, 1] / 2, zls);

                K[3, 2] = StepCurrent * (x1d[i] + K[0, 1] / 2);
                K[4, 2] = StepCurrent * (y1d[i] + K[1, 1] / 2);
                K[5, 2] = StepCurrent * (z1d[i] + K[2, 1] / 2);
                
                K[0, 3] = StepCurrent * f1(x1[i] + K[3, 2], y1[i] + K[4, 2], z1[i] + K[5, 2], x1d[i] + K[0, 2], y1d[i] + K[1, 2], z1d[i] + K[2, 2], xls);
                K[1, 3] = StepCurrent * f2(x1[i] + K[3, 2], y1[i] + K[4, 2], z1[i] + K[5, 2], x1d[i] + K[0, 2], y1d[i] + K[1, 2], z1d[i] + K[2, 2], yls);
                K[2, 3] = StepCurrent * f3(x1[i] + K[3, 2], y1[i] + K[4, 2], z1[i] + K[5, 2], x1d[i] + K[0, 2], y1d[i] + K[1, 2], z1d[i] + K[2, 2], zls);
                
                K[3, 3] = StepCurrent * (x1d[i] + K[0, 2]);
                K[4, 3] = StepCurrent * (y1d[i] + K[1, 2]);
                K[5, 3] = StepCurrent * (z1d[i] + K[2, 2]);

                // The four stages are combined with weights 1, 2, 2, 1 over 6, which is the
                // classical fourth-order Runge-Kutta update.
                x1d[i + 1] = x1d[i] + (K[0, 0] + 2 * K[0, 1] + 2 * K[0, 2] + K[0, 3]) / 6;
                y1d[i + 1] = y1d[i] + (K[1, 0] + 2 * K[1, 1] + 2 * K[1, 2] + K[1, 3]) / 6;
                z1d[i + 1] = z1d[i] + (K[2, 0] + 2 * K[2, 1] + 2 * K[2, 2] + K[2, 3]) / 6;
                x1[i + 1] = x1[i] + (K[3, 0] + 2 * K[3, 1] + 2 * K[3, 2] + K[3, 3]) / 6;
                y1[i + 1] = y1[i] + (K[4, 0] + 2 * K[4, 1] + 2 * K[4, 2] + K[4, 3]) / 6;
                z1[i + 1] = z1[i] + (K[5, 0] + 2 * K[5, 1] + 2 * K[5, 2] + K[5, 3]) / 6;
            }
            // The state is carried in kilometres and km/s, so only the final position is scaled to
            // metres.
            double x = x1[stepCount + 1] * 1000.0;//transform to m
            double y = y1[stepCount + 1] * 1000.0;
            double z = z1[stepCount + 1] * 1000.0;

            satePos = new Position.SpatialPosition(x, y, z);
            double len = Math.Sqrt(satePos.x * satePos.x + satePos.y * satePos.y + satePos.z * satePos.z);
            // The radius check rejects positions that cannot belong to an orbiting satellite, as
            // happens with corrupt input records.
            if (len > 1.5e7 && len < 4.0e7)
                return true;
            else
                return false;
        }

		/// <summary>
		/// Uses the same record selection, four-hour limit and tk as the position methods but skips
		/// the integration and the radius check, so it can succeed for a record whose position call
		/// returns false.
		/// </summary>
		public static bool GetGloClockInPZ90(int prn, GPStime gt, out double Clk)
		{
			//return in PZ90
			Clk = (double)0;
			int i = 0;
			int record = 0;
			double min_tk = double.MaxValue;
			double tk;

			bool find = false;
			if (GloSatellite.EphemerisLists.Count < 1)
				return false;
			for (i = 0; i < GloSatellite.EphemerisLists.Count; ++i)
			{
				if (GloSatellite.EphemerisLists[i].prn == prn)
				{
					if (!GloSatellite.EphemerisLists[i].referenceTime.Equals(new GPStime(0, 0)))
					{
						tk = gt - (double)GloSatellite.EphemerisLists[i].leapseconds - GloSatellite.EphemerisLists[i].referenceTime;
					}
					else
					{
						tk = Constant.GetTKFromUTC(gt - (double)GloSatellite.EphemerisLists[i].leapseconds) - GloSatellite.EphemerisLists[i].Tb;
						if (tk < -43200)
							tk += 86400;
						if (tk > 43200)
							tk -= 86400;
					}
					if (Math.Abs(tk) < min_tk)
					{
						record = i;
						min_tk = Math.Abs(tk);
						find = true;
					}
				}
			}
			if (!find || min_tk > (4 * 60.0 * 60.0))
			{
				return false;
			}

			GLONav g = GloSatellite.EphemerisLists[record];
			GPStime Time = gt - (double)g.leapseconds;
			if (!g.referenceTime.Equals(new GPStime(0, 0)))
			{
				tk = Time - g.referenceTime;
			}
			else
			{
				tk = Constant.GetTKFromUTC(Time) - g.Tb;
				if (tk < -43200)
					tk += 86400;
				if (tk > 43200)
					tk -= 86400;
			}
			Clk = g.TauN + g.GammaN * tk;
			return true;
		}

		/// <summary>
		/// Works like the five-argument overload, and also returns the chosen record's status as
		/// svh. A nonzero status does not cause rejection, and svh stays 0 when the method fails
		/// before a record is chosen.
		/// </summary>
		public static bool GetGloSatPosInPZ90(int prn, GPStime gt, out Position.SpatialPosition satePos, out double Clk, out short channel, out int svh)
		{
			//return in PZ90
			satePos = new Position.SpatialPosition();
			Clk = (double)0;
			channel = -99;
			svh = 0;
			int i = 0;
			int record = 0;
			double min_tk = double.MaxValue;
			double tk;

			bool find = false;
			if (GloSatellite.EphemerisLists.Count < 1)
				return false;
			for (i = 0; i < GloSatellite.EphemerisLists.Count; ++i)
			{
				if (GloSatellite.EphemerisLists[i].prn == prn)
				{
					if (!GloSatellite.EphemerisLists[i].referenceTime.Equals(new GPStime(0, 0)))
					{
						tk = gt - (double)GloSatellite.EphemerisLists[i].leapseconds - GloSatellite.EphemerisLists[i].referenceTime;
					}
					else
					{
						tk = Constant.GetTKFromUTC(gt - (double)GloSatellite.EphemerisLists[i].leapseconds) - GloSatellite.EphemerisLists[i].Tb;
						if (tk < -43200)
							tk += 86400;
						if (tk > 43200)
							tk -= 86400;
					}
					if (Math.Abs(tk) < min_tk)
					{
						record = i;
						min_tk = Math.Abs(tk);
						find = true;
					}
				}
			}
			if (!find || min_tk > (4 * 60.0 * 60.0))
			{
				return false;
			}

			GLONav g = GloSatellite.EphemerisLists[record];
			GPStime Time = gt - (double)g.leapseconds;
			if (!g.referenceTime.Equals(new GPStime(0, 0)))
			{
				tk = Time - g.referenceTime;
			}
			else
			{
				tk = Constant.GetTKFromUTC(Time) - g.Tb;
				if (tk < -43200)
					tk += 86400;
				if (tk > 43200)
					tk -= 86400;
			}
			Clk = g.TauN + g.GammaN * tk;
			channel = (short)g.channel;
			// The status is taken from the same record that gives the clock and the position.
			svh = g.status;

			double StepSizePositive = 30;
			double StepCurrent = StepSizePositive;
			if (tk < 0)
				StepCurrent = -StepSizePositive;
			// As in the other overload, the step count is truncated and the final step is
			// shortened to the remainder inside the loop.
			int stepCount = (int)(tk / StepCurrent);

			double[] x1 = new double[stepCount + 2];
			double[] y1 = new double[stepCount + 2];
			double[] z1 = new double[stepCount + 2];
			double[] x1d = new double[stepCount + 2];
			double[] y1d = new double[stepCount + 2];
			double[] z1d = new double[stepCount + 2];

			x1[0] = g.x;
			y1[0] = g.y;
			z1[0] = g.z;
			x1d[0] = g.u;
			y1d[0] = g.v;
			z1d[0] = g.w;

			double xls = g.xls;
			double yls = g.yls;
			double zls = g.zls;

			// K is reused for every step, and all 24 entries are overwritten before they are read.
			double[,] K = new double[6, 4];

			for (i = 0; i < stepCount + 1; ++i)
			{
				double temptk = tk - i * StepCurrent;

				if (Math.Abs(temptk) < Math.Abs(StepCurrent))
				{
					StepCurrent = temptk;
				}

				K[0, 0] = StepCurrent * f1(x1[i], y1[i], z1[i],
												 x1d[i], y1d[i], z1d[i], xls);
				K[1, 0] = StepCurrent * f2(x1[i], y1[i], z1[i],
												 x1d[i], y1d[i], z1d[i], yls);
				K[2, 0] = StepCurrent * f3(x1[i], y1[i], z1[i],
												 x1d[i], y1d[i], z1d[i], zls);

				K[3, 0] = StepCurrent * x1d[i];
				K[4, 0] = StepCurrent * y1d[i];
				K[5, 0] = StepCurrent * z1d[i];

				K[0, 1] = StepCurrent * f1(x1[i] + K[3, 0] / 2, y1[i] + K[4, 0] / 2, z1[i] + K[5, 0] / 2, x1d[i] + K[0, 0] / 2, y1d[i] + K[1, 0] / 2, z1d[i] + K[2, 0] / 2, xls);
				K[1, 1] = StepCurrent * f2(x1[i] + K[3, 0] / 2, y1[i] + K[4, 0] / 2, z1[i] + K[5, 0] / 2, x1d[i] + K[0, 0] / 2, y1d[i] + K[1, 0] / 2, z1d[i] + K[2, 0] / 2, yls);
				K[2, 1] = StepCurrent * f3(x1[i] + K[3, 0] / 2, y1[i] + K[4, 0] / 2, z1[i] + K[5, 0] / 2, x1d[i] + K[0, 0] / 2, y1d[i] + K[1, 0] / 2, z1d[i] + K[2, 0] / 2, zls);

				K[3, 1] = StepCurrent * (x1d[i] + K[0, 0] / 2);
				K[4, 1] = StepCurrent * (y1d[i] + K[1, 0] / 2);
				K[5, 1] = StepCurrent * (z1d[i] + K[2, 0] / 2);

				K[0, 2] = StepCurrent * f1(x1[i] + K[3, 1] / 2, y1[i] + K[4, 1] / 2, z1[i] + K[5, 1] / 2, x1d[i] + K[0, 1] / 2, y1d[i] + K[1, 1] / 2, z1d[i] + K[2, 1] / 2, xls);
				K[1, 2] = StepCurrent * f2(x1[i] + K[3, 1] / 2, y1[i] + K[4, 1] / 2, z1[i] + K[5, 1] / 2, x1d[i] + K[0, 1] / 2, y1d[i] + K[1, 1] / 2, z1d[i] + K[2, 1] / 2, yls);
				K[2, 2] = StepCurrent * f3(x1[i] + K[3, 1] / 2, y1[i] + K[4, 1] / 2, z1[i] + K[5, 1] / 2, x1d[i] + K[0, 1] / 2, y1d[i] + K[1, 1] / 2, z1d[i] + K[2, 1] / 2, zls);

				K[3, 2] = StepCurrent * (x1d[i] + K[0, 1] / 2);
				K[4, 2] = StepCurrent * (y1d[i] + K[1, 1] / 2);
				K[5, 2] = StepCurrent * (z1d[i] + K[2, 1] / 2);

				K[0, 3] = StepCurrent * f1(x1[i] + K[3, 2], y1[i] + K[4, 2], z1[i] + K[5, 2], x1d[i] + K[0, 2], y1d[i] + K[1, 2], z1d[i] + K[2, 2], xls);
				K[1, 3] = StepCurrent * f2(x1[i] + K[3, 2], y1[i] + K[4, 2], z1[i] + K[5, 2], x1d[i] + K[0, 2], y1d[i] + K[1, 2], z1d[i] + K[2, 2], yls);
				K[2, 3] = StepCurrent * f3(x1[i] + K[3, 2], y1[i] + K[4, 2], z1[i] + K[5, 2], x1d[i] + K[0, 2], y1d[i] + K[1, 2], z1d[i] + K[2, 2], zls);

				K[3, 3] = StepCurrent * (x1d[i] + K[0, 2]);
				K[4, 3] = StepCurrent * (y1d[i] + K[1, 2]);
				K[5, 3] = StepCurrent * (z1d[i] + K[2, 2]);

				x1d[i + 1] = x1d[i] + (K[0, 0] + 2 * K[0, 1] + 2 * K[0, 2] + K[0, 3]) / 6;
				y1d[i + 1] = y1d[i] + (K[1, 0] + 2 * K[1, 1] + 2 * K[1, 2] + K[1, 3]) / 6;
				z1d[i + 1] = z1d[i] + (K[2, 0] + 2 * K[2, 1] + 2 * K[2, 2] + K[2, 3]) / 6;
				x1[i + 1] = x1[i] + (K[3, 0] + 2 * K[3, 1] + 2 * K[3, 2] + K[3, 3]) / 6;
				y1[i + 1] = y1[i] + (K[4, 0] + 2 * K[4, 1] + 2 * K[4, 2] + K[4, 3]) / 6;
				z1[i + 1] = z1[i] + (K[5, 0] + 2 * K[5, 1] + 2 * K[5, 2] + K[5, 3]) / 6;
			}
			// The final state is converted from kilometres to metres before the radius check.
			double x = x1[stepCount + 1] * 1000.0;//transform to m
			double y = y1[stepCount + 1] * 1000.0;
			double z = z1[stepCount + 1] * 1000.0;

			satePos = new Position.SpatialPosition(x, y, z);
			double len = Math.Sqrt(satePos.x * satePos.x + satePos.y * satePos.y + satePos.z * satePos.z);
			if (len > 1.5e7 && len < 4.0e7)
				return true;
			else
				return false;
		}
        //X = vx
        //Y = vy
        //Z = vz
        public static double f1(double xi, double yi, double zi, double ui, double vi, double wi, double xl)
        {
            //according to "GLONASS ICD 2002"
            double t = 0;
            // The inputs are in kilometres and km/s, as the later scaling by 1000 to metres shows.
            // When r is 0, the divisions produce NaN or infinity, and the caller's radius check
            // then fails.
            double r = Math.Sqrt(xi * xi + yi * yi + zi * zi);
            // The x acceleration sums a -398600.44 x / r^3 term, a 1/r^5 term scaled by (1 - 5 z^2
            // / r^2), a term proportional to x, a term proportional to vi with a positive sign,
            // and the constant xl.
            t = -398600.44 / Math.Pow(r, 3) * xi + (-2.633277576645831e10) / Math.Pow(r, 5) * xi * (1 - 5 * zi * zi / r / r) 
                + 5.3174941173225e-9 * xi + 0.0001458423 * vi + xl;
            return t;
        }

        public static double f2(double xi, double yi, double zi, double ui, double vi, double wi, double yl)
        {
            double t = 0;
            double r = Math.Sqrt(xi * xi + yi * yi + zi * zi);
            // This mirrors f1 for the y axis, except that the velocity term uses ui with a
            // negative sign.
            t = -398600.44 / Math.Pow(r, 3) * yi + (-2.633277576645831e10) / Math.Pow(r, 5) * yi * (1 - 5 * zi * zi / r / r) 
                + 5.3174941173225e-9 * yi - 0.0001458423 * ui + yl;
            return t;
        }

        public static double f3(double xi, double yi, double zi, double ui, double vi, double wi, double zl)
        {
            double t = 0;
            double r = Math.Sqrt(xi * xi + yi * yi + zi * zi);
            // The z acceleration uses the factor (3 - 5 z^2 / r^2) in the 1/r^5 term and has
            // neither a position-proportional term nor a velocity term.
            t = -398600.44 / Math.Pow(r, 3) * zi + (-2.633277576645831e10) / Math.Pow(r, 5) * zi * (3 - 5 * zi * zi / r / r) + zl;
            return t;
        }
    }
}
