/*
 * Wraps a native upload agent for a managed caller by keeping video metadata and the upload file
 * path in fields. It exposes the stored service links through read-only properties and turns
 * native progress messages into a managed event. The native callback copies each message's state,
 * ratio, file path, URL, video ID and error details into a VimeoAgentCallbackMessage. It then
 * raises VimeoAgentCallback through its backing delegate. A helper rewrites C-style %s format
 * strings into numbered .NET placeholders.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace VimeoWrapper
{
    public partial class UploadAgent : IUploadAgent, IDisposable
    {
        private string _strLoginLink;
        private string _strAuthFrob;
        private string _strAuthLink;
        private string _strAuthToken;
        private string _strUploadVideoPath;
        private string _strUploadVideoId;
        private string _strForgetPasswordUrl;
        private string _strJoinVimeoUrl;
        private string _strUploadVideoTitle;
        private string _strUploadVideoCaption;
        private string _strUploadVideoTags;
        private enumPrivacySettings _Privacy;
        private string _strLogoutUrl;
        private string _strMyVideosUrlTemplate;
        private string _strWatchUrlTemplate;
        private string _strUploadFailUrl;
        unsafe private CVimeoUploadAgentInterface* m_ppIUploadAgent = (CVimeoUploadAgentInterface*)0;		// native interface pointer
        private GCHandle m_gchUploadAgent;
        /// <summary>
        /// Backing multicast delegate for the event; it is null when no handler is attached.
        /// </summary>
        private VimeoAgentCallback m_VimeoAgentCallback;

        /// <summary>
        /// Reads each field from a fixed byte offset in the native message and converts the ATL
        /// strings to managed strings through NativeString and Marshal. Exceptions thrown by
        /// handlers are not caught here. The native side always receives 0, whatever the handlers
        /// return.
        /// </summary>
        unsafe private int VimeoUploadAgentCallBackFun(CVimeoAgentCallBackMessage* pVACBMsg, void* vpCBInst)
        {
            VimeoAgentCallbackMessage message = new VimeoAgentCallbackMessage();
            message.VimeoUploadErrorCode = *(int*)((byte*)pVACBMsg + 32);
            message.VimeoUploadErrorMessage = Marshal.PtrToStringAnsi((IntPtr)NativeString.ToAnsiPointer((ATL.CStringA*)((byte*)pVACBMsg + 24)));
            message.VimeoUploadFilePath = Marshal.PtrToStringUni((IntPtr)NativeString.ToUnicodePointer((ATL.CStringW*)((byte*)pVACBMsg + 16)));
            message.VimeoUploadingRatio = *(double*)((byte*)pVACBMsg + 8);
            message.VimeoUploadState = (enumVABCM_STATE)(*(int*)pVACBMsg);
            message.VimeoUploadVideoURL = Marshal.PtrToStringAnsi((IntPtr)NativeString.ToAnsiPointer((ATL.CStringA*)((byte*)pVACBMsg + 20)));
            message.VimeoUploadVideoID = Marshal.PtrToStringAnsi((IntPtr)NativeString.ToAnsiPointer((ATL.CStringA*)((byte*)pVACBMsg + 28)));
            raise_VimeoAgentCallback(message);
            return 0;
        }

        public virtual event VimeoAgentCallback VimeoAgentCallback
        {
            // Synchronized on an instance accessor locks on this object, so concurrent add and
            // remove calls cannot lose updates to the delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_VimeoAgentCallback = (VimeoAgentCallback)Delegate.Combine(m_VimeoAgentCallback, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_VimeoAgentCallback = (VimeoAgentCallback)Delegate.Remove(m_VimeoAgentCallback, value);
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        protected virtual int raise_VimeoAgentCallback(VimeoAgentCallbackMessage message)
        {
            // A copy keeps a concurrent remove from nulling the delegate between the check and the
            // call. With several handlers, the last handler's return value is returned; with none,
            // 0 is returned.
            VimeoAgentCallback handlers = m_VimeoAgentCallback;
            return (handlers != null) ? handlers(message) : 0;
        }

        /// <summary>
        /// Only stores the values for later use; nothing is validated and 0 is always returned.
        /// </summary>
        public virtual int SaveMetadata(string UploadVideoTitle, string UploadVideoCaption, string UploadVideoTags, enumPrivacySettings privacy)
        {
            _strUploadVideoTitle = UploadVideoTitle;
            _strUploadVideoCaption = UploadVideoCaption;
            _strUploadVideoTags = UploadVideoTags;
            _Privacy = privacy;
            return 0;
        }

        /// <summary>
        /// Splits the trimmed input on %s and joins the pieces with numbered placeholders, so
        /// "Hello %s world" first becomes "Hello {0} world{1}". A null strIn throws at Trim.
        /// </summary>
        public virtual int CToCSharpFormatString(string strIn, out string strOut)
        {
            string[] strArray;
            string strTrimmed = strIn.Trim();
            strArray = strTrimmed.Split("%s", StringSplitOptions.None);
            if (strArray.Length > 0)
            {
                strOut = String.Empty;
                for (int i = 0; i < strArray.Length; i++)
                {
                    strOut = strOut + strArray[i];
                    strOut = strOut + String.Format("{{{0}}}", i);
                }
                // Splitting gives one piece more than there are %s, so the placeholder appended
                // after the last piece is always removed and the result is "Hello {0} world".
                strOut = strOut.Remove(strOut.Length - 3, 3);
            }
            else
            {
                strOut = strTrimmed;
            }
            return 0;
        }
        public virtual string CurrentLoginLink
        {
            get { return _strLoginLink; }
        }

        public virtual string CurrentAuthLink
        {
            get { return _strAuthLink; }
        }

        public virtual string CurrentVideoId
        {
            get { return _strUploadVideoId; }
        }

        public virtual string CurrentUploadFilePath
        {
            get { return _strUploadVideoPath; }
            set { _strUploadVideoPath = value; }
        }
        
        public virtual ulong CurrentUploadFileSize
        {
            get
            {
                // Any failure, such as a null path or a missing file, yields 0, so a result of 0
                // does not tell an empty file apart from an error.
                try
                {
                    FileInfo fif = new FileInfo(_strUploadVideoPath);
                    return ((ulong)fif.Length);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        public virtual string CurrentLogoutUrl
        {
            get { return _strLogoutUrl; }
        }

        public virtual string CurrentMyVideosUrlTemplate
        {
            get { return _strMyVideosUrlTemplate; }
        }

        public virtual string CurrentUploadFailUrl
        {
            get { return _strUploadFailUrl; }
        }

        public virtual string CurrentWatchUrlTemplate
        {
            get { return _strWatchUrlTemplate; }
        }

        public virtual string CurrentForgetPasswordUrl
        {
            get { return _strForgetPasswordUrl; }
        }

        public virtual string CurrentJoinVimeoUrl
        {
            get { return _strJoinVimeoUrl; }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run through Dispose(true), so finalization is suppressed to keep
            // the runtime from finalizing this object later.
            GC.SuppressFinalize(this);
        }
    }
}
