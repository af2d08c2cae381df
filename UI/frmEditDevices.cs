/*
 * Lets the user pick, edit, test, add and save device settings, and writes them out as the devices
 * XML file. Configure builds the list by reflection over the assembly that defines Device: one
 * entry per direct Device subclass, paired with an enabled device where one exists, plus extra
 * entries for further enabled IMultiDevice instances. Selecting a row swaps a single ctlEditDevice
 * into pnlDeviceEdit, and leaving a row first requires that editor to accept its data. Save checks
 * parent ids and duplicate ids across enabled entries, builds and validates the XML, writes the
 * file and exits the application.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Reflection;
using System.IO;

using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex;
using Torrador.DeviceManager.Drivers.Interfaces;
using System.Net.Mail;
using Torrador.DeviceManager.Comms.WebSockets;
using Torrador.Apis.Devices.Client;
using Torrador.DeviceManager.Comms.VcCom;
using Torrador.DeviceManager.Shared.TorradorDevice;

namespace Torrador.DeviceManager.UI
{
    //---------------------------------------------------------------------
    public class DeviceData
    {
        /// <summary>
        /// The list box shows this name, so several entries of the same type show the same text.
        /// </summary>
        public String DeviceName { get { return DeviceType.Name; } }
        public Type DeviceType { get; set; }
        public Device Device { get; set; }
        /// <summary>
        /// Only entries with Enabled set are written by GenerateDeviceXML and take part in the id
        /// checks on save.
        /// </summary>
        public Boolean Enabled { get; set; } = false;
    }

    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
    public partial class frmEditDevices : Form
    {
        /// <summary>
        /// The devices handed to Configure; they are read only to pair each device type with its
        /// existing instance.
        /// </summary>
        private DeviceCollection _enabledDevices;
        /// <summary>
        /// Bound to listBox1, so adding to it or calling ResetBindings updates the list box
        /// directly.
        /// </summary>
        private BindingList<DeviceData> _availableDevices;

        /// <summary>
        /// The entry whose editor is currently in pnlDeviceEdit; a failed validation selects it
        /// again.
        /// </summary>
        private DeviceData _currentDevice = null;

        /// <summary>
        /// Passed to every editor control that ShowDeviceProperties creates, so set it before
        /// calling Configure, which shows the first editor.
        /// </summary>
        private ITorradorDeviceService _torradorDeviceService = null;

        public frmEditDevices()
        {
            InitializeComponent();
        }

        public void SetTorradorDeviceService(ITorradorDeviceService torradorDeviceService)
        {
            _torradorDeviceService = torradorDeviceService;
        }

        public void Configure( DeviceCollection enabledDeviecs)
        {
            _enabledDevices = enabledDeviecs;
            List<DeviceData> ds = new List<DeviceData>();

            // Scans every type in the assembly that holds Device, not the devices passed in, so
            // each generic type is offered even when nothing of it is enabled.
            foreach (Type t in Assembly.GetAssembly(typeof(Device)).GetTypes())
            {
                if (t.IsAssignableTo(typeof(IMockDevice)))
                {
                    // Don't add the mock devices to the list of available devices
                    continue;
                }

                // Only generic devices will be added. Derived specific classes are not added as available
                if (t.BaseType != null && t.BaseType.Name == "Device")
                {
                    DeviceData d = new DeviceData();
                    // Pairs the type with the first enabled device of that type or a subclass; a
                    // second enabled device of the same type is not paired here.
                    Device enabledDevice = getEnabledDevice(t);
                    d.DeviceType = t;
                    d.Device = enabledDevice;
                    if (enabledDevice != null)
                    {
                        d.Enabled = true;
                    }

                    ds.Add(d);
                }
            }

            // Second pass: enabled multi-devices that were not paired in the first pass still get
            // their own row.
            foreach (Device device in _enabledDevices)
            {
                // If it's a multi device, and it was not enabled, then it should be added to the enabled device
                if (typeof(IMultiDevice).IsAssignableFrom(device.GetType()) )
                {
                    bool foundMatch = false;
                    foreach (DeviceData ai in ds)
                    {
                        // A match needs a paired entry of a compatible type with the same
                        // DeviceId, so a second instance with another id gets a new row.
                        if ((ai.DeviceType.IsAssignableFrom(device.GetType()) && ai.Device.DeviceId == device.DeviceId))
                        {
                            foundMatch = true;
                            break;
                        }
                    }

                    // Device was not found in the enabled list.
                    // Need to add it
                    if (!foundMatch)
                    {
                        DeviceData d = new DeviceData();
                        // The row is typed by the direct Device subclass, not the concrete driver
                        // class, so it sorts and displays with its generic type.
                        d.DeviceType = GetDeviceType(device.GetType());
                        d.Device = device;
                        d.Enabled = true;
                        ds.Add(d);
                    }
                }
            }

            // sort the devices
            ds.Sort((d1, d2) =>
                {
                    // Sorting is by type name only; entries with the same name keep no defined
                    // order among themselves.
                    return d1.DeviceName.CompareTo(d2.DeviceName);
                });

            _availableDevices = new BindingList<DeviceData>(ds);

            // Set before the data source is bound so the rows show the type name rather than the
            // object's ToString.
            listBox1.DisplayMember = "DeviceName";

            if( _availableDevices.Count > 0)
            {
                _currentDevice = _availableDevices[0];
                fillDeviceListBox();
                // Selecting the row raises SelectedIndexChanged, but since _currentDevice already
                // equals the selection no editor is created there; ShowDeviceProperties below adds
                // the only one.
                SelectDeviceInListBox(_currentDevice);

                ShowDeviceProperties(_currentDevice);
            }
        }

        private void fillDeviceListBox()
        {
            // Clearing the data source first forces the list box to rebind and re-read all rows.
            listBox1.DataSource = null;
            listBox1.DisplayMember = "DeviceName";
            listBox1.DataSource = _availableDevices;
        }

        private void SelectDeviceInListBox(DeviceData data)
        {
            int foundItem = -1;
            for (int i = 0; i < listBox1.Items.Count; i++)
            {
                object o = listBox1.Items[i];
                if (o is DeviceData)
                {
                    DeviceData dd = o as DeviceData;
                    // Rows are matched by type and then by state: both enabled with the same
                    // DeviceId, or both disabled. For example, with two enabled rows of one type
                    // with ids 1 and 2, an entry with id 2 selects the second row.
                    if (dd.DeviceType == data.DeviceType)
                    {
                        // If data being set is enabled and dd_enable
                        // and device ids match

                        if( data.Enabled && dd.Enabled && data.Device.DeviceId == dd.Device.DeviceId)
                        {
                            foundItem = i;
                            break;
                        }
                        else if( !data.Enabled && !dd.Enabled)
                        {
                            foundItem = i;
                            break;
                        }
                    }
                }
            }

            // When nothing matches, the current selection is left as it is.
            if (foundItem > -1)
                listBox1.SelectedIndex = foundItem;
        }

        private Device getEnabledDevice(Type t)
        {
            foreach (Device d in _enabledDevices)
            {
                // Matches subclasses too, so an enabled driver class is paired with its generic
                // type.
                if (t.IsAssignableFrom(d.GetType()))
                {
                    return d;
                }
            }

            return null;
        }

        private void btnEditor_Click(object sender, EventArgs e)
        {
            using (frmEditDevicesText f = new frmEditDevicesText())
            {
                f.Configure();
                if (f.ShowDialog() == DialogResult.OK)
                {
                    // The text editor writes the file and exits the application itself; closing
                    // here only matters if the exit has not yet taken effect.
                    Close();
                }
            }
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A rebinding can briefly leave no selection; ignore that.
            if( listBox1.SelectedIndex < 0)
            {
                return;
            }

            DeviceData data = listBox1.SelectedItem as DeviceData;
            // Make sure there are no unsaved changes
            
            if( _currentDevice != data)
            {
                if (!ValidateDeviceProperties())
                {
                    // Moves the selection back so the list keeps pointing at the editor that still
                    // holds the unaccepted data.
                    SelectDeviceInListBox(_currentDevice);
                    return;
                }

                // Allow the selection
                _currentDevice = data;

                // The old editor must go before the new one is added, because the panel code only
                // ever looks at its first control.
                RemoveCurrentDeviceProperties();
                ShowDeviceProperties(_currentDevice);
            }
        }

        /// <summary>
        /// Function checks if the current device editing control is valid.
        /// If it is valid returns true, else false
        /// </summary>
        /// <returns></returns>
        private bool preserveCurrentDeviceData()
        {
            // With no editor shown there is nothing to check, so the result is true; otherwise a
            // null from RefreshDeviceData means the editor rejected its data.
            if (pnlDeviceEdit.Controls.Count > 0)
            {
                if ((pnlDeviceEdit.Controls[0] as ctlEditDevice).RefreshDeviceData() == null)
                {
                    return false;
                }
            }

            return true;
        }

        private void RemoveCurrentDeviceProperties()
        {
            if (pnlDeviceEdit.Controls.Count > 0)
            {
                ctlEditDevice ed = pnlDeviceEdit.Controls[0] as ctlEditDevice;
                // Unsubscribed before disposal so the discarded editor can no longer trigger list
                // refreshes.
                ed.OnDeviceIdChanged -= Device_OnDeviceIdChanged;
                pnlDeviceEdit.Controls.Remove(ed);
                ed.Dispose();
            }
        }

        //-----------------------------------------------------------------
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Fails when no row is selected, so Save does nothing in that case.
            if (!ValidateDeviceProperties())
            {
                return;
            }

            // Verfiy that there are no device ids that are the same
            // but only with the device enabled .
            // Also make sure the parent device ids exist
            foreach ( DeviceData data in _availableDevices)
            {
                if( data.Enabled)
                {
                    if (data.Device.ParentDeviceId > 0)
                    {
                        Boolean foundMatch = false;

                        // A parent id counts only if another enabled entry has it as its DeviceId;
                        // for example ParentDeviceId 3 needs a different enabled device with
                        // DeviceId 3. Ids of 0 or below mean no parent and are skipped above.
                        for (int j = 0; j < _availableDevices.Count; j++)
                        {
                            DeviceData d = _availableDevices[j];
                            if (d.Enabled)
                            {
                                if (d.Device.DeviceId == data.Device.ParentDeviceId && d != data)
                                {
                                    foundMatch = true;
                                }
                            }
                        }

                        if (!foundMatch)
                        {
                            MessageBox.Show(String.Format("Invalid Parent Device Id. Device {1}({2}) points to a parent device {0} which doesn't exist.", data.Device.ParentDeviceId, data.Device.DeviceId, data.Device.DeviceName), "Invalid Parent Device Id");
                            return;
                        }
                    }
                }
            }

            foreach( DeviceData data in _availableDevices)
            {
                if( data.Enabled)
                {
                    int id = data.Device.DeviceId;
                    DeviceData dataFound = null;

                    // Stops at the first other enabled entry sharing the id and reports that pair.
                    for ( int i = 0; i < _availableDevices.Count-1; i++)
                    {
                        DeviceData d = _availableDevices[i];
                        if( d.Enabled && d != data && data.Device.DeviceId == d.Device.DeviceId)
                        {
                            dataFound = d;
                            break;
                        }
                    }

                    if( dataFound != null)
                    {
                        MessageBox.Show(String.Format("Device '{0}' and '{1}' have both similar device Id of '{2}'.", data.Device.DeviceName, dataFound.Device.DeviceName, id), "Duplicate Device Ids");
                        return;
                    }
                }
            }

            
            // The file is written only after the XML passes ValidateXML, so a rejected document
            // leaves the existing file untouched.
            string xmlString = GenerateDeviceXML();
            String validationResult = SharedUtilities.ValidateXML(xmlString);
            if ( !String.IsNullOrEmpty(validationResult))
            {
                MessageBox.Show("An error occured while validating XML generated. Cannot continue." + Environment.NewLine + validationResult, "Invalid XML");
                return;
            }

            String devicesFile = SharedUtilities.GetDevicesFileName();
            File.WriteAllText(devicesFile, xmlString);
            MessageBox.Show("New settings saved successfully. Application will now exit. Please start the application for new settings to take effect", "Settings Saved");

            // New settings are read only at start-up, hence the exit instead of applying them now.
            Application.Exit();
        }

        private string GenerateDeviceXML()
        {
            // Built by string concatenation; disabled entries add an empty string. An enabled
            // device yields, for example, <Name Id='2'  Driver='D'
            // ParentId='1'><Prop>value</Prop></Name>, with ParentId present only when it is above
            // 0.
            String deviceStr = "<Devices>";
            foreach(DeviceData data in _availableDevices)
            {
                String deviceDataStr = "";
                if ( data.Enabled)
                {
                    // The element name comes from the device's DeviceName, so that name must be
                    // usable as an XML tag for validation to pass.
                    deviceDataStr = "<" + data.Device.DeviceName + " Id='" + data.Device.DeviceId + "'  Driver='" + data.Device.DeviceDriver + "'";
                    if (data.Device.ParentDeviceId > 0)
                    { 
                        deviceDataStr += " ParentId='" + data.Device.ParentDeviceId + "'";
                    }
                    deviceDataStr += ">";

                    // Public properties of the generic type, inherited ones included; values are
                    // read from the device instance, and only properties with a setter are
                    // written.
                    PropertyInfo[] properties = data.DeviceType.GetProperties();
                    String detailString = "";
                    foreach (PropertyInfo property in properties)
                    {
                        if (!property.CanWrite)
                        {
                            continue;
                        }

                        // Newlines become literal backslash sequences before escaping, so each
                        // value stays on one line in the file.
                        String propVal = Convert.ToString(property.GetValue(data.Device));

                        // Replace new line characters with their displayable versions
                        propVal = propVal.Replace("\n", "\\n");
                        propVal = propVal.Replace("\r", "\\r");

                        // SecurityElement.Escape replaces the five XML special characters in the
                        // value; the property name is used as the tag unchanged.
                        detailString = detailString + "<" + property.Name + ">" + System.Security.SecurityElement.Escape(propVal) + "</" + property.Name + ">";
                    }

                    deviceDataStr += detailString;

                    deviceDataStr = deviceDataStr + "</" + data.Device.DeviceName + ">";
                }


                deviceStr = deviceStr + deviceDataStr;
            }

            deviceStr = deviceStr + "</Devices>";

            return deviceStr;
        }

        private void pnlDeviceEdit_ControlAdded(object sender, ControlEventArgs e)
        {
            // Only editor controls that already carry their data retitle the group; anything else
            // is ignored.
            ctlEditDevice ctlDevice = e.Control as ctlEditDevice;
            if( ctlDevice == null || ctlDevice.DeviceData == null)
            {
                return;
            }
            // Fires during ShowDeviceProperties, which calls SetDevice before adding the control
            // so DeviceData is set here.
            grpDeviceEdit.Text = ctlDevice.DeviceData.Device.DeviceName;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            DeviceData data = listBox1.SelectedItem as DeviceData;
            // Disabled entries have no configured device to test.
            if (data == null || !data.Enabled)
            {
                return;
            }

            IDriverTestable testable = data.Device as IDriverTestable;
            if (testable != null )
            {
                // The editor must accept its data first; if it rejects it, no test is run.
                if (!preserveCurrentDeviceData())
                {
                    return;
                }

                try
                {
                    testable.DeviceTest();
                }
                catch (Exception ex)
                {
                    // Any exception from the driver test is shown with its stack trace and the
                    // form stays open.
                    MessageBox.Show("Error occured while testing the device" + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace, "Error");
                }
            }
        }

        private void btnAddDevice_Click(object sender, EventArgs e)
        {
            // With no selection there is no editor to validate, so adding is allowed straight
            // away.
            if( listBox1.SelectedIndex > -1)
            {
                // Make sure there are no unsaved changes
                if (!ValidateDeviceProperties())
                {
                    return;
                }
            }

            DeviceData newDevice = new DeviceData();

            Type deviceType = null;
            using( frmAddDevice dlg = new frmAddDevice())
            {
                // The dialog receives the current entries.
                dlg.Initialize(_availableDevices);
                if( dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                deviceType = dlg.DeviceType;
            }

            newDevice.DeviceType = deviceType;
            // The new entry keeps Enabled at its default of false, so it is neither saved nor
            // id-checked until enabled, and the list box shows it at the end without sorting.
            newDevice.Device = Activator.CreateInstance(deviceType) as Device;
            _availableDevices.Add(newDevice);

            
        }

        /// <summary>
        /// Gets the device type (the class whose base is Device, e.g. Ocius for DriverOcius)
        /// by parsing the class hierarchy
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private Type GetDeviceType( Type type)
        {
            Type currentType = type;
            // Walks up from the given class to the one whose base is Device. Returns null if
            // Device is not an ancestor.
            while( currentType != null)
            {
                // For a class C deriving from B, which derives from Device, C is checked first,
                // then B, whose base is Device, so B is returned.
                if( currentType.BaseType != null &&  currentType.BaseType == typeof(Device))
                {
                    break;
                }

                currentType = currentType.BaseType;
            }

            return currentType;
        }

        //-----------------------------------------------------------------
        private Boolean ValidateDeviceProperties()
        {
            if (listBox1.SelectedIndex < 0)
            {
                // No selection counts as invalid, which is what stops Save and Test when nothing
                // is chosen.
                return false;
            }

            // Not every device row has an editor with data to check; the result comes from the
            // editor shown in the panel.
            return preserveCurrentDeviceData();
        }

        private Boolean ShowDeviceProperties(DeviceData data)
        {
            ctlEditDevice dataControl = new ctlEditDevice();
            dataControl.SetTorradorDeviceService(_torradorDeviceService);
            dataControl.OnDeviceIdChanged += Device_OnDeviceIdChanged;
            // SetDevice runs before the control joins the panel so the ControlAdded handler can
            // read its DeviceData.
            dataControl.SetDevice(data);
            dataControl.Dock = DockStyle.Fill;
            pnlDeviceEdit.Controls.Add(dataControl);

            // Test is offered only for enabled entries whose device implements IDriverTestable.
            if( data.Enabled)
            {
                if( data.Device is IDriverTestable)
                {
                    btnTest.Enabled = true;
                }
                else
                {
                    btnTest.Enabled = false;
                }
            }
            else
            {
                btnTest.Enabled = false;
            }

            // The result is always true.
            return true;
        }

        private void Device_OnDeviceIdChanged(object sender, DeviceIdChangedEventArgs e)
        {
            updateListbox();
        }

        private void updateListbox()
        {
            // Refreshes every row, so a changed DeviceId or name shows in the list at once. Under
            // Mono the refresh drops the selection that Save needs, so the row is selected again.
            _availableDevices.ResetBindings();
            listBox1.SelectedItem = _currentDevice;
        }
    }
}
