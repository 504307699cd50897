/*
 * Waiting-for-input state of the chat robot machine. On entry it announces the wait, builds one
 * input source from the controller's input type plus a keypad source, and starts both with the
 * same two callbacks. Each tick drives both sources. While the controller's Ins id is 0 and auto
 * chat is on, waiting more than 60 raises a long-wait message and moves to ListenToCV. Text from
 * the timeout callback is shown as big text and passed to a ChatGPT state, text from the other
 * callback only as small text, and Leave ends both sources.
 */
using UnityEngine;
using Content.MicroPhone;
using Content.Scritps;
using System.Collections.Concurrent;
namespace Content.ChatRobotCtrl
{
    public class ChatRobotFSMWaitInputInteraction : ChatRobotFSMBaseCtrlState
    {
        public IInputImp KeypadImp;
        public IInputImp InputImp;
        float timer;
        public ChatRobotFSMWaitInputInteraction(ChatRobotFSMBaseCtrlType stateType, ChatRobotFSMBaseCtrl controller) : base(stateType, controller)
        {
        }

        protected override void Enter(FSM.FSMParam<ChatRobotFSMBaseCtrlType> enterParam)
        {
            base.Enter(enterParam);
            GlobalInteraction.Invoke(GlobalInteractionMessageId.EnterWaitInputOrListen);
            timer = 0;
            InputImp = CreateInput();
            InputImp.Start(OnInputTimeOut, OnInput);

            KeypadImp = new KeypadInput();
            KeypadImp.Start(OnInputTimeOut, OnInput);
        }

        /// <summary>
        /// Maps input type 1 to manual audio, 2 to auto audio, 3 to target chat and any other value
        /// to an empty input. It also stores the result in InputImp, which Enter then assigns
        /// again.
        /// </summary>
        IInputImp CreateInput()
        {
            int inputType = _ctrl.GetInputType();
            if (inputType == 1)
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
                InputImp = new EmptyInput();
            }
            return InputImp;
        }
        protected override void Leave(FSM.FSMParam<ChatRobotFSMBaseCtrlType> leaveParam)
        {
            // Ends both sources that Enter started, before the base leave logic runs.
            timer = 0;
            InputImp.End();
            KeypadImp.End();
            base.Leave(leaveParam);
        }

        protected override void Tick(float delta)
        {
            base.Tick(delta);
            InputImp.Tick();
            KeypadImp.Tick();
            // The idle timer only advances when Ins id is 0. It keeps counting even while auto
            // chat is off, so enabling auto chat after 60 has passed triggers on the next tick.
            if (_ctrl.Ins.id == 0)
            {
                if (timer > 60 && DebugSetting.autoChat)
                {
                    timer = 0;
                    Debug.LogWarning("tip LongTimeWaitInput");
                    GlobalInteraction.Invoke(GlobalInteractionMessageId.LongTimeWaitInput, 60);
                    Goto(ChatRobotFSMBaseCtrlType.ListenToCV);
                }
                timer += delta;
            }
        }

        void OnInputTimeOut(ChatInputInfo obj)
        {
            Debug.LogWarning("OnInputTimeOut:" + obj.content);
            // Filtering applies only when both the sender id and the target chat id are positive;
            // a zero or negative id on either side lets the text through.
            if (obj.fromId > 0 && _ctrl.targetChatId > 0)
            {
                if (obj.fromId != _ctrl.targetChatId)
                {
                    // 如果是单聊，而且不是当前聊天对象的消息，不作响应
                    return;
                }
            }
            GlobalInteraction.Invoke(GlobalInteractionMessageId.InputBigText, obj.content);
            // Text beginning with 打开 goes to ChatGPTCMD and everything else goes to ChatGPT, with
            // the content passed as the transition argument.
            if (obj.content.StartsWith("打开"))
            {
                Goto(ChatRobotFSMBaseCtrlType.ChatGPTCMD, obj.content);
            }
            else
            {
                Goto(ChatRobotFSMBaseCtrlType.ChatGPT, obj.content);
            }
        }

        void OnInput(ChatInputInfo obj)
        {
            Debug.LogWarning("OnInput:" + obj.content);
            // Uses the same sender check as the timeout callback before showing the text.
            if (obj.fromId > 0 && _ctrl.targetChatId > 0)
            {
                if (obj.fromId != _ctrl.targetChatId)
                {
                    // 如果是单聊，而且不是当前聊天对象的消息，不作响应
                    return;
                }
            }
            GlobalInteraction.Invoke(GlobalInteractionMessageId.InputSmallText, obj.content);
        }
    }
}
