/*
 * Holds a decimal odometer reading with PropertyChanged support. Assigning OdometerReading raises
 * no event itself, so listeners hear of changes only through OnPropertyChanged, which runs the
 * handler via Util.SafeInvokeAsync.
 */
namespace fenrator.Models;

using System.ComponentModel;
using fenrator.Utilities;

internal class Odometer : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    public decimal OdometerReading { get; set; }

    protected virtual async void OnPropertyChanged(string propertyName)
    {
        var changed = PropertyChanged;
        if (changed is not null)
        {
            await Util.SafeInvokeAsync(() => changed(this, new PropertyChangedEventArgs(propertyName)), nameof(Odometer));
        }
    }
}
