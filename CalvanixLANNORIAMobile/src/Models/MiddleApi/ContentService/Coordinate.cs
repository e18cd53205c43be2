/*
 * A geographic point given as latitude and longitude.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Coordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
