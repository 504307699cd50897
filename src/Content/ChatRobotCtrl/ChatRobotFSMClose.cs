/*
 * Close state of the chat robot state machine: on entering, it runs the base entry logic and then
 * logs a message at error level, and does nothing else.
 */
using UnityEngine;
namespace Content.ChatRobotCtrl
{
    public class ChatRobotFSMClose : ChatRobotFSMBaseCtrlState
    {
        public ChatRobotFSMClose(ChatRobotFSMBaseCtrlType state, ChatRobotFSMBaseCtrl controller) : base(state, controller)
        {
        }
        protected override void Enter(FSM.FSMParam<ChatRobotFSMBaseCtrlType> enterParam)
        {
            base.Enter(enterParam);
            Debug.LogError("enter close");
        }
    }
}
