namespace Gardavan.UI.Properties {
    /// <summary>
    ///   Une classe de ressource fortement typ?e destin?e, entre autres, ? effectuer des recherches localis?es sur des cha?nes.
    /// </summary>
    // Cette classe a ?t? g?n?r?e automatiquement ? l'aide d'un outil, telle que StronglyTypedResourceBuilder
    // class via un outil tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis r?ex?cutez ResGen
    // avec l'option /str ou red?marrez Visual Studio.
    internal partial class Resources {

        internal static System.Drawing.Bitmap button_ahi_off {
            get {
                object obj = ResourceManager.GetObject("button-ahi-off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_ahi_on {
            get {
                object obj = ResourceManager.GetObject("button-ahi-on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_allevents_off {
            get {
                object obj = ResourceManager.GetObject("button-allevents-off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_allevents_on {
            get {
                object obj = ResourceManager.GetObject("button-allevents-on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_apneas_off {
            get {
                object obj = ResourceManager.GetObject("button-apneas-off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_apneas_on {
            get {
                object obj = ResourceManager.GetObject("button-apneas-on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Recherche une ressource localis?e de type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap button_close {
            get {
                object obj = ResourceManager.GetObject("button_close", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_compliance_off {
            get {
                object obj = ResourceManager.GetObject("button_compliance_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_compliance_on {
            get {
                object obj = ResourceManager.GetObject("button_compliance_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_dashboard_off {
            get {
                object obj = ResourceManager.GetObject("button_dashboard_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_dashboard_on {
            get {
                object obj = ResourceManager.GetObject("button_dashboard_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_day_off {
            get {
                object obj = ResourceManager.GetObject("button_day_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_day_on {
            get {
                object obj = ResourceManager.GetObject("button_day_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_events_comingsoon {
            get {
                object obj = ResourceManager.GetObject("button-events-comingsoon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_events_off {
            get {
                object obj = ResourceManager.GetObject("button_events_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_events_on {
            get {
                object obj = ResourceManager.GetObject("button_events_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_hypopneas_off {
            get {
                object obj = ResourceManager.GetObject("button-hypopneas-off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_hypopneas_on {
            get {
                object obj = ResourceManager.GetObject("button-hypopneas-on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_importshareddata {
            get {
                object obj = ResourceManager.GetObject("button_importshareddata", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_lastnight_off {
            get {
                object obj = ResourceManager.GetObject("button_lastnight_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_lastnight_on {
            get {
                object obj = ResourceManager.GetObject("button_lastnight_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_leaks_off {
            get {
                object obj = ResourceManager.GetObject("button-leaks-off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_leaks_on {
            get {
                object obj = ResourceManager.GetObject("button-leaks-on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_month_off {
            get {
                object obj = ResourceManager.GetObject("button_month_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_month_on {
            get {
                object obj = ResourceManager.GetObject("button_month_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_next_off {
            get {
                object obj = ResourceManager.GetObject("button_next_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_previous_off {
            get {
                object obj = ResourceManager.GetObject("button_previous_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_printsave_off {
            get {
                object obj = ResourceManager.GetObject("button_printsave_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_printsave_on {
            get {
                object obj = ResourceManager.GetObject("button_printsave_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_quality_off {
            get {
                object obj = ResourceManager.GetObject("button_quality_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_quality_on {
            get {
                object obj = ResourceManager.GetObject("button_quality_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_removethisdevice_off {
            get {
                object obj = ResourceManager.GetObject("button_removethisdevice_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_removethisdevice_on {
            get {
                object obj = ResourceManager.GetObject("button_removethisdevice_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_selectrange_off {
            get {
                object obj = ResourceManager.GetObject("button_selectrange_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_settings_off {
            get {
                object obj = ResourceManager.GetObject("button_settings_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_settings_on {
            get {
                object obj = ResourceManager.GetObject("button_settings_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_share_off {
            get {
                object obj = ResourceManager.GetObject("button_share_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_share_on {
            get {
                object obj = ResourceManager.GetObject("button_share_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_sharemydata {
            get {
                object obj = ResourceManager.GetObject("button_sharemydata", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_sync_off {
            get {
                object obj = ResourceManager.GetObject("button_sync_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_sync_on {
            get {
                object obj = ResourceManager.GetObject("button_sync_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_usage_off {
            get {
                object obj = ResourceManager.GetObject("button_usage_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_usage_on {
            get {
                object obj = ResourceManager.GetObject("button_usage_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_viewshareddata {
            get {
                object obj = ResourceManager.GetObject("button_viewshareddata", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_week_off {
            get {
                object obj = ResourceManager.GetObject("button_week_off", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap button_week_on {
            get {
                object obj = ResourceManager.GetObject("button_week_on", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Recherche une ressource localis?e de type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VALVIVO_logo {
            get {
                object obj = ResourceManager.GetObject("VALVIVO_logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap sleep_end {
            get {
                object obj = ResourceManager.GetObject("sleep_end", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap sleep_start {
            get {
                object obj = ResourceManager.GetObject("sleep_start", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap wake {
            get {
                object obj = ResourceManager.GetObject("wake", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap z1_no_data_image {
            get {
                object obj = ResourceManager.GetObject("z1_no_data_image", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Z1_top_down_1000___Black {
            get {
                object obj = ResourceManager.GetObject("Z1-top-down-1000 - Black", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
