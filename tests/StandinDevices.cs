using System;
using System.IO;
using System.Linq;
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
    }

    /// <summary>An iTunesCDB with no tracks and the master playlist only, the way a freshly restored device holds it.</summary>
    public static byte[] EmptyCdb()
    {
        byte[] master = Record("mhyp", 0x6C, 0x6C);
        master[20] = 1;
        byte[] tracks = Record("mhsd", 0x60, 0x60 + 0x5C, Record("mhlt", 0x5C, 0));
        BitConverter.GetBytes(1).CopyTo(tracks, 12);
        byte[] lists = Record("mhsd", 0x60, 0x60 + 0x5C + 0x6C, Record("mhlp", 0x5C, 1, master));
        BitConverter.GetBytes(2).CopyTo(lists, 12);
        byte[] head = Record("mhbd", 0xBC, 0xBC + tracks.Length + lists.Length);
        BitConverter.GetBytes(2).CopyTo(head, 20);
        return head.Concat(Ionic.Zlib.ZlibStream.CompressBuffer(tracks.Concat(lists).ToArray())).ToArray();
    }

    static byte[] Record(string id, int headerSize, int third, params byte[][] children)
    {
        byte[] head = new byte[headerSize];
        System.Text.Encoding.ASCII.GetBytes(id).CopyTo(head, 0);
        BitConverter.GetBytes(headerSize).CopyTo(head, 4);
        BitConverter.GetBytes(third).CopyTo(head, 8);
        return head.Concat(children.SelectMany(c => c)).ToArray();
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
