/*
 * An exception for network connection failures that holds a raw response body in Content and can
 * turn it into a type the caller picks, using Json.NET.
 */
using System;
using Newtonsoft.Json;
using Calvanix.LANNORIA.Mobile.Extensions;
using Calvanix.LANNORIA.Mobile.Interfaces;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Exceptions
{
    public class NetworkConnectionException : Exception, IContentServiceException
    {
        public NetworkConnectionException(string message) : base(message)
        {
        }

        public NetworkConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string Content { get; set; }

        public ContentServiceEntity ContentServiceEntity { get; set; }

        public T GetContentAs<T>()
        {
            // When Content is not present, this returns default(T), which is null for reference
            // types, instead of passing Content to the deserializer.
            if (!Content.IsPresent())
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(Content);
        }
    }
}
