namespace Gardavan.Data.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Gardavan.Data.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string dbCreateSql
        {
            get
            {
                return ResourceManager.GetString("dbCreateSql", resourceCulture);
            }
        }

        internal static byte[] irohamaru_mikami_Medium
        {
            get
            {
                object obj = ResourceManager.GetObject("irohamaru_mikami_Medium", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] irohamaru_mikami_Regular
        {
            get
            {
                object obj = ResourceManager.GetObject("irohamaru_mikami_Regular", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static string report_data_apnea_and_hypopnea
        {
            get
            {
                return ResourceManager.GetString("report_data_apnea_and_hypopnea", resourceCulture);
            }
        }

        internal static string report_data_apnea_and_hypopnea_index
        {
            get
            {
                return ResourceManager.GetString("report_data_apnea_and_hypopnea_index", resourceCulture);
            }
        }

        internal static string report_data_leaks
        {
            get
            {
                return ResourceManager.GetString("report_data_leaks", resourceCulture);
            }
        }

        internal static string report_data_no_value
        {
            get
            {
                return ResourceManager.GetString("report_data_no_value", resourceCulture);
            }
        }

        internal static string report_data_pressure
        {
            get
            {
                return ResourceManager.GetString("report_data_pressure", resourceCulture);
            }
        }

        internal static string report_data_pressure_P95
        {
            get
            {
                return ResourceManager.GetString("report_data_pressure_P95", resourceCulture);
            }
        }

        internal static string report_data_title
        {
            get
            {
                return ResourceManager.GetString("report_data_title", resourceCulture);
            }
        }

        internal static string report_graph_pressure
        {
            get
            {
                return ResourceManager.GetString("report_graph_pressure", resourceCulture);
            }
        }

        internal static string report_graph_usage
        {
            get
            {
                return ResourceManager.GetString("report_graph_usage", resourceCulture);
            }
        }

        internal static string report_info_date_of_birth
        {
            get
            {
                return ResourceManager.GetString("report_info_date_of_birth", resourceCulture);
            }
        }

        internal static string report_info_first_name
        {
            get
            {
                return ResourceManager.GetString("report_info_first_name", resourceCulture);
            }
        }

        internal static string report_info_id
        {
            get
            {
                return ResourceManager.GetString("report_info_id", resourceCulture);
            }
        }

        internal static string report_info_name
        {
            get
            {
                return ResourceManager.GetString("report_info_name", resourceCulture);
            }
        }

        internal static string report_info_title
        {
            get
            {
                return ResourceManager.GetString("report_info_title", resourceCulture);
            }
        }

        internal static string report_legal_note_first_line
        {
            get
            {
                return ResourceManager.GetString("report_legal_note_first_line", resourceCulture);
            }
        }

        internal static string report_legal_note_second_line
        {
            get
            {
                return ResourceManager.GetString("report_legal_note_second_line", resourceCulture);
            }
        }

        internal static string report_no_value
        {
            get
            {
                return ResourceManager.GetString("report_no_value", resourceCulture);
            }
        }

        internal static string report_requirements_min_h_per_night
        {
            get
            {
                return ResourceManager.GetString("report_requirements_min_h_per_night", resourceCulture);
            }
        }

        internal static string report_requirements_min_precent_of_night
        {
            get
            {
                return ResourceManager.GetString("report_requirements_min_precent_of_night", resourceCulture);
            }
        }

        internal static string report_requirements_percent_usage_nights
        {
            get
            {
                return ResourceManager.GetString("report_requirements_percent_usage_nights", resourceCulture);
            }
        }

        internal static string report_requirements_percent_usage_nights_with_compliance
        {
            get
            {
                return ResourceManager.GetString("report_requirements_percent_usage_nights_with_compliance", resourceCulture);
            }
        }

        internal static string report_requirements_title
        {
            get
            {
                return ResourceManager.GetString("report_requirements_title", resourceCulture);
            }
        }

        internal static string report_requirements_total_nights
        {
            get
            {
                return ResourceManager.GetString("report_requirements_total_nights", resourceCulture);
            }
        }

        internal static string report_requirements_usage_date
        {
            get
            {
                return ResourceManager.GetString("report_requirements_usage_date", resourceCulture);
            }
        }

        internal static string report_requirements_usage_nights
        {
            get
            {
                return ResourceManager.GetString("report_requirements_usage_nights", resourceCulture);
            }
        }

        internal static string report_requirements_usage_nights_with_compliance
        {
            get
            {
                return ResourceManager.GetString("report_requirements_usage_nights_with_compliance", resourceCulture);
            }
        }

        internal static string report_settings_breath
        {
            get
            {
                return ResourceManager.GetString("report_settings_breath", resourceCulture);
            }
        }

        internal static string report_settings_max_pressure
        {
            get
            {
                return ResourceManager.GetString("report_settings_max_pressure", resourceCulture);
            }
        }

        internal static string report_settings_min_pressure
        {
            get
            {
                return ResourceManager.GetString("report_settings_min_pressure", resourceCulture);
            }
        }

        internal static string report_settings_mode
        {
            get
            {
                return ResourceManager.GetString("report_settings_mode", resourceCulture);
            }
        }

        internal static string report_settings_pressure_unit
        {
            get
            {
                return ResourceManager.GetString("report_settings_pressure_unit", resourceCulture);
            }
        }

        internal static string report_settings_ramp_time
        {
            get
            {
                return ResourceManager.GetString("report_settings_ramp_time", resourceCulture);
            }
        }

        internal static string report_settings_ramp_time_unit
        {
            get
            {
                return ResourceManager.GetString("report_settings_ramp_time_unit", resourceCulture);
            }
        }

        internal static string report_settings_sn
        {
            get
            {
                return ResourceManager.GetString("report_settings_sn", resourceCulture);
            }
        }

        internal static string report_settings_start_pressure
        {
            get
            {
                return ResourceManager.GetString("report_settings_start_pressure", resourceCulture);
            }
        }

        internal static string report_settings_title
        {
            get
            {
                return ResourceManager.GetString("report_settings_title", resourceCulture);
            }
        }

        internal static string report_title
        {
            get
            {
                return ResourceManager.GetString("report_title", resourceCulture);
            }
        }

        internal static string SharingPanel_InitializeComponent_OpenFolderWhereFileIsSavedAfterSavingIt
        {
            get
            {
                return ResourceManager.GetString("SharingPanel_InitializeComponent_OpenFolderWhereFileIsSavedAfterSavingIt", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Z1
        {
            get
            {
                object obj = ResourceManager.GetObject("Z1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Z1_old
        {
            get
            {
                object obj = ResourceManager.GetObject("Z1_old", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
