/*
 * Tracks a player's trial time against the game server and raises events when the trial expires or
 * the server cannot be reached. A single instance is created before the first scene loads and is
 * reached through Instance. InitialLoginAndLoadAccountInfo must run first: it resets state, logs
 * in, and learns whether the session is a trial and how much time remains. During play,
 * StartTrialTimer and StopTrialTimer, together with window focus changes, pause or resume the play
 * timer and the periodic time logging. Update then sends a log request every period and once more
 * at the deadline. Server replies reset the local deadline, and repeated failures or expiry go to
 * EventHandler, or quit the application when no handler is installed.
 */
using Base.GarleVex;
using Base.Io.Api;
using Base.Web;
using System;
using UnityEngine;

namespace ylands
{
    public class CvarTrialTimeExtended : CvarBase<bool, CvarTrialTimeExtended>
    {
        static CvarTrialTimeExtended()
        {
            Setup("trial.extendedTime", false);
        }
    }

    public class DrmWatcher : MonoBehaviour
    {

        public enum Event
        {
            StartTrialTimer,
            StopTrialTimer,
            LogTrialTime_Success,
            LogTrialTime_Fail,
            TrialTimeExpired,
            ServerUnreachable,
            DuplicateAccountUse,
        }

        /// <summary>
        /// Receives every event this class raises; when it is null, the fatal cases call
        /// Quitter.Quit instead. Initialize resets it to null.
        /// </summary>
        public Action<Event> EventHandler;

        #region Constants
        public float LogTimePeriodSeconds = 45;
        public int LogTimeMaxRetries = 2;
        public float LogTimeRetryPeriodSeconds = 15;
        #endregion
        #region Member variables

        /// <summary>
        /// MaxValue stands for "never sent": StartTrialTimerInternal then skips its grace-period
        /// shortcut, and StopTrialTimerInternal always sends a log.
        /// </summary>
        public DateTime _tLastLogTimeSent = DateTime.MaxValue;
        public DateTime _tLastLoginSent = DateTime.MaxValue;

        /// <summary>
        /// Point on Time.unscaledTime when the trial runs out, set by SetRemainingTime from the
        /// server's remaining milliseconds.
        /// </summary>
        float _realTimeDeadline;

        public bool LogEvents = true;
        public bool LogErrors = true;

        int _logTimeFailCount;
        /// <summary>
        /// Unscaled time by which the retries will have run out, or 0 when no failure is pending; a
        /// successful log clears it.
        /// </summary>
        float _estimateTimeOfDisconnect;
        bool _started;
        /// <summary>
        /// The main running flag: Update sends logs only while it is true, and IsTimerRunning and
        /// IsTrialTimerRunning both report it.
        /// </summary>
        bool _sendMoreLogTimeRequests;
        bool _lastLogTimeMessageSent;
        /// <summary>
        /// Set once a log is sent before quitting; after that, replies and failures skip the
        /// follow-up events and retries.
        /// </summary>
        bool _inBeforeQuit;

        bool _focused = true;
        const float kFocusChangeGracePeriod = 5f;

        float _tNextAccessTokenCheck;
        #endregion


        #region Static Singleton pattern
        static DrmWatcher _instance = null;

