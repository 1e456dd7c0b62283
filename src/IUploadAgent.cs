/*
 * Declares what an upload agent offers: login and auth-token checks, quota queries, uploading,
 * metadata and per-video operations, each returning an int, plus read-only properties for the
 * current link, video ID and URL templates. Progress reaches callers through the
 * VimeoAgentCallback event rather than through return values.
 */
using System;

namespace VimeoWrapper
{
    public interface IUploadAgent
    {
        /// <summary>
        /// The delegate type is declared in VimeoWrapper.cs and returns an Int32 to the raiser.
        /// </summary>
        event VimeoAgentCallback VimeoAgentCallback;
        int CheckUserLoginVimeo();
        int VerifyAuthTokenValidate();
        int GenerateVimeoAuthenticationLink();
        int GenerateVimeoAuthenticationToken(string strUsername,string strPassword);
        /// <summary>
        /// Both sizes come back as unsigned 64-bit counts through out parameters, so the int return
        /// is kept apart from them.
        /// </summary>
        int QueryUploadSpace(out UInt64 ullRemainingBytes, out UInt64 ullMaxBytes);        
        int UploadVideo();
        int TerminatePostUploadVideoToVimeo();
        int GetUploadVideoInfo(string UploadVideoID,out string UploadVideoInfo);    
        int DeleteUploadVideo(string UploadVideoID);
        int SaveChangeToUploadVideo(string UploadVideoID);
        int SaveMetadata(string UploadVideoTitle, string UploadVideoCaption, string UploadVideoTags, enumPrivacySettings privacy);
        int QueryVimeoInformation(enumVimeoQueryInfoItem queryItem, out string queryInfo);
        int GetUploadErrorMessage(out string ErrorMessage);
        string CurrentAuthLink { get; }           
        string CurrentVideoId { get; }
        int CheckVimeoServer(enumVimeoCheckNetworkMethod method);
        /// <summary>
        /// Unlike the other Current properties this one has a setter, while UploadVideo takes no
        /// arguments.
        /// </summary>
        string CurrentUploadFilePath { get;set;}
        UInt64 CurrentUploadFileSize { get;}
        string CurrentLogoutUrl { get;}
        string CurrentMyVideosUrlTemplate {get;}
        string CurrentUploadFailUrl { get;}
        string CurrentWatchUrlTemplate { get;}        
    }
}
