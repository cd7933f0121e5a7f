/*
 * Blocking client for an estate manager web API. Each request builds its URL from HttpHostname,
 * puts the API key in the query string, uses a new HttpClient with a 20 second timeout, and reads
 * the JSON body with DataContractJsonSerializer. Before each request the method calls
 * DetectTransportMethod unless an earlier detection has succeeded, so the scheme is learned once
 * and then reused. A 403 reply becomes UnauthorizedAccessException. EMDevice, EMGroup and
 * EMToolConnection are the data contracts the replies map to.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using VelriBex;

namespace JaldeRix.EstateManager
{
    /// <summary>
    /// Holds the settings for one server. transportScheme and transportDetectionComplete are shared
    /// by every request method and are set only by DetectTransportMethod.
    /// </summary>
    public class EMAPIHelper
    {
        /// <summary>
        /// Message of the UnauthorizedAccessException that every request method throws on a 403
        /// reply.
        /// </summary>
        const string forbiddenErrorString = "Forbidden: Invalid API Key";

        string address;
        int port;
        /// <summary>
        /// Starts as http. After detection it holds the scheme the request finally reached, for
        /// example https after a redirect.
        /// </summary>
        string transportScheme = "http";
        string apiKey;
        /// <summary>
        /// Stays false while detection keeps failing, so each request method tries detection again
        /// first.
        /// </summary>
        bool transportDetectionComplete;

        public string HttpHostname
        {
            get
            {
                var httpString = (transportScheme + "://" + address);

                if (this.port != 80 && this.port != 443)
                {
                    httpString += ":" + port;
                }

                return httpString;
            }
        }

        public EMAPIHelper(string address, int port, string apiKey)
        {
            this.address = address;
            this.port = port;
            this.apiKey = apiKey;
        }

        public void DetectTransportMethod()
        {
            // Any failure, including the 20 second timeout, is swallowed here. The scheme stays
            // unchanged and the flag stays false, so the next API call tries again.
            try
            {
                using (var client = new System.Net.Http.HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(20);

                    // The status code is not checked, so any reply completes detection and fixes
                    // the scheme.
                    using (var response = client.GetAsync(HttpHostname).Result)
                    {
                        // After automatic redirects, the request message holds the final URI,
                        // whose scheme the server actually answered on.
                        transportScheme = response.RequestMessage.RequestUri.Scheme;
                        transportDetectionComplete = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public EMGroup GetAddressBook()
        {
            // If detection failed, the request still goes ahead with the current scheme, http by
            // default.
            if (!transportDetectionComplete) { DetectTransportMethod(); }

            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(20);

                // .Result blocks the calling thread, and a network failure or timeout comes out as
                // AggregateException.
                using (var response = client.GetAsync(HttpHostname + "/api/V1/Group/GetAddressBook?apikey=" + apiKey).Result)
                {
                    using (var content = response.Content)
                    {
                        // Only 403 gets its own exception here. Any other status, such as 404 or
                        // 500, goes on to the JSON reader.
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            throw new UnauthorizedAccessException(forbiddenErrorString);
                        }

                        using (var stream = content.ReadAsStreamAsync().Result)
                        {
                            // Children makes the address book a tree of EMGroup nodes rooted at
                            // the returned group.
                            return (EMGroup)new DataContractJsonSerializer(typeof(EMGroup)).ReadObject(stream);
                        }
                    }
                }
            }
        }

        public IEnumerable<EMDevice> GetDevicesInGroup(int groupId)
        {
            if (!transportDetectionComplete) { DetectTransportMethod(); }

            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(20);

                // Only page 1 with pageSize 200 is requested, so at most 200 devices of the group
                // are returned.
                using (var response = client.GetAsync(HttpHostname + "/api/V1/Group/GetDevicesInGroup/" + groupId.ToString() + "?page=1&pageSize=200&apikey=" + apiKey).Result)
                {
                    // Here the 403 check runs before the content is taken, unlike in the other
                    // methods; the result is the same.
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        throw new UnauthorizedAccessException(forbiddenErrorString);
                    }

                    using (var content = response.Content)
                    {
                        using (var stream = content.ReadAsStreamAsync().Result)
                        {
                            // The cast holds because the serializer was built for List<EMDevice>.
                            return (List<EMDevice>)new DataContractJsonSerializer(typeof(List<EMDevice>)).ReadObject(stream);
                        }
                    }
                }
            }
        }

        public IEnumerable<EMDevice> GetOrphanedDevices()
        {
            if (!transportDetectionComplete) { DetectTransportMethod(); }

            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(20);

                // Uses the same single page of at most 200 devices as GetDevicesInGroup.
                using (var response = client.GetAsync(HttpHostname + "/api/V1/Group/getorphaneddevices/?page=1&pageSize=200&apikey=" + apiKey).Result)
                {
                    using (var content = response.Content)
                    {
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            throw new UnauthorizedAccessException(forbiddenErrorString);
                        }

                        using (var stream = content.ReadAsStreamAsync().Result)
                        {
                            return (List<EMDevice>)new DataContractJsonSerializer(typeof(List<EMDevice>)).ReadObject(stream);
                        }
                    }
                }
            }
        }

        public EMDevice GetDevice(string friendlySerialNumber)
        {
            if (!transportDetectionComplete) { DetectTransportMethod(); }

            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(20);

                // The serial goes into the URL path unescaped, so it must already be URL-safe
                // text.
                using (var response = client.GetAsync(HttpHostname + "/api/V1/Device/Get/" + friendlySerialNumber + "?apikey=" + apiKey).Result)
                {
                    using (var content = response.Content)
                    {
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            throw new UnauthorizedAccessException(forbiddenErrorString);
                        }

                        using (var stream = content.ReadAsStreamAsync().Result)
                        {
                            return (EMDevice)new DataContractJsonSerializer(typeof(EMDevice)).ReadObject(stream);
                        }
                    }
                }
            }
        }

        public EMToolConnection StartToolServer(string friendlySerial)
        {
            if (!transportDetectionComplete) { DetectTransportMethod(); }

            using (var client = new System.Net.Http.HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(20);

                using (var response = client.GetAsync(HttpHostname + "/api/V1/Tools/StartToolServer/" + friendlySerial + "?apikey=" + apiKey).Result)
                {
                    using (var content = response.Content)
                    {
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            throw new UnauthorizedAccessException(forbiddenErrorString);
                        }

                        // Unlike the fetch methods, this one treats any status other than 200 as
                        // an error and puts the reason phrase in the message, for example "Unable
                        // to connect: Not Found".
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            throw new Exception("Unable to connect: " + response.ReasonPhrase);
                        }

                        using (var stream = content.ReadAsStreamAsync().Result)
                        {
                            return (EMToolConnection)new DataContractJsonSerializer(typeof(EMToolConnection)).ReadObject(stream);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// JSON fields map by their DataMember names, and each setter stores its value through
    /// ViewModelBase.SetProperty with a lambda naming the property.
    /// </summary>
    [DataContract]
    public class EMDevice : ViewModelBase
    {
        long serial;
        [DataMember(Name = "Serial")]
        public long Serial
        {
            get { return serial; }
            set
            {
                SetProperty(ref serial, value, () => Serial);
            }
        }

        string friendlySerial;
        [DataMember(Name = "FriendlySerial")]
        public string FriendlySerial
        {
            get { return friendlySerial; }
            set
            {
                SetProperty(ref friendlySerial, value, () => FriendlySerial);
            }
        }

        /// <summary>
        /// Kept as the raw integer from the reply; no meaning is assigned to its values here.
        /// </summary>
        int deviceState;
        [DataMember(Name = "DeviceState")]
        public int DeviceState
        {
            get { return deviceState; }
            set
            {
                SetProperty(ref deviceState, value, () => DeviceState);
            }
        }

        bool isVideoCapable;
        [DataMember(Name = "IsVideoCapable")]
        public bool IsVideoCapable
        {
            get { return isVideoCapable; }
            set
            {
                SetProperty(ref isVideoCapable, value, () => IsVideoCapable);
            }
        }

        bool isConnected;
        [DataMember(Name = "IsConnected")]
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                SetProperty(ref isConnected, value, () => IsConnected);
            }
        }
    }

    /// <summary>
    /// Recursive group node. Children stays null when a reply omits that field.
    /// </summary>
    [DataContract]
    public class EMGroup
    {
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Children")]
        public IEnumerable<EMGroup> Children { get; set; }
    }

    /// <summary>
    /// Reply of StartToolServer, read from the IPAddress and Port fields of the JSON.
    /// </summary>
    [DataContract]
    public class EMToolConnection
    {
        [DataMember(Name = "IPAddress")]
        public string IPAddress { get; set; }

        [DataMember(Name = "Port")]
        public int Port { get; set; }
    }
}
