/*
 * Drives a Skype client through the SKYPE4COMLib automation interface for a client on the other
 * end of a pipe. Init attaches the shared Skype object that every other public method reads, so it
 * has to run first, and Program calls it before each command. Each command method reads its
 * arguments line by line from the StreamReader. It then either answers with a count line followed
 * by that many records, or writes to a file at a path it was given. PlaceCall keeps the dialogue
 * open, answering repeated status requests through MapStatus until the client sends anything else.
 */
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using SKYPE4COMLib;

namespace SceHelper
{
    public class CommunicationManager
    {
        //Vars
        private Skype _skype;

        /// <summary>
        /// Creates the Skype automation object and attaches to the running client. Until this runs,
        /// _skype is null and every other method here fails with a NullReferenceException on its
        /// first use of it.
        /// </summary>
        public void Init()
        {
            Logger.GetLogger().Info("CommunicationManager. Method Init() reached.");

            //Init Skype
            _skype = new SkypeClass();
            _skype.Attach(6, true);
        }

        /// <summary>
        /// Replies with the friend count on one line and then one handle per line, so the client
        /// knows how many lines to read before Program's closing OK.
        /// </summary>
        public void ContactListUsers(StreamWriter sw)
        {
            Logger.GetLogger().Info("CommunicationManager. Method ContactListUsers() reached.");

            //Find a friends
            UserCollection friends = _skype.Friends;

            //Send all aliases
            sw.WriteLine(friends.Count);
            foreach (SKYPE4COMLib.User user in friends)
                sw.WriteLine(user.Handle);
        }

        /// <summary>
        /// Replies with how many friends have a mobile number and then those numbers. The numbers
        /// are gathered into a list first because the count has to be written before them and can
        /// differ from Friends.Count.
        /// </summary>
        public void ContactListNumbers(StreamWriter sw)
        {
            Logger.GetLogger().Info("CommunicationManager. Method ContactListNumbers() reached.");

            //Find a friends
            UserCollection friends = _skype.Friends;

            List<string> numbers = new List<string>();

            foreach (SKYPE4COMLib.User user in friends)
            {
                string number = user.PhoneMobile;

                // Friends with a null or empty mobile number are skipped. With three friends of
                // whom only one has a mobile number, the reply is "1" followed by that single
                // number.
                if (!string.IsNullOrEmpty(number))
                {
                    numbers.Add(number);
                }
            }

            //Send all numbers
            sw.WriteLine(numbers.Count);
            foreach (var number in numbers)
                sw.WriteLine(number);
        }

        /// <summary>
        /// Reads a single query line and replies with the match count, then two lines per match:
        /// handle, then country. The client must read twice the count after the count line, so two
        /// matches give five lines before OK.
        /// </summary>
        public void SearchForUsers(StreamWriter sw, StreamReader sr)
        {
            Logger.GetLogger().Info("CommunicationManager. Method SearchForUsers() reached.");

            //Retrieve user input
            string query = sr.ReadLine();

            //Search using input
            var res = _skype.SearchForUsers(query);

            //Send all aliases
            sw.WriteLine(res.Count);
            foreach (SKYPE4COMLib.User user in res)
            {
                sw.WriteLine(user.Handle);
                sw.WriteLine(user.Country);
            }
        }

        /// <summary>
        /// Expects three lines: a boolean, a target and the message text. True creates a chat with
        /// the target and sends the text into it, while false sends the text straight to the
        /// target. bool.Parse accepts only True or False in any case, and throws on anything else
        /// or on null, which ends the program through Main's catch with no OK reply.
        /// </summary>
        public void SendMessage(StreamReader sr)
        {
            Logger.GetLogger().Info("CommunicationManager. Method SendMessage() reached.");

            //Gather input
            bool isChat = bool.Parse(sr.ReadLine());
            string data = sr.ReadLine();
            string text = sr.ReadLine();

            //Send
            if (isChat)
            {
                Chat chat = _skype.CreateChatWith(data);
                // A null chat or message is turned into an exception that reaches Main's catch, so
                // the client gets no OK and the process exits with -1.
                if (chat == null) 
                    throw new Exception("Send message error.");

                ChatMessage message = chat.SendMessage(text);
                if (message == null)
                    throw new Exception("Send message error.");
            }
            else
            {
                var message = _skype.SendMessage(data, text);
                if (message == null)
                    throw new Exception("Send message error.");
            }
        }

