/*
 * Holds three public string fields, which Json.NET serializes by default, describing one interest
 * entry.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace footprint.DataModels
{
    public class CategoryData
    {
        public string interest_id, interest_name, interest_item_search;

        public CategoryData()
        {
        }
    }
}
