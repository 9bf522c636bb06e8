// Stand-in for the Sodalite mod (namespaces Sodalite and Sodalite.Api): the wrist menu's list of
// extra buttons. The host presses a button by calling its click event.
using System;
using System.Collections.Generic;

namespace Sodalite
{
    public delegate void ButtonClickEvent(object sender, ButtonClickEventArgs args);

    public class ButtonClickEventArgs : EventArgs { }
}

namespace Sodalite.Api
{
    public class WristMenuButton
    {
        public string Text;
        public ButtonClickEvent OnClick;

        public WristMenuButton(string text, ButtonClickEvent clickAction)
        {
            Text = text;
            OnClick = clickAction;
        }
    }

    public static class WristMenuAPI
    {
        public static List<WristMenuButton> Buttons = new List<WristMenuButton>();
    }
}
