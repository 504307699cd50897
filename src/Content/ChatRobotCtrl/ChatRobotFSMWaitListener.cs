/*
 * Listener state of the chat robot machine: on entry it announces the wait and starts one input
 * source chosen from the controller's input type, ticks it each frame and ends it on leave. Both
 * callbacks are empty, so no input ever causes this state to transition.
 */
using UnityEngine;
using Content.MicroPhone;
using System.Collections.Concurrent;
namespace Content.ChatRobotCtrl
{
    public class ChatRobotFSMWaitListener : ChatRobotFSMBaseCtrlState
    {
        public IInputImp InputImp;
        public ChatRobotFSMWaitListener(ChatRobotFSMBaseCtrlType state, ChatRobotFSMBaseCtrl controller) : base(state, controller)
        {
        }

        protected override void Enter(FSM.FSMParam<ChatRobotFSMBaseCtrlType> enterParam)
        {
            base.Enter(enterParam);
            GlobalInteraction.Invoke(GlobalInteractionMessageId.EnterWaitInputOrListen);
            InputImp = CreateInput();
            InputImp.Start(OnInputTimeOut, OnInput);
        }

        protected override void Tick(float delta)
        {
            base.Tick(delta);
            InputImp.Tick();
        }

        protected override void Leave(FSM.FSMParam<ChatRobotFSMBaseCtrlType> leaveParam)
        {
            InputImp.End();
            base.Leave(leaveParam);
        }

        void OnInput(ChatInputInfo obj)
        {
        }

        void OnInputTimeOut(ChatInputInfo obj)
        {
            // 自主并发式的 Listener模式，不应该脱离监听
        }

        /// <summary>
        /// Unlike the wait-input state, type 0 here gives a keypad source, and any unlisted type
        /// gives a listener audio source rather than an empty one.
        /// </summary>
        IInputImp CreateInput()
        {
            int inputType = _ctrl.GetInputType();
            if (inputType == 0)
            {
                InputImp = new KeypadInput();
            }
            else if (inputType == 1)
            {
                InputImp = new ManualAudioInput();
            }
            else if (inputType == 2)
            {
                InputImp = new AutoAudioInput();
            }
            else if (inputType == 3)
            {
                InputImp = new TargetChatInput();
            }
            else
            {
                InputImp = new ListenerAudioInput();
            }
            return InputImp;
        }

    }
}
