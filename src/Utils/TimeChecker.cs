/*
 * Checks the local clock against an online time service. IsTimeValid fetches the service's JSON,
 * maps it to TimeResponse and compares its datetime value with DateTime.Now. Any failure to get a
 * 200 response becomes a TimeCheckException, which LicenseManager.VerifyProducts catches.
 */
using System;
using System.Net.Http;

namespace ObtaVio.Licensing.Utils {
    using Newtonsoft.Json;

    public class TimeResponse {
        [JsonProperty(PropertyName = "datetime")]
        public DateTime CurrentTime { get; set; }

        [JsonProperty(PropertyName = "utc_datetime")]
        public DateTime CurrentUtcTime { get; set; }

        [JsonProperty(PropertyName = "unixtime")]
        public long UnixTime { get; set; }
    }

    public class TimeCheckException : Exception {
        public TimeCheckException(string message) : base(message) {}
    }

    public class TimeChecker {
        HttpClient httpClient = new HttpClient();

        /// <summary>
        /// The time service that IsTimeValid asks.
        /// </summary>
        public String TimeServerUrl { get; set; } = "https://worldtimeapi.org/api/timezone/Etc/GMT";

        public Boolean IsTimeValid() {
            HttpResponseMessage response = null;
            // A request that throws (Wait raises it as an AggregateException) leaves the loop at
            // once without a retry, and the catch below turns it, like the non-OK case, into a
            // TimeCheckException.
            try {
                int retries = 0;
                // Repeats the request until it returns 200 OK, up to ten extra attempts with no
                // delay between them.
                do {
                    var getTask = httpClient.GetAsync(TimeServerUrl);
                    getTask.Wait();
                    response = getTask.Result;

                    if(response.StatusCode == System.Net.HttpStatusCode.OK) {
                        break;
                    }

                } while(retries++ < 10);

                if(response.StatusCode != System.Net.HttpStatusCode.OK) {
                throw new TimeCheckException("Could not connect to time server");
                }
            }
            catch(Exception) {
                throw new TimeCheckException("Could not connect to time server");
            }

            var readTask = response.Content.ReadAsStringAsync();
            readTask.Wait();

            var data = readTask.Result;
            var reference = JsonConvert.DeserializeObject<TimeResponse>(data);

            var referenceTime = reference.CurrentTime;
            var local = DateTime.Now;

            // Valid when the reference lies within one hour either side of local time, edges
            // included: with a reference of 12:00, local 12:59 passes and local 13:01 fails.
            return !(referenceTime > local.AddHours(1) || referenceTime < local.AddHours(-1));
        }
    }
}
