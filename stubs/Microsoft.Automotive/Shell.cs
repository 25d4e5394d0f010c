// Stand-in for the car shell's menu (Microsoft.Automotive.Shell): items added to or removed from
// the setup menu are printed; a click the car delivers reaches the item's handlers.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Automotive.Shell
{
    public class MenuItemEventArgs : EventArgs
    {
        public MenuItemEventArgs(bool voiceActivated)
        {
            VoiceActivated = voiceActivated;
        }

        public bool VoiceActivated { get; private set; }
    }

    public delegate void MenuItemEventHandler(object sender, MenuItemEventArgs e);

    public class MenuItem
    {
        internal MenuItem(string id, string text)
        {
            Id = id;
            Text = text;
        }

        public string Id { get; private set; }

        internal string Text { get; private set; }

        public string VoiceCommand { get; set; }

        public event MenuItemEventHandler Click;

        /// <summary>The car's side: the item clicked by hand or by voice.</summary>
        public void DeliverClick(bool voiceActivated)
        {
            MenuItemEventHandler handler = Click;
            if (handler != null)
                handler(this, new MenuItemEventArgs(voiceActivated));
        }
    }

    public class MenuItemCollection : Collection<MenuItem>
    {
        protected override void InsertItem(int index, MenuItem item)
        {
            base.InsertItem(index, item);
            Console.WriteLine("[menu] added " + item.Id + " \"" + item.Text + "\" voice \"" + item.VoiceCommand + "\"");
        }

        protected override void RemoveItem(int index)
        {
            Console.WriteLine("[menu] removed " + this[index].Id);
            base.RemoveItem(index);
        }
    }

    public class Menu
    {
        readonly MenuItemCollection items = new MenuItemCollection();

        public MenuItemCollection MenuItems
        {
            get { return items; }
        }
    }

    public class MainMenu
    {
        static readonly MainMenu current = new MainMenu();
        readonly Menu setup = new Menu();

        public static MainMenu Current
        {
            get { return current; }
        }

        public Menu SetupMenu
        {
            get { return setup; }
        }

        public object FindItem(string id)
        {
            foreach (MenuItem item in setup.MenuItems)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }
    }
}
