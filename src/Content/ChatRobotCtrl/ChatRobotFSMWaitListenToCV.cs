/*
 * Holding state that stays put while TTS processing still has a command or the controller still
 * has chat videos to speak. On the first tick where neither is pending, it moves to WaitInput.
 */
using UnityEngine;
using Content.MicroPhone;
using System.Collections.Concurrent;
using Content.Scritps.Commond;

namespace Content.ChatRobotCtrl
{
    public class ChatRobotFSMWaitListenToCV : ChatRobotFSMBaseCtrlState
    {
        public ChatRobotFSMWaitListenToCV(ChatRobotFSMBaseCtrlType state, ChatRobotFSMBaseCtrl controller) : base(state, controller)
        {
        }

        protected override void Tick(float delta)
        {
            base.Tick(delta);
            if (TTSProcessManager.Ins.HasCommond())
            {
                return;
            }

            if (_ctrl.Ins.HasTokenChatVideosToSpeak())
            {
                return;
            }

            Debug.LogError("没有音频需要处理，也没有音频需要播放，转到输入");
            Goto(ChatRobotFSMBaseCtrlType.WaitInput);
        }
    }
}
