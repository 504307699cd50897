using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ChatGPTWrapper;
using Debug = UnityEngine.Debug;

namespace Content.ChatRobotCtrl
{
    /// <summary>
    /// "打开…" commands: the model picks which of the programs SystemCMD found the phrase means,
    /// and the program is started.
    /// </summary>
    public class AIAssistantCMD
    {
        public static AIAssistantCMD Ins { get; } = new AIAssistantCMD();

        /// <summary>
        /// Runs the program and calls back with true and its name when the model's answer is one of them.
        /// </summary>
        public async void ParseCMD(string phrase, Action<bool, string> onResult)
        {
            var names = SystemCMD.Ins.apps.Keys.ToList();
            var prompt = "用户想打开电脑上的一个程序。只回答下面列表中的一个名字，没有合适的就回答 NONE：\n- "
                         + string.Join("\n- ", names);
            var messages = new List<Message> { new Message("system", prompt), new Message("user", phrase) };
            string answer;
            try
            {
                answer = (await ChatGPTConversation.Post(messages, CancellationToken.None)).Trim();
            }
            catch (Exception e)
            {
                Debug.LogError("ParseCMD:" + e.Message);
                onResult(false, e.Message);
                return;
            }
            var found = names.Contains(answer);
            if (found)
            {
                ExeChatGPTCMD(answer);
            }
            onResult(found, answer);
        }

        public void ExeChatGPTCMD(string cmd)
        {
            if (!SystemCMD.Ins.apps.TryGetValue(cmd, out var exec))
            {
                Debug.LogError("no such program:" + cmd);
                return;
            }
            Process.Start(exec.EndsWith(".lnk") ? new ProcessStartInfo(exec) { UseShellExecute = true } : new ProcessStartInfo("/bin/sh", new[] { "-c", exec }));
        }
    }
}
