using System;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class City
    {
        /// <summary>
        /// Title of the city used when there is neither a location nor a chosen city.
        /// </summary>
        public static string Default { get; } = "Симферополь";

        public Coordinate Coordinates { get; set; }
        public double AirTemperature { get; set; }
        public double WaterTemperature { get; set; }
        public bool Sea { get; set; }
        /// <summary>
        /// UTC time of the weather reading.
        /// </summary>
        public DateTime WeatherUpdateTimestamp { get; set; }
    }
}
