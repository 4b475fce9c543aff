// Stand-in for SharePoint's page and control classes (Microsoft.SharePoint.WebControls): the
// layouts page bases and the Central Administration selectors and schedule picker, in plain form.
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.WebControls
{
    public class UnsecuredLayoutsPageBase : Page
    {
        public SPWeb Web { get { return SPContext.Current.Web; } }
        public SPSite Site { get { return SPContext.Current.Site; } }

        /// <summary>Posts the form back to the URL the browser asked for (the web's own _layouts path), not the rewritten one.</summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Form != null)
            {
                Form.Action = Request.RawUrl;
            }
        }
    }

    public class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
        protected virtual bool RequireSiteAdministrator { get { return false; } }

        /// <summary>Refuses the page (403) when it requires a site administrator and the current user is none.</summary>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // Throws a 403 HttpException here. SharePoint's layouts pages instead send a user who
            // lacks the required rights to its access-denied page.
            if (RequireSiteAdministrator && !Web.CurrentUser.IsSiteAdmin)
            {
                throw new HttpException(403, "Access denied: this page requires a site collection administrator.");
            }
        }
    }

    /// <summary>A drop-down of the items to choose from; ContextChange is raised when the choice changes.</summary>
    public abstract class ContextSelector<T> : CompositeControl where T : class
    {
        private DropDownList _list;
        public event EventHandler ContextChange;

        protected abstract System.Collections.Generic.IEnumerable<T> Items { get; }
        protected abstract string KeyOf(T item);
        protected abstract string TextOf(T item);

        protected override void CreateChildControls()
        {
            _list = new DropDownList { ID = "items", AutoPostBack = true };
            foreach (T item in Items)
            {
                _list.Items.Add(new ListItem(TextOf(item), KeyOf(item)));
            }
            _list.SelectedIndexChanged += (sender, e) => { if (ContextChange != null) ContextChange(this, e); };
            Controls.Add(_list);
        }

        public T CurrentItem
        {
            get
            {
                EnsureChildControls();
                return Items.FirstOrDefault(i => KeyOf(i) == _list.SelectedValue);
            }
        }
    }

    /// <summary>Chooses one of the farm's content web applications.</summary>
    public class WebApplicationSelector : ContextSelector<SPWebApplication>
    {
        protected override System.Collections.Generic.IEnumerable<SPWebApplication> Items
        {
            get { return SPFarm.Local.WebApplications.Where(w => !w.IsAdministrationWebApplication); }
        }
        protected override string KeyOf(SPWebApplication item) { return item.Id.ToString(); }
        protected override string TextOf(SPWebApplication item) { return item.Name + " (" + item.Url + ")"; }
    }

    /// <summary>Picks an hourly, daily or weekly schedule: a kind, a day (weekly) and a start time; the window is one hour.</summary>
    public class SchedulePicker : CompositeControl
    {
        private DropDownList _kind, _day;
        private TextBox _time;

        protected override void CreateChildControls()
        {
            _kind = new DropDownList { ID = "kind" };
            _kind.Items.Add("hourly");
            _kind.Items.Add("daily");
            _kind.Items.Add("weekly");
            _day = new DropDownList { ID = "day" };
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                _day.Items.Add(day.ToString());
            }
            _time = new TextBox { ID = "time", Columns = 5 };
            Controls.Add(_kind);
            Controls.Add(new LiteralControl(" on "));
            Controls.Add(_day);
            Controls.Add(new LiteralControl(" at (H:MM) "));
            Controls.Add(_time);
        }

        /// <summary>Shows a schedule given in SPSchedule's text form; an empty string clears the picker.</summary>
        [Obsolete("Use Schedule.")]
        public string ScheduleString
        {
            set
            {
                EnsureChildControls();
                if (string.IsNullOrEmpty(value))
                {
                    _time.Text = string.Empty;
                    return;
                }
                SPSchedule schedule = SPSchedule.FromString(value);
                var hourly = schedule as SPHourlySchedule;
                var daily = schedule as SPDailySchedule;
                var weekly = schedule as SPWeeklySchedule;
                _kind.SelectedValue = weekly != null ? "weekly" : daily != null ? "daily" : "hourly";
                if (weekly != null)
                {
                    _day.SelectedValue = weekly.BeginDayOfWeek.ToString();
                }
                _time.Text = hourly != null ? string.Format("0:{0:00}", hourly.BeginMinute) : string.Format("{0}:{1:00}", daily.BeginHour, daily.BeginMinute);
            }
        }

        public bool IsValid
        {
            get
            {
                EnsureChildControls();
                DateTime time;
                return DateTime.TryParseExact(_time.Text.Trim(), new[] { "H:mm", "H:m" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out time);
            }
        }

        public SPSchedule Schedule
        {
            get
            {
                EnsureChildControls();
                DateTime time = DateTime.ParseExact(_time.Text.Trim(), new[] { "H:mm", "H:m" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                switch (_kind.SelectedValue)
                {
                    case "hourly":
                        return new SPHourlySchedule { BeginMinute = time.Minute, EndMinute = time.Minute };
                    case "weekly":
                        var day = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), _day.SelectedValue);
                        return new SPWeeklySchedule { BeginDayOfWeek = day, EndDayOfWeek = day, BeginHour = time.Hour, BeginMinute = time.Minute, EndHour = time.Hour + 1 };
                    default:
                        return new SPDailySchedule { BeginHour = time.Hour, BeginMinute = time.Minute, EndHour = time.Hour + 1 };
                }
            }
        }
    }
}
