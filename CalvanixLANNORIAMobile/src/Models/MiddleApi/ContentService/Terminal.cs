/*
 * Metadata of a terminal item: its type and position.
 */
namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Terminal
    {
        public TerminalType Type { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
