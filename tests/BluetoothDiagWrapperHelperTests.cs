/*
 * Checks that the wrapper helper turns the described machine's Bluetooth devices into item ids. A
 * device with a service gives "Bluetooth_" plus its device id, and one with an empty service gives
 * nothing.
 */
using System.Collections.Generic;
using Torritix.TechHub.Plugins;
using Xunit;

namespace BluetoothPlugin.Tests
{
    /// <summary>
    /// xUnit runs classes of one collection one after another, which keeps these classes from
    /// replacing the shared machine description while another test reads it.
    /// </summary>
    [Collection(Machine.Name)]
    public class BluetoothDiagWrapperHelperTests
    {
        [Fact]
        public void GetValidItemIdsGivesTheSecondFieldOfEachRecordAndSkipsShortOnes()
        {
            // A device with no service makes a record of one field.
            Machine.Use(Machine.Radio, Machine.Device(Machine.Usb, "BTHUSB"), Machine.Device(@"USB\VID_1234&PID_0001\1", ""));

            // The helper reads the machine description at call time, so it sees the devices set
            // just above.
            List<string> itemIds = new BluetoothDiagWrapperHelper().GetValidItemIds();

            Assert.Equal(new[] { "Bluetooth_" + Machine.Usb }, itemIds);
        }
    }
}
