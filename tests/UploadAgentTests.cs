/*
 * Exercises UploadAgent against the in-process service. Each test builds agents through Agent,
 * which signs a user in and writes a zero-filled temp file of a given size. Every callback message
 * is recorded in the messages list. xUnit creates a fresh instance for each test, so that list
 * starts empty, while the service state is shared. Each test therefore signs in its own user
 * names, so videos and quotas don't mix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VimeoWrapper;
using Xunit;
using static VimeoWrapper.enumVimeoErrorCodes;

public class UploadAgentTests
{
    readonly List<VimeoAgentCallbackMessage> messages = new List<VimeoAgentCallbackMessage>();

    static void Is(enumVimeoErrorCodes code, int ret) => Assert.Equal((int)code, ret);

    /// <summary>
    /// A null user skips sign-in, leaving an agent that holds a frob but no token. The file name
    /// joins user and size, such as cat150000.mp4 or, for null, 10.mp4.
    /// </summary>
    UploadAgent Agent(string user, int fileBytes)
    {
        UploadAgent agent = new UploadAgent();
        agent.GenerateVimeoAuthenticationLink();
        if (user != null) agent.GenerateVimeoAuthenticationToken(user, "pw");
        agent.VimeoAgentCallback += m => { messages.Add(m); return 0; };
        agent.CurrentUploadFilePath = Path.Combine(Path.GetTempPath(), user + fileBytes + ".mp4");
        File.WriteAllBytes(agent.CurrentUploadFilePath, new byte[fileBytes]);
        return agent;
    }

    [Fact]
    public void SignsInWithAnIssuedFrob()
    {
        using UploadAgent agent = new UploadAgent();
        // No link has been generated yet, so no frob was issued and both the token request and the
        // check of the missing token are refused.
        Is(eVUEC_AUTHENTICATION_UNAPPROVED, agent.GenerateVimeoAuthenticationToken("ann", "pw"));
        Is(eVUEC_AUTHENTICATION_UNAPPROVED, agent.VerifyAuthTokenValidate());
        agent.GenerateVimeoAuthenticationLink();
        Assert.Contains("frob=", agent.CurrentAuthLink);
        // The empty password is rejected before the frob is looked at, so the frob is still unused
        // for the successful request below.
        Is(eVUEC_IMPORTPARAMETER_INVALID, agent.GenerateVimeoAuthenticationToken("ann", ""));
        Is(eVUEC_UPLOADVIDEO_USERNOTLOGIN, agent.CheckUserLoginVimeo());
        Is(eVUEC_OK, agent.GenerateVimeoAuthenticationToken("ann", "pw"));
        Is(eVUEC_OK, agent.CheckUserLoginVimeo());
        Is(eVUEC_OK, agent.VerifyAuthTokenValidate());
        agent.QueryVimeoInformation(enumVimeoQueryInfoItem.VIMEO_QUERY_USERNAME, out string name);
        Is(eVUEC_OK, agent.QueryVimeoInformation(enumVimeoQueryInfoItem.VIMEO_QUERY_USERID, out string id));
        // User IDs are the count of known users plus one, so they start at 1.
        Assert.Equal(("ann", true), (name, int.Parse(id) > 0));
    }

    [Fact]
    public void UploadsWithProgress()
    {
        using UploadAgent agent = Agent("cat", 150000);
        agent.QueryUploadSpace(out ulong before, out ulong max);
        Is(eVUEC_OK, agent.UploadVideo());
        agent.CToCSharpFormatString(agent.CurrentWatchUrlTemplate, out string watch);
        // With 64 KiB chunks, 150000 bytes are read as 65536, 131072 and then 150000. That gives
        // three progress messages between the begin and finish messages.
        Assert.Equal("1 2 2 2 3", String.Join(" ", messages.ConvertAll(m => (int)m.VimeoUploadState)));
        // The ratios run 65536/150000 ≈ 0.437 and then 131072/150000 ≈ 0.874.
        Assert.True(messages[1].VimeoUploadingRatio < messages[2].VimeoUploadingRatio);
        Assert.Equal((agent.CurrentUploadFilePath, agent.CurrentVideoId, String.Format(watch, agent.CurrentVideoId)),
            (messages[4].VimeoUploadFilePath, messages[4].VimeoUploadVideoID, messages[4].VimeoUploadVideoURL));
        agent.QueryUploadSpace(out ulong after, out _);
        // The stored video counts against the quota by its byte size.
        Assert.Equal((max, max - 150000), (before, after));
    }

    [Fact]
    public void ReadsChangesAndDeletesOnlyTheUsersOwnVideo()
    {
        using UploadAgent agent = Agent("dan", 10), other = Agent("hal", 10), nobody = Agent(null, 10);
        agent.SaveMetadata("Trip", "By the sea", "sea", enumPrivacySettings.VIMEO_PRIVACY_NOBODY);
        agent.UploadVideo();
        string id = agent.CurrentVideoId;
        // The other user finds the video but does not own it; the agent with no token fails before
        // any lookup.
        foreach ((UploadAgent a, enumVimeoErrorCodes code) in new[] { (other, eVUEC_UPLOADVIDEO_PROPERTYINVALID), (nobody, eVUEC_UPLOADVIDEO_USERNOTLOGIN) })
        {
            Is(code, a.GetUploadVideoInfo(id, out _));
            Is(code, a.SaveChangeToUploadVideo(id));
            Is(code, a.DeleteUploadVideo(id));
        }
        agent.GetUploadVideoInfo(id, out string info);
        Assert.Contains("title: Trip; caption: By the sea; tags: sea; privacy: VIMEO_PRIVACY_NOBODY; size: 10", info);
        // SaveMetadata only sets the pending values; SaveChangeToUploadVideo on the next line
        // applies them to the stored video.
        agent.SaveMetadata("Trip 2", "", "", enumPrivacySettings.VIMEO_PRIVACY_ANYONE);
        agent.SaveChangeToUploadVideo(id);
        agent.GetUploadVideoInfo(id, out info);
        Assert.Contains("title: Trip 2;", info);
        Is(eVUEC_OK, agent.DeleteUploadVideo(id));
        agent.QueryUploadSpace(out ulong remaining, out ulong max);
        // Deleting the only video gives back its 10 bytes, so the full quota remains.
        Assert.Equal(max, remaining);
    }

    [Fact]
    public void UploadErrorsRaiseOneErrorMessage()
    {
        using UploadAgent agent = Agent("eve", 0), nobody = Agent(null, 10);
        string sparse = Path.Combine(Path.GetTempPath(), "eve-sparse.mp4");
        // SetLength makes a 2 GiB file (2L << 30) without writing data, which is over the 1 GiB
        // quota. The cases run in the agent's check order: sign-in, then existence, then
        // emptiness, then space.
        using (FileStream fs = File.Create(sparse)) fs.SetLength(2L << 30);
        foreach ((UploadAgent a, string path, enumVimeoErrorCodes code) in new[] {
            (nobody, nobody.CurrentUploadFilePath, eVUEC_UPLOADVIDEO_USERNOTLOGIN), (agent, sparse + "x", eVUEC_UPLOADFILE_PATHNOTEXIST),
            (agent, agent.CurrentUploadFilePath, eVUEC_UPLOADFILE_EMPTY), (agent, sparse, eVUEC_UPLOADFILE_EXCEEDREMAININGSIZE) })
        {
            // Both agents add to the same list, so it is cleared before each case.
            messages.Clear();
            a.CurrentUploadFilePath = path;
            Is(code, a.UploadVideo());
            a.GetUploadErrorMessage(out string text);
            VimeoAgentCallbackMessage error = Assert.Single(messages);
            // Every failure raises exactly one error message, whose code and text match the return
            // value and GetUploadErrorMessage.
            Assert.Equal((4, (int)code, text), ((int)error.VimeoUploadState, error.VimeoUploadErrorCode, error.VimeoUploadErrorMessage));
        }
        File.Delete(sparse);
    }

    [Fact]
    public void RefusesASecondUploadOnTheSameAgent()
    {
        using UploadAgent agent = Agent("fay", 10);
        int nested = 0;
        // Agent's handler was added first, so this one sees a count of 1 on the begin message and
        // nests an upload there. The nested call's own error message makes the count 2, which
        // stops further nesting.
        agent.VimeoAgentCallback += m => nested = (messages.Count == 1) ? agent.UploadVideo() : nested;
        Is(eVUEC_OK, agent.UploadVideo());
        Is(eVUEC_EXECUTE_VIMEOUPLOADING, nested);
    }

    [Fact]
    public void TerminateFromAnotherThreadStopsTheUpload()
    {
        using UploadAgent agent = Agent("gus", 150000);
        // Waiting on the task makes the flag set before the begin callback returns. The loop
        // therefore stops before reading any chunk, and the error message comes right after begin.
        agent.VimeoAgentCallback += m => { Task.Run(() => agent.TerminatePostUploadVideoToVimeo()).Wait(); return 0; };
        Is(eVUEC_UPLOADVIDEO_FROCETERMINATE, agent.UploadVideo());
        Assert.Equal(enumVABCM_STATE.eVACBM_VIDEOUPLOAD_ERROR, messages[1].VimeoUploadState);
        agent.QueryUploadSpace(out ulong remaining, out ulong max);
        // A terminated upload stores no video, so no space is used.
        Assert.Equal(max, remaining);
    }

    [Fact]
    public void ChecksTheServerAtItsAddress()
    {
        // Port 0 lets the system pick a free port. The address is set before the agent is created
        // and reset at the end, so other tests go back to localhost.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Environment.SetEnvironmentVariable("VIMEO_SERVICE_ADDRESS", "localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        using UploadAgent agent = new UploadAgent();
        Is(eVUEC_OK, agent.CheckVimeoServer(enumVimeoCheckNetworkMethod.WinSock));
        listener.Stop();
        // With the listener stopped, the connection is refused, and the socket exception becomes
        // an internet error.
        Is(eVUEC_INTERNET_EXCEPTION, agent.CheckVimeoServer(enumVimeoCheckNetworkMethod.WinSock));
        Environment.SetEnvironmentVariable("VIMEO_SERVICE_ADDRESS", null);
    }

    [Fact]
    public void CToCSharpFormatStringLeavesOnePlaceholderPerPercentS()
    {
        using UploadAgent agent = new UploadAgent();
        // Each %s becomes {0}, and text with no %s is left as it is.
        foreach ((string c, string net) in new[] { ("Uploaded %s.", "Uploaded {0}."), ("%s", "{0}"), ("ab", "ab"),
            ("Hello %s world", "Hello {0} world"), ("http://host/%s", "http://host/{0}") })
        {
            agent.CToCSharpFormatString(c, out string result);
            Assert.Equal(net, result);
        }
    }
}
