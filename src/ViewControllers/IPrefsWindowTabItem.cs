using VectorEditor.Core.ViewModels;


namespace VectorEditor.Mac.ViewControllers
{
    // tab items in the preferences window implement this.
    interface IPrefsWindowTabItem
    {
        /// <summary>
        /// The preferences window can hand its view model to any tab through this property.
        /// </summary>
        PreferencesWindowViewModel ViewModel { get; set; }
    }
}
