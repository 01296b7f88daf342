using System;
using Xamarin.Forms;

namespace footprint
{
    /// <summary>
    /// Entry with the app's return key kinds; returnAction runs when the return key is pressed.
    /// </summary>
    public class MyEntry : Entry
    {
        public bool returnKeyDefault;
        public bool ellipsis;
        public Action returnAction;

        ReturnType returnType;
        public new ReturnType ReturnType
        {
            get { return returnType; }
            set
            {
                returnType = value;
                base.ReturnType = (Xamarin.Forms.ReturnType)Enum.Parse(typeof(Xamarin.Forms.ReturnType), value.ToString());
            }
        }

        public MyEntry()
        {
            Completed += (sender, e) => returnAction?.Invoke();
        }
    }
}
