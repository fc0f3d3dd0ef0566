/*
 * Shows the device's information and settings as a two-column table that ShowDevice rebuilds on
 * every call. A button at the bottom opens AdminDialog, which clears the database or the device's
 * log, or imports a device log file. Clearing the database and importing both reload the charts
 * through ChartBase.RefreshCharts, whether or not they succeed, and then report the outcome in a
 * message box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Business.DataContracts;
using Gardavan.Data;
using Gardavan.UI.Properties;

namespace Gardavan.UI
{
    /// <summary>
    /// The device's information and settings, read from the attached device or, when none is
    /// attached, from the last stored one.
    /// </summary>
    public class SettingsPanel : UserControl
    {
        /// <summary>
        /// AutoScroll lets the list of rows scroll when it is longer than the panel.
        /// </summary>
        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };

        public SettingsPanel()
        {
            var admin = new Button { Text = Resources.dialog_admin_title, AutoSize = true, Dock = DockStyle.Bottom };
            admin.Click += (sender, e) => new AdminDialog().ShowDialog(FindForm());
            Controls.Add(table);
            Controls.Add(admin);
        }

        /// <summary>
        /// A null value marks a section heading: the name is shown bold and the right cell stays
        /// empty. An empty string is an ordinary row.
        /// </summary>
        private void Row(string name, string value)
        {
            table.Controls.Add(new Label { Text = name, AutoSize = true, Font = value == null ? new Font(SystemFonts.DefaultFont, FontStyle.Bold) : SystemFonts.DefaultFont });
            table.Controls.Add(new Label { Text = value ?? "", AutoSize = true });
        }

        public void ShowDevice()
        {
            // The old rows are removed first, so repeated calls do not append a second copy.
            table.Controls.Clear();
            var engine = new DeviceEngine();
            bool connected = engine.DeviceIsConnected();
            // The summary is requested whatever the connection state; the status row reports the
            // connection on its own.
            var response = engine.GetDeviceSummary(new DeviceSummaryRequest());
            Row(Resources.dialog_settings_device_status, connected ? Resources.dialog_settings_device_status_connected : Resources.dialog_settings_device_status_not_connected);
            // A failed request or an empty serial number leaves only the status row and a "not
            // available" row.
            if (response.Status != StatusType.Success || string.IsNullOrEmpty(response.DeviceSummary.DeviceInformation.SerialNumber))
            {
                Row(Resources.dialog_settings_device_not_available, "");
                return;
            }
            var info = response.DeviceSummary.DeviceInformation;
            var settings = response.DeviceSummary.DeviceSettings;
            string unit = " " + Resources.unit_pressure;
            Row(Resources.panel_settings_device_info, null);
            Row(Resources.panel_settings_model_numer, info.ModelName);
            Row(Resources.panel_settings_serial_number, info.SerialNumber);
            Row(Resources.panel_settings_firmware_version, info.Firmware);
            Row(Resources.panel_settings_data_viewer_version, Application.ProductVersion);
            Row(Resources.panel_settings_device_settings, null);
            // APAP or CPAP is decided from the model name alone, through a temporary Device
            // object.
            bool apap = new Gardavan.Data.DataObjects.Device { ModelName = info.ModelName }.APAPDevice();
            Row(Resources.panel_settings_treatment_mode, apap ? "APAP" : "CPAP");
            // APAP shows a minimum and a maximum pressure, CPAP its single treatment pressure.
            if (apap)
            {
                Row(Resources.panel_settings_apap_min_pressure, settings.APAPMinPressure + unit);
                Row(Resources.panel_settings_apap_max_pressure, settings.APAPMaxPressure + unit);
            }
            else
            {
                Row(Resources.panel_settings_cpap_treatment_pressure, settings.Pressure + unit);
            }
            Row(Resources.panel_settings_ramp, settings.RampOn ? Resources.dialog_settings_device_using_ramp : Resources.dialog_settings_device_no_ramp);
            // Ramp time and start pressure are shown even when the ramp is off.
            Row(Resources.panel_settings_ramp_time, settings.RampTime + " " + Resources.dialog_settings_device_ramp_unit_minutes);
            Row(Resources.panel_settings_ramp_start_pressure, settings.RampMinPressure + unit);
        }
    }

    /// <summary>
    /// Clears the database or the device's log, or imports a device log file.
    /// </summary>
    public class AdminDialog : Form
    {
        public AdminDialog()
        {
            Text = Resources.dialog_admin_title;
            ClientSize = new Size(300, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            Add(buttons, Resources.dialog_admin_clear_database, ClearDatabase);
            Add(buttons, Resources.dialog_admin_clear_device, ClearDevice);
            Add(buttons, Resources.dialog_admin_import_from_file, ImportFromFile);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Each button runs its action on click; the buttons stack top to bottom in the flow panel.
        /// </summary>
        private static void Add(FlowLayoutPanel buttons, string text, Action click)
        {
            var button = new Button { Text = text, Width = 280 };
            button.Click += (sender, e) => click();
            buttons.Controls.Add(button);
        }

        private static void Report(bool success, string successMessage, string errorMessage)
        {
            MessageBox.Show(success ? successMessage : errorMessage, success ? Resources.message_box_title_success : Resources.message_box_title_error);
        }

        private void ClearDatabase()
        {
            // The charts are refreshed even on failure, so they show whatever is left in the
            // store.
            bool success = new DatabaseEngine().ClearDatabase(new Request()).Status == StatusType.Success;
            ChartBase.RefreshCharts();
            Report(success, Resources.dialog_clear_database_success, Resources.dialog_clear_database_error);
        }

        private void ClearDevice()
        {
            var engine = new DeviceEngine();
            // Without a device the && stops before GetDevice, and the error message is shown.
            Report(engine.DeviceIsConnected() && engine.GetDevice().ClearDeviceDatabase(), Resources.dialog_clear_device_success, Resources.dialog_clear_device_error);
        }

        private void ImportFromFile()
        {
            var open = new OpenFileDialog();
            if (open.ShowDialog(this) != DialogResult.OK) return;
            // Imported events are stored under the current ChartBase.DeviceId, not under a device
            // read from the file.
            var response = new DatabaseEngine().SynchFile(new FileSyncRequest { File = open.FileName, DeviceId = ChartBase.DeviceId });
            if (response.Status == StatusType.Success)
            {
                var events = new EventEngine();
                events.CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(ChartBase.DeviceId);
                // The summary step's status replaces the import's, so a failure in either step is
                // reported as an error.
                response.Status = events.GenerateSummaries(new GenerateSummaryRequest { Events = response.Events }, ChartBase.DeviceId).Status;
            }
            ChartBase.RefreshCharts();
            // Events?.Count gives null when there are no events, and the count is then left blank
            // in the message.
            Report(response.Status == StatusType.Success, String.Format(Resources.dialog_import_file_success, response.Events?.Count), Resources.dialog_import_file_error);
        }
    }
}
