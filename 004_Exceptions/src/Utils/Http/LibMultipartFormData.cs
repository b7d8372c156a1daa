/*
 * Reads each part of multipart form content as a string into a dictionary keyed by the part's
 * Content-Disposition name.
 */
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;

namespace JaldaTo
{
    public static class LibMultipartFormData
    {
        public static async Task<Dictionary<string, object>> ToDictionary(this MultipartFormDataContent content)
        {
            var dictionary = new Dictionary<string, object>();

            foreach (var stringContent in content)
            {
                // A name arriving as "campo" becomes campo. Parts without a name are skipped.
                var key = stringContent.Headers.ContentDisposition?.Name?.Trim('\"');

                if(key.IsNotEmpty())
                {
                    var value = await stringContent.ReadAsStringAsync();
                    // Two parts with the same name make Add throw ArgumentException.
                    dictionary.Add(key, value);
                }
            }

            return dictionary;
        }

    }
}
