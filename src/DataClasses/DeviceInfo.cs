/*
 * Holds a device's id, display name and selection flag; ToString returns just the name, so lists
 * display it.
 */
namespace LiveViewViewer.DataClasses {
    public class DeviceInfo {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public bool IsSelected { get; set; }

        public override string ToString() {
            return DeviceName;
        }
    }
}
