using System;
using System.Windows.Forms;
using Gardavan.Business;
using Gardavan.Data;
using Gardavan.UI;

namespace SyveRia
{
    static class Program
    {
        /// <summary>
        /// Reads the settings (ending when the legal terms are declined), points the store at the
        /// settings' database and device, and opens the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            if (!Config.Initialize())
            {
                return;
            }
            DatabaseEngine.SetDatabaseFileName(Config.databaseFileName);
            ChartBase.DeviceId = Config.lastDeviceId;
            ChartBase.APAPDevice = new Z1DatabaseFacade().GetDeviceInfo(Config.lastDeviceId).APAPDevice();
            Application.Run(new MainForm());
        }
    }
}
