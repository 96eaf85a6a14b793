/*
 * Photo media field that reads capture settings from its definition and keeps them within fixed
 * bounds. Resolution must be 480, 720 or 1080, otherwise 480 is used. Quality is clamped to 10
 * through 90, with 75 as the default. Value is exposed as a string.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace CustomForms.Core.Fields
{
    public class PhotoField : MediaField
    {
        public const int DefaultResolution = 480;
        public const int DefaultQuality = 75;

        public int Resolution { get; set; }
        public int Quality { get; set; }

        public PhotoField(Context context, string pageName, JToken fieldDefinition, CustomField parent = null, int? index = null) 
            : base(context, pageName, fieldDefinition, parent, index)
        {
            try
            {
                // A missing key gives a null token, and the int cast then throws, as it does for a
                // non-numeric value; the catch applies the default. Example: 600 is positive but
                // not listed, so it becomes 480.
                Resolution = (int) fieldDefinition["resolution"];
                if (Resolution < 1)
                {
                    Debug.WriteLine("PhotoField: Invalid resolution requested - using default");
                    Resolution = DefaultResolution;
                }
                else if (Resolution != DefaultResolution && Resolution != 720 && Resolution != 1080)
                {
                    Debug.WriteLine("PhotoField: Unexpected resolution requested - using default");
                    Resolution = DefaultResolution;
                }
            }
            catch
            {
                Debug.WriteLine("PhotoField: using default resolution");
                Resolution = DefaultResolution;
            }

            try
            {
                // Example: 95 becomes 90 and 5 becomes 10; a missing or non-numeric setting gives
                // 75.
                Quality = (int) fieldDefinition["quality"];
                if (Quality > 90)
                {
                    Debug.WriteLine("PhotoField: using max quality");
                    Quality = 90;
                }
                else if(Quality < 10)
                {
                    Debug.WriteLine("PhotoField: using min quality");
                    Quality = 10;
                }
            }
            catch
            {
                Debug.WriteLine("PhotoField: using default quality");
                Quality = DefaultQuality;
            }
        }

        /// <summary>
        /// Hides the base Value. Reads go through Convert.ToString, so a null value reads as an
        /// empty string.
        /// </summary>
        public new string Value
        {
            get => Convert.ToString(base.Value);
            set => base.Value = value;
        }
    }
}