        /// <summary>
        /// Static singleton pattern
        /// </summary>
        public static DrmWatcher Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Creates singleton instance on runtime initialize
        /// </summary>
        [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void RuntimeInitialize()
        {
            // Runs before the first scene loads, so Instance can be used from any scene code; the
            // object survives scene changes.
            _instance = new GameObject("DrmWatcher").AddComponent<DrmWatcher>();
            _instance.Timer = _instance.gameObject.AddComponent<TimePlayedTracker>();
            // The play timer stays paused until StartTrialTimerInternal starts it.
            _instance.Timer.Paused = true;
            DontDestroyOnLoad(_instance.gameObject);
        }
        #endregion
        #region Public API

        public bool IsTrial { get; private set; }

        public bool IsTrialExpired { get; private set; }

        /// <summary>
        /// Time left on the trial in seconds
        /// -1 or less is trial expired.
        /// </summary>
        public float RemainingTrialSeconds
        {
            // Goes negative after the deadline; before any login sets the deadline it is 0 minus
            // the current unscaled time.
            get { return _realTimeDeadline - Time.unscaledTime; }
        }

        public float? SecondsTillShouldDisconnect
        {
            get
            {
                // A value of 0 or less means no log failure is pending, so callers get null rather
                // than a countdown.
                if (_estimateTimeOfDisconnect <= 0f)
                    return null;

                return Mathf.Max(0f, _estimateTimeOfDisconnect - Time.unscaledTime);
            }
        }




        public bool IsTrialTimerRunning { get { return _sendMoreLogTimeRequests; } }

        public float TrialHoursPlayed { get { return CvarTrialHoursPlayed.Value; }  }

        public bool FatalAccessTokenError { get; private set; }

        class CvarTrialHoursPlayed : CvarBase<float, CvarTrialHoursPlayed>
        {
            static CvarTrialHoursPlayed()
            {
                Setup("trial.timePlayed", 0.0f);
            }
        }

        #region Global time tracking
        public TimePlayedTracker Timer { get; private set; }
        #endregion

        public enum InitialLoginResult
        {
            Success,
            NoTrialTimeLeft,
            Error_MissingLauncherAccessToken,
            Error_ServiceUnreachable,
            Error_AccountInUse,
            Error_NetworkError,
        }
        /// <summary>
        /// Must be called on a new instance of the server after all rendering and initial scene
        /// game objects are created and initialized.  Must be called from inside a monobehaviour
        /// update function, as the login will happen on a separate thread and the login status
        /// will not be finalized until the callback is called from the main monobehaviour update.
        /// </summary>
        public void InitialLoginAndLoadAccountInfo(Action<InitialLoginResult, int, string> cbDone)
        {
            bool hardcodedOverride = false;
            if (hardcodedOverride)
            {
                Base.GarleVex.AccountClient.Instance.LoadFromFile(null, null);
                cbDone.Invoke(InitialLoginResult.Success, 0, String.Empty);
                Timer.SetTimingPreferenceKey("runtimeSeconds");
                return;
            }
            // Resets every flag and clears EventHandler, so any handler must be installed after
            // this call.
            Initialize();

            if (GameConfig.GetString("ForceLoginCredentials", String.Empty) is var hardcodedCreds && hardcodedCreds.Length != 0)
            {
                // Server.exe and Editor runs do not use the launcher and therefore have no launcher
                // login access token.  In those cases, fall back to the username/password method
                var login = hardcodedCreds.Trim().Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                Debug.LogFormat("{0}", login[0]);
                CSingleton<ApplicationQuit>.Instance.StartCoroutine(AccountClient.Instance.LoginCoro(CSingleton<ApplicationQuit>.Instance, login[0], login[1], (status) => {
                    if (status == AccountClient.Status.Ok)
                    {
                        IsTrial = false;
                        cbDone.Invoke(InitialLoginResult.Success, 0, string.Empty);
                    }
                    else
                        cbDone.Invoke(InitialLoginResult.Error_MissingLauncherAccessToken, 0, string.Empty);
                        }));
            }
            else // Game Copies use the launcher to authenticate, get an access token
            {
                var tokenOwnsGame = true;
                // Missing launcher token data or a null access token ends the login with
                // Error_MissingLauncherAccessToken before any request is sent.
                if (AccountClient.Instance.LoadFromFile(null, null, ref tokenOwnsGame) == false || AccountClient.Instance.AccessToken == null)
                {
                    cbDone.Invoke(InitialLoginResult.Error_MissingLauncherAccessToken, 0, string.Empty);
                    return;
                }
                Timer.SetTimingPreferenceKey("runtimeSeconds");
                var accessToken = AccountClient.Instance.AccessToken;
                var loginReq = new ylands.GameServerApi.Game.Io.Api.GameLoginReqData()
                {
                    AccessToken = accessToken
                };

                Action<RepData> loginReplyHandler = (RepData reply) =>
                {
                    var loginReply = (reply as ylands.GameServerApi.Game.Io.Api.GameLoginRepData);

                    // A trial is any account whose reply says it does not own the game; owners get
                    // Success with no timer set up.
                    IsTrial = (loginReply.UserOwnsGame == false);

                    if (IsTrial == true)
                    {
                        // First make sure the deadline adjusts, before StartTrialTimer triggers any UIs
                        InitializeTrial(loginReply.RemainingTrialTime, cbDone);
                        SetRemainingTime(loginReply.RemainingTrialTime);
                    }
                    else
                    {
                        cbDone.Invoke(InitialLoginResult.Success, 0, String.Empty);
                    }

                    Log("GameLoginReply: owned={0} remaining={1}s", loginReply.UserOwnsGame, RemainingTrialSeconds);
                };

                Action<HttpError> loginErrorHandler = (error) =>
                {
                    LogError("OnLoginRequestHttpError: code={0} message={1}", error.Code, error.Message);
                    // When the stored token says the game is owned, any HTTP failure still counts
                    // as a successful login.
                    if (tokenOwnsGame)
                    {
                        cbDone.Invoke(InitialLoginResult.Success, 0, string.Empty);
                        return;
                    }
                    switch(error.Code)
                    {
                        case 200:
                            break;
                        case 401:
                            cbDone.Invoke(InitialLoginResult.Error_AccountInUse, error.Code, error.Message);
                            break;
                        // 420 means no trial time is left; InitializeTrial with 0 marks the trial
                        // expired and reports NoTrialTimeLeft with code 420.
                        case 420:
                            InitializeTrial(0L, cbDone);
                            break;
                        case 503:
                            cbDone.Invoke(InitialLoginResult.Error_ServiceUnreachable, error.Code, error.Message);
                            break;
                        default:
                            cbDone.Invoke(InitialLoginResult.Error_NetworkError, error.Code, error.Message);
                            break;
                    }
                };
                ylands.GameServerApi.HttpUtils.SendAndReceiveCoro(loginReq, loginReplyHandler, loginErrorHandler);
            }

        }

        public void SendLogTimeBeforeQuit(Action onDoneCallback)
        {
            // A final log is sent only while a trial is actively being timed; in every other case
            // the callback runs at once.
            if (IsTrial && !IsTrialExpired && _sendMoreLogTimeRequests)
            {
                _inBeforeQuit = true;
                LogTrialTime(onDoneCallback);
            }
            else
                onDoneCallback();
        }


        public bool IsTimerRunning { get { return _sendMoreLogTimeRequests; } }

        void StartTrialTimerInternal(bool forceSend)
        {
            // The play timer is unpaused before the trial checks, so owners are timed as well.
            _instance.Timer.Paused = false;
            if (!IsTrial || IsTrialExpired)
                return;

            Log("StartTrialTimer");
            // If a log was sent less than 5 s ago, for example after a quick focus switch, timing
            // resumes without a new login request.
            if (!forceSend)
            {
                var tNow = DateTime.Now;
                if (_tLastLogTimeSent < tNow)
                {
                    if ((tNow - _tLastLogTimeSent).TotalSeconds < kFocusChangeGracePeriod)
                    {
                        _sendMoreLogTimeRequests = true;
                        return;
                    }
                }
            }
            // Stays false until the login reply arrives, so Update does not send logs while the
            // request is in flight.
            _sendMoreLogTimeRequests = false;

            var loginReq = new ylands.GameServerApi.Game.Io.Api.GameLoginReqData()
            {
                AccessToken = GetAccessToken()
            };

            Action<RepData> loginReplyHandler = (RepData reply) =>
            {
                var loginReply = (reply as ylands.GameServerApi.Game.Io.Api.GameLoginRepData);
                TrialTimerStarted(loginReply.RemainingTrialTime);
            };
            ylands.GameServerApi.HttpUtils.SendAndReceiveCoro(loginReq, loginReplyHandler, TrialTimerStartHttpError);
        }

        void StopTrialTimerInternal()
        {
            // The play timer pauses before the trial checks, so owners pause as well.
            _instance.Timer.Paused = true;

            if (!IsTrial || IsTrialExpired || !_sendMoreLogTimeRequests)
                return;

            var tNow = DateTime.Now;
            // Records play time before stopping unless a log was sent within the last 5 s; a
            // MaxValue time means none has been sent yet.
            if (_tLastLogTimeSent > tNow || (tNow - _tLastLogTimeSent).TotalSeconds > kFocusChangeGracePeriod)
            {
                LogTrialTime();
            }
            _sendMoreLogTimeRequests = false;

            Log("StopTrialTimer {0}", RemainingTrialSeconds);

            if (EventHandler != null)
                EventHandler(Event.StopTrialTimer);
        }

        public void StopTrialTimer()
        {
            // _started records what the caller asked for, and work happens only while the window
            // has focus; OnApplicationFocus replays the request when focus changes.
            if (_started && _focused)
            {
                StopTrialTimerInternal(); // stops background uploads
            }
            _started = false;
        }

        public void StartTrialTimer()
        {
            if (!_started && _focused)
            {
                StartTrialTimerInternal(false); // resumes background uploads.
            }
            _started = true;
        }

        void OnApplicationFocus(bool focused)
        {
            // Reacts only to real changes, and only while a timer is started: losing focus stops
            // timing and logging, and regaining it restarts them through the grace-period check.
            if (focused != _focused)
            {
                _focused = focused;
                if (_focused && _started)
                {
                    StartTrialTimerInternal(false);
                }
                else if (!_focused && _started)
                {
                    StopTrialTimerInternal();
                }
            }
        }


        void TrialTimerStarted(Int64 ms)
        {
            SetRemainingTime(ms);
            // Timed from now, so the first periodic log goes out 45 s (by default) after the timer
            // starts.
            ScheduleNextLogTimeAttempt(LogTimePeriodSeconds);

            // A negative remaining time from the server ends the trial at once; 0 or more keeps
            // logging running.
            if (ms < 0L)
            {
                IsTrialExpired = true;
                FatalTrialTimeExpired();
            }
            else
            {
                _sendMoreLogTimeRequests = true;
            }

            Log("OnStartTrialTimer: remaining={0}s", RemainingTrialSeconds);

            if (EventHandler != null)
                EventHandler(Event.StartTrialTimer);
        }

        void TrialTimerStartHttpError(HttpError error)
        {
            LogError("OnStartTimerError (start timer): code={0} message={1}", error.Code, error.Message);

            switch (error.Code)
            {
                case 200:
                    break;

                case 401:
                    // On 401 the token is refreshed and the start is retried with forceSend, which
                    // skips the grace-period check; a failed refresh goes to
                    // FatalTokenUnauthorized instead.
                    RefreshAccessToken(() => { StartTrialTimerInternal(true); });
                    break;

                case 420:
                    FatalTrialTimeExpired();
                    break;
                case 503:
                    // This will be detected in update if backgrounding isn't working, so don't
                    // handle.
                    break;
                default:
                    break;
            }
        }

        string GetAccessToken()
        {
            return AccountClient.Instance.AccessToken;
        }

        void InitializeTrial(Int64 trialMsRemaining, Action<InitialLoginResult, int, string> cbDone)
        {
            // Zero or negative remaining time is reported as NoTrialTimeLeft with code 420, the
            // same code the server uses for an expired trial.
            if (trialMsRemaining <= 0L)
            {
                IsTrialExpired = true;
                cbDone.Invoke(InitialLoginResult.NoTrialTimeLeft, 420, String.Empty);
            }
            else
                cbDone.Invoke(InitialLoginResult.Success, 0, String.Empty);
        }


        void Log(string format, params object[] arguments)
        {
            if (LogEvents)
            {
                string message = string.Format(format, arguments);
                Debug.LogFormat("[drm] {0} {1}", Time.realtimeSinceStartup, message);
            }
        }
        void LogError(string format, params object[] arguments)
        {
            if (LogEvents)
            {
                string message = string.Format(format, arguments);
                Debug.LogErrorFormat("[drm] {0} {1}", Time.realtimeSinceStartup, message);
            }
        }

        void Initialize()
        {
            LogEvents = true;
            _inBeforeQuit = false;
            _lastLogTimeMessageSent = false;
            IsTrialExpired = false;
            IsTrial = false;
            _sendMoreLogTimeRequests = false;
            _logTimeFailCount = 0;
            _realTimeDeadline = 0f;
            EventHandler = null;
        }

        /// <summary>
        /// Given a trial milliseconds remaining, set it locally with an updated
        /// deadline calculated from right now
        /// </summary>
        void SetRemainingTime(Int64 reamaningMs)
        {
            // Milliseconds are turned into seconds from now: 90000 ms sets the deadline 90 s after
            // the current unscaled time.
            _realTimeDeadline = Time.unscaledTime + (float)(reamaningMs / 1000.0);
        }

        #region Monobehaviour API
        // Update is called once per frame
        void Update()
        {
            if (IsTrial && _sendMoreLogTimeRequests)
            {
                // When the deadline passes, one last log is sent and the flag stops it repeating;
                // otherwise logs follow the _tNextLogTime schedule.
                if (Time.unscaledTime >= _realTimeDeadline && !_lastLogTimeMessageSent)
                {
                    Log("{0} Sending Last Log Message", Time.unscaledTime);
                    _lastLogTimeMessageSent = true;
                    LogTrialTime();
                }
                else if (Time.unscaledTime > _tNextLogTime)
                {
                    LogTrialTime();
                }
            }
        }
        #region
        void FatalTokenUnauthorized(Event evt)
        {
            // Marks the failure before notifying, so code reached through the handler can read
            // FatalAccessTokenError.
            FatalAccessTokenError = true;
            if (EventHandler != null)
                EventHandler(evt);
            else
                Quitter.Quit();
        }

        void RefreshAccessToken(Action onSuccess)
        {
            Log("RefreshAccessToken");
            StartCoroutine(AccountClient.Instance.RefreshAccessTokenCoro((AccountClient.Status status) =>
            {
                Log("OnRefreshAccessToken: {0}", status);
                switch (status)
                {
                    case AccountClient.Status.Ok:
                        if (onSuccess != null)
                            onSuccess();
                        break;
                    case AccountClient.Status.NetworkError:
                        // A network error during refresh is reported as ServerUnreachable; any
                        // other failed status is reported as DuplicateAccountUse.
                        FatalTokenUnauthorized(Event.ServerUnreachable);
                        break;
                    default:
                        FatalTokenUnauthorized(Event.DuplicateAccountUse);
                        break;
                }
            }));
        }
        #endregion


        void LogTrialTime(Action cbCompletion = null)
        {
            var req = new ylands.GameServerApi.Game.Io.Api.LogTimeInTrialModeReqData()
            {
                AccessToken = AccountClient.Instance.AccessToken
            };
            Action<RepData> replyHandler = (RepData reply) =>
            {
                var rep = (reply as ylands.GameServerApi.Game.Io.Api.LogTimeInTrialModeRepData);
                // Each reply re-syncs the local deadline to the server's count, correcting drift
                // in the local clock.
                SetRemainingTime(rep.RemainingTrialTime);
                Log("{1} LogGameTimeReply: remaining={0}", RemainingTrialSeconds, Time.unscaledTime);

                // The completion callback runs before the quit check, so a log sent before
                // quitting still finishes its quit sequence.
                if (cbCompletion != null)
                    cbCompletion();
                if (_inBeforeQuit)
                {
                    return;
                }

                // Clears the failure count and the disconnect estimate, so the next failure starts
                // a new set of retries.
                _logTimeFailCount = 0;
                _estimateTimeOfDisconnect = 0f;
                if (EventHandler != null)
                    EventHandler(Event.LogTrialTime_Success);
            };
            Action<HttpError> errorHandler = (error) =>
            {
                LogError("{2} LogGameTimeHttpError: code={0} message={1}", error.Code, error.Message, Time.unscaledTime);

                switch (error.Code)
                {
                    case 200:
                    case 401:
                        // The completion is handed to the token refresh and runs only if the
                        // refresh succeeds; the return keeps it from running twice.
                        RefreshAccessToken(cbCompletion);
                        return;
                        
                    case 420:
                        FatalTrialTimeExpired();
                        break;
                    case 503:
                        TrialTimeLogRequest_Unavailable();
                        break;
                    default:
                        TrialTimeLogRequest_Unavailable();
                        break;
                }

                if (cbCompletion != null)
                    cbCompletion();
            };

            // The send time feeds the 5 s focus grace checks, and the next periodic attempt is
            // booked before the request goes out.
            _tLastLogTimeSent = DateTime.Now;
            Log("{0} Sending LogGameTimeRequest", Time.unscaledTime);
            ScheduleNextLogTimeAttempt(LogTimePeriodSeconds);

            ylands.GameServerApi.HttpUtils.SendAndReceiveCoro(req, replyHandler, errorHandler);
        }



        float _tNextLogTime;

        void ScheduleNextLogTimeAttempt(float seconds)
        {
            _tNextLogTime = Time.unscaledTime + seconds;
        }

        void TrialTimeLogRequest_Unavailable()
        {
            if (_inBeforeQuit)
            {
                return;
            }
            // With the defaults (2 retries, 15 s apart), the first failure sets the disconnect
            // estimate 30 s ahead, the second 15 s ahead, and the third gives up; a failure after
            // the last-message send gives up at once.
            if (_logTimeFailCount >= LogTimeMaxRetries || _lastLogTimeMessageSent)
            {
                TrialLogTimeConnectionError();
            }
            else
            {
                if (EventHandler != null)
                {
                    EventHandler(Event.LogTrialTime_Fail);
                }
                // Gives the disconnect estimate from the retries still left: with 1 failure
                // already counted, now + 15 × (2 − 1) = now + 15 s.
                _estimateTimeOfDisconnect = (Time.unscaledTime + LogTimeRetryPeriodSeconds * (LogTimeMaxRetries - _logTimeFailCount));
                ++_logTimeFailCount;
                ScheduleNextLogTimeAttempt(LogTimeRetryPeriodSeconds);
            }
        }

        void TrialLogTimeConnectionError()
        {
            // Stops further log requests before notifying, so Update sends nothing more after the
            // connection is declared lost.
            _sendMoreLogTimeRequests = false;
            if (EventHandler != null)
                EventHandler(Event.ServerUnreachable);
            else
            {
                Log("LogGameTime failure threshold reached, no handler installed, quitting");
                Quitter.Quit();
            }
        }

        void FatalTrialTimeExpired()
        {
            // Sets the deadline to the current time, so RemainingTrialSeconds reads about 0 and
            // then goes negative.
            SetRemainingTime(0L);
            IsTrialExpired = true;
            _sendMoreLogTimeRequests = false;

            if (EventHandler != null)
                EventHandler(Event.TrialTimeExpired);
            else
            {
                Log("TrialTimeExpired, no handler installed, quitting");
                Quitter.Quit();
            }

        }
#endregion
#endregion

    }




}
