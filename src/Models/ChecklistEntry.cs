/*
 * Models one vehicle checklist item. It has Good and Defect checkboxes, a defect note and a
 * "0"/"1" response derived from the checkboxes, and listeners learn of changes through
 * PropertyChanged. Both checkboxes start false. Once either one is set true, the setters call each
 * other so that exactly one stays checked.
 */
namespace fenrator.Models;

using System.ComponentModel;
using fenrator.Utilities;

internal class ChecklistEntry : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    public int id { get; set; }
    public string? token { get; set; }
    public string? itemString { get; set; }
    public bool response { get; set; }

    public int vehicleID { get; set; }
    private bool checkboxGood { get; set; }
    private bool checkboxDefect { get; set; }
    private string defectNote = string.Empty;

    public bool CheckboxGood
    {
        get => checkboxGood;
        set
        {
            // The equality check ends the mutual calls, because the nested setter finds its value
            // already in place and does nothing. Setting Good to true while Defect is checked
            // raises CheckboxDefect first, then CheckboxGood.
            if (checkboxGood != value)
            {
                checkboxGood = value;
                CheckboxDefect = !value; // Ensuring mutual exclusivity
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckboxGood)));
            }
        }
    }

    public bool CheckboxDefect
    {
        get => checkboxDefect;
        set
        {
            if (checkboxDefect != value)
            {
                checkboxDefect = value;
                CheckboxGood = !value; // Ensuring mutual exclusivity
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckboxDefect)));
            }
        }
    }

    public string DefectNote
    {
        get => defectNote;
        set
        {
            if (defectNote == value)
            {
                return;
            }

            defectNote = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefectNote)));
        }
    }

    public string? responseString
    {
        // Returns "1" whenever Good is unchecked, so an entry with neither box ticked gives the
        // same value as a defect.
        get => CheckboxGood ? "0" : "1";
    }

    protected virtual async void OnPropertyChanged(string propertyName)
    {
        // Copies the handler to a local, so an unsubscribe between the check and the call cannot
        // leave it null.
        var changed = PropertyChanged;
        if (changed is not null)
        {
            await Util.SafeInvokeAsync(() => changed(this, new PropertyChangedEventArgs(propertyName)), nameof(ChecklistEntry));
        }
    }
}
