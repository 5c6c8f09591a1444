using Framework.Interfaces.CommonDataStructures;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;

namespace LiveViewViewer.DataClasses
{
    /// <summary>
    /// Class for containing saved information about a threshold range
    /// </summary>
    public class ThresholdInfo
    {
        /// <summary>
        /// Gets or sets the maximum value in the range
        /// </summary>
        public double MaximumValue { get; set; }

        /// <summary>
        /// Gets or sets the colorInfo for the maximum value
        /// </summary>
        public string MaximumValueColorInfo { get; set; }

        /// <summary>
        /// Gets the color associated with the maximum value
        /// </summary>
        public Color MaximumValueColor
        {
            get
            {
                // Decodes on every read, so a malformed MaximumValueColorInfo can throw each time
                // this property is accessed.
                return DeserializeColor(MaximumValueColorInfo);
            }
        }

        /// <summary>
        /// Gets or sets the minimum value in the range
        /// </summary>
        public double MinimumValue { get; set; }

        /// <summary>
        /// Gets or sets the colorInfo for the minimum value
        /// </summary>
        public string MinimumValueColorInfo { get; set; }

        /// <summary>
        /// Gets the color associated with the minimum value
        /// </summary>
        public Color MinimumValueColor
        {
            get
            {
                // Decodes on every read. A null or empty MinimumValueColorInfo gives Color.Empty.
                return DeserializeColor(MinimumValueColorInfo);
            }
        }

        /// <summary>
        /// Gets or sets the RangeInfo as a string
        /// </summary>
        /// <value>
        /// String formatted with the following separator _.
        /// For example: FirstRow_FirstCol_LastRow_LastCol
        /// </value>
        public string RangeInfo { get; set; }

        /// <summary>
        /// Gets or sets the *regular* color information
        /// </summary>
        /// <value>
        /// List of all colors that correspond to the minimumValue, 
        /// maximumValue, and anything between. Values are separated by :.
        /// For example: 123:_255_2_255_2
        /// </value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "This needs a setter for serialization")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]        
        public List<string> RegularColorInfo { get; set; }

        /// <summary>
        /// Creates a Range
        /// </summary>
        /// <returns>CellRange based on RangeInfo</returns>
        public FarPoint.Web.Spread.Model.CellRange GetRange()
        {
            // Throws if RangeInfo is null. Only the first four "_"-separated fields are read; any
            // extra fields are ignored. For example "2_1_5_3" gives rows 2 to 5 and columns 1 to
            // 3.
            string[] rangeInfo = this.RangeInfo.Split('_');

            // Fewer than four fields cannot describe both corners, so no range is returned instead
            // of indexing past the end of the array.
            if (rangeInfo.Length <= 3)
            {
                return null;
            }

            int fromRow, fromCol, toRow, toCol;

            if (int.TryParse(rangeInfo[0], out fromRow) && int.TryParse(rangeInfo[1], out fromCol))
            {
                if(int.TryParse(rangeInfo[2], out toRow) && int.TryParse(rangeInfo[3], out toCol))
                {
                    return new FarPoint.Web.Spread.Model.CellRange(fromRow, fromCol, toRow, toCol);
                }
            }
            // Reached when any of the four fields is not an integer, so callers must handle a null
            // range.
            return null;

        }

        /// <summary>
        /// Adds a regular color to the modelRegularColorsStr
        /// </summary>
        /// <param name="key">key for the color map</param>
        /// <param name="colorValue">colorvalue for the value specified by the key</param>
        public void AddRegularColor(string key, string colorValue)
        {
            // Skips blank input, so an entry whose key or colour is missing is never stored and a
            // null list stays null.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(colorValue))
            {
                return;
            }


            if (this.RegularColorInfo == null)
            {
                this.RegularColorInfo = new List<string>();
            }

            // The key must not contain ":", because GetRegularColors splits on the first ":" and
            // takes the rest as the colour.
            this.RegularColorInfo.Add(string.Format(CultureInfo.CurrentCulture, "{0}:{1}", key, colorValue));
        }

        /// <summary>
        /// Gets the model's regular colors
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Color> GetRegularColors()
        {
            // Built anew on each call from RegularColorInfo, and keyed with ordinal,
            // case-sensitive comparison.
            Dictionary<string, Color> colors = new Dictionary<string, Color>();

            // Throws if RegularColorInfo is null, which is the case until AddRegularColor or
            // deserialization sets it.
            foreach (string regularColor in this.RegularColorInfo)
            {
                // The key is the text before the first ":" and the colour is the text after it.
                // Any further ":" sections are ignored.
                string[] colorSplit = regularColor.Split(':');
                // Entries without a ":" are skipped silently.
                if (colorSplit.Length > 1)
                {
                    // Dictionary.Add throws on a repeated key, so two entries with the same key
                    // make this method fail.
                    colors.Add(colorSplit[0], DeserializeColor(colorSplit[1]));
                }                
            }

            return colors;
        }

