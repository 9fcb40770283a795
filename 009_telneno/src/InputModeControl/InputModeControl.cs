using telneno.RmtCtrlComm;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Versioning;
using System.Threading;

namespace telneno.InputModeControl
{
    /// <summary>
    /// Each request is sent, then the caller blocks on m_oResponseEvent until the receive handler
    /// signals it or 5000 ms pass.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class InputModeControl
    {
        private const InputMode m_eDefaultMode = InputMode.Game;

        private InputMode m_eInputMode;

        private TcpCommClient m_oTcpCommClient = new();
        private AutoResetEvent m_oResponseEvent = new(false);
        private CommandType m_eAwaitedReply; // The command of the request waiting for its reply
        private int m_nResponseTimeoutMs = 5000; // Timeout in milliseconds

        public InputModeControl()
        {
            m_oTcpCommClient.NewRequestEvent += OnNewRequestReceived;
        }

        public void Connect()
        {
            IPAddress ipaddr = IPAddress.Parse("127.0.0.1");
            m_oTcpCommClient.Connect(ipaddr, 61555); // Connect to local TCP MotionEngine Service
        }
        public bool GetMode(out InputMode eInputMode)
        {
            CommandRequest request = new(new List<string> { CommandType.REXPM.ToString() }, true);

            m_eAwaitedReply = CommandType.REXPM;
            m_oTcpCommClient.Send(request.GetData(), 0, request.GetDataSize());

            // Wait for response with timeout
            if (!m_oResponseEvent.WaitOne(m_nResponseTimeoutMs))
            {
                InputModeControlHelper.LogError("Timeout waiting for response");
                eInputMode = default;
                return false;
            }

            // m_eInputMode was written by OnNewRequestReceived before it signalled. It is Unknown
            // when the reply could not be parsed.
            eInputMode = m_eInputMode;
            return true;
        }

        public bool SetMode(InputMode eMode, bool bStartMonitorService = false)
        {
            // The helper app is started before the write request is sent, and only for an
            // interactive session selecting Idhc. Mono reports every session as
            // non-interactive outside Windows, where it does not implement UserInteractive.
            if ((System.Environment.UserInteractive || System.Environment.OSVersion.Platform == System.PlatformID.Unix) && eMode == InputMode.Idhc)
            {
                InputModeControlHelper.StartHaptiSyncBgApp();
            }

            if (ConvertToExperienceModeString(eMode, out string sExperienceMode))
            {
                CommandRequest oCommandRequest = new(new List<string> { CommandType.WEXPM.ToString(), sExperienceMode }, true);
                m_eAwaitedReply = CommandType.WEXPM;
                m_oTcpCommClient.Send(oCommandRequest.GetData(), 0, oCommandRequest.GetDataSize());

                // Wait for response with timeout
                if (!m_oResponseEvent.WaitOne(m_nResponseTimeoutMs))
                {
                    InputModeControlHelper.LogError("Timeout waiting for response");
                    return false;
                }
                // Only the arrival of the WEXPM reply is checked, not its content.
                return true;
            }
            return false;
        }

        /// <summary>
        /// If the read fails, the default mode is written back. eInputMode reports the mode that
        /// was written.
        /// </summary>
        public bool Sync(out InputMode eInputMode)
        {
            if (!GetMode(out eInputMode))
            {
                eInputMode = m_eDefaultMode;
            }
            return SetMode(eInputMode);
        }

        /// <summary>
        /// The service numbers modes differently from InputMode: 0 is coded video, 1 coded gaming,
        /// 2 adaptive audio and 3 adaptive gaming. Other numbers give Unknown but still return true.
        /// </summary>
        private bool ConvertFromString(string sReceivedMode, out InputMode eInputMode)
        {
            if (ushort.TryParse(sReceivedMode, out ushort nModeRcv))
            {
                switch (nModeRcv)
                {
                    case 1: eInputMode = InputMode.Game; break;
                    case 2: eInputMode = InputMode.AdaptiveAudio; break;
                    case 3: eInputMode = InputMode.Idhc; break;
                    case 0: eInputMode = InputMode.Movie; break;
                    default: eInputMode = InputMode.Unknown; break;
                }
                return true;
            }
            else
            {
                eInputMode = InputMode.Unknown;
                return false;
            }
        }
        /// <summary>
        /// This is the inverse of ConvertFromString. Modes without a number give an empty string,
        /// and no request is sent.
        /// </summary>
        private bool ConvertToExperienceModeString(InputMode eInputMode, out string sExperienceMode)
        {
            switch (eInputMode)
            {
                case InputMode.Movie: sExperienceMode = "0"; break;
                case InputMode.Game: sExperienceMode = "1"; break;
                case InputMode.AdaptiveAudio: sExperienceMode = "2"; break;
                case InputMode.Idhc: sExperienceMode = "3"; break;
                default: sExperienceMode = ""; break;
            }
            return !string.IsNullOrEmpty(sExperienceMode);
        }


        /// <summary>
        /// Only the reply to the waiting request signals it, so a late reply to an earlier request or
        /// a notification does not end the wait.
        /// </summary>
        private void OnNewRequestReceived(CommandRequest oCommandRequest)
        {
            CommandType? eCommandType = oCommandRequest.GetCommand();

            if (eCommandType.HasValue)
            {
                List<string> aArguments = oCommandRequest.GetArguments();

                if (eCommandType.HasValue)
                {
                    switch (eCommandType.Value)
                    {
                        case CommandType.REXPM:
                            {
                                // aArguments[0] requires the reply to carry at least one argument.
                                if (!ConvertFromString(aArguments[0], out m_eInputMode))
                                {
                                    InputModeControlHelper.LogError("Failed to parse experience mode");
                                }
                                break;
                            }
                    }
                }

                // Signal that we received a response
                if (eCommandType.Value == m_eAwaitedReply)
                {
                    m_oResponseEvent.Set();
                }
            }
        }
    }
}
