/*
 * Maps fixed service Guids to TCP ports and API base URLs taken from a built-in table, building
 * each lookup dictionary lazily on first use under one shared lock. Each table row gives a service
 * three Guid/port pairs. GetPort accepts any of the three Guids, while GetApiServiceUrl accepts
 * only the API one. Whether KUBERNETES_SERVICE_HOST is set is read once at construction and
 * decides the host part of every URL. CreateServiceEndpoint only wraps its arguments in a value
 * holder.
 */
using System;
using System.Collections.Generic;
using Alrenex.Talvivex.Common.Interfaces;

namespace Alrenex.Talvivex.Common.IPC
{
    public class DefaultServiceEndpoints : IServiceEndpoints
    {        
        public DefaultServiceEndpoints()
        {
            _lockServicePorts = new object();
            // Any value, even an empty string, counts as set, and only an absent variable gives
            // false. The result is fixed for the object's lifetime, and URLs built later never
            // re-read the environment.
            _isKubernetes = Environment.GetEnvironmentVariable("KUBERNETES_SERVICE_HOST") != null;
        }

        public bool IsKubernetes { get { return _isKubernetes; } }

        /// <summary>
        /// Builds _servicePorts on the first call and reuses it after that. An unknown Guid throws
        /// a plain Exception rather than returning a default. For the first table row, passing its
        /// second Guid returns 7350.
        /// </summary>
        public int GetPort(Guid serviceId)
        {
            // The same lock object also guards _apiServiceUrls, so concurrent first calls build
            // each map only once and never race with each other.
            lock (_lockServicePorts)
            {
                if (_servicePorts == null)
                {
                    InitServicePorts();                    
                }

                int port;
                if (!_servicePorts.TryGetValue(serviceId, out port))
                {
                    throw new Exception("Unknown service ID " + serviceId.ToString());
                }

                return port;
            }
        }

        /// <summary>
        /// Only ApiServiceId keys are in this map, so a row's ServiceId or StatusServiceId throws
        /// here even though GetPort accepts it.
        /// </summary>
        public string GetApiServiceUrl(Guid apiServiceId)
        {
            lock (_lockServicePorts)
            {
                if (_apiServiceUrls == null)
                {
                    InitApiServiceUrls();
                }

                string url;
                if (!_apiServiceUrls.TryGetValue(apiServiceId, out url))
                {
                    throw new Exception("Unknown API service ID " + apiServiceId.ToString());
                }

                return url;
            }
        }
    
        
        /// <summary>
        /// Puts all three Guids of every row into one map. Dictionary.Add throws on a repeated key,
        /// so every Guid in the table must be distinct across all three columns.
        /// </summary>
        private void InitServicePorts()
        {
            _servicePorts = new Dictionary<Guid, int>();

            foreach (var address in Services)
            {
                _servicePorts.Add(address.ApiServiceId, address.ApiServicePort);
                _servicePorts.Add(address.ServiceId, address.ServicePort);
                _servicePorts.Add(address.StatusServiceId, address.StatusServicePort);
            }
        }

        private void InitApiServiceUrls()
        {
            _apiServiceUrls = new Dictionary<Guid, string>();

            foreach (var address in Services)
            {
                if (_isKubernetes)
                {
                    _apiServiceUrls.Add(address.ApiServiceId, "http://127.0.0.1:" + address.ApiServicePort);
                }
                else
                {
                    _apiServiceUrls.Add(address.ApiServiceId, "http://" + address.ApiServiceName + ":" + address.ApiServicePort);
                }                
            }
        }

        /// <summary>
        /// Returns a holder of the given values. Nothing is opened or bound here, and its Dispose
        /// releases nothing.
        /// </summary>
        public IServiceEndpoint CreateServiceEndpoint(string name, Guid serviceId, int port, ILogger logger)
        {
            return new ServiceEndpoint(name, serviceId, port, logger);
        }

        /// <summary>
        /// One row of the table: a host name plus three Guid/port pairs, for the API, the service
        /// and the status.
        /// </summary>
        private class ServiceAddress
        {
            public ServiceAddress(string apiServiceName, Guid apiServiceId, int apiServicePort, Guid serviceId, int servicePort, Guid statusServiceId, int statusServicePort)
            {
                ApiServiceName = apiServiceName;

                ServiceId = serviceId;
                ServicePort = servicePort;

                ApiServiceId = apiServiceId;
                ApiServicePort = apiServicePort;

                StatusServiceId = statusServiceId;
                StatusServicePort = statusServicePort;
            }

            public string ApiServiceName;

            public Guid ServiceId;
            public int ServicePort;

            public Guid ApiServiceId;
            public int ApiServicePort;

            public Guid StatusServiceId;
            public int StatusServicePort;
        }

        private class ServiceEndpoint : IServiceEndpoint, IDisposable
        {
            public ServiceEndpoint(string name, Guid serviceId, int port, ILogger logger)
            {
                Name = name;
                ServiceId = serviceId;
                Port = port;
                Logger = logger;
            }

            public string Name { get; private set; }
            public Guid ServiceId { get; private set; }
            public int Port { get; private set; }
            public ILogger Logger { get; private set; }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Guards the lazy creation of both maps, which stay null until their first lookup.
        /// </summary>
        private object _lockServicePorts;
        private Dictionary<Guid, int> _servicePorts;
        private Dictionary<Guid, string> _apiServiceUrls;

        private bool _isKubernetes;

