// Stand-in for the car's speech service (Microsoft.Automotive.Speech): spoken text is printed; a
// dialog, from Start to End, speaks its interactions in turn on a thread of its own as they are
// queued, and a question waits for the user's answer, which the car delivers as the number of a
// rule of its grammar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Microsoft.Automotive.Speech
{
    public enum SpeechPriority
    {
        Status,
        Navigation
    }

    public class CultureChangedEventArgs : EventArgs
    {
        public CultureChangedEventArgs(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; private set; }
    }

    public delegate void CultureChangedEventHandler(object sender, CultureChangedEventArgs e);

    public class SpeechInteractionEndedEventArgs : EventArgs { }

    public delegate void SpeechInteractionEndedEventHandler(object sender, SpeechInteractionEndedEventArgs e);

    public abstract class SpeechInteraction
    {
        protected SpeechInteraction(string text)
        {
            Text = text;
        }

        internal string Text { get; private set; }

        public event SpeechInteractionEndedEventHandler Ended;

        internal void RaiseEnded()
        {
            SpeechInteractionEndedEventHandler handler = Ended;
            if (handler != null)
                handler(this, new SpeechInteractionEndedEventArgs());
        }
    }

    public class Announcer : SpeechInteraction
    {
        public Announcer(string text) : base(text) { }
    }

    public class RecognitionResult
    {
        internal RecognitionResult(int ruleId)
        {
            RuleId = ruleId;
        }

        public int RuleId { get; private set; }
    }

    public class Grammar
    {
        internal readonly Dictionary<int, string> Rules = new Dictionary<int, string>();

        public event EventHandler Recognition;

        public RecognitionResult RecognitionResult { get; private set; }

        internal void Recognize(int ruleId)
        {
            RecognitionResult = new RecognitionResult(ruleId);
            EventHandler handler = Recognition;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class Question : SpeechInteraction
    {
        readonly List<Grammar> grammars = new List<Grammar>();

        internal Question(string text, Grammar grammar) : base(text)
        {
            grammars.Add(grammar);
        }

        public IList<Grammar> Grammars
        {
            get { return grammars; }
        }
    }

    public static class SpeechService
    {
        /// <summary>The dialog whose question is being asked.</summary>
        internal static SpeechDialog Asking;

        public static event CultureChangedEventHandler Started;

        public static event EventHandler Shutdown;

        public static void Initialize() { }

        /// <summary>
        /// Enqueue only prints the text and ignores the priority in this stub, whereas the car's
        /// speech service speaks the text aloud.
        /// </summary>
        public static void Enqueue(SpeechInteraction interaction, SpeechPriority priority)
        {
            Console.WriteLine("[speech] " + interaction.Text);
        }

        /// <summary>The car's side: the speech service started in this culture.</summary>
        public static void DeliverStarted(CultureInfo culture)
        {
            CultureChangedEventHandler handler = Started;
            if (handler != null)
                handler(null, new CultureChangedEventArgs(culture));
        }

        /// <summary>The car's side: the user answers the question being asked with one of its rules.</summary>
        public static void DeliverRecognition(int ruleId)
        {
            SpeechDialog dialog = Asking;
            if (dialog != null)
                dialog.Answer(ruleId);
        }
    }

    public class SpeechDialog
    {
        readonly Queue<SpeechInteraction> queue = new Queue<SpeechInteraction>();
        bool running;
        int generation;
        int? answer;

        /// <summary>
        /// The priority is ignored in this stub, so a dialog's interactions are printed on its own
        /// thread instead of being spoken by the car's service.
        /// </summary>
        public SpeechDialog(SpeechPriority priority) { }

        public bool IsRunning
        {
            get { lock (queue) return running; }
        }

        public void Start()
        {
            lock (queue)
            {
                if (running)
                    return;
                running = true;
                int mine = ++generation;
                new Thread(() => Speak(mine)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Stops the dialog; what it had not finished ends unheard.</summary>
        public void End()
        {
            lock (queue)
            {
                running = false;
                queue.Clear();
                Monitor.PulseAll(queue);
            }
        }

        public void ClearQueue()
        {
            lock (queue)
                queue.Clear();
        }

        public void Enqueue(SpeechInteraction interaction)
        {
            lock (queue)
            {
                queue.Enqueue(interaction);
                Monitor.PulseAll(queue);
            }
        }

        internal void Answer(int ruleId)
        {
            lock (queue)
            {
                answer = ruleId;
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Waits for the user's answer while the dialog runs; null once it has ended.</summary>
        int? WaitForAnswer(int mine)
        {
            lock (queue)
            {
                answer = null;
                SpeechService.Asking = this;
                while (answer == null && Running(mine))
                    Monitor.Wait(queue);
                return answer;
            }
        }

        bool Running(int mine)
        {
            lock (queue)
                return running && generation == mine;
        }

        void Speak(int mine)
        {
            while (true)
            {
                SpeechInteraction interaction;
                lock (queue)
                {
                    while (queue.Count == 0 && Running(mine))
                        Monitor.Wait(queue);
                    if (!Running(mine))
                        return;
                    interaction = queue.Dequeue();
                }
                Question question = interaction as Question;
                if (question == null)
                {
                    Console.WriteLine("[speech] " + interaction.Text);
                }
                else
                {
                    // In this stub a question is printed with the rules of its first grammar, and
                    // its answer comes only from DeliverRecognition. The car would instead
                    // recognise the user's spoken reply.
                    Console.WriteLine("[speech] " + interaction.Text + " [" + string.Join(" | ", question.Grammars[0].Rules) + "]");
                    int? ruleId = WaitForAnswer(mine);
                    if (ruleId == null)
                        return;
                    question.Grammars[0].Recognize(ruleId.Value);
                }
                if (Running(mine))
                    interaction.RaiseEnded();
            }
        }
    }
}