        /// <summary>
        /// Reads the number and then the text, creates an outgoing SMS to that number, and sets
        /// Body before Send so the message leaves with its text.
        /// </summary>
        public void SendSMS(StreamReader sr)
        {
            Logger.GetLogger().Info("CommunicationManager. Method SendSMS() reached.");

            //Gather input
            string number = sr.ReadLine();
            string text = sr.ReadLine();

            //Create SMS message
            SmsMessage sms = _skype.CreateSms(TSmsMessageType.smsMessageTypeOutgoing, number);
            sms.Body = text;

            sms.Send();
        }

        /// <summary>
        /// Reads an output path and writes every friend's profile there, replacing any existing
        /// file because append is false. Each friend becomes a block of 34 "Label: value" lines
        /// followed by one blank line, so two friends give a 70-line file.
        /// </summary>
        public void SaveAllContacts(StreamReader sr)
        {
            Logger.GetLogger().Info("CommunicationManager. Method SaveAllContacts() reached.");

            //Gather input
            string path = sr.ReadLine();

            //Gather friends
            UserCollection users = _skype.Friends;

            //Write to file
            using (StreamWriter friends = new StreamWriter(path, false))
            {
                foreach (SKYPE4COMLib.User user in users)
                {
                    friends.WriteLine("About: " + user.About);
                    friends.WriteLine("Aliases: " + user.Aliases);
                    friends.WriteLine("Birthday: " + user.Birthday);
                    friends.WriteLine("BuddyStatus: " + user.BuddyStatus);
                    friends.WriteLine("CanLeaveVoicemail: " + user.CanLeaveVoicemail);
                    friends.WriteLine("City: " + user.City);
                    friends.WriteLine("Country: " + user.Country);
                    friends.WriteLine("CountryCode: " + user.CountryCode);
                    friends.WriteLine("DisplayName: " + user.DisplayName);
                    friends.WriteLine("FullName: " + user.FullName);
                    friends.WriteLine("Handle: " + user.Handle);
                    friends.WriteLine("HasCallEquipment: " + user.HasCallEquipment);
                    friends.WriteLine("Homepage: " + user.Homepage);
                    friends.WriteLine("IsAuthorized: " + user.IsAuthorized);
                    friends.WriteLine("IsBlocked: " + user.IsBlocked);
                    friends.WriteLine("IsCallForwardActive: " + user.IsCallForwardActive);
                    friends.WriteLine("IsSkypeOutContact: " + user.IsSkypeOutContact);
                    friends.WriteLine("IsVideoCapable: " + user.IsVideoCapable);
                    friends.WriteLine("IsVoicemailCapable: " + user.IsVoicemailCapable);
                    friends.WriteLine("Language: " + user.Language);
                    friends.WriteLine("LanguageCode: " + user.LanguageCode);
                    friends.WriteLine("LastOnline: " + user.LastOnline);
                    friends.WriteLine("MoodText: " + user.MoodText);
                    friends.WriteLine("NumberOfAuthBuddies: " + user.NumberOfAuthBuddies);
                    friends.WriteLine("OnlineStatus: " + user.OnlineStatus);
                    friends.WriteLine("PhoneHome: " + user.PhoneHome);
                    friends.WriteLine("PhoneMobile: " + user.PhoneMobile);
                    friends.WriteLine("PhoneOffice: " + user.PhoneOffice);
                    friends.WriteLine("Province: " + user.Province);
                    friends.WriteLine("ReceivedAuthRequest: " + user.ReceivedAuthRequest);
                    friends.WriteLine("RichMoodText: " + user.RichMoodText);
                    friends.WriteLine("Sex: " + user.Sex);
                    friends.WriteLine("SpeedDial: " + user.SpeedDial);
                    friends.WriteLine("Timezone: " + user.Timezone);
                    
                    //empty line in between
                    friends.WriteLine();
                }
            }
        }

        /// <summary>
        /// Same path input and overwrite behaviour as SaveAllContacts, but writes only one handle
        /// per line with no blank lines between friends.
        /// </summary>
        public void SaveAllContactsNamesOnly(StreamReader sr)
        {
            Logger.GetLogger().Info("CommunicationManager. Method SaveAllContactsNamesOnly() reached.");

            //Get path
            string path = sr.ReadLine();

            //Gather friends
            UserCollection users = _skype.Friends;

            //Write to file
            using (StreamWriter friends = new StreamWriter(path, false))
            {
                foreach (SKYPE4COMLib.User user in users)
                {
                    friends.WriteLine(user.Handle);
                }
            }
        }

