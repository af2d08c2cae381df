using Torrador.DeviceManager.Devices;

namespace Torrador.DeviceManager.Tests;

public class DevicesTests
{
    [Fact]
    public void Collection_forwards_a_device_event_with_the_device_as_sender()
    {
        var devices = new DeviceCollection();
        var scanner = new MockBarcodeDevice { DeviceId = 5 };
        devices.Add(scanner);
        var received = new List<(object Sender, string Barcode)>();
        devices.OnBarcodeReceived += (s, e) => received.Add((s, e.Barcode));

        scanner.RequestBarcodeScan();

        // The sender is the device that raised the event, not the collection. The mock's scan
        // yields "b".
        Assert.Equal(new[] { ((object)scanner, "b") }, received);
        Assert.Same(scanner, devices.GetDeviceById(5));
        Assert.Same(devices, scanner.DeviceCollection);
        Assert.Null(devices.GetDeviceById(6));

        var documents = new Drivers.DriverDocumentScanner { DeviceId = 8 };
        devices.Add(documents);
        object? scanErrorSender = null;
        devices.OnDocumentScanError += (s, e) => scanErrorSender = s;
        // Nothing is expected to listen on loopback port 9, so the scan fails and raises the error
        // event with the scanner as sender.
        documents.ScanDocument("1", "http://127.0.0.1:9/", "a.zip", "application/zip", false, 0, 1000, "");
        Assert.Same(documents, scanErrorSender);
    }

    [Fact]
    public void Collection_replaces_a_device_with_the_same_id_and_clears_a_removed_one()
    {
        var devices = new DeviceCollection { new Nortech { DeviceId = 1 }, new SerialTillDrawer { DeviceId = 2 } };
        var replacement = new SerialTillDrawer { DeviceId = 1 };

        // Id 1 is already held by the Nortech, so this Add replaces it rather than adding a third
        // device.
        devices.Add(replacement);
        var removed = devices.GetDeviceById(2);
        devices.Remove(removed);

        Assert.Same(replacement, Assert.Single(devices));
        // Removal clears the device's back-reference to the collection.
        Assert.Null(removed.DeviceCollection);
    }

    [Fact]
    public void Collection_forwards_once_from_a_device_added_twice_and_not_from_a_replaced_one()
    {
        var devices = new DeviceCollection();
        var first = new MockBarcodeDevice { DeviceId = 5 };
        var second = new MockBarcodeDevice { DeviceId = 5 };
        var received = new List<object>();
        devices.OnBarcodeReceived += (s, e) => received.Add(s);
        devices.Add(first);
        // Adding the same instance twice must not subscribe twice, so each scan is forwarded once.
        devices.Add(first);
        first.RequestBarcodeScan();

        // Same id as first: first is replaced, its scans are no longer forwarded, and its
        // DeviceCollection is cleared.
        devices.Add(second);
        first.RequestBarcodeScan();
        second.RequestBarcodeScan();

        Assert.Equal(new object[] { first, second }, received);
        Assert.Same(devices, second.DeviceCollection);
        Assert.Null(first.DeviceCollection);
    }

    [Fact]
    public void FindDeviceOrThrow_tells_a_missing_device_from_one_without_the_operation()
    {
        var devices = new DeviceCollection { new SerialTillDrawer { DeviceId = 3 } };

        Assert.IsType<SerialTillDrawer>(devices.FindDeviceOrThrow<ISupportsTillDrawerOpening>(3, "no drawer"));
        // A device with the id but without the interface throws the not-supported exception
        // carrying the given message. An unknown id throws the no-device exception instead.
        Assert.Equal("no gate", Assert.Throws<Devices.Exceptions.DeviceDoesNotSupportOperationException>(() => devices.FindDeviceOrThrow<ISupportsGateOpening>(3, "no gate")).Message);
        Assert.Throws<Devices.Exceptions.NoDeviceFoundForThisOperationException>(() => devices.FindDeviceOrThrow<ISupportsTillDrawerOpening>(4, "no drawer"));
        Assert.True(devices.DeviceExists<ISupportsTillDrawerOpening>());
    }

    [Fact]
    public void Code_lists_turn_into_control_strings()
    {
        var device = new Device();

        // Each comma-separated decimal becomes one character: 27,112,0 gives ESC, 'p', NUL.
        Assert.Equal("\u001bp\0", device.StringFromAsciiList("27,112,0"));
        // Codes come in pairs, low byte first: 72,0 is 'H' and 105,0 is 'i'.
        Assert.Equal("Hi", device.StringFromUnicodeList("72,0,105,0"));
        // An empty list gives an empty string. A non-number fails the whole list.
        Assert.Equal("", device.StringFromAsciiList(""));
        Assert.Throws<FormatException>(() => device.StringFromAsciiList("27,x"));
        Assert.Equal("\r\n", new SerialTillDrawer { PopCode = "13,10" }.PopCodeAscii);
    }
}
