/*
 * Holds one summary entry (date, value, variation text, integer trend and level) and derives
 * display values from them. Variation appends an arrow chosen by the sign of Trend, textColor
 * picks one of three colours by the same sign, and medalIcoSource turns current_level into a medal
 * file name. The derived properties are marked JsonIgnore, so Json.NET leaves them out of
 * serialized output.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using footprint.Pages;

namespace footprint.DataModels
{
    public class SummaryData
    {
        string variation;
        public string date { get; set; }

        public string Value { get; set; }

        public string Variation
        {
            get
            {
                // Trend is an int, so ">= 1" means any positive value. For example, a variation of
                // "5%" reads "5% ▲" at Trend 2, "5% ▼" at Trend -1, and plain "5%" at Trend 0.
                if (Trend < 0)
                    return variation + " ▼";
                else if (Trend >= 1)
                    return variation + " ▲";

                return variation;
            }
            set
            {
                variation = value;
            }
        }

        public int Trend { get; set; }
        public int current_level { get; set; }


        [JsonIgnore]
        public Color textColor
        {
            get
            {

                // The branches match Variation: negative uses gb.entryErrorColor, positive uses
                // the first hex colour, and zero falls through to the second.
                if (Trend < 0)
                {
                    return gb.entryErrorColor;
                }
                else if (Trend >= 1)
                {
                    return Color.FromHex("#41c14c");
                }
                else
                {
                    return Color.FromHex("#548EC7");
                }

            }
        }

        [JsonIgnore]
        public string medalIcoSource
        {
            get
            {
                try
                {
                    // current_level counts from 1, so level 1 reads element 0. A level of 0, a
                    // level past the end of medalFileNames, or a failed lookup is caught and
                    // yields an empty string.
                    return ChartView.medalFileNames[current_level - 1];

                }
                catch (Exception)
                {

                }
                return "";

            }
        }
    }
}
