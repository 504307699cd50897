/*
 * Connects a chat-file menu and a new-prompt panel to ChatInsCtrl, which tracks chat files, and to
 * the conversation held on EnvInstanceCtrl. Switching chats or starting a new one first saves the
 * current conversation. It then changes the file, resets or restores the conversation, and
 * broadcasts UpdateChatContentFile so other views can reload. Start registers the menu and panel
 * callbacks, and each enable reopens the menu on the current file.
 */
using ChatGPTWrapper;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Content.Scritps
{
    /// <summary>
    /// 聊天历史管理与聊天记录
    /// </summary>
    public class ChatFileAndRecordPage : MonoBehaviour
    {
        /// <summary>
        /// 聊天内容管理
        /// </summary>
        public ChatRecordContentCtrl _ChatRecordContent;
        public ChatFileMonoCtrl ChatFileMonoCtrl;
        public NewChatPromptSetCtrl newChatPromptSetCtrl;
        public GameObject openNewPrompt;




        private void OnChangeFileName(string arg1, string arg2)
        {
            //arg1 old filename
            //arg2 new filename
            ChatInsCtrl.instance.MoveChatFileName(arg1, arg2);
        }

    

        /// <summary>
        /// Follows the same order as OnSelectChatFile: save, create the new file, reset the
        /// conversation, then notify listeners and refresh the file list.
        /// </summary>
        private void OnNewChat()
        {
            //当前数据存储
            ChatInsCtrl.instance.SaveCurChatPath(EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetCurrentChatContent());
            //创建新的聊天
            ChatInsCtrl.instance.NewChatFile();

            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.ResetChat("");

            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetLeatestSystemContent();
            GlobalInteraction.Invoke(GlobalInteractionMessageId.UpdateChatContentFile, null);

            ChatFileMonoCtrl.FreshUI();

           
        }



        private void OnCloseSelectChatFile()
        {
        }

   
        /// <summary>
        /// The save runs before ChangeChatFile switches the current file. The outgoing conversation
        /// is therefore stored before RestoreChat replaces it with the content that ChangeChatFile
        /// returns.
        /// </summary>
        public void OnSelectChatFile(string chatFile)
        {
            //当前数据存储
            ChatInsCtrl.instance.SaveCurChatPath(EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetCurrentChatContent());
            //当前聊天数据更换为选择的聊天文件
            string chatContent = ChatInsCtrl.instance.ChangeChatFile(chatFile);
            //恢复对话
            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.RestoreChat(chatContent);
            EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetLeatestSystemContent();
            GlobalInteraction.Invoke(GlobalInteractionMessageId.UpdateChatContentFile, null);
        }


        private void OnopenChatFileMenuBtn(GameObject obj)
        {
            ChatFileMonoCtrl.ShowSelect(ChatInsCtrl.instance.GetCurrentChatFile());
        }

        void Start()
        {
            MILAREL.UI.UGUIEventListener.Get(openNewPrompt).onClick = OnopenNewPrompt;
            newChatPromptSetCtrl.newPromptEvent += OnnewChatPromptSetCtrl;

            ChatFileMonoCtrl.SetSelectCallBack(OnSelectChatFile, OnCloseSelectChatFile, OnNewChat,OnChangeFileName);
        }

        /// <summary>
        /// Unlike OnNewChat, this neither saves nor creates a chat file. It resets the conversation
        /// with the prompt text from the panel and reloads the record view from the resulting
        /// messages.
        /// </summary>
        private void OnnewChatPromptSetCtrl(string obj)
        {
           EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.ResetChat(obj);
            List<Message> messages = EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetChatMessage();
            _ChatRecordContent.LoadChatRecords(messages);
        }

        private void OnopenNewPrompt(GameObject obj)
        {
            newChatPromptSetCtrl.gameObject.SetActive(true);
        }

        /// <summary>
        /// On first activation Unity runs OnEnable before Start, so the menu is shown before
        /// SetSelectCallBack has registered its handlers.
        /// </summary>
        private void OnEnable()
        {
            OnopenChatFileMenuBtn(null);
        }
    }
}
