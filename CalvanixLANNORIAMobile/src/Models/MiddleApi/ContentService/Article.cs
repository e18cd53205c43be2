/*
 * Metadata of an article item: its publication date and source link.
 */
using System;

namespace Calvanix.LANNORIA.Mobile.Models.MiddleApi.ContentService
{
    public class Article
    {
        public DateTime PublishDate { get; set; }
        public string SourceLink { get; set; }
    }
}
