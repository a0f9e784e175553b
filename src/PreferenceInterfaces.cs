using Zentevik.RennoZo.InformationModels.Preferences;

namespace Zentevik.RennoZo.Interfaces
{
    /// <summary>
    /// Preferences that apply to all modalities.
    /// </summary>
    public interface IGlobalPreferences
    {
        /// <summary>
        /// How windows of CT images are presented.
        /// </summary>
        PreferencesConstants.Windowing.WindowingModelValues CT_WindowingModel { get; }

        /// <summary>
        /// How windows of MR images are presented.
        /// </summary>
        PreferencesConstants.Windowing.WindowingModelValues MR_WindowingModel { get; }

        /// <summary>
        /// How windows of NM images are presented.
        /// </summary>
        PreferencesConstants.Windowing.WindowingModelValues NM_WindowingModel { get; }

        /// <summary>
        /// How windows of PET images are presented.
        /// </summary>
        PreferencesConstants.Windowing.WindowingModelValues PET_WindowingModel { get; }

        /// <summary>
        /// How windows of images of any other modality are presented.
        /// </summary>
        PreferencesConstants.Windowing.WindowingModelValues Other_WindowingModel { get; }

        /// <summary>
        /// The preferred activity unit, e.g. MBq; its text names the unit.
        /// </summary>
        object ActivityUnits { get; }
    }

    /// <summary>
    /// PET preferences, read by section and key.
    /// </summary>
    public interface IPETPreferences
    {
        /// <summary>
        /// The value of a key in a section, or null when there is none.
        /// </summary>
        string GetString(string section, string key);
    }
}
