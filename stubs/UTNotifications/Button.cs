// Stand-in for UTNotifications.Button (UTNotifications plugin): a notification button's label and
// the data handed back when it is pressed.
using System.Collections.Generic;

namespace UTNotifications
{
    public class Button
    {
        public string title;
        public IDictionary<string, string> userData;

        public Button(string title, IDictionary<string, string> userData)
        {
            this.title = title;
            this.userData = userData;
        }
    }
}
