/*
 * Extends ObservableCollection with bulk add and remove that run inside
 * SuspendNotificationContext, during which OnCollectionChanged drops change events.
 * ResumeNotification, handed to that context as its callback, raises a single Reset so listeners
 * reload the whole list. A range indexer copies a slice into a new list.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using fenrator.Utilities;

namespace fenrator.Extensions
{
  public class ExtendedObservableCollection<T> : ObservableCollection<T>
  {
    public ExtendedObservableCollection()
    {
      SuspendNotificationContext = new ReentrantContext(null, ResumeNotification);
    }

    public ExtendedObservableCollection(IEnumerable<T> items) : this()
    {
      // Initial items are added while suspended too, so construction raises no per-item events.
      using (SuspendNotificationContext.Enter())
      {
        foreach (var item in items)
        {
          this.Add(item);
        }
      }
    }

    public bool AreNotificationsSuspended => SuspendNotificationContext.IsActive;

    public ReentrantContext SuspendNotificationContext { get; }

    public IReadOnlyList<T> this[Range range]
    {
      get
      {
        // With Count 10 and range 2..^3, this gives start 2 and length 5, copying items 2 through
        // 6. A range outside the collection throws ArgumentOutOfRangeException.
        var (start, length) = range.GetOffsetAndLength(Count);
        var list = new List<T>(length);

        for (var i = 0; i < length; i++)
        {
          list.Add(Items[start + i]);
        }

        return list;
      }
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      // Events raised while suspended are discarded, not queued, so only the Reset from
      // ResumeNotification reports them.
      if (AreNotificationsSuspended)
      {
        return;
      }

      base.OnCollectionChanged(e);
    }

    public void AddRange(IEnumerable<T> list)
    {
      if (list is null)
      {
        throw new ArgumentNullException(nameof(list));
      }

      using (SuspendNotificationContext.Enter())
      {
        foreach (var item in list)
        {
          this.Add(item);
        }
      }
    }

    public void RemoveRange(IEnumerable<T> list)
    {
      if (list is null)
      {
        throw new ArgumentNullException(nameof(list));
      }

      using (SuspendNotificationContext.Enter())
      {
        // Remove drops only the first match of each item, and absent items are passed over without
        // error.
        foreach (var item in list)
        {
          this.Remove(item);
        }
      }
    }

    private void ResumeNotification()
    {
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
  }
}
