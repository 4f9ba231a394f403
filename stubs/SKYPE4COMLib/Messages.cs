//Stand-in for the Skype client's COM API (SKYPE4COMLib): chats, messages and SMS, sent by printing them.
using System;

namespace SKYPE4COMLib
{
    public enum TSmsMessageType
    {
        smsMessageTypeOutgoing
    }

    public class Chat
    {
        private readonly string _handle;

        public Chat(string handle)
        {
            _handle = handle;
        }

        public ChatMessage SendMessage(string MessageText)
        {
            Console.WriteLine("Message to " + _handle + ": " + MessageText);
            return new ChatMessage();
        }
    }

    public class ChatMessage
    {
    }

    public class SmsMessage
    {
        private readonly string _number;

        public SmsMessage(string number)
        {
            _number = number;
        }

        public string Body { get; set; }

        /// <summary>
        /// Only prints the SMS; the real Skype4COM Send hands it to the client.
        /// </summary>
        public void Send()
        {
            Console.WriteLine("SMS to " + _number + ": " + Body);
        }
    }
}
