// A caller: signs a user in, uploads a video with progress, then reads it back.
using System;
using VimeoWrapper;

using UploadAgent agent = new UploadAgent();
// Prints each message's upload state and its upload ratio as a percentage, and returns 0 for every
// message.
agent.VimeoAgentCallback += m => { Console.WriteLine($"{m.VimeoUploadState} {m.VimeoUploadingRatio:P0}"); return 0; };
// Returns on 0. Any other code is printed by its enum name with the agent's last error text, and
// the process then exits with 1.
void Check(int code)
{
    if (code == 0) return;
    agent.GetUploadErrorMessage(out string text);
    Console.Error.WriteLine($"{(enumVimeoErrorCodes)code}: {text}");
    Environment.Exit(1);
}
void PrintSpace()
{
    Check(agent.QueryUploadSpace(out ulong remaining, out ulong max));
    Console.WriteLine($"Space: {remaining} of {max} bytes");
}

Check(agent.GenerateVimeoAuthenticationLink());
Console.WriteLine("Approve at: " + agent.CurrentAuthLink);
// Signs in with the user name and password given as the first two arguments, using the frob that
// the link step stored.
Check(agent.GenerateVimeoAuthenticationToken(args[0], args[1]));
PrintSpace();
agent.CurrentUploadFilePath = args[2];
agent.SaveMetadata(args.Length > 3 ? args[3] : "Untitled", "", "", enumPrivacySettings.VIMEO_PRIVACY_ANYONE);
Check(agent.UploadVideo());
// Turns the C-style %s template into a .NET format string with {0}, which is filled with the video
// ID below.
agent.CToCSharpFormatString(agent.CurrentWatchUrlTemplate, out string watchUrl);
Console.WriteLine("Video ID: " + agent.CurrentVideoId);
Console.WriteLine("Watch at: " + String.Format(watchUrl, agent.CurrentVideoId));
Check(agent.GetUploadVideoInfo(agent.CurrentVideoId, out string info));
Console.WriteLine(info);
PrintSpace();
