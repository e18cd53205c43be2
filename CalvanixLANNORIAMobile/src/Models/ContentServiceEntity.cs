using System;
using SQLite;
using Calvanix.LANNORIA.Mobile.Interfaces;

namespace Calvanix.LANNORIA.Mobile.Models
{
    /// <summary>
    /// A cached answer of the content service, keyed by its request.
    /// </summary>
    public class ContentServiceEntity : IDatabaseEntity
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }

        [Unique]
        public string Key { get; set; }

        public DateTimeOffset LastAccessed { get; set; }

        public string ETag { get; set; }

        public string Content { get; set; }
    }
}
