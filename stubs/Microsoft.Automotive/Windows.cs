// Stand-in for the car's windows, their controls, key input and XML panel parser
// (Microsoft.Automotive.Windows and its Controls, Input and Serialization namespaces). A window
// prints when it is shown or hidden; a key the car delivers goes to the window last shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.Automotive.Display;
using Microsoft.Automotive.Shell;
using Microsoft.Automotive.Speech;
using Microsoft.Automotive.Windows.Controls;
using Microsoft.Automotive.Windows.Input;

namespace Microsoft.Automotive.Windows
{
    public class Window
    {
        static Window shown;
        readonly int thread = Thread.CurrentThread.ManagedThreadId;

        public NonVisualPanel Content { get; set; }

        public bool RequestActivation()
        {
            shown = this;
            Console.WriteLine("[window] shown");
            return true;
        }

        public void Hide()
        {
            if (shown == this)
                shown = null;
            Console.WriteLine("[window] hidden");
        }

        /// <summary>Whether the caller runs on the thread that made the window.</summary>
        public bool CheckAccess()
        {
            return Thread.CurrentThread.ManagedThreadId == thread;
        }

        /// <summary>The car's side: a key pressed while a window is shown reaches its content.</summary>
        public static void DeliverKey(Key key)
        {
            Window window = shown;
            if (window == null || window.Content == null)
                Console.WriteLine("[window] no window shown takes " + key);
            else
                window.Content.RaiseKeyDown(new KeyEventArgs(key));
        }
    }
}

namespace Microsoft.Automotive.Windows.Input
{
    public enum Key
    {
        Tab,
        MediaNextTrack,
        Down,
        Take,
        KeyPadEnter
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }

        /// <summary>The key's flags; 0x40000000 marks a repeat, which the car never delivers here.</summary>
        public int Data { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace Microsoft.Automotive.Windows.Controls
{
    /// <summary>A panel of named resources: strings, display messages, menu items and questions.</summary>
    public class NonVisualPanel
    {
        readonly Dictionary<string, object> resources = new Dictionary<string, object>();

        public event KeyEventHandler KeyDown;

        public IDictionary<string, object> Resources
        {
            get { return resources; }
        }

        public object FindResource(string key)
        {
            object value;
            return resources.TryGetValue(key, out value) ? value : null;
        }

        internal void RaiseKeyDown(KeyEventArgs e)
        {
            KeyEventHandler handler = KeyDown;
            if (handler != null)
                handler(this, e);
        }
    }
}

namespace Microsoft.Automotive.Windows.Serialization
{
    /// <summary>
    /// Reads a panel: &lt;NonVisualPanel&gt; holding &lt;String Key=""&gt;text&lt;/String&gt;,
    /// &lt;DisplayMessage Key=""&gt;text with {0}, {1}&lt;/DisplayMessage&gt;,
    /// &lt;MenuItem Key="" Text="" /&gt; and &lt;Question Key="" Text=""&gt;&lt;Rule Id=""&gt;words&lt;/Rule&gt;&lt;/Question&gt;.
    /// </summary>
    public static class Parser
    {
        public static object LoadXml(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            NonVisualPanel panel = new NonVisualPanel();
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                string key = element.GetAttribute("Key");
                switch (element.Name)
                {
                    case "String":
                        panel.Resources[key] = element.InnerText;
                        break;
                    case "DisplayMessage":
                        panel.Resources[key] = new DisplayMessage(key, element.InnerText);
                        break;
                    case "MenuItem":
                        panel.Resources[key] = new MenuItem(key, element.GetAttribute("Text"));
                        break;
                    case "Question":
                        Grammar grammar = new Grammar();
                        foreach (XmlElement rule in element.GetElementsByTagName("Rule"))
                            grammar.Rules[int.Parse(rule.GetAttribute("Id"))] = rule.InnerText;
                        panel.Resources[key] = new Question(element.GetAttribute("Text"), grammar);
                        break;
                    default:
                        throw new XmlException("Unknown resource " + element.Name);
                }
            }
            return panel;
        }
    }
}
