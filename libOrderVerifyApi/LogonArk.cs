/*
 * Logs on to an ARK host through a KMDCApi instance. FunLoadDomainName resolves a
 * semicolon-separated list of host[:port] entries into shared address and port slots, and
 * FunLoginArkServer opens a connection to the slot at _IPIdx. Each open attempt first arms a
 * 50-second timer for its broker number. If no connect event arrives before the timer fires, the
 * timer raises state -98 through EvOnConnect. EvOnConnect is the library's callback: it stops the
 * timers, records whether state 5 was reached, forwards the state to OnLogonState, and for any
 * state other than 5, 30 or 33 schedules one retry 10 seconds later.
 */
using libKMDCApi;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

// 外部使用 DLL 直連 ARK 登入
namespace libOrderVerifyApi
{
    public class LogonArk
    {
        public bool _bLoadDLL;
        //登入ARK host
        private bool _isConnected;
        /// <summary>
        /// Six slots in total across all domains; resolved addresses past the sixth are not kept.
        /// </summary>
        private string[] _sIP = new string[6];
        /// <summary>
        /// Parallel to _sIP: the port for the address at the same index.
        /// </summary>
        private string[] _sPort = new string[6];

        //API
        private KMDCApi MDCApi;
        /// <summary>
        /// Index into both slot arrays; FunLoginArkServer resets it to 0 when that slot is empty.
        /// </summary>
        private int _IPIdx;
        /// <summary>
        /// One retry timer shared by all broker numbers; EvOnConnect pauses it and replaces it
        /// under _mdcApiTimerLock.
        /// </summary>
        private Timer _retryTimer;

        // MDCApiFunOpenStromeTimeout 是否正常被呼叫 & 被刪除
        private Dictionary<string, Timer> _mdcApiTimers = new Dictionary<string, Timer>();
        private object _mdcApiTimerLock = new object();

        public LogonArk()
        {
            if (_bLoadDLL)
            {
                return;
            }
            _bLoadDLL = FunInitialApi();
        }

        #region 開啟、登入、連線

        /// <summary>
        /// Returns 0 without calling the library when it failed to load.
        /// </summary>
        public int FunCloseArkServer(string sBrokerNo)
        {
            if (!_bLoadDLL)
            {
                return 0;
            }
            return MDCApi.FunCloseEnd(System.Text.Encoding.ASCII.GetBytes(sBrokerNo));
        }

        public bool FunLoadDomainName(string DomainName)
        {
            string sPort = string.Empty;
            string tempValue;
            int i = 0;

            // The appended ';' makes the last entry end with a separator like the others.
            DomainName += ";";
            while (true)
            {
                int index = DomainName.IndexOf(';');
                // An entry of two or fewer characters, including the empty remainder after the
                // final ';', ends parsing. For "hostA:9000;hostB", the loop reads "hostA:9000",
                // then "hostB", then stops on "" and returns true if any address was stored.
                if (index > 2)
                {
                    tempValue = DomainName.Substring(0, index);
                    DomainName = DomainName.Substring(index + 1);
                }
                else
                {
                    return (i > 0);
                }
                index = tempValue.IndexOf(':');
                // sPort is not reset between entries, so an entry without a port reuses the
                // previous one: in the example above, "hostB" also gets 9000.
                if (index != -1)
                {
                    sPort = tempValue.Substring(index + 1, tempValue.Length - (index + 1));
                    tempValue = tempValue.Substring(0, index);
                }
                try
                {
                    foreach (IPAddress IPA in Dns.GetHostEntry(tempValue).AddressList)
                    {
                        // Once six slots are filled, later addresses are dropped, though any
                        // remaining entries are still resolved.
                        if (i == _sIP.Length) break;
                        _sIP[i] = IPA.ToString();
                        _sPort[i] = sPort;
                        i++;
                    }
                }
                catch (Exception)
                {
                    // A single failed lookup returns false, even when earlier entries already
                    // filled slots.
                    return false;
                }
            }
        }

        public int FunLoginArkServer(string Account, string Pass, string sBrokerNo)
        {
            int iRet = 0;

            // With no resolved address at the current slot, it returns -2 without contacting the
            // library.
            if (string.IsNullOrEmpty(_sIP[_IPIdx]))
            {
                _IPIdx = 0;
                if (iRet < 0)
                {
                    return iRet;
                }
                else
                {
                    return -2;
                }
            }
            else
            {
                if (!_bLoadDLL)
                {
                    // -16 signals that the library could not be initialised.
                    return -16;
                }
                UserInfo userInfo = new UserInfo(Account, Pass, sBrokerNo);
                iRet = MDCApi_FunOpenStartWithTimeout(_sIP[_IPIdx], _sPort[_IPIdx], userInfo);
            }
            return iRet;
        }

        private void FunReLoginArkServer(object state)
        {
            if (!_bLoadDLL)
            {
                return;
            }
            MDCApi_FunOpenStartWithTimeout(this._sIP[this._IPIdx], this._sPort[this._IPIdx], (UserInfo)state);
        }

