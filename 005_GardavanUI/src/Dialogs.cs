using System;
using System.Drawing;
using System.Windows.Forms;
using Gardavan.Common;
using Gardavan.UI.Properties;

namespace Gardavan.UI
{
    /// <summary>
    /// A date picker dialog bounded by the data's first and last date; Date is the chosen date at
    /// noon, moved to the key its chart uses.
    /// </summary>
    public class DateSelectBase : Form
    {
        protected readonly DateTimePicker picker = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(20, 20), Width = 200 };

        public DateSelectBase(string title, DateTime current, DateTime min, DateTime max)
        {
            Text = title;
            ClientSize = new Size(240, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            picker.MinDate = min.Date;
            picker.MaxDate = max.Date > min.Date ? max.Date : min.Date;
            picker.Value = current.Date < picker.MinDate ? picker.MinDate : current.Date > picker.MaxDate ? picker.MaxDate : current.Date;
            var ok = new Button { Text = Resources.dialog_ok, DialogResult = DialogResult.OK, Location = new Point(20, 60) };
            var cancel = new Button { Text = Resources.dialog_cancel, DialogResult = DialogResult.Cancel, Location = new Point(120, 60) };
            Controls.AddRange(new Control[] { picker, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public virtual DateTime Date
        {
            get { return picker.Value.Date.SetTime(12, 0, 0); }
        }
    }

    public class DaySelectorDialog : DateSelectBase
    {
        public DaySelectorDialog(DateTime current, DateTime min, DateTime max) : base(Resources.dialog_day_selector_title, current, min, max) { }
    }

    /// <summary>
    /// Weeks are keyed by their Sunday.
    /// </summary>
    public class WeekSlectorDialog : DateSelectBase
    {
        public WeekSlectorDialog(DateTime current, DateTime min, DateTime max) : base(Resources.dialog_week_selector_title, current, min, max) { }

        public override DateTime Date
        {
            get { return base.Date.AddDays(-(int)base.Date.DayOfWeek); }
        }
    }

    /// <summary>
    /// Months are keyed by their first day.
    /// </summary>
    public class MonthSelectorDialog : DateSelectBase
    {
        public MonthSelectorDialog(DateTime current, DateTime min, DateTime max) : base(Resources.dialog_month_selector_title, current, min, max)
        {
            picker.Format = DateTimePickerFormat.Custom;
            picker.CustomFormat = "MMMM yyyy";
        }

        public override DateTime Date
        {
            get { return base.Date.AddDays(1 - base.Date.Day); }
        }
    }

    /// <summary>
    /// A borderless "please wait" box centred over the given area. It is shown on a worker thread
    /// while the caller loads, so Close may come before it is shown or from another thread: it is
    /// noted, and the box closes itself on its own thread once shown.
    /// </summary>
    public class PleaseWait : Form
    {
        private volatile bool closeRequested;

        public PleaseWait(Point location, int width, int height)
        {
            Text = Resources.dialog_please_wait_title;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(220, 60);
            Location = new Point(location.X + (width - Width) / 2, location.Y + (height - Height) / 2);
            Controls.Add(new Label { Text = Resources.dialog_please_wait, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BorderStyle = BorderStyle.FixedSingle });
        }

        public new void Close()
        {
            closeRequested = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, args) => { if (closeRequested) { timer.Dispose(); base.Close(); } };
            timer.Start();
        }
    }

    /// <summary>
    /// The legal terms: accepting closes with OK, declining with Cancel.
    /// </summary>
    public class LegalAcceptanceForm : Form
    {
        public LegalAcceptanceForm()
        {
            Text = Resources.dialog_legal_acceptance;
            ClientSize = new Size(520, 400);
            StartPosition = FormStartPosition.CenterScreen;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            var decline = new Button { Name = "btnDecline", Text = Resources.dialog_decline, DialogResult = DialogResult.Cancel, AutoSize = true };
            var accept = new Button { Name = "btnAccept", Text = Resources.dialog_accept, DialogResult = DialogResult.OK, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { decline, accept });
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = Resources.agreement });
            Controls.Add(buttons);
            CancelButton = decline;
        }
    }
}
