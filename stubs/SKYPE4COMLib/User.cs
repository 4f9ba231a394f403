//Stand-in for the Skype client's COM API (SKYPE4COMLib): a user read from the users file.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SKYPE4COMLib
{
    public class User
    {
        private readonly Dictionary<string, string> _fields;

        public User(Dictionary<string, string> fields)
        {
            _fields = fields;
        }

        //A key that is missing reads as empty
        private string Field([CallerMemberName] string key = null)
        {
            return _fields.TryGetValue(key, out string value) ? value : "";
        }

        /// <summary>
        /// Every property here is a string from the users file, empty when missing; the real
        /// Skype4COM User gives typed values such as booleans and dates.
        /// </summary>
        public string About => Field();
        public string Aliases => Field();
        public string Birthday => Field();
        public string BuddyStatus => Field();
        public string CanLeaveVoicemail => Field();
        public string City => Field();
        public string Country => Field();
        public string CountryCode => Field();
        public string DisplayName => Field();
        public string FullName => Field();
        public string Handle => Field();
        public string HasCallEquipment => Field();
        public string Homepage => Field();
        public string IsAuthorized => Field();
        public string IsBlocked => Field();
        public string IsCallForwardActive => Field();
        public string IsSkypeOutContact => Field();
        public string IsVideoCapable => Field();
        public string IsVoicemailCapable => Field();
        public string Language => Field();
        public string LanguageCode => Field();
        public string LastOnline => Field();
        public string MoodText => Field();
        public string NumberOfAuthBuddies => Field();
        public string OnlineStatus => Field();
        public string PhoneHome => Field();
        public string PhoneMobile => Field();
        public string PhoneOffice => Field();
        public string Province => Field();
        public string ReceivedAuthRequest => Field();
        public string RichMoodText => Field();
        public string Sex => Field();
        public string SpeedDial => Field();
        public string Timezone => Field();
    }

    public class UserCollection : IEnumerable
    {
        private readonly List<User> _users;

        public UserCollection(IEnumerable<User> users)
        {
            _users = new List<User>(users);
        }

        public int Count => _users.Count;

        public IEnumerator GetEnumerator()
        {
            return _users.GetEnumerator();
        }
    }
}
