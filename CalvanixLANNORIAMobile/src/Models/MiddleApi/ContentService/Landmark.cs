/*
 * Metadata of a landmark item: its address, source link and the city item it belongs to.
 */
using Calvanix.LANNORIA.Mobile.Models.MiddleApi.Shared;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Landmark
    {
        public string Address { get; set; }
        public Content<City> City { get; set; }
        public string SourceLink { get; set; }
    }
}
