/*
 * Holds the buttons over the charts. Each view button looks up its chart in ChartBase.Charts by
 * type when clicked, and SetMode highlights the button of the view shown. The settings and sharing
 * buttons swap the content panel to that panel instead. Sync checks the device, then runs the
 * transfer and the summary generation on a BackgroundWorker behind a modal progress window. Only
 * on success does it switch ChartBase to that device, save it as the last device and reload the
 * charts. The button and label that end a guest-data view are shown by
 * ShowCancelViewImportDataButton and hidden by CancelViewImportData.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Common;
using Gardavan.Data;
using Gardavan.UI.Properties;
using Gardavan.UI.Views;
using static Gardavan.Common.Enums;

namespace Gardavan.UI
{
    /// <summary>
    /// The buttons over the charts: the four chart views, compliance, sync, settings, sharing and
    /// the report, and the button that leaves a shared-data (guest) view.
    /// </summary>
    public class TopPanel : UserControl
    {
        /// <summary>
        /// Kept as fields only for SetMode and for showing or hiding the guest-view button.
        /// </summary>
        private readonly CustomButton btnDay, btnWeek, btnMonth, btnUsage, btnCancelViewImportData;
        private readonly Label lblViewImportInfo = new Label { AutoSize = true, Visible = false, ForeColor = Color.DarkRed, Padding = new Padding(0, 10, 0, 0) };

        public TopPanel()
        {
            Height = 70;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill };
            // The chart is looked up at click time, so charts registered after this panel is built
            // are still found.
            btnDay = Add(buttons, Resources.button_day, () => ChartBase.Charts.OfType<DayChart>().First().ShowChart());
            btnWeek = Add(buttons, Resources.button_week, () => ChartBase.Charts.OfType<WeekChart>().First().ShowChart());
            btnMonth = Add(buttons, Resources.button_month, () => ChartBase.Charts.OfType<MonthChart>().First().ShowChart());
            btnUsage = Add(buttons, Resources.button_usage, () => ChartBase.Charts.OfType<UsageChart>().First().ShowChart());
            Add(buttons, Resources.button_compliance, () => ChartBase.Charts.OfType<UsageChart>().First().ShowCompliancePopup());
            Add(buttons, Resources.button_sync_with_device, Sync);
            Add(buttons, Resources.button_settings, () => ShowPanel<SettingsPanel>().ShowDevice());
            Add(buttons, Resources.button_share, () => ShowPanel<SharingPanel>());
            Add(buttons, Resources.button_print_or_save, () => new PrintDialog().ShowDialog(FindForm()));
            btnCancelViewImportData = Add(buttons, Resources.dialog_cancel, CancelViewImportData);
            btnCancelViewImportData.Visible = false;
            lblViewImportInfo.Text = Resources.dialog_top_panel_view_import_info;
            buttons.Controls.Add(lblViewImportInfo);
            Controls.Add(buttons);
        }

        private static CustomButton Add(FlowLayoutPanel buttons, string text, Action click)
        {
            var button = WinChart.Button("", text);
            button.Click += (sender, e) => click();
            buttons.Controls.Add(button);
            return button;
        }

        public void SetMode(ChartType type)
        {
            btnDay.setActive(type == ChartType.Day);
            btnWeek.setActive(type == ChartType.Week);
            // The month button is active for MonthByWeek and the usage button for Month.
            btnMonth.setActive(type == ChartType.MonthByWeek);
            btnUsage.setActive(type == ChartType.Month);
        }

        /// <summary>
        /// Hides the charts and other panels and shows the panel of type T.
        /// </summary>
        private T ShowPanel<T>() where T : UserControl
        {
            // Searches the whole form for the control named "pnlContent", the name MainForm gives
            // its content panel.
            var content = FindForm().Controls.Find("pnlContent", true).First();
            // Exactly the panels of type T stay visible; every chart is hidden.
            foreach (Control control in content.Controls) control.Visible = control is T;
            // Sharing matches none of the view buttons, so all four are shown inactive.
            SetMode(ChartType.Sharing);
            // First throws if the content panel holds no T.
            return content.Controls.OfType<T>().First();
        }

        public void ShowCancelViewImportDataButton()
        {
            btnCancelViewImportData.Visible = lblViewImportInfo.Visible = true;
        }

        private void CancelViewImportData()
        {
            // The flag is cleared before the day chart is shown again.
            Config.ViewGuestData = false;
            btnCancelViewImportData.Visible = lblViewImportInfo.Visible = false;
            ChartBase.Charts.OfType<DayChart>().First().ShowChart();
        }

        /// <summary>
        /// Reads and stores the attached device, uploads its log with a progress display, builds
        /// the treatment intervals and summaries, then remembers the device and reloads the charts.
        /// </summary>
        private void Sync()
        {
            var engine = new DeviceEngine();
            if (!engine.DeviceIsConnected())
            {
                MessageBox.Show(String.Format(Resources.dialog_top_panel_sync_error, Resources.dialog_settings_device_status_not_connected), Resources.message_box_title_error);
                return;
            }
            var summary = engine.GetDeviceSummary(new DeviceSummaryRequest());
            if (summary.Status != StatusType.Success)
            {
                MessageBox.Show(String.Format(Resources.dialog_top_panel_sync_error, summary.StatusMessage), Resources.message_box_title_error);
                return;
            }
            // The device record is looked up by the attached device's serial number before the
            // transfer; its DeviceId is used for the summaries and saved afterwards.
            var device = new Z1DatabaseFacade().GetDeviceInfo(summary.DeviceSummary.DeviceInformation.SerialNumber);

            // Without a control box the window cannot be closed by the user; only the completion
            // handler closes it.
            var progress = new Form { Text = Resources.dialog_sync_title, Size = new Size(360, 110), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ControlBox = false };
            var bar = new ProgressBar { Dock = DockStyle.Bottom };
            progress.Controls.Add(bar);
            progress.Controls.Add(new Label { Text = Resources.dialog_sync_transferring, Dock = DockStyle.Fill });
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            // BackgroundWorker raises ProgressChanged on the thread that started it, so the bar is
            // updated on the UI thread.
            worker.ProgressChanged += (sender, e) => bar.Value = e.ProgressPercentage;
            worker.DoWork += (sender, e) =>
            {
                var response = engine.SynchDevice(worker, new DeviceSynchRequest { Device = engine.GetDevice(), StartDateTime = DateTime.MinValue });
                if (response.Status == StatusType.Success)
                {
                    var events = new EventEngine();
                    events.CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(device.DeviceId);
                    // Progress is set to 90 after the time calculation and to 100 after the
                    // summaries.
                    worker.ReportProgress(90);
                    var generated = events.GenerateSummaries(new GenerateSummaryRequest { Events = response.Events }, device.DeviceId);
                    // The summary step's status and message replace the transfer's, so a failure
                    // there is reported as a sync error.
                    response.Status = generated.Status;
                    response.StatusMessage = generated.StatusMessage;
                    worker.ReportProgress(100);
                }
                e.Result = response;
            };
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // Closing the window ends the ShowDialog call at the end of Sync.
                progress.Close();
                var response = (SyncResponse)e.Result;
                if (response.Status == StatusType.Success)
                {
                    // Device state changes only on success; the saved lastDeviceId is what Program
                    // reads at startup.
                    ChartBase.DeviceId = device.DeviceId;
                    ChartBase.APAPDevice = device.APAPDevice();
                    SyveRia.Config.SaveSetting("lastDeviceId", device.DeviceId);
                    ChartBase.RefreshCharts();
                    ChartBase.Charts.OfType<DayChart>().First().ShowChart();
                    MessageBox.Show(Resources.dialog_top_panel_sync_success, Resources.message_box_title_success);
                }
                else if (response.Status == StatusType.NoRecords)
                {
                    // No records is reported under the success title, not as an error.
                    MessageBox.Show(Resources.dialog_top_panel_sync_no_records, Resources.message_box_title_success);
                }
                else
                {
                    MessageBox.Show(String.Format(Resources.dialog_top_panel_sync_error, response.StatusMessage), Resources.message_box_title_error);
                }
            };
            // The worker starts before the modal window opens; its completion comes through the UI
            // message loop that ShowDialog runs, so the Close call in the completion handler
            // always reaches a window that is shown.
            worker.RunWorkerAsync();
            progress.ShowDialog(FindForm());
        }
    }
}
