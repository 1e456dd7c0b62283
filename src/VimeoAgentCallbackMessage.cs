/*
 * Carries one upload notification to VimeoAgentCallback handlers: the state, progress ratio, file
 * path, resulting URL and ID, and error text and code.
 */
using System;

namespace VimeoWrapper
{
    public class VimeoAgentCallbackMessage
    {
        public enumVABCM_STATE VimeoUploadState;        
        public double VimeoUploadingRatio;
        public string VimeoUploadFilePath;// for multi -upload by call 
        public string VimeoUploadVideoURL;
        public string VimeoUploadErrorMessage;
        public string VimeoUploadVideoID;
        public Int32 VimeoUploadErrorCode;
    }
}
