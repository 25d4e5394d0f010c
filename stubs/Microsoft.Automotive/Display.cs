// Stand-in for the car's display services (Microsoft.Automotive.Display): a display message
// written is printed with its key and text.
using System;

namespace Microsoft.Automotive.Display
{
    public class DisplayMessage
    {
        readonly string key;
        readonly string text;

        public DisplayMessage() : this(string.Empty, string.Empty) { }

        internal DisplayMessage(string key, string text)
        {
            this.key = key;
            this.text = text;
        }

        public bool TryWrite()
        {
            return TryWrite(new object[0]);
        }

        public bool TryWrite(object[] args)
        {
            Console.WriteLine("[message] " + key + ": " + string.Format(text, args).Replace("\n", " | "));
            return true;
        }
    }

    public enum InformationLayoutType
    {
        Menu
    }

    public class InformationLayout
    {
        public int LineCount { get; private set; }
    }

    /// <summary>The car's display offers no information layouts to this stand-in.</summary>
    public class DisplayService
    {
        public static DisplayService Value
        {
            get { return new DisplayService(); }
        }

        public InformationLayout[] GetInformationLayoutsByType(InformationLayoutType type)
        {
            return new InformationLayout[0];
        }
    }
}
