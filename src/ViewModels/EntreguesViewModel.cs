using System.Threading.Tasks;

namespace RennoTo
{
    /// <summary>
    /// The parcels of Finalizadas. Deleting is on while the page is in multi-select.
    /// </summary>
    public class EntreguesViewModel
    {
        public ObservableRangeCollection<TrackerViewObject> Items { get; } = new ObservableRangeCollection<TrackerViewObject>();

        public bool Deleting { get; set; }

        /// <summary>
        /// Reads the list from storage when it differs from what is shown, or always with force.
        /// </summary>
        public async Task LoadItems(bool force)
        {
            if (force || Items.Count != AppSettings.GetEncomendasTotal(1))
                Items.ReplaceRange(await AppSettings.GetEncomendas(1));
        }
    }
}
