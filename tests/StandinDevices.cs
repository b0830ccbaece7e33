using System;
using System.IO;
using IPhoneConnector;
using Xunit;

/// <summary>The devices folder the mobile-device stand-in serves. The stand-in reads MOBILEDEVICE_STANDIN_ROOT
/// once a process, so one folder serves the whole run, shared by the classes of the "Devices" collection,
/// which run one after another.</summary>
public class StandinDevices : IDisposable
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N"));

    static StandinDevices()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(Root + "-staging");
        Environment.SetEnvironmentVariable("MOBILEDEVICE_STANDIN_ROOT", Root);
        // IPhoneFileSystem learns of devices from the listener once its static constructor has run, which the
        // program's CIPodConnect.StartListen does first; the classes that listen directly need the same order.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GarviVo.IPodDevice.FileSystems.IPhoneFileSystem).TypeHandle);
    }

    /// <summary>Stops the stand-in's poll thread, or the test domain cannot unload.</summary>
    public void Dispose()
    {
        IPhoneConnectionListener.StopListen();
        Directory.Delete(Root, true);
        Directory.Delete(Root + "-staging", true);
    }
}

[CollectionDefinition("Devices")]
public class DevicesCollection : ICollectionFixture<StandinDevices>
{
}
