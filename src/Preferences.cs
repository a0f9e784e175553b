namespace Zentevik.RennoZo.InformationModels.Preferences
{
    /// <summary>
    /// Names and values of the viewing preferences.
    /// </summary>
    public static class PreferencesConstants
    {
        /// <summary>
        /// Preferences of the grey-level window.
        /// </summary>
        public static class Windowing
        {
            /// <summary>
            /// How a window is presented to the user.
            /// </summary>
            public enum WindowingModelValues
            {
                /// <summary>
                /// Window width and window level (center).
                /// </summary>
                WidthLevel = 0,

                /// <summary>
                /// Lower and upper limit of the window.
                /// </summary>
                UpperLowerLevel = 1
            }
        }
    }

    /// <summary>
    /// The units in which PET pixel values are preferably shown.
    /// </summary>
    public class PreferredPetUnitSystem
    {
        /// <summary>
        /// Creates a unit system that shows values as they are stored until its properties are set.
        /// </summary>
        public PreferredPetUnitSystem()
        {
        }

        /// <summary>
        /// True to label values stored in g/ml (Units GML) as SUV.
        /// </summary>
        public bool DisplayGMLAsSUV { get; set; }

        /// <summary>
        /// The preferred activity unit (e.g. MBq or mCi); its family (SI or conventional) decides in which
        /// unit activity concentrations are shown.
        /// </summary>
        public string PrefActivityUnitFlavor { get; set; }

        /// <summary>
        /// The preferred kind of value: "SUV", "Activity" (activity concentration) or anything else for the
        /// stored unit.
        /// </summary>
        public string PrefIntensityUnitCategory { get; set; }

        /// <summary>
        /// The SUV normalisation: "BW" (body weight), "BSA" (body surface area) or "LBM" (lean body mass).
        /// </summary>
        public string PrefSUVMethod { get; set; }
    }
}
