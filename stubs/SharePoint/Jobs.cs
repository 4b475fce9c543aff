// Stand-in for SharePoint's timer service: job definitions kept per web application with their
// properties and schedules. The host runs a job when asked (RunNow), not on a clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType { None, ContentDatabase, Job }

    public class SPJobDefinition : SPPersistedObject
    {
        public SPJobDefinition()
        {
            Properties = new Hashtable();
        }

        /// <summary>
        /// The service, server and lock type are ignored in this stub, unlike SharePoint, which
        /// keeps them on the job; WebApplication stays null, so Update and Delete do nothing for a
        /// job made this way.
        /// </summary>
        public SPJobDefinition(string name, SPService service, SPServer server, SPJobLockType lockType) : this()
        {
            Name = name;
        }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType) : this()
        {
            Name = name;
            WebApplication = webApplication;
        }

        public string Title { get; set; }
        public override string DisplayName { get { return Title; } }
        public SPWebApplication WebApplication { get; private set; }
        public SPSchedule Schedule { get; set; }
        public Hashtable Properties { get; private set; }
        public DateTime LastRunTime { get; private set; }

        public virtual void Execute(Guid targetInstanceId) { }

        /// <summary>Saves the job into its web application's job definitions.</summary>
        public override void Update()
        {
            if (WebApplication != null && !WebApplication.JobDefinitions.Contains(this))
            {
                WebApplication.JobDefinitions.Add(this);
            }
        }

        public override void Delete()
        {
            if (WebApplication != null)
            {
                WebApplication.JobDefinitions.Remove(this);
            }
        }

        /// <summary>Runs the job at once (the host's "run job now") and stamps LastRunTime.</summary>
        public void RunNow()
        {
            // Runs Execute at once on the caller's thread, where SharePoint's RunNow only asks the
            // timer service to run the job soon; LastRunTime is not stamped if Execute throws.
            Execute(Guid.Empty);
            LastRunTime = DateTime.Now;
        }
    }

    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> _jobs = new List<SPJobDefinition>();
        public int Count { get { return _jobs.Count; } }
        public SPJobDefinition this[Guid id] { get { return _jobs.FirstOrDefault(j => j.Id == id); } }
        public SPJobDefinition GetValue(string name) { return _jobs.FirstOrDefault(j => j.Name == name); }
        internal bool Contains(SPJobDefinition job) { return _jobs.Contains(job); }
        internal void Add(SPJobDefinition job) { _jobs.Add(job); }
        internal void Remove(SPJobDefinition job) { _jobs.Remove(job); }

        /// <summary>Enumerates the live collection: deleting a job while walking it throws when the walk goes on, as SharePoint's does.</summary>
        public IEnumerator<SPJobDefinition> GetEnumerator() { return _jobs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A recurring window; its text form is what FromString reads back.</summary>
    public abstract class SPSchedule
    {
        public int BeginSecond { get; set; }
        public int EndSecond { get; set; }

        /// <summary>Reads "hourly between M and M", "daily between H:M:S and H:M:S" or "weekly between Day H:M:S and Day H:M:S".</summary>
        public static SPSchedule FromString(string scheduleString)
        {
            // Only the hourly, daily and weekly forms are read; other forms SharePoint accepts,
            // such as "every 5 minutes between 0 and 59" or monthly schedules, throw
            // FormatException here.
            string[] words = scheduleString.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (words[0].ToLowerInvariant())
            {
                case "hourly":
                    return new SPHourlySchedule { BeginMinute = int.Parse(words[2], CultureInfo.InvariantCulture), EndMinute = int.Parse(words[4], CultureInfo.InvariantCulture) };
                case "daily":
                    var daily = new SPDailySchedule();
                    daily.SetTimes(words[2], words[4]);
                    return daily;
                case "weekly":
                    var weekly = new SPWeeklySchedule
                    {
                        BeginDayOfWeek = ParseDay(words[2]),
                        EndDayOfWeek = ParseDay(words[5])
                    };
                    weekly.SetTimes(words[3], words[6]);
                    return weekly;
                default:
                    throw new FormatException(string.Format("'{0}' is not a schedule.", scheduleString));
            }
        }

        private static DayOfWeek ParseDay(string day)
        {
            return Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().First(d => d.ToString().StartsWith(day, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class SPHourlySchedule : SPSchedule
    {
        public int BeginMinute { get; set; }
        public int EndMinute { get; set; }
        public override string ToString() { return string.Format("hourly between {0} and {1}", BeginMinute, EndMinute); }
    }

    public class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }
        public int BeginMinute { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }

        internal void SetTimes(string begin, string end)
        {
            int[] b = begin.Split(':').Select(int.Parse).ToArray();
            int[] e = end.Split(':').Select(int.Parse).ToArray();
            BeginHour = b[0]; BeginMinute = b[1]; BeginSecond = b[2];
            EndHour = e[0]; EndMinute = e[1]; EndSecond = e[2];
        }

        protected string Times(string beginDay, string endDay)
        {
            return string.Format("between {0}{1:00}:{2:00}:{3:00} and {4}{5:00}:{6:00}:{7:00}", beginDay, BeginHour, BeginMinute, BeginSecond, endDay, EndHour, EndMinute, EndSecond);
        }

        public override string ToString() { return "daily " + Times(string.Empty, string.Empty); }
    }

    public class SPWeeklySchedule : SPDailySchedule
    {
        public DayOfWeek BeginDayOfWeek { get; set; }
        public DayOfWeek EndDayOfWeek { get; set; }
        public override string ToString()
        {
            return "weekly " + Times(BeginDayOfWeek.ToString().Substring(0, 3) + " ", EndDayOfWeek.ToString().Substring(0, 3) + " ");
        }
    }
}
