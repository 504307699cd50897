using FSM;

namespace Content.ChatRobotCtrl
{
    public enum ChatRobotFSMBaseCtrlType
    {
        WaitInput,
        ListenToCV,
        ChatGPT,
        ChatGPTCMD,
        ChatGPTErrorProcess,
        WaitListener,
        Close,
    }

    /// <summary>
    /// How a reply's text is meant: ChatGPT and GameMode for the commands queued, AllFileReady once a
    /// reply's audio is all made, Voice for each piece as it is spoken.
    /// </summary>
    public enum TokenPlayType
    {
        ChatGPT,
        GameMode,
        AllFileReady,
        Voice,
    }

    public enum ChatInputType
    {
        KeyPad,
        ManualAudio,
        AutoAudio,
        AutoChatTarget,
        ListenerAudio,
        Audio,
    }

    public class ChatInputInfo
    {
        public string content;
        public int fromId;
    }

    public class ReceiveTextFromChatGPT
    {
        public string content;
    }

    public class PlayAudioClipText
    {
        public string chatContent;
        public TokenPlayType tokenPlayType;
    }

    public class ChatGPTErrorProcess
    {
        public string request;
    }

    /// <summary>
    /// The robot's states; _ctrl is the machine they run in.
    /// </summary>
    public class ChatRobotFSMBaseCtrlState : FSMState<ChatRobotFSMBaseCtrlType>
    {
        protected ChatRobotFSMBaseCtrl _ctrl;

        public ChatRobotFSMBaseCtrlState(ChatRobotFSMBaseCtrlType stateType, ChatRobotFSMBaseCtrl ctrl) : base(stateType)
        {
            _ctrl = ctrl;
        }
    }

    /// <summary>
    /// The robot's state machine with its settings: the driver that owns it, the voice, the input
    /// type and the one chat partner it answers (0 for anyone).
    /// </summary>
    public class ChatRobotFSMBaseCtrl : FSMMachine<ChatRobotFSMBaseCtrlType>
    {
        public ChatRobotDriverIns Ins;
        public int speakerId;
        public ChatInputType inputType = ChatInputType.KeyPad;
        public int targetChatId;

        public ChatRobotFSMBaseCtrl(ChatRobotDriverIns ins)
        {
            Ins = ins;
            AddState(new ChatRobotFSMWaitInputInteraction(ChatRobotFSMBaseCtrlType.WaitInput, this));
            AddState(new ChatRobotFSMWaitListenToCV(ChatRobotFSMBaseCtrlType.ListenToCV, this));
            AddState(new ChatRobotFSMChatGPT(ChatRobotFSMBaseCtrlType.ChatGPT, this));
            AddState(new ChatRobotFSMChatGPTCMD(ChatRobotFSMBaseCtrlType.ChatGPTCMD, this));
            AddState(new ChatRobotFSMChatGPTErrorProcess(ChatRobotFSMBaseCtrlType.ChatGPTErrorProcess, this));
            AddState(new ChatRobotFSMWaitListener(ChatRobotFSMBaseCtrlType.WaitListener, this));
            AddState(new ChatRobotFSMClose(ChatRobotFSMBaseCtrlType.Close, this));
        }

        /// <summary>
        /// 0 keypad, 1 manual audio (push-to-talk), 2 auto audio, 3 chat partner, 4 listener.
        /// </summary>
        public int GetInputType()
        {
            switch (inputType)
            {
                case ChatInputType.KeyPad:
                    return 0;
                case ChatInputType.ManualAudio:
                case ChatInputType.Audio:
                    return 1;
                case ChatInputType.AutoAudio:
                    return 2;
                case ChatInputType.AutoChatTarget:
                    return 3;
                default:
                    return 4;
            }
        }
    }
}
