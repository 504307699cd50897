// Stand-in for MoeGoe.exe: answers the same prompts over standard input and writes a WAV computed from the text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using CognitiveServicesStandIn;
using Newtonsoft.Json.Linq;
using WaveLoader;

internal static class Program
{
    private static bool s_escape;
    private static TextReader s_in;

    private static int Main(string[] args)
    {
        s_escape = Array.IndexOf(args, "--escape") >= 0;
        s_in = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
        Console.OutputEncoding = new UTF8Encoding(false);

        var model = Ask("Path of a VITS model: ");
        var config = Ask("Path of a config file: ");
        if (model == null || config == null)
            return 1;
        // The model file is only checked for existence here and never read, whereas MoeGoe loads
        // its VITS weights from that path.
        if (!File.Exists(model) || !File.Exists(config))
        {
            Fail("Model or config file not found: " + model + " | " + config);
            return 1;
        }
        int rate;
        List<string> speakers;
        try
        {
            var json = JObject.Parse(File.ReadAllText(config));
            rate = json["data"]?["sampling_rate"]?.Value<int>() ?? 22050;
            speakers = json["speakers"]?.ToObject<List<string>>() ?? new List<string> { "0" };
        }
        catch (Exception e)
        {
            Fail("Config file is not valid: " + e.Message);
            return 1;
        }
        for (var i = 0; i < speakers.Count; i++)
            Say(i + "\t" + speakers[i]);

        while (true)
        {
            var mode = Ask("TTS or VC? (t/v): ");
            if (mode == null)
                return 0;
            if (mode == "t")
                Tts(rate, speakers.Count);
            else if (mode == "v")
                Vc(rate, speakers.Count);
            else
            {
                Fail("Unknown mode: " + mode);
                continue;
            }
            var more = Ask("Continue? (y/n): ");
            if (more != "y")
                return 0;
        }
    }

    private static void Tts(int rate, int speakerCount)
    {
        var text = Ask("Text to read: ") ?? "";
        var speaker = Speaker(Ask("Speaker ID: "), speakerCount);
        var path = Ask("Path to save: ");
        if (speaker < 0 || string.IsNullOrEmpty(path))
            return;
        var length = 1.0;
        var m = Regex.Match(text, @"^\[LENGTH=([0-9.]+)\]\[NOISE=([0-9.]+)\]\[NOISEW=([0-9.]+)\]");
        if (m.Success)
        {
            // Only LENGTH is used, and it is passed on to ToneSpeech.Encode. The NOISE and NOISEW
            // values are matched and then dropped, whereas MoeGoe gives them to the model as its
            // noise scales.
            length = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            text = text.Substring(m.Length);
        }
        text = Regex.Replace(text, @"\[(ZH|JA|EN|KO)\]", "");
        Save(path, ToneSpeech.Encode(text, rate, length > 0 ? length : 1.0), rate);
    }

    // Voice conversion: the source, as mono at the model's rate, shifted by a semitone per speaker id step.
    private static void Vc(int rate, int speakerCount)
    {
        var source = Ask("Original audio path: ");
        var origin = Speaker(Ask("Original speaker ID: "), speakerCount);
        var target = Speaker(Ask("Target speaker ID: "), speakerCount);
        var path = Ask("Path to save: ");
        if (origin < 0 || target < 0 || string.IsNullOrEmpty(path))
            return;
        float[] mono;
        try
        {
            var data = WavFormat.Read(File.ReadAllBytes(source), out var channels, out var from);
            mono = WavFormat.Resample(WavFormat.ToMono(data, channels), from, rate);
        }
        catch (Exception e)
        {
            Fail("Cannot read " + source + ": " + e.Message);
            return;
        }
        var ratio = Math.Pow(2, (target - origin) / 12.0);
        var shifted = new float[(int)(mono.Length / ratio)];
        for (var i = 0; i < shifted.Length; i++)
            shifted[i] = mono[Math.Min(mono.Length - 1, (int)(i * ratio))];
        Save(path, shifted, rate);
    }

    private static int Speaker(string answer, int count)
    {
        if (int.TryParse(answer, out var id) && id >= 0 && id < count)
            return id;
        Fail("Speaker ID out of range: " + answer);
        return -1;
    }

    // Written beside the target and moved into place, so the file appears only when complete.
    private static void Save(string path, float[] mono, int rate)
    {
        try
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            var part = path + ".part";
            File.WriteAllBytes(part, WavFormat.Write16(mono, 1, rate));
            File.Move(part, path, true);
            Say("Successfully saved!");
        }
        catch (Exception e)
        {
            Fail("Cannot save " + path + ": " + e.Message);
        }
    }

    private static string Ask(string prompt)
    {
        Say(prompt);
        var line = s_in.ReadLine();
        return line?.TrimEnd('\r');
    }

    private static void Say(string text)
    {
        Console.Out.WriteLine(Escape(text));
        Console.Out.Flush();
    }

    private static void Fail(string text)
    {
        Console.Error.WriteLine(Escape(text));
        Console.Error.Flush();
    }

    // With --escape, non-ASCII characters are written as \uXXXX so that any console code page carries them.
    private static string Escape(string text)
    {
        if (!s_escape)
            return text;
        var sb = new StringBuilder();
        foreach (var c in text)
            sb.Append(c < 128 ? c.ToString() : "\\u" + ((int)c).ToString("x4"));
        return sb.ToString();
    }
}
