using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{    
    /// <summary>
    /// Recurring job schedule. ShouldRun decides whether a job is due from its last run time, and
    /// each SetSchedule* method fills in one kind of schedule.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Schedule
    {
        #region Members
        
        /// <summary>
        /// Not a data member, so it does not travel with the serialized object. ShouldRun replaces
        /// it whenever StartDateTime parses.
        /// </summary>
        DateTime Start;
        #endregion
        public Schedule()
        {
            DaysOfWeek = new List<DayOfWeek>();
            Months = new List<Month>();
            // Holds 32 slots. ShouldRun reads the final slot as "last day of the month" and the
            // others as specific days.
            DaysOfMonth = new bool[32];
            Start = DateTime.UtcNow;
            Recur = 0;
            ScheduleType = Epoch.Once;
            MonthEpoch = DayOfMonthType.None;
            DaysOfMonth.Initialize();
            RunNow = false;
        }
        
        #region Enumerations

        /// <summary>
        /// Only Once through Monthly have a branch in ShouldRun, so None ends up returning false.
        /// </summary>
        public enum Epoch
        {
            None = -1,
            Never = None,
            Once,
            Hourly,
            Daily,
            Weekly,
            Monthly
        };

        /// <summary>
        /// None takes 0 so that January = 1 lines up with DateTime.Month, which ShouldRun casts
        /// straight to this type.
        /// </summary>
        public enum Month
        {
            None = 0,
            January,
            February,
            March,
            April,
            May,
            June,
            July,
            August,
            September,
            October,
            November,
            December
        };

        /// <summary>
        /// Sunday = 0 through Saturday = 6 match System.DayOfWeek, so the cast in ShouldRun's
        /// monthly branch lines up. Inside this class this name hides System.DayOfWeek.
        /// </summary>
        public enum DayOfWeek
        {
            None = -1,
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        };

        /// <summary>
        /// First to Fourth equal the week count DayToMonthType returns, so the two compare
        /// directly. A count of 5 comes out as Last.
        /// </summary>
        public enum DayOfMonthType
        {
            None = 0,
            First, 
            Second,
            Third, 
            Fourth, 
            Last
        };

        #endregion

        #region Schedule properties

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Schedule.Month")]
        public List<Month> Months { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace = "http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public bool[] DaysOfMonth { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Schedule.DayOfWeek")]
        public List<DayOfWeek> DaysOfWeek { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public Epoch ScheduleType { get; set; }

        /// <summary>
        /// When this parses, ShouldRun uses it as the start moment, gates every non-hourly run on
        /// its clock time and takes the Daily run time from it.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string StartDateTime { get; set; }

        /// <summary>
        /// ShouldRun reads zero as 1. Monthly schedules do not consult it.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public uint Recur { get; set; }

        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public DayOfMonthType MonthEpoch { get; set; }

        /// <summary>
        /// When set, ShouldRun returns true before any other check.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool RunNow { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns true when the job is due. lastRun is compared against UTC values, so pass it in
        /// UTC.
        /// </summary>
        public bool ShouldRun(DateTime lastRun)
        {
            if (RunNow) return true;

            // Local now builds calendar dates in local time, and the UTC copy does the
            // comparisons.
            DateTime dtNow = DateTime.Now;
            DateTime dtNowUtc = DateTime.UtcNow;

            // DayOfWeek is in local time!!
            // Actually - the whole time calculation is local and then converted to UTC
            //  for storage/comparison.

            bool bFirstRun = false;
            
            DateTime checkStart;
            // If StartDateTime is null or unparseable, Start keeps its earlier value and the
            // time-of-day gate stays open. checkStart also stays default(DateTime), so a Daily run
            // time falls at local midnight.
            if(DateTime.TryParse(StartDateTime, out checkStart))
            {
                Start = checkStart.ToUniversalTime();
                
                // Today's clock time is placed on the start date, converted to UTC and compared by
                // time of day with Start. This gate applies to every schedule type except
                // hourly.
                DateTime localTime = new DateTime(Start.Year, Start.Month, Start.Day, dtNow.Hour, dtNow.Minute, dtNow.Second);
                localTime = localTime.ToUniversalTime();
                bFirstRun = ScheduleType == Epoch.Hourly || (localTime.TimeOfDay >= Start.TimeOfDay);
            }
            else
            {
                bFirstRun = true;
            }

            if (dtNowUtc >= Start && bFirstRun)
            {
                // Note: we're using UTC here to do the comparison
                if (((dtNowUtc.Year - lastRun.Year) > 1))
                {
                    // Compares calendar year numbers, so the gap must be at least two.
                    // default(DateTime) has year 1, so a never-run job is due as soon as Start has
                    // passed.
                    return true;
                }
                else
                {
                    uint recur = Recur < 1 ? 1 : Recur;

                    // Do the comparison
                    switch (ScheduleType)
                    {
                        // Apart from RunNow, a Once schedule can only return true through the year
                        // check above.
                        case Epoch.Once:
                            return false; // we know we're past the start time, so this should never run!!
                        case Epoch.Hourly:
                            return dtNowUtc >= lastRun.AddHours(recur);
                        case Epoch.Daily:
                            // Uses today's date at the start's clock time, converted from local to
                            // UTC. With a recur of 1, a 06:00 run time and a last run yesterday at
                            // 06:05, today's 06:00 is later, so the job is due. Recur gives the
                            // number of days between runs.
                            DateTime tomorrow = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, checkStart.Hour, checkStart.Minute, checkStart.Second);
                            tomorrow = tomorrow.ToUniversalTime();
                            return lastRun < tomorrow.AddDays(1 - (int)recur); // note that if a day was missed because it took more than 24 hours to process, this will pick it up, so no "real" need to change to lastRun.AddDays(recur)
                        case Epoch.Weekly:
                            // recur * 7 is computed as uint before AddDays, so a recur of 2 waits
                            // 14 days.
                            bool shouldRun = dtNowUtc >= lastRun.AddDays(recur * 7);
                            if (!shouldRun) return shouldRun;

                            if (DaysOfWeek == null || DaysOfWeek.Count == 0) return shouldRun;

                            foreach (DayOfWeek dw in DaysOfWeek)
                            {
                                // Compared by name because this class's DayOfWeek is a different
                                // type from System.DayOfWeek. The day checked is the UTC weekday.
                                if (dtNowUtc.DayOfWeek.ToString() == dw.ToString())
                                {
                                    return true; // this was a run day!
                                }
                            }

                            return false;
                        case Epoch.Monthly:
                            // Using 23 hours rather than 24 lets a run that starts a little
                            // earlier on the next day still count while blocking a second run on
                            // the same day. For example, a last run at 08:00 and a call at 07:30
                            // the next day are 23.5 hours apart.
                            if (Months.Count(m => m == (Month)dtNowUtc.Month) > 0 && dtNowUtc >= lastRun.AddHours(23)) // don't count partial days, though!
                            {
                                // Any flagged day selects day-of-month mode. With no day flagged,
                                // weekday-position mode is tried: today's UTC weekday must be
                                // listed, and None entries never match.
                                if (DaysOfMonth.Count(d => d == true) > 0)
                                {
                                    // Are we set to run on Last ?
                                    if (DaysOfMonth.Last()) // Last day of every month
                                    {
                                        // Takes the month after the current one, with December
                                        // wrapping to January of the next year. One day before
                                        // that month's 1st is this month's last day, e.g. 29 for
                                        // February in a leap year.
                                        int mm = dtNowUtc.Month > 11 ? 1 : dtNowUtc.Month + 1;
                                        int yyyy = mm == 1 ? dtNowUtc.Year + 1 : dtNowUtc.Year;
                                        DateTime firstDayOfNextMonth = new DateTime(yyyy, mm, 1);
                                        DateTime lastDay = firstDayOfNextMonth.Subtract(new TimeSpan(1, 0, 0, 0));

                                        if (dtNowUtc.Day == lastDay.Day) return true;
                                    }
                                    // Day 1 reads slot 0.
                                    return DaysOfMonth[dtNowUtc.Day - 1]; // specific days of the month
                                }

                                // Are we set to run on monthly day types?
                                else if (DaysOfWeek.Count(d => d == (DayOfWeek)dtNowUtc.DayOfWeek && d != DayOfWeek.None) > 0)
                                {
                                    // We don't care!
                                    if (MonthEpoch == DayOfMonthType.None) return true;

                                    // Are we selecting on Last?
                                    if (MonthEpoch == DayOfMonthType.Last) // last instance of specific day
                                    {
                                        return IsMonthTypeLast(dtNowUtc);
                                    }

                                    // Must be the nth day.
                                    return MonthEpoch == DayToMonthType(dtNowUtc);
                                }
                            }
                            // Reached when the month is not listed, fewer than 23 hours have
                            // passed, or no listed weekday matches. ShouldRun then returns false.
                            break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the data for this object to define a schedule that happens once
        /// </summary>
        /// <param name="start">The time to execute</param>
        public void SetScheduleOnce(DateTime start)
        {
            SetSchedule(Epoch.Once, start, 0);
        }

        /// <summary>
        /// Sets the data for this object to define a schedule that happens every X (recur) hours
        /// </summary>
        /// <param name="start">The time to start</param>
        /// <param name="recur">The number of hours to recur</param>
        public void SetScheduleHourly(DateTime start, uint recur)
        {
            SetSchedule(Epoch.Hourly, start, recur);
        }

        /// <summary>
        /// Sets the data for this object to define a schedule that happens every Y days (recur) beginning on/after X time and date (start)
        /// </summary>
        /// <param name="start">The time to execute</param>
        /// <param name="recur">The number of days to recur</param>
        public void SetScheduleDaily(DateTime start, uint recur)
        {
            SetSchedule(Epoch.Daily, start, recur);
        }

        /// <summary>
        /// Sets the data for this object to define a schedule that happens every Y weeks (recur) beginning on/after X time and date (start)
        /// </summary>
        /// <param name="start">The time to execute</param>
        /// <param name="recur">The number of weeks that must pass between schedule runs</param>
        /// <param name="daysOfWeek">Zero or more days to run</param>
        public void SetScheduleWeekly(DateTime start, uint recur, Schedule.DayOfWeek[] daysOfWeek)
        {
            SetSchedule(Epoch.Weekly, start, recur);
            // Replaces the list rather than adding to it. A null array throws.
            DaysOfWeek.Clear();
            foreach (DayOfWeek d in daysOfWeek)
            {
                DaysOfWeek.Add(d);
            }
        }

        /// <summary>
        /// Sets the data for this object to define a schedule that happens in the given months on specific days of the month
        /// </summary>
        /// <param name="start">The time to execute</param>
        /// <param name="months">The specific months to run. It can be one or more of each value of the enum Month</param>
        /// <param name="days">The days of the month to run</param>
        public void SetScheduleMonthlyDays(DateTime start, Month[] months, int[] days)
        {
            SetSchedule(Epoch.Monthly, start, 0);
            MonthEpoch = DayOfMonthType.None;

            Months.Clear();
            foreach (Month m in months)
            {
                Months.Add(m);
            }

            Array.Clear(DaysOfMonth, 0, DaysOfMonth.Length);

            foreach (int i in days)
            {
                // Days count from 1, as ShouldRun reads them; 32 is the last day of the month.
                // Larger values are skipped, and 0 or less throws.
                if (i > DaysOfMonth.Length) continue;
                DaysOfMonth[i - 1] = true;
            }
        }

        /// <summary>
        /// Sets the data for this object to define a schedule that happens in the given months on the nth (or last) instance of given days of the week
        /// </summary>
        /// <param name="start">The time to execute</param>
        /// <param name="months">The specific months to run. It can be one or more of each value of the enum Month</param>
        /// <param name="monthType">First, Second, Third, Fourth, or Last</param>
        /// <param name="daysOfWeek">Zero or more days to run for the specific month type</param>
        public void SetScheduleMonthlyDates(DateTime start, Month[] months, DayOfMonthType monthType, DayOfWeek[] daysOfWeek)
        {
            SetSchedule(Epoch.Monthly, start, 0);
            MonthEpoch = monthType;
            Array.Clear(DaysOfMonth, 0, DaysOfMonth.Length);

            Months.Clear();
            foreach (Month m in months)
            {
                Months.Add(m);
            }

            DaysOfWeek.Clear();
            foreach (DayOfWeek d in daysOfWeek)
            {
                DaysOfWeek.Add(d);
            }
        }
        #endregion

        #region Utility methods

        /// <summary>
        /// Sets the data for this object to define a schedule to run at different increments and times
        /// </summary>
        /// <param name="scheduleType">The schedule type</param>
        /// <param name="start">The time to execute</param>
        /// <param name="recur">The number of hours/days/weeks to recur</param>
        private void SetSchedule(Epoch scheduleType, DateTime start, uint recur)
        {
            ScheduleType = scheduleType;
            // Start and StartDateTime are both set, and ShouldRun prefers StartDateTime when it
            // parses.
            Start = start;
            StartDateTime = start.ToString("yyyy-MM-ddTHH:mm:ssK");
            Recur = recur;
        }

        /// <summary>
        /// If the same weekday a week later falls in another month, this is its last occurrence.
        /// For example, the 25th of a 31-day month moves to the 1st.
        /// </summary>
        private bool IsMonthTypeLast(DateTime dt)
        {
            // If the 7 or less days ahead has a different month, this is the last day type
            return (dt.Add(new TimeSpan(7, 0, 0, 0)).Month != dt.Month);
        }

        /// <summary>
        /// Counts how many week steps back stay inside the month. For example, the 15th steps to
        /// the 8th and the 1st, a count of 3, which is Third. The 29th to 31st give 5, which equals
        /// Last.
        /// </summary>
        private DayOfMonthType DayToMonthType(DateTime dt)
        {
            int count = 0;
            DateTime bisect = dt;
            TimeSpan decrementWeek = new TimeSpan(7, 0, 0, 0);
            while (bisect.Month == dt.Month)
            {
                ++count;
                bisect = bisect.Subtract(decrementWeek);
            }
            return (DayOfMonthType)count;   
        }
        #endregion

        #region Comparison

        /// <summary>
        /// XOR seeds the scalar fields, then each element is folded in with a multiply by 31.
        /// Overflow wraps in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 19;

            hash ^= (int)ScheduleType;
            hash ^= (int)Recur;
            hash ^= Start.GetHashCode(); ;

            foreach (DayOfWeek d in DaysOfWeek)
            {
                hash = hash * 31 + d.GetHashCode();
            }

            foreach (Month m in Months)
            {
                hash = hash * 31 + m.GetHashCode();
            }

            foreach (bool b in DaysOfMonth)
            {
                hash = hash * 31 + b.GetHashCode();
            }

            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            Schedule schedule = obj as Schedule;
            if ((object)schedule == null)
                return false;

            return Compare(this, schedule);
        }

        public bool Equals(Schedule p)
        {
            if ((object)p == null)
                return false;

            return Compare(this, p);
        }

        /// <summary>
        /// The casts to object keep the null checks from calling this operator again.
        /// </summary>
        public static bool operator ==(Schedule a, Schedule b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            return Compare(a, b);
        }

        public static bool operator !=(Schedule a, Schedule b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Months and DaysOfWeek are compared by reference, so schedules holding equal but separate
        /// lists are not equal. DaysOfMonth, MonthEpoch, StartDateTime and RunNow are not compared.
        /// </summary>
        private static bool Compare(Schedule a, Schedule b)
        {
            bool rtn = true;

            rtn &= (a.ScheduleType == b.ScheduleType);
            rtn &= (a.Recur == b.Recur);
            rtn &= ReferenceEquals(a.Months, b.Months);
            rtn &= (a.Start == b.Start);
            rtn &= ReferenceEquals(a.DaysOfWeek, b.DaysOfWeek);

            return rtn;
        }

        #endregion
    }
}
