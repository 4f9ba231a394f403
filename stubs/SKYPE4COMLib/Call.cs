//Stand-in for the Skype client's COM API (SKYPE4COMLib): a call that moves along its statuses as they are read.
using System;

namespace SKYPE4COMLib
{
    public enum TCallStatus
    {
        clsUnplaced,
        clsRouting,
        clsEarlyMedia,
        clsFailed,
        clsRinging,
        clsInProgress,
        clsOnHold,
        clsFinished,
        clsMissed,
        clsRefused,
        clsBusy,
        clsCancelled,
        clsLocalHold,
        clsRemoteHold,
        clsVoicemailBufferingGreeting,
        clsVoicemailPlayingGreeting,
        clsVoicemailRecording,
        clsVoicemailUploading,
        clsVoicemailSent,
        clsVoicemailCancelled,
        clsVoicemailFailed,
        clsTransferring,
        clsTransferred
    }

    public class Call
    {
        private readonly string _target;
        private readonly bool _reachable;
        private TCallStatus _status = TCallStatus.clsUnplaced;

        public Call(string target, bool reachable)
        {
            _target = target;
            _reachable = reachable;
        }

        public TCallStatus Status
        {
            // Each read moves the status one step (Unplaced, Routing, Ringing, InProgress) or to
            // Failed when unreachable; the real Skype4COM property only reports the call's state.
            get
            {
                if (!_reachable && _status != TCallStatus.clsFinished)
                    _status = TCallStatus.clsFailed;
                else if (_status == TCallStatus.clsUnplaced)
                    _status = TCallStatus.clsRouting;
                else if (_status == TCallStatus.clsRouting)
                    _status = TCallStatus.clsRinging;
                else if (_status == TCallStatus.clsRinging)
                    _status = TCallStatus.clsInProgress;
                return _status;
            }
        }

        public void Finish()
        {
            Console.WriteLine("Call to " + _target + " ended");
            _status = TCallStatus.clsFinished;
        }
    }
}
