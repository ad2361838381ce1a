/*
 * Performs a blocking HTTP GET that asks for JSON. The base URL and a relative query part are
 * combined by HttpClient. On a success status the body is stored in Result and true is returned;
 * otherwise an exception is thrown.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DallaDex
{
    public class RestConsumer
    {
        private String UrlParams;
        private String Url;
        public String Result { get; set; }

        public RestConsumer(String url, String urlParams)
        {
            UrlParams = urlParams;
            Url = url;
        }

        public Boolean Execute()
        {
            HttpClient client = new HttpClient();
            client.BaseAddress = new Uri(Url);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Blocks the calling thread until the response arrives; UrlParams is resolved relative
            // to the base address.
            HttpResponseMessage response = client.GetAsync(UrlParams).Result;
            if (response.IsSuccessStatusCode)
            {
                Result = response.Content.ReadAsStringAsync().Result;
                
            }
            else
            {
                // The message carries the URL and both forms of the status, so a 404 reads
                // "...<url><params> - 404 - NotFound".
                throw new System.Net.Http.HttpRequestException(Url + UrlParams + " - " + (int)response.StatusCode + " - " + response.StatusCode);
            }
            client.Dispose();
            return true;
        }
    }
}
