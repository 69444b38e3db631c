/*
 * Extends a transit download queue entry with a change event that callers fire explicitly to tell
 * listeners QueueStatus may have changed.
 */
using System.ComponentModel;

using CommunityToolkit.Mvvm.ComponentModel;

using Albelio.Solrimex.Mobile.Models;
using Albelio.Solrimex.Mobile.Services;

namespace Albelio.Solrimex.Mobile.Views.Inspections;

public class TransitQueueViewModel : TransitDownloadqueue, INotifyPropertyChanged
{
    public new event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Only this method raises the event, and it names QueueStatus alone.
    /// </summary>
    public void UpdateState()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(QueueStatus)));
    }
}
