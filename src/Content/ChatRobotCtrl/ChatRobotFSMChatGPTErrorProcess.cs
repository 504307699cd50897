/*
 * A state entered after a ChatGPT error that keeps the error object and counts the time since
 * entry. In AutoChatTarget input mode it waits more than 5 seconds and then retries the ChatGPT
 * state with the original request. In any other mode it hands the request to WaitInput on its
 * first tick.
 */
using FSM;
using UnityEngine;
using UnityEngine.UI;

namespace Content.ChatRobotCtrl
{
    public class ChatRobotFSMChatGPTErrorProcess : ChatRobotFSMBaseCtrlState
    {
        ChatGPTErrorProcess _errorProcess;
        float timer;
        
        public ChatRobotFSMChatGPTErrorProcess(ChatRobotFSMBaseCtrlType state, ChatRobotFSMBaseCtrl controller) : base(state, controller){}

        protected override void Enter(FSMParam<ChatRobotFSMBaseCtrlType> enterParam)
        {
            base.Enter(enterParam);
            _errorProcess = enterParam.param as ChatGPTErrorProcess;
            // Restarted on every entry so each error gets the full delay before a retry.
            timer = 0;
        }
        
        protected override void Tick(float delta)
        {
            base.Tick(delta);
            timer += delta;

            if (_ctrl.inputType == ChatInputType.AutoChatTarget)
            {
                //通知GPTError中断，重新开始
                //Enter ChatGPT
                if (timer > 5.0f)
                {
                    Goto(ChatRobotFSMBaseCtrlType.ChatGPT, _errorProcess.request);
                }
            }
            else
            {
                // There is no timer check here, so the move happens on the first Tick.
                Goto(ChatRobotFSMBaseCtrlType.WaitInput, _errorProcess.request);    
            }
        }
    }
}
