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
        public UploadAgent()
        {
            VimeoAgentCallbackFromModule local0 = new VimeoAgentCallbackFromModule(VimeoUploadAgentCallBackFun);
            m_gchUploadAgent = GCHandle.Alloc(local0);
            m_ppIUploadAgent = CVimeoUploadAgentInterface.Create(Marshal.GetFunctionPointerForDelegate(local0));
            string local1 = VimeoService.Url;
            _strLoginLink = local1 + "/log_in";
            _strForgetPasswordUrl = local1 + "/forgot_password";
            _strJoinVimeoUrl = local1 + "/join";
            _strLogoutUrl = local1 + "/log_out";
            _strUploadFailUrl = local1 + "/upload/failed";
            _strMyVideosUrlTemplate = local1 + "/%s/videos";
            _strWatchUrlTemplate = local1 + "/%s";
        }

        ~UploadAgent()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_ppIUploadAgent != (CVimeoUploadAgentInterface*)0)
            {
                CVimeoUploadAgentInterface.Release(m_ppIUploadAgent);
                m_ppIUploadAgent = (CVimeoUploadAgentInterface*)0;
                m_gchUploadAgent.Free();
            }
        }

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
            return m_ppIUploadAgent->GetAuthFrob(out _strAuthFrob, out _strAuthLink);
        }

        public virtual int GenerateVimeoAuthenticationToken(string strUsername, string strPassword)
        {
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

        private VimeoVideo SetMetadata(VimeoVideo local0)
        {
            local0.Title = _strUploadVideoTitle;
            local0.Caption = _strUploadVideoCaption;
            local0.Tags = _strUploadVideoTags;
            local0.Privacy = _Privacy;
            return local0;
        }

        public virtual int UploadVideo()
        {
            return m_ppIUploadAgent->UploadVideo(_strAuthToken, _strUploadVideoPath, SetMetadata(new VimeoVideo()), ref _strUploadVideoId);
        }

        public virtual int TerminatePostUploadVideoToVimeo()
        {
            return m_ppIUploadAgent->Terminate();
        }

        public virtual int GetUploadVideoInfo(string UploadVideoID, out string UploadVideoInfo)
        {
            VimeoVideo local0;
            UploadVideoInfo = null;
            int local1 = m_ppIUploadAgent->FindVideo(_strAuthToken, UploadVideoID, out local0);
            if (local1 == 0)
                UploadVideoInfo = String.Format("id: {0}; title: {1}; caption: {2}; tags: {3}; privacy: {4}; size: {5}; url: {6}", UploadVideoID,
                    local0.Title, local0.Caption, local0.Tags, local0.Privacy, local0.Size, _strWatchUrlTemplate.Replace("%s", UploadVideoID));
            return local1;
        }

        public virtual int SaveChangeToUploadVideo(string UploadVideoID)
        {
            VimeoVideo local0;
            int local1 = m_ppIUploadAgent->FindVideo(_strAuthToken, UploadVideoID, out local0);
            if (local1 == 0)
                SetMetadata(local0);
            return local1;
        }

        public virtual int DeleteUploadVideo(string UploadVideoID)
        {
            return m_ppIUploadAgent->DeleteVideo(_strAuthToken, UploadVideoID);
        }

        public virtual int GetUploadErrorMessage(out string ErrorMessage)
        {
            ErrorMessage = m_ppIUploadAgent->GetLastError();
            return 0;
        }

        public virtual int CheckVimeoServer(enumVimeoCheckNetworkMethod method)
        {
            return m_ppIUploadAgent->CheckServer(method);
        }
    }
}