        /// <summary>
        /// Writes up to three numbers per friend in mobile, home, office order and skips empty
        /// ones. Nothing separates friends, so a friend with mobile and office numbers adds two
        /// lines, and the file does not record which friend a number belongs to.
        /// </summary>
        public void SaveAllContactsPhonesOnly(StreamReader sr)
        {
            Logger.GetLogger().Info("CommunicationManager. Method SaveAllContactsPhonesOnly() reached.");

            //Get path
            string path = sr.ReadLine();

            //Gather friends
            UserCollection users = _skype.Friends;

            //Write to file
            using (StreamWriter friends = new StreamWriter(path, false))
            {
                foreach (SKYPE4COMLib.User user in users)
                {
                    if (!string.IsNullOrEmpty(user.PhoneMobile))
                    {
                        friends.WriteLine(user.PhoneMobile);
                    }
                    if (!string.IsNullOrEmpty(user.PhoneHome))
                    {
                        friends.WriteLine(user.PhoneHome);
                    }
                    if (!string.IsNullOrEmpty(user.PhoneOffice))
                    {
                        friends.WriteLine(user.PhoneOffice);
                    }
                }
            }
        }

        /// <summary>
        /// The first line names whom to call, and the three further PlaceCall arguments are passed
        /// as null. Each later "Status" line is answered with the current status text. Any other
        /// line, or null once the client closes its end, ends the loop, and the call is finished
        /// either way before Program writes OK.
        /// </summary>
        public void PlaceCall(StreamWriter sw, StreamReader sr)
        {
            Logger.GetLogger().Info("CommunicationManager. Method PlaceCall() reached.");

            //Gather input
            string command = sr.ReadLine();

            //Create call
            Call call = _skype.PlaceCall(command, null, null, null);

            // Read or write failures in the loop are logged as warnings and swallowed so that
            // call.Finish below still runs and the call is not left open.
            try
            {
                do
                {
                    command = sr.ReadLine();
                    if (command == "Status")
                    {
                        sw.WriteLine(MapStatus(call.Status));
                    }
                } while (command == "Status");
            }
            catch (Exception ex)
            {
                //This can appear due to stream closing. It the dialog was canceled no status will be needed
                Logger.GetLogger().Warn("CommunicationManager. Method PlaceCall() warning.", ex);
            }

            //Sever connection
            call.Finish();

        }

        /// <summary>
        /// Turns a call status into the text sent back to the client. Any value without its own
        /// case becomes "Unknown".
        /// </summary>
        private string MapStatus(TCallStatus status)
        {
            string result;
            switch (status)
            {
                case TCallStatus.clsBusy:
                    result = "Busy";
                    break;
                case TCallStatus.clsCancelled:
                    result = "Cancelled";
                    break;
                case TCallStatus.clsEarlyMedia:
                    result = "Early media";
                    break;
                case TCallStatus.clsFailed:
                    result = "Failed";
                    break;
                case TCallStatus.clsFinished:
                    result = "Finished";
                    break;
                case TCallStatus.clsInProgress:
                    result = "In progress";
                    break;
                case TCallStatus.clsLocalHold:
                    result = "Local hold";
                    break;
                case TCallStatus.clsMissed:
                    result = "Missed";
                    break;
                case TCallStatus.clsOnHold:
                    result = "On hold";
                    break;
                case TCallStatus.clsRefused:
                    result = "Refused";
                    break;
                case TCallStatus.clsRemoteHold:
                    result = "Remote hold";
                    break;
                case TCallStatus.clsRinging:
                    result = "Ringing";
                    break;
                case TCallStatus.clsRouting:
                    result = "Routing";
                    break;
                case TCallStatus.clsTransferred:
                    result = "Transferred";
                    break;
                case TCallStatus.clsTransferring:
                    result = "Transferring";
                    break;
                case TCallStatus.clsUnplaced:
                    result = "Unplaced";
                    break;
                case TCallStatus.clsVoicemailBufferingGreeting:
                    result = "Voicemail buffering greeting";
                    break;
                case TCallStatus.clsVoicemailCancelled:
                    result = "Voicemail cancelled";
                    break;
                case TCallStatus.clsVoicemailFailed:
                    result = "Voicemail failed";
                    break;
                case TCallStatus.clsVoicemailPlayingGreeting:
                    result = "Voicemail playing greeting";
                    break;
                case TCallStatus.clsVoicemailRecording:
                    result = "Voicemail recording";
                    break;
                case TCallStatus.clsVoicemailSent:
                    result = "Voicemail sent";
                    break;
                case TCallStatus.clsVoicemailUploading:
                    result = "Voicemail uploading";
                    break;
                default:
                    result = "Unknown";
                    break;
            }
            return result;
        }
    }
}
