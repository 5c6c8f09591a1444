using System.Diagnostics.CodeAnalysis;

namespace LiveViewViewer
{
    /// <summary>
    /// Helpful enumerations
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Stores the edit mode for the given cell
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This is an enumerations that is global to the app")]
        public enum CellOperation
        {            
            /// <summary>
            /// Add operation
            /// </summary>
            Add,
            
            /// <summary>
            /// Subtract operation
            /// </summary>
            Subtract,
            
            /// <summary>
            /// Multiply operation
            /// </summary>
            Multiply,
            
            /// <summary>
            /// Divide operation
            /// </summary>
            Divide
        }

        /// <summary>
        /// Stores the edit mode for the given cell
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This is an enumerations that is global to the app")]
        public enum RangeOperation
        {
            /// <summary>
            /// Average operation
            /// </summary>
            Average,

            /// <summary>
            /// Product operation
            /// </summary>
            Product,

            /// <summary>
            /// Sum operation
            /// </summary>
            Sum
        }

        /// <summary>
        /// Update interval types
        /// This is so that people using released templates can get some updates
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This is an enumerations that is global to the app")]
        public enum UpdateInterval
        {
            /// <summary>
            /// Update interval is manual
            /// </summary>
            Manual = 0,

            /// <summary>
            /// Update every five seconds
            /// </summary>
            FiveSeconds = 1,

            /// <summary>
            /// Update every ten seconds
            /// </summary>
            TenSeconds = 2,

            /// <summary>
            /// Update every thirty seconds
            /// </summary>
            ThirtySeconds = 3,

            /// <summary>
            /// Update every minute 
            /// </summary>
            OneMinute = 4,

            /// <summary>
            /// Update every 10 minutes
            /// </summary>
            TenMinutes = 5
        }

        /// <summary>
        /// Table types
        /// Hopefully shortly, live view won't have to make a distinction between
        /// device based tables and site based tables
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "This is an enumerations that is global to the app")]
        public enum TableType
        {
            /// <summary>
            /// Describes a single device based table
            /// </summary>
            SingleDevice,

            /// <summary>
            /// Describes a multi device based table
            /// </summary>
            [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Multi", Justification = "'Multi' is a valid prefix")]
            MultiDevice
        }

    }
}
