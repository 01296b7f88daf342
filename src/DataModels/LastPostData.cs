/*
 * Holds a post's date_time, text, URL and platform string as public fields; date_time is
 * DateTime.MinValue until set.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace footprint.DataModels
{
    public class LastPostData
    {
        public DateTime date_time;
        public string text_content, post_url, platformString;

        public LastPostData()
        {
        }
    }
}
