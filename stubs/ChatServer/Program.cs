// Stand-in for the LLM service: a chat-completions endpoint on 127.0.0.1 whose replies are computed from the messages.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class ChatServer
{
    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5050;
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("ChatServer listening on http://127.0.0.1:" + port + "/v1");
        while (true)
        {
            var context = listener.GetContext();
            try
            {
                Handle(context);
            }
            catch (Exception e)
            {
                Send(context.Response, 500, Error(e.Message));
            }
        }
    }

    private static void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.EndsWith("/chat/completions"))
        {
            Send(context.Response, 404, Error("Unknown path " + request.Url.AbsolutePath));
            return;
        }
        var auth = request.Headers["Authorization"] ?? "";
        // Any non-empty bearer token is accepted here, unlike the real chat-completions API, which
        // answers 401 to a key it does not know.
        if (!auth.StartsWith("Bearer ") || auth.Substring(7).Trim().Length == 0)
        {
            Send(context.Response, 401, Error("You didn't provide an API key."));
            return;
        }
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        var json = JObject.Parse(body);
        var messages = (JArray)json["messages"];
        var reply = Reply(messages);
        Console.WriteLine("chat: " + messages.Count + " messages -> " + reply);
        // This response has no usage block with token counts, which the real chat-completions
        // response carries.
        var response = new JObject
        {
            ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"),
            ["object"] = "chat.completion",
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["model"] = json["model"],
            ["choices"] = new JArray(new JObject
            {
                ["index"] = 0,
                ["message"] = new JObject { ["role"] = "assistant", ["content"] = reply },
                ["finish_reason"] = "stop"
            })
        };
        Send(context.Response, 200, response.ToString(Formatting.None));
    }

    // A system prompt listing "- " choices gets the first choice named in the user's last message, or NONE;
    // any other chat gets the user's last message said back with the count of user messages so far.
    private static string Reply(JArray messages)
    {
        var users = messages.Where(m => (string)m["role"] == "user").Select(m => (string)m["content"]).ToList();
        var last = users.LastOrDefault() ?? "";
        var system = messages.FirstOrDefault(m => (string)m["role"] == "system");
        var choices = system == null ? new string[0] : ((string)system["content"]).Split('\n')
            .Where(l => l.StartsWith("- ")).Select(l => l.Substring(2).Trim()).Where(c => c.Length > 0).ToArray();
        if (choices.Length > 0)
        {
            return choices.FirstOrDefault(c => last.Contains(c)) ?? "NONE";
        }
        return "你说：" + last + "。这是你的第" + users.Count + "句话，我都记着呢。";
    }

    private static string Error(string message)
    {
        return new JObject { ["error"] = new JObject { ["message"] = message } }.ToString(Formatting.None);
    }

    private static void Send(HttpListenerResponse response, int status, string json)
    {
        var bytes = Encoding.UTF8.GetBytes(json);
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
    }
}
