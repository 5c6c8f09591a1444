/*
 * Pairs a grid position, given as column and row, with device and topic signature strings.
 */
namespace LiveViewViewer.DataClasses
{
    public class TagPlaceholderInfo
    {
        public int Column { get; set; }
        public int Row { get; set; }
        public string DeviceSignature { get; set; }
        public string TopicSignature { get; set; }
    }
}