        /// <summary>
        /// Expects "alpha_red_green_blue", each a decimal byte. For example "255_255_0_0" gives
        /// opaque red.
        /// </summary>
        private static Color DeserializeColor(string colorValue)
        {
            if (string.IsNullOrEmpty(colorValue))
            {
                return Color.Empty;
            }

            // Fewer than four fields yields Color.Empty, while a non-numeric or out-of-range field
            // (such as "256") makes byte.Parse throw rather than fall back.
            string[] colorToModify = colorValue.Split('_');
            if (colorToModify.Length > 3)
            {
                byte alpha = byte.Parse(colorToModify[0]);
                byte red = byte.Parse(colorToModify[1]);
                byte green = byte.Parse(colorToModify[2]);
                byte blue = byte.Parse(colorToModify[3]);
                return Color.FromArgb(alpha, red, green, blue);
            }

            return Color.Empty;
        }

    }

    /// <summary>
    /// Class for containing saved information about The user saved View
    /// </summary>
    public class ViewInfo
    {
        /// <summary>
        /// Gets or sets the selected devices information
        /// </summary>
        /// <value>
        /// List of the user's selected devices
        /// that are used by the view. These need to be verified as still existing
        /// before the view load.     
        /// </value>   
        /// <remarks> 
        /// Devices separated by ::                
        /// </remarks>        
        public string SelectedDevices { get; set; }

        /// <summary>
        /// Gets or sets the templateFileName
        /// </summary>
        public string TemplateFileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the user provided name for the view
        /// </summary>
        public string ViewName { get; set; }
    }

    /// <summary>
    /// Class for containing saved information about The user saved tables
    /// </summary>
    public class TableInfo
    {
        /// <summary>
        /// Gets or sets the template stream items
        /// </summary>
        /// <value>
        /// StreamId and deviceId used by the table. These need to be
        /// verified before table's use as billing algorithms can expire
        /// before the view's.
        /// </value>        
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<string> StreamInfo { get; set; }

        /// <summary>
        /// Gets or sets a list of the placeholders for tag information
        /// *this needs a setter for serialization*
        /// </summary>        
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<TagPlaceholderInfo> TagPlaceholders { get; set; } = new List<TagPlaceholderInfo>();

        /// <summary>
        /// Gets or sets the display FileName for the table
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the display ImagePath for the table
        /// </summary>
        public string ImagePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the table is custom (user created)
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// Gets or sets the display notes for the table
        /// if the resource id is null
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the display notesResourceId for the table
        /// </summary>
        public string NotesResourceId { get; set; }

        /// <summary>
        /// Gets or sets the display templateName for the table
        /// if the resource id is null
        /// </summary>
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets the display templateNameResourceId for the table
        /// </summary>        
        public string TemplateNameResourceId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the table is
        /// multi device or single device
        /// </summary>
        public Enums.TableType TableType { get; set; }

        /// <summary>
        /// Gets or sets the tagIds used by the table.
        /// This should be a string with an indifferent
        /// separator that should be escaped already
        /// </summary>
        public string TagIdsUsedByTable { get; set; }

        /// <summary>
        /// Gets or sets the view area (usd for popup rendering)
        /// </summary>
        public string ViewArea { get; set; }

        /// <summary>
        /// Gets the stream identifiers
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<StreamIdentifier> GetStreams()
        {
            // A fresh list is built on every call, so editing it does not change StreamInfo.
            List<StreamIdentifier> streamIdentifiers = new List<StreamIdentifier>();

            // StreamInfo has no default value, unlike the other lists, so this throws if it was
            // never set.
            foreach (string streamData in StreamInfo)
            {
                // Each entry is expected as "streamId|deviceId". Only the first two "|" fields are
                // used, and entries without a "|" are skipped.
                string[] streamDataSplit = streamData.Split('|');
                if (streamDataSplit.Length > 1)
                {
                    // Index 0 and index 1 are passed as the StreamIdentifier constructor
                    // arguments, in that order.
                    streamIdentifiers.Add(new StreamIdentifier(streamDataSplit[0], streamDataSplit[1]));
                }                
            }
            return streamIdentifiers;            
        }

        /// <summary>
        /// Gets or sets a list of the user's thresholds
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]        
        public List<ThresholdInfo> Thresholds { get; set; } = new List<ThresholdInfo>();
    }
}
