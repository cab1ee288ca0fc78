/*
 * Describes one navigation menu entry: its id, title, image, text color and target page type.
 * Selected and enabled flags notify listeners through PropertyChanged.
 */
namespace fenrator.Models;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using fenrator.Utilities;

public class NavigationMasterMenuItem : INotifyPropertyChanged
{
    private bool _enabled { get; set; }
    public int Id { get; set; }
    public string? Title { get; set; }
    public string? ImgSource { get; set; }
    public Microsoft.Maui.Graphics.Color? MyTextColor { get; set; }
    private bool _isSelected { get; set; }
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // This setter raises PropertyChanged on every assignment, even when the value has not
            // changed, and the Enabled setter behaves the same way.
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public bool Enabled
    {
        get => _enabled;
        set
        {
            _enabled = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Enabled)));
        }
    }

    public Type? TargetType { get; set; }

    public NavigationMasterMenuItem()
    {
        // Every new item targets MainContentPage until a caller assigns TargetType.
        TargetType = typeof(MainContentPage);

    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// When called without an argument, CallerMemberName fills propertyName with the calling
    /// member's name. The handler then runs through Util.SafeInvokeAsync, tagged with this class
    /// name.
    /// </summary>
    private async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        var changed = PropertyChanged;
        if (changed is not null)
        {
            await Util.SafeInvokeAsync(() => changed(this, new PropertyChangedEventArgs(propertyName)), nameof(NavigationMasterMenuItem));
        }
    }
}
