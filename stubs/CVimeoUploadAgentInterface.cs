/*
 * Stand-in for the native Vimeo upload agent, which can't be had here: it works against the
 * VimeoService stand-in and raises each message through the function pointer it was created with.
 * ATL's CStringA and CStringW are 4 bytes, as on 32-bit Windows, so that the fixed offsets of a
 * message hold: each keeps the byte offset of its null-terminated UTF-8 or UTF-16 characters.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using static VimeoWrapper.enumVABCM_STATE;
using static VimeoWrapper.enumVimeoErrorCodes;

namespace ATL
{
    /// <summary>
    /// In this stub CStringA and CStringW hold only a byte offset from the struct to its
    /// characters. ATL's CStringT is unlike this: its one field is a pointer to the characters,
    /// with a reference-counted header just before them.
    /// </summary>
    internal struct CStringA { public int m_nDataOffset; }
    internal struct CStringW { public int m_nDataOffset; }
}

namespace VimeoWrapper
{
    internal static unsafe class NativeString
    {
        internal static byte* ToAnsiPointer(ATL.CStringA* pStr)
        {
            return (byte*)pStr + pStr->m_nDataOffset;
        }

        internal static char* ToUnicodePointer(ATL.CStringW* pStr)
        {
            return (char*)((byte*)pStr + pStr->m_nDataOffset);
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 36)]
    internal struct CVimeoAgentCallBackMessage
    {
        [FieldOffset(0)] public int m_eState;
        [FieldOffset(8)] public double m_dRatio;
        [FieldOffset(16)] public ATL.CStringW m_strFilePath;
        [FieldOffset(20)] public ATL.CStringA m_strVideoUrl;
        [FieldOffset(24)] public ATL.CStringA m_strErrorMessage;
        [FieldOffset(28)] public ATL.CStringA m_strVideoId;
        [FieldOffset(32)] public int m_nErrorCode;
    }

    internal unsafe struct CVimeoUploadAgentInterface
    {
        private IntPtr m_pfnCallback;
        private IntPtr m_pLastError;
        private int m_nUploading;
        private int m_nTerminate;

        public static CVimeoUploadAgentInterface* Create(IntPtr pfnCallback)
        {
            CVimeoUploadAgentInterface* pAgent = (CVimeoUploadAgentInterface*)NativeMemory.AllocZeroed((nuint)sizeof(CVimeoUploadAgentInterface));
            pAgent->m_pfnCallback = pfnCallback;
            return pAgent;
        }

        public static void Release(CVimeoUploadAgentInterface* pAgent)
        {
            Marshal.FreeHGlobal(pAgent->m_pLastError);
            NativeMemory.Free(pAgent);
        }

        public string GetLastError()
        {
            return Marshal.PtrToStringAnsi(m_pLastError);
        }

        private int Fail(enumVimeoErrorCodes eCode, string strText)
        {
            Marshal.FreeHGlobal(m_pLastError);
            m_pLastError = Marshal.StringToHGlobalAnsi(strText);
            return (int)eCode;
        }

        private int FailUpload(string strPath, enumVimeoErrorCodes eCode, string strText)
        {
            Raise(eVACBM_VIDEOUPLOAD_ERROR, 0, strPath, null, null, Fail(eCode, strText), strText);
            return (int)eCode;
        }

        private void Raise(enumVABCM_STATE eState, double dRatio, string strPath, string strUrl, string strId, int nCode, string strError)
        {
            byte[][] data = { Encoding.Unicode.GetBytes(strPath + "\0"), Encoding.UTF8.GetBytes(strUrl + "\0"),
                              Encoding.UTF8.GetBytes(strError + "\0"), Encoding.UTF8.GetBytes(strId + "\0") };
            int nSize = 40;
            foreach (byte[] d in data) nSize += d.Length;
            CVimeoAgentCallBackMessage* pMsg = (CVimeoAgentCallBackMessage*)NativeMemory.AllocZeroed((nuint)nSize);
            pMsg->m_eState = (int)eState;
            pMsg->m_dRatio = dRatio;
            pMsg->m_nErrorCode = nCode;
            ATL.CStringA* pStrs = (ATL.CStringA*)&pMsg->m_strFilePath;
            for (int i = 0, nAt = 40; i < data.Length; nAt += data[i].Length, i++)
            {
                pStrs[i].m_nDataOffset = nAt - 16 - 4 * i;
                Marshal.Copy(data[i], 0, (IntPtr)((byte*)pMsg + nAt), data[i].Length);
            }
            try
            {
                ((delegate* unmanaged<CVimeoAgentCallBackMessage*, void*, int>)m_pfnCallback)(pMsg, null);
            }
            finally
            {
                NativeMemory.Free(pMsg);
            }
        }

        public int GetAuthFrob(out string strFrob, out string strAuthLink)
        {
            strFrob = Guid.NewGuid().ToString("N");
            strAuthLink = VimeoService.Url + "/auth?frob=" + strFrob;
            lock (VimeoService.Videos) VimeoService.Frobs.Add(strFrob);
            return 0;
        }

        public int GetAuthToken(string strFrob, string strUser, string strPassword, ref string strToken)
        {
            if (String.IsNullOrEmpty(strUser) || String.IsNullOrEmpty(strPassword))
                return Fail(eVUEC_IMPORTPARAMETER_INVALID, "Empty user or password");
            lock (VimeoService.Videos)
            {
                if (!VimeoService.Frobs.Remove(strFrob ?? ""))
                    return Fail(eVUEC_AUTHENTICATION_UNAPPROVED, "Frob not issued");
                VimeoService.UserIds.TryAdd(strUser, VimeoService.UserIds.Count + 1);
                VimeoService.Tokens[strToken = Guid.NewGuid().ToString("N")] = strUser;
            }
            return 0;
        }

        public int CheckAuthToken(string strToken)
        {
            return (VimeoService.UserOf(strToken) != null) ? 0 : Fail(eVUEC_AUTHENTICATION_UNAPPROVED, "Invalid token");
        }

        private int GetUser(string strToken, out string strUser)
        {
            strUser = VimeoService.UserOf(strToken);
            return (strUser != null) ? 0 : Fail(eVUEC_UPLOADVIDEO_USERNOTLOGIN, "Not signed in");
        }

        public int QueryUser(string strToken, enumVimeoQueryInfoItem eItem, out string strInfo)
        {
            int nRet = GetUser(strToken, out strInfo);
            if (nRet == 0 && eItem == enumVimeoQueryInfoItem.VIMEO_QUERY_USERID)
                lock (VimeoService.Videos) strInfo = VimeoService.UserIds[strInfo].ToString();
            return nRet;
        }

        public int QuerySpace(string strToken, out ulong ullRemaining, out ulong ullMax)
        {
            int nRet = GetUser(strToken, out string strUser);
            ullRemaining = VimeoService.RemainingSpace(strUser);
            ullMax = VimeoService.Quota;
            return nRet;
        }

        public int UploadVideo(string strToken, string strPath, VimeoVideo video, ref string strId)
        {
            if (Interlocked.CompareExchange(ref m_nUploading, 1, 0) != 0)
                return FailUpload(strPath, eVUEC_EXECUTE_VIMEOUPLOADING, "Already uploading");
            try
            {
                m_nTerminate = 0;
                if ((video.Owner = VimeoService.UserOf(strToken)) == null)
                    return FailUpload(strPath, eVUEC_UPLOADVIDEO_USERNOTLOGIN, "Not signed in");
                if (!File.Exists(strPath))
                    return FailUpload(strPath, eVUEC_UPLOADFILE_PATHNOTEXIST, "No such file: " + strPath);
                using FileStream fs = File.OpenRead(strPath);
                video.Size = (ulong)fs.Length;
                if (video.Size == 0)
                    return FailUpload(strPath, eVUEC_UPLOADFILE_EMPTY, "Empty file");
                if (video.Size > VimeoService.RemainingSpace(video.Owner))
                    return FailUpload(strPath, eVUEC_UPLOADFILE_EXCEEDREMAININGSIZE, "Not enough space");
                Raise(eVACBM_VIDEOUPLOAD_BEGIN, 0, strPath, null, null, 0, null);
                byte[] chunk = new byte[64 * 1024];
                for (int n; m_nTerminate == 0 && (n = fs.Read(chunk, 0, chunk.Length)) > 0; )
                    Raise(eVACBM_VIDEOUPLOAD_UPLOADING, (double)fs.Position / video.Size, strPath, null, null, 0, null);
                if (m_nTerminate != 0)
                    return FailUpload(strPath, eVUEC_UPLOADVIDEO_FROCETERMINATE, "Terminated");
                lock (VimeoService.Videos)
                    VimeoService.Videos[strId = (++VimeoService.LastVideoId).ToString()] = video;
                Raise(eVACBM_VIDEOUPLOAD_FINISH, 1, strPath, VimeoService.Url + "/" + strId, strId, 0, null);
                return 0;
            }
            finally
            {
                m_nUploading = 0;
            }
        }

        public int Terminate()
        {
            m_nTerminate = 1;
            return 0;
        }

        public int FindVideo(string strToken, string strId, out VimeoVideo video)
        {
            video = null;
            int nRet = GetUser(strToken, out string strUser);
            lock (VimeoService.Videos)
                if (nRet == 0 && VimeoService.Videos.TryGetValue(strId ?? "", out video) && video.Owner == strUser)
                    return 0;
            return (nRet != 0) ? nRet : Fail(eVUEC_UPLOADVIDEO_PROPERTYINVALID, "No such video: " + strId);
        }

        public int DeleteVideo(string strToken, string strId)
        {
            int nRet = FindVideo(strToken, strId, out _);
            if (nRet == 0)
                lock (VimeoService.Videos) VimeoService.Videos.Remove(strId);
            return nRet;
        }

        public int CheckServer(enumVimeoCheckNetworkMethod eMethod)
        {
            try
            {
                if (eMethod == enumVimeoCheckNetworkMethod.ConnectedState)
                    return NetworkInterface.GetIsNetworkAvailable() ? 0 : Fail(eVUEC_INTERNET_EXCEPTION, "No network");
                Uri uri = new Uri(VimeoService.Url);
                using TcpClient client = new TcpClient(uri.Host, uri.Port);
                return 0;
            }
            catch (SocketException e)
            {
                return Fail(eVUEC_INTERNET_EXCEPTION, e.Message);
            }
        }
    }
}