        /// <summary>
        /// Constructor arguments per row are name, API Guid and port, service Guid and port, then
        /// status Guid and port. In every row the service port is 30 above the API port and the
        /// status port is 60 above it. Rows are not in port order, so look entries up by Guid, not
        /// by position.
        /// </summary>
        private List<ServiceAddress> Services = new List<ServiceAddress>()
        {
             new ServiceAddress("dataristix-core",                  new Guid("28ddfb90-8c50-45cf-93f4-4127117695c6"), 7320, new Guid("89e0900d-c73b-408c-9196-5d60a1bed9a6"), 7350, new Guid("6d116610-a673-48a4-b09d-9d01376664ba"), 7380),
             new ServiceAddress("dataristix-for-csv",               new Guid("1b068b9a-83b4-4353-b705-7c5662b1422b"), 7321, new Guid("e26809a3-492c-4b3b-89a2-a8b2a6506d49"), 7351, new Guid("64c90029-cbc2-4172-bed6-3c389017e31a"), 7381),
             new ServiceAddress("dataristix-for-email",             new Guid("13d61454-cbc8-402d-8521-12d52ba74f31"), 7322, new Guid("8a884b82-7aea-4e9c-a419-61352ef0b328"), 7352, new Guid("d3b28cbf-4eca-4a93-a81f-4ed9ac4af0c1"), 7382),
             new ServiceAddress("dataristix-for-excel",             new Guid("dfb4d127-542b-43b4-9c0d-690d7c5bc9eb"), 7323, new Guid("f017566e-8b8e-468e-a5d7-26b5a3d27589"), 7353, new Guid("98c17b8c-f620-4436-b038-4c5095738a46"), 7383),
             new ServiceAddress("dataristix-for-mqtt",              new Guid("8ea59655-f9ce-48b6-b502-24648d069caa"), 7324, new Guid("de802169-8099-48e9-983b-9c8a00d417f3"), 7354, new Guid("93056265-9ed3-409f-952c-4de67122d078"), 7384),

             new ServiceAddress("dataristix-for-oracle",            new Guid("98b3fb13-a404-46f7-99fc-cce3e85170d7"), 7333, new Guid("f6b2909e-6688-432e-b469-9f0e3cd5ae4d"), 7363, new Guid("91942497-d452-45a9-a879-ea884b97d2c1"), 7393),
             new ServiceAddress("dataristix-for-mysql",             new Guid("690fa1b3-7f8b-4956-8f52-c1d197a4ef38"), 7334, new Guid("27e8fdf7-303d-4c1e-bd99-69d09958d7bc"), 7364, new Guid("c9f58290-bdda-4c48-a772-cf3982b9c246"), 7394),
             new ServiceAddress("dataristix-for-postgresql",        new Guid("01414112-7287-4d5d-ada3-f6e3444e9c29"), 7335, new Guid("b0482822-63d1-49d0-ab78-15eb28cf0ec1"), 7365, new Guid("43a613ae-e9d5-4225-9e4a-fb40b20588df"), 7395),
              new ServiceAddress("dataristix-for-sqlite",            new Guid("a4cbde86-7c0c-481e-a0e4-2dbbf888aaad"), 7326, new Guid("17880b71-8227-4f01-8d23-28a87c92306f"), 7356, new Guid("f3b02af8-6d4c-41fb-85cf-5acf1a27479b"), 7386),

             new ServiceAddress("dataristix-for-sqlserver",         new Guid("6f62cb2e-176b-41a4-acd8-6d483e88cc0e"), 7332, new Guid("f7cabde8-3a3f-4630-9b37-6a8c35f9772c"), 7362, new Guid("f34a3826-69ef-462f-a0ee-407fc0115049"), 7392),
             new ServiceAddress("dataristix-for-opcua",             new Guid("a48cfe45-b282-483e-8eb0-5f3f4d75473e"), 7325, new Guid("49630085-9ee9-4483-a470-bae7b78f2c0a"), 7355, new Guid("d517159d-197c-4f40-98c0-9e0973777319"), 7385),

             new ServiceAddress("dataristix-for-powerbi",           new Guid("3a198c09-29f6-490a-b24c-5bffc814d435"), 7327, new Guid("d1c1d650-5627-4590-bbd9-2d23c4898ffd"), 7357, new Guid("09f9f9a6-d798-411b-80f8-7395993c9568"), 7387),
             new ServiceAddress("dataristix-for-rest",              new Guid("615832b7-89a7-44e8-9012-596ba3dd9a16"), 7328, new Guid("e242a170-3257-4d6e-8f9d-0a3486a75ae4"), 7358, new Guid("90767752-39ec-4d07-bf47-e0d35cd49fbd"), 7388),
              new ServiceAddress("dataristix-for-script",              new Guid("d1395540-87d7-4bcc-8a04-751343ef63d7"), 7329, new Guid("fbe11852-8cc2-4098-9083-6f05631a8d20"), 7359, new Guid("a4405815-0323-4ed7-9521-c8deda3692a3"), 7389),

             new ServiceAddress("dataristix-for-googlesheets",             new Guid("9065599b-4f18-4773-94e7-1f3093b143ab"), 7339, new Guid("943de25e-4822-4cff-beb8-155f153731df"), 7369, new Guid("77790991-8b37-49fb-bfa3-dda4a9a4d3cd"), 7399),
             new ServiceAddress("dataristix-for-iotdevices",             new Guid("de5613f5-1a0a-4a9c-8a11-48b1b869e45a"), 7340, new Guid("160badb6-383e-4004-915c-378b1c5deab9"), 7370, new Guid("3d1ed072-00c5-4ad7-8d0f-0b67a42f848e"), 7400)

        };



    }
}
