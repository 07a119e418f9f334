using System.ComponentModel;
using System.Windows.Media;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// What a plugin's start page shows: the node it heads, its title, text and pictures.
    /// </summary>
    public class PluginStartupPageInfo
    {
        public string NavigationNodeName { get; set; }
        public string Title { get; set; }
        public string Info { get; set; }
        public System.Drawing.Image HeaderImage { get; set; }
        public ImageSource HeaderImageSource { get; set; }
    }

    /// <summary>
    /// How a new BIOS authentication key is kept: exported to a file, also revocable through the
    /// directory, or exported to the cloud drive.
    /// </summary>
    public enum EXPORT_TYPE
    {
        CREATE_EXPORT,
        CREATE_EXPORT_REVOCE,
        CREATE_EXPORT_ONE_DRIVE,
        INVALID_TYPE
    }

    /// <summary>
    /// Base of the view models that tell their view when a property changes.
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
