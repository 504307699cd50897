/*
 * Fills the chat record view with one cloned item per message. While enabled it listens for chat
 * file updates and rebuilds the whole list from the conversation each time; single user or
 * assistant messages can also be appended.
 */
using System.Collections.Generic;
using ChatGPTWrapper;
using UnityEngine;

namespace Content.Scritps
{
    /// <summary>
    /// The chat record view: one ChatRecordItem per message, made from the hidden item template under
    /// content. It shows the current conversation when it opens and when the chat file changes.
    /// </summary>
    public class ChatRecordContentCtrl : MonoBehaviour
    {
        public ChatRecordItem item;
        public Transform content;

        private readonly List<GameObject> _items = new List<GameObject>();

        private void Awake()
        {
            // The template stays hidden; only its clones are activated.
            item.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            GlobalInteraction.Register(GlobalInteractionMessageId.UpdateChatContentFile, OnUpdateChatContentFile);
            // Called once directly so the view matches the current conversation as soon as it
            // opens.
            OnUpdateChatContentFile(null);
        }

        private void OnDisable()
        {
            GlobalInteraction.UnRegister(GlobalInteractionMessageId.UpdateChatContentFile, OnUpdateChatContentFile);
        }

        private object OnUpdateChatContentFile(object arg)
        {
            LoadChatRecords(EnvInstanceCtrl.Instance._chatRobotDriverIns._chatGptConversation.GetChatMessage());
            return null;
        }

        public void LoadChatRecords(List<Message> messages)
        {
            // Old items are destroyed first so a rebuild never shows messages twice.
            foreach (var old in _items)
            {
                Destroy(old);
            }
            _items.Clear();
            foreach (var message in messages)
            {
                Add(message);
            }
        }

        public void AddUserMessage(string text)
        {
            Add(new Message("user", text));
        }

        public void AddAIMessage(string text)
        {
            Add(new Message("assistant", text));
        }

        private void Add(Message message)
        {
            var record = Instantiate(item, content, false);
            record.gameObject.SetActive(true);
            record.Init(message);
            // Tracked so the next rebuild also removes items appended one at a time.
            _items.Add(record.gameObject);
        }
    }
}
