/*
 * Metadata of an event item: its start date, place and source link.
 */
using System;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Event
    {
        public DateTime StartDate { get; set; }
        public string Place { get; set; }
        public string SourceUrl { get; set; }
    }
}
