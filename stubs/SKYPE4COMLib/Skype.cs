//Stand-in for the Skype client's COM API (SKYPE4COMLib): the client can't run here.
//Its users come from the text file named by SKYPE_FRIENDS; what it sends is printed to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SKYPE4COMLib
{
    public interface Skype
    {
        void Attach(int Protocol, bool Wait);
        UserCollection Friends { get; }
        UserCollection SearchForUsers(string Target);
        Chat CreateChatWith(string Username);
        ChatMessage SendMessage(string Username, string Text);
        SmsMessage CreateSms(TSmsMessageType MessageType, string TargetNumbers);
        Call PlaceCall(string Target, string Target2, string Target3, string Target4);
    }

    public class SkypeClass : Skype
    {
        private List<User> _users = new List<User>();

        public void Attach(int Protocol, bool Wait)
        {
            string path = Environment.GetEnvironmentVariable("SKYPE_FRIENDS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                throw new InvalidOperationException("Skype client is not running (SKYPE_FRIENDS names no users file).");

            //"Key: value" lines, a blank line after each user
            var fields = new Dictionary<string, string>();
            foreach (string line in File.ReadLines(path).Append(""))
            {
                int colon = line.IndexOf(": ");
                if (colon > 0)
                    fields[line.Substring(0, colon)] = line.Substring(colon + 2);
                else if (line.Trim().Length == 0 && fields.Count > 0)
                {
                    _users.Add(new User(fields));
                    fields = new Dictionary<string, string>();
                }
            }
        }

        public UserCollection Friends
        {
            get { return new UserCollection(_users); }
        }

        public UserCollection SearchForUsers(string Target)
        {
            return new UserCollection(_users.Where(user =>
                user.Handle.Contains(Target, StringComparison.OrdinalIgnoreCase) ||
                user.FullName.Contains(Target, StringComparison.OrdinalIgnoreCase) ||
                user.DisplayName.Contains(Target, StringComparison.OrdinalIgnoreCase)));
        }

        public Chat CreateChatWith(string Username)
        {
            return Find(Username) == null ? null : new Chat(Username);
        }

        public ChatMessage SendMessage(string Username, string Text)
        {
            return CreateChatWith(Username)?.SendMessage(Text);
        }

        public SmsMessage CreateSms(TSmsMessageType MessageType, string TargetNumbers)
        {
            return new SmsMessage(TargetNumbers);
        }

        /// <summary>
        /// Target2 to Target4 are ignored and nothing is dialed; the call counts as reachable only
        /// if Target matches a user's handle or one of their phones.
        /// </summary>
        public Call PlaceCall(string Target, string Target2, string Target3, string Target4)
        {
            Console.WriteLine("Call to " + Target);
            bool reachable = _users.Any(user => user.Handle == Target ||
                Target == user.PhoneMobile || Target == user.PhoneHome || Target == user.PhoneOffice);
            return new Call(Target, reachable);
        }

        private User Find(string handle)
        {
            return _users.FirstOrDefault(user => user.Handle == handle);
        }
    }
}
