// Stand-in for the car's SMS accounts (Microsoft.Automotive.CommunicationServices): a message the
// car delivers goes to the rules of the started accounts; one whose content begins with a rule's
// constant is handed to that rule and, when the rule consumes it, goes no further.
using System;
using System.Collections.Generic;

namespace Microsoft.Automotive.CommunicationServices
{
    public enum SmsProviderType
    {
        Embedded
    }

    public enum SmsRuleCondition
    {
        BeginsWithConstant
    }

    public enum SmsMessageProperty
    {
        Content
    }

    public enum SmsRulePriority
    {
        Application
    }

    public enum InterceptionAction
    {
        Consume
    }

    public class SmsMessage
    {
        internal SmsMessage(string sourceAddress, byte[] buffer)
        {
            SourceAddress = sourceAddress;
            MessageBuffer = buffer;
        }

        public string SourceAddress { get; private set; }

        public byte[] MessageBuffer { get; private set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        internal MessageReceivedEventArgs(SmsMessage message)
        {
            Message = message;
        }

        public SmsMessage Message { get; private set; }
    }

    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);

    public class SmsRule
    {
        readonly byte[] constant;

        public SmsRule(byte[] constant, SmsRuleCondition condition, SmsMessageProperty property, SmsRulePriority priority, bool persist, InterceptionAction action)
        {
            this.constant = constant;
        }

        public event MessageReceivedEventHandler Notify;

        internal bool Take(SmsMessage message)
        {
            if (message.MessageBuffer.Length < constant.Length)
                return false;
            for (int i = 0; i < constant.Length; i++)
            {
                if (message.MessageBuffer[i] != constant[i])
                    return false;
            }
            MessageReceivedEventHandler handler = Notify;
            if (handler != null)
                handler(this, new MessageReceivedEventArgs(message));
            return true;
        }
    }

    public class SmsAccount
    {
        static readonly List<SmsAccount> started = new List<SmsAccount>();
        readonly List<SmsRule> rules = new List<SmsRule>();

        public SmsAccount(SmsProviderType provider) { }

        public void AddRule(SmsRule rule)
        {
            rules.Add(rule);
        }

        public void Start()
        {
            lock (started)
                started.Add(this);
        }

        /// <summary>The car's side: a message arrives; true when a rule took it.</summary>
        public static bool DeliverMessage(string sourceAddress, byte[] content)
        {
            SmsAccount[] accounts;
            lock (started)
                accounts = started.ToArray();
            SmsMessage message = new SmsMessage(sourceAddress, content);
            foreach (SmsAccount account in accounts)
            {
                foreach (SmsRule rule in account.rules)
                {
                    if (rule.Take(message))
                        return true;
                }
            }
            Console.WriteLine("[sms] to the inbox: " + BitConverter.ToString(content));
            return false;
        }
    }
}
