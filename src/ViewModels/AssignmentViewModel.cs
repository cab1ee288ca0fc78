using fenrator.Models;

namespace fenrator.ViewModels;

/// <summary>
/// An assignment the trip can be given.
/// </summary>
public class AssignmentViewModel : ViewModelBase
{
    public AssignmentViewModel(Assignment model) => Model = model;

    public Assignment Model { get; }

    public int ID => Model.ID;

    public string Name => Model.Name;

    public bool IsVisible => true;
}
