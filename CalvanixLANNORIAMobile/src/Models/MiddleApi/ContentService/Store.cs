/*
 * Metadata of a store item: its type and position.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Store
    {
        public StoreType Type { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
