/*
 * The half of UploadAgent that creates the native agent, forwards each call to it and keeps what it
 * returns in the fields that the other half reads.
 */
using System;
using System.Runtime.InteropServices;

namespace VimeoWrapper
{
    public unsafe partial class UploadAgent
    {
        /// <summary>
        /// Wraps the callback in a delegate and keeps it alive with a GCHandle, so the function
        /// pointer handed to the native agent stays valid. The service URLs are then built once
        /// from VimeoService.Url, so a later change of the service address does not reach these
        /// fields.
        /// </summary>
        public UploadAgent()
        {
            VimeoAgentCallbackFromModule callback = new VimeoAgentCallbackFromModule(VimeoUploadAgentCallBackFun);
            m_gchUploadAgent = GCHandle.Alloc(callback);
            m_ppIUploadAgent = CVimeoUploadAgentInterface.Create(Marshal.GetFunctionPointerForDelegate(callback));
            string strUrl = VimeoService.Url;
            _strLoginLink = strUrl + "/log_in";
            _strForgetPasswordUrl = strUrl + "/forgot_password";
            _strJoinVimeoUrl = strUrl + "/join";
            _strLogoutUrl = strUrl + "/log_out";
            _strUploadFailUrl = strUrl + "/upload/failed";
            _strMyVideosUrlTemplate = strUrl + "/%s/videos";
            _strWatchUrlTemplate = strUrl + "/%s";
        }

        ~UploadAgent()
        {
            Dispose(false);
        }

        /// <summary>
        /// The null check makes a second call do nothing. The native agent is released before the
        /// handle is freed, so it can no longer call a collected delegate.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_ppIUploadAgent != null)
            {
                CVimeoUploadAgentInterface.Release(m_ppIUploadAgent);
                m_ppIUploadAgent = null;
                m_gchUploadAgent.Free();
            }
        }

        /// <summary>
        /// Only checks that a token is held; VerifyAuthTokenValidate asks the agent whether that
        /// token is still known.
        /// </summary>
        public virtual int CheckUserLoginVimeo()
        {
            return (_strAuthToken != null) ? 0 : (int)enumVimeoErrorCodes.eVUEC_UPLOADVIDEO_USERNOTLOGIN;
        }

        public virtual int VerifyAuthTokenValidate()
        {
            return m_ppIUploadAgent->CheckAuthToken(_strAuthToken);
        }

        public virtual int GenerateVimeoAuthenticationLink()
        {
            // Stores the frob and its approval link. GenerateVimeoAuthenticationToken sends this
            // stored frob, so this call must come first.
            return m_ppIUploadAgent->GetAuthFrob(out _strAuthFrob, out _strAuthLink);
        }

        public virtual int GenerateVimeoAuthenticationToken(string strUsername, string strPassword)
        {
            // The token field is passed by ref, so it keeps its earlier value unless the agent
            // writes a new one.
            return m_ppIUploadAgent->GetAuthToken(_strAuthFrob, strUsername, strPassword, ref _strAuthToken);
        }

        public virtual int QueryUploadSpace(out UInt64 ullRemainingBytes, out UInt64 ullMaxBytes)
        {
            return m_ppIUploadAgent->QuerySpace(_strAuthToken, out ullRemainingBytes, out ullMaxBytes);
        }

        public virtual int QueryVimeoInformation(enumVimeoQueryInfoItem queryItem, out string queryInfo)
        {
            return m_ppIUploadAgent->QueryUser(_strAuthToken, queryItem, out queryInfo);
        }

        /// <summary>
        /// Copies the pending title, caption, tags and privacy onto the given video and returns it.
        /// This lets it serve both a new upload and an edit of a video that was found.
        /// </summary>
        private VimeoVideo SetMetadata(VimeoVideo video)
        {
            video.Title = _strUploadVideoTitle;
            video.Caption = _strUploadVideoCaption;
            video.Tags = _strUploadVideoTags;
            video.Privacy = _Privacy;
            return video;
        }

        public virtual int UploadVideo()
        {
            // On success the agent writes the new video's ID into the field through the ref
            // argument.
            return m_ppIUploadAgent->UploadVideo(_strAuthToken, _strUploadVideoPath, SetMetadata(new VimeoVideo()), ref _strUploadVideoId);
        }

        public virtual int TerminatePostUploadVideoToVimeo()
        {
            // Only asks the agent to stop; the running upload returns the termination code itself.
            return m_ppIUploadAgent->Terminate();
        }

        public virtual int GetUploadVideoInfo(string UploadVideoID, out string UploadVideoInfo)
        {
            VimeoVideo video;
            UploadVideoInfo = null;
            int nRet = m_ppIUploadAgent->FindVideo(_strAuthToken, UploadVideoID, out video);
            if (nRet == 0)
                UploadVideoInfo = String.Format("id: {0}; title: {1}; caption: {2}; tags: {3}; privacy: {4}; size: {5}; url: {6}", UploadVideoID,
                    video.Title, video.Caption, video.Tags, video.Privacy, video.Size, _strWatchUrlTemplate.Replace("%s", UploadVideoID));
            return nRet;
        }

        public virtual int SaveChangeToUploadVideo(string UploadVideoID)
        {
            VimeoVideo video;
            int nRet = m_ppIUploadAgent->FindVideo(_strAuthToken, UploadVideoID, out video);
            // FindVideo hands back the stored video object, so SetMetadata edits it in place and
            // no further call is needed to save it.
            if (nRet == 0)
                SetMetadata(video);
            return nRet;
        }

        public virtual int DeleteUploadVideo(string UploadVideoID)
        {
            return m_ppIUploadAgent->DeleteVideo(_strAuthToken, UploadVideoID);
        }

        public virtual int GetUploadErrorMessage(out string ErrorMessage)
        {
            // Always returns 0. The text is that of the agent's last failure, or null before any
            // failure.
            ErrorMessage = m_ppIUploadAgent->GetLastError();
            return 0;
        }

        public virtual int CheckVimeoServer(enumVimeoCheckNetworkMethod method)
        {
            return m_ppIUploadAgent->CheckServer(method);
        }
    }
}
