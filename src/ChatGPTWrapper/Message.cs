namespace ChatGPTWrapper
{
    /// <summary>
    /// One chat message in the chat-completions shape: role is "system", "user" or "assistant".
    /// </summary>
    [System.Serializable]
    public class Message
    {
        public string role;
        public string content;

        public Message(string role, string content)
        {
            this.role = role;
            this.content = content;
        }
    }
}
