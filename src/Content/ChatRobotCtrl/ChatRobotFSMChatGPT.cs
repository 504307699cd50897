using FSM;
using UnityEngine;

namespace Content.ChatRobotCtrl
{
    /// <summary>
    /// Sends the input to the model. The reply is shown and queued for speech, then the robot
    /// listens to it being spoken; an error goes to the error state with the request.
    /// </summary>
    public class ChatRobotFSMChatGPT : ChatRobotFSMBaseCtrlState
    {
        public ChatRobotFSMChatGPT(ChatRobotFSMBaseCtrlType state, ChatRobotFSMBaseCtrl controller) : base(state, controller)
        {
        }

        protected override void Enter(FSMParam<ChatRobotFSMBaseCtrlType> enterParam)
        {
            base.Enter(enterParam);
            var request = (string)enterParam.param;
            GlobalInteraction.Invoke(GlobalInteractionMessageId.SendTextToChatGPT, request);
            _ctrl.Ins._chatGptConversation.SendToChatGPT(request, OnReply, error => OnError(request, error));
        }

        protected override void Leave(FSMParam<ChatRobotFSMBaseCtrlType> leaveParam)
        {
            // A reply still on its way is dropped when the robot leaves this state.
            _ctrl.Ins._chatGptConversation.StopGenerate();
            base.Leave(leaveParam);
        }

        private void OnReply(string content)
        {
            _ctrl.Ins.ShowReply(content);
            Goto(ChatRobotFSMBaseCtrlType.ListenToCV);
        }

        private void OnError(string request, string error)
        {
            Debug.LogError("ChatGPT error:" + error);
            Goto(ChatRobotFSMBaseCtrlType.ChatGPTErrorProcess, new ChatGPTErrorProcess { request = request });
        }
    }
}
