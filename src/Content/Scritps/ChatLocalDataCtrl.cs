/*
 * Stores chat records as .json text files in a chat_records folder under Unity's
 * persistentDataPath. Callers pass bare names, and every method adds the folder in front and .json
 * behind, so abc maps to chat_records/abc.json. ChatLocalRecord is the record shape: a message
 * list plus a list of wav paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Content.Scritps
{
    public class ChatLocalRecord
    {
        public List<ChatGPTWrapper.Message> Messages = new List<ChatGPTWrapper.Message>();
        public List<string> wavPath = new List<string>();
    }

    public class ChatLocalDataCtrl
    {
        static string ChatVDir
        {
            get { return Application.persistentDataPath + "/chat_records/"; }
        }


        /// <summary>
        /// Returns full paths, not bare names, or null when the folder has never been created.
        /// WriteFile is the only method that creates it.
        /// </summary>
        public static List<string> GetVChatFile()
        {
            if (!Directory.Exists(ChatVDir))
            {
                return null;
            }

            var fileArr = Directory.GetFiles(ChatVDir, "*.json", SearchOption.TopDirectoryOnly);
            return fileArr.ToList();
        }

        public static string LoadFile(string fileName)
        {
            string path = ChatVDir + fileName + ".json";
            if (!File.Exists(path))
            {
                // A missing file yields null rather than an exception.
                return null;
            }

            return File.ReadAllText(path);
        }

        public static void WriteFile(string fileName, string content)
        {
            string path = ChatVDir + fileName + ".json";
            if (!Directory.Exists(ChatVDir))
            {
                Directory.CreateDirectory(ChatVDir);
            }

            // Overwrites any existing file of that name.
            File.WriteAllText(path, content);
        }

        public static void MoveChatFileName(string source, string target)
        {
            var sourcePath = ChatVDir + source + ".json";
            var targetPath = ChatVDir + target + ".json";
            // File.Move throws if the source is missing or the target already exists; ContainChat
            // can check the target first.
            File.Move(sourcePath, targetPath);
        }

        public static bool ContainChat(string chatName)
        {
            if (File.Exists(ChatVDir + chatName + ".json"))
            {
                return true;
            }

            return false;
        }
    }
}
