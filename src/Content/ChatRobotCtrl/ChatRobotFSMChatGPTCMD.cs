/*
 * A chat-robot state that takes the posted text from its enter parameter and either runs a command
 * already cached for that exact text or sends the text off to be parsed. In both cases it then
 * queues a spoken acknowledgement and broadcasts the text to ChatGPT listeners. A cached hit sets
 * gotoNext, so the next Tick leaves for ListenToCV. Otherwise only the parse callback leaves the
 * state: it caches and saves a successful response first.
 */
using Content.Scritps.Commond;
using FSM;

namespace Content.ChatRobotCtrl
{
    public class ChatRobotFSMChatGPTCMD : ChatRobotFSMBaseCtrlState
    {
        string postMsg;
        
        bool gotoNext;
        
        public ChatRobotFSMChatGPTCMD(ChatRobotFSMBaseCtrlType state,ChatRobotFSMBaseCtrl controller) : base(state, controller)
        {
            
        }

        protected override void Enter(FSMParam<ChatRobotFSMBaseCtrlType> enterParam)
        {
            base.Enter(enterParam);
            postMsg = (string) enterParam.param;
            // Reset on each entry so that a hit from an earlier visit cannot make Tick leave
            // before the new parse callback arrives.
            gotoNext = false;
            string cmd;
            if (DictDataManager.Instance.GetSys().cacheCmds.TryGetValue(postMsg, out cmd))
            {
                AIAssistantCMD.Ins.ExeChatGPTCMD(cmd);
                gotoNext = true;
            }
            else
            {
                // gotoNext stays false on this path, so Tick never transitions and the state waits
                // for OnchatGPTResponseCMD.
                AIAssistantCMD.Ins.ParseCMD(postMsg, OnchatGPTResponseCMD);                
            }
         
            //播放过场
            var audioTTS = new TTSProcessCommond("好的，主人~", _ctrl.Ins.id, TTSProcessCommond.SplitText2AudioContent,
                _ctrl.speakerId , "",TokenPlayType.ChatGPT);
            TTSProcessManager.Ins.AddCommond(audioTTS);
            
            GlobalInteraction.Invoke(GlobalInteractionMessageId.SendTextToChatGPT, enterParam.param);
        }

        protected override void Tick(float delta)
        {
            base.Tick(delta);
            //监听对话响应结果
            if (gotoNext)
            {
                Goto(ChatRobotFSMBaseCtrlType.ListenToCV, null);
            }
        }

        private void OnchatGPTResponseCMD(bool obj, string response)
        {
            if(obj)
            {
                UnityEngine.Debug.LogWarning("结束命令，进入输入阶段");
                // The key is the exact posted text, so repeating the same sentence later takes the
                // cached branch in Enter.
                DictDataManager.Instance.GetSys().cacheCmds.Add(postMsg, response);
                DictDataManager.Instance.SaveAppSystemData();
            }
            else
            {
                UnityEngine.Debug.LogError("不是正确的指令");
            }

            // Failure also leads to ListenToCV, but nothing is cached for that text.
            Goto(ChatRobotFSMBaseCtrlType.ListenToCV, null);
        }
        
    }
}