        private int MDCApi_FunOpenStartWithTimeout(string ip, string port, UserInfo user)
        {
            // 如果已經連線成功, 則不要重新連線
            if (_isConnected)
            {
                return 0;
            }
            // The timeout is armed before FunOpenStart, so a connect event raised once the call
            // begins can find and stop it.
            StartMDCApiFunOpenStartTimeout(user);
            // Each string is sent as ASCII bytes, so characters outside ASCII become '?'.
            return MDCApi.FunOpenStart(
                System.Text.Encoding.ASCII.GetBytes(ip),
                System.Text.Encoding.ASCII.GetBytes(port),
                System.Text.Encoding.ASCII.GetBytes(user.Account),
                System.Text.Encoding.ASCII.GetBytes(user.Password),
                System.Text.Encoding.ASCII.GetBytes(user.BrokerNo)
            );
        }

        /// <summary>
        /// One timer per broker number; starting again stops and disposes the old timer and
        /// replaces it.
        /// </summary>
        private void StartMDCApiFunOpenStartTimeout(UserInfo user, int waitMS = 50 * 1000)
        {
            // The timer dictionary is also touched from timer callbacks and EvOnConnect, hence the
            // lock.
            lock (_mdcApiTimerLock)
            {
                if (_mdcApiTimers.TryGetValue(user.BrokerNo, out Timer existsTimer))
                {
                    existsTimer.Change(Timeout.Infinite, Timeout.Infinite); // 停止計時
                    existsTimer.Dispose();
                }
                var timer = new Timer(new TimerCallback(Timer_MDCApiFunOpenStartTimeout), user, waitMS, Timeout.Infinite);
                _mdcApiTimers[user.BrokerNo] = timer;
            }
        }

        private void StopMDCApiFunOpenStartTimeout(string brokerNo)
        {
            lock (_mdcApiTimerLock)
            {
                if (_mdcApiTimers.TryGetValue(brokerNo, out Timer existsTimer))
                {
                    existsTimer.Change(Timeout.Infinite, Timeout.Infinite); // 停止計時
                    existsTimer.Dispose();
                    _mdcApiTimers.Remove(brokerNo);
                }
            }
        }

        private void Timer_MDCApiFunOpenStartTimeout(object state)
        {
            if (_isConnected)
            {
                // 已經連線成功, 不需要做任何事
                return;
            }
            // state is the UserInfo passed when the timer was created.
            UserInfo user = state as UserInfo;
            // Feeding -98 into EvOnConnect removes this timer and, because -98 is a default case,
            // schedules a retry.
            EvOnConnect(-98, "連線逾時", user.Account, user.Password, user.BrokerNo);
        }

        private bool FunInitialApi()
        {
            try
            {
                MDCApi = new KMDCApi("<KMDC-API-KEY>");
                MDCApi.EvOnConnect += new KMDCApi.OnConnect(EvOnConnect);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void EvOnConnect(int iState, string sMsg, string sAccount, string sPass, string sBrokerNo)
        {
            // The pending retry is paused before any new state is handled.
            lock (_mdcApiTimerLock) _retryTimer?.Change(Timeout.Infinite, Timeout.Infinite); // 停止計時
            StopMDCApiFunOpenStartTimeout(sBrokerNo);
            // Only state 5 counts as connected, so every other state, including 30 and 33, clears
            // the flag.
            _isConnected = (iState == 5);
            OnLogonState?.Invoke(sAccount, sPass, sBrokerNo, iState, sMsg);
            switch (iState)
            {
                // States 5, 30 and 33 schedule no retry.
                case 5:
                    break;
                case 30:
                    break;
                case 33:
                    break;
                default:
                    {
                        UserInfo user = new UserInfo(sAccount, sPass, sBrokerNo);
                        // The pending retry is disposed and replaced under the lock, so two events at
                        // once leave one retry.
                        lock (_mdcApiTimerLock)
                        {
                            _retryTimer?.Dispose();
                            _retryTimer = new Timer(new TimerCallback(FunReLoginArkServer), user, 10 * 1000, Timeout.Infinite);
                        }
                        break;
                    }
            }
        }

        public bool FunGetLogonVerify(int iState, string sAccount, string sPass, string sBrokerNo, string sMsg)
        {
            // -99 starts a login only when account, password and broker number are all non-empty.
            // It returns true regardless of the login result, and returns false when any of the
            // three is empty.
            if (iState == -99)
            {
                if ((sAccount.Length > 0) && (sPass.Length > 0) && (sBrokerNo.Length > 0))
                {
                    this.FunLoginArkServer(sAccount, sPass, sBrokerNo);
                    return true;
                }
            }
            else
            {
                // Any other state is only passed on to the subscriber.
                OnLogonState?.Invoke(sAccount, sPass, sBrokerNo, iState, sMsg);
                return true;
            }
            return false;
        }

        public delegate void OnLogonStateEvent(string Account, string Pass, string sBrokerNo, int iState, string sMsg);

        public event OnLogonStateEvent OnLogonState;

        public bool FunRegistLogonState(OnLogonStateEvent ev)
        {
            // Only the first handler is accepted; the method returns false whenever OnLogonState
            // already has a subscriber, including one added through += directly.
            if (OnLogonState == null)
                OnLogonState += ev;
            else
                return false;
            return true;
        }


        #endregion
    }

    /// <summary>
    /// Carries one set of credentials as the state object of the timeout and retry timers.
    /// </summary>
    class UserInfo
    {
        public String Account { get; set; } = "";
        public String Password { get; set; } = "";
        public String BrokerNo { get; set; } = "";

        public UserInfo(String account, String password, String brokerNo)
        {
            this.Account = account;
            this.Password = password;
            this.BrokerNo = brokerNo;
        }
    }

}
