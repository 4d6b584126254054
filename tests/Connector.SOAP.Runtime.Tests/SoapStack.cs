using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Alrenex.Talvivex.Common.IPC;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Common.ServiceHost;
using Alrenex.Talvivex.Connector.SOAP.IPC.Contracts;
using Alrenex.Talvivex.Win.ChildProcess;
using Xunit;

namespace Connector.SOAP.Runtime.Tests;

// Shared by the runtime and web API tests: the SOAP stand-in on a free port, a copy of the built runtime
// (out/soap/runtime) pointed at the data folder and run under mono through JobService as the service launches it,
// and the SOAP service (028) in this process. The caller writes appsettings.json beside the tests first.
public sealed class SoapStack : IDisposable
{
    public readonly string StubUrl;
    readonly Process _stub;
    readonly JobService _jobs = new(false);
    readonly Alrenex.Talvivex.Connector.SOAP.Core.Service _service;

    public SoapStack(string root, string data)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        StubUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        _stub = Process.Start("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Alrenex.Talvivex.Stubs.SoapServer.dll")}\" --port {new Uri(StubUrl).Port}");

        // The runtime reads its data folder from its exe.config: run a copy that points at ours.
        var runtime = Directory.CreateDirectory(Path.Combine(root, "runtime")).FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "../../../../../out/soap/runtime")))
            File.Copy(file, Path.Combine(runtime, Path.GetFileName(file)));
        var exe = Path.Combine(runtime, "Alrenex.Talvivex.Connector.SOAP.Runtime.exe");
        File.WriteAllText(exe + ".config", File.ReadAllText(exe + ".config").Replace("/tmp/talvivex/data", data));

        var settings = new ServiceSettings(null, CommonSOAP64.ModuleName, CommonSOAP64.ShortModuleName, CommonSOAP64.DefaultPodServicePort, CommonSOAP64.DefaultPodStatusServicePort, false);
        _service = new Alrenex.Talvivex.Connector.SOAP.Core.Service(new Alrenex.Talvivex.Common.DataProtection.SecureStore(settings.SecretFolder, settings.ModuleParentFolder, settings.ModuleName, "tests"), settings);
        _service.Initialize();
        // After Initialize, which clears a stale runtime endpoint, as the service's own Start launches it.
        Assert.NotEqual(IntPtr.Zero, _jobs.CreateProcess(exe, null, null, null));
        var endpoints = new ServiceEndpoints(data, new NullLogger());
        for (var i = 0; i < 150 && !(endpoints.GetPort(CommonSOAP64.ConnectorRuntimeServiceId) != 0 && StubListens()); i++)
            Thread.Sleep(200);
        _service.Start();
    }

    bool StubListens()
    {
        try { using var client = new TcpClient("127.0.0.1", new Uri(StubUrl).Port); return true; }
        catch (SocketException) { return false; }
    }

    public void Dispose()
    {
        _service.Stop();
        _jobs.Shutdown();
        _stub.Kill();
    }
}
